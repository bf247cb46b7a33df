/*
 * Runs the Unity side of the app: it decides at wake-up whether to launch, then loads saved data
 * and restores the last role, camera and scene. On quit it saves that state and ends the process.
 * It exchanges calls with an AIHandler through ProcessSender and reads the replies and camera
 * frames from MemoryMapper. Each frame, Update pulls the latest face image, flags camera faults
 * with a reconnect dialog shown once per run of faults, and refreshes the pendant window while
 * that mode is on. In split mode, role type changes are forwarded to the other process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BI;
using CdMsg;
using Login;
using Newtonsoft.Json;
using PureMVC.Patterns;
using UnityEngine;
using static WindowsTools;

namespace AppMain
{
    public class AppMain : MonoBehaviour
    {
        /// <summary>
        /// AppMain实例
        /// </summary>
        private static AppMain instance;
        /// <summary>
        /// When true, launching depends on the command-line check in Awake and on a UIProcess
        /// instance; when false, Start launches directly and quitting runs AppQuit.
        /// </summary>
        public bool IsSplit;
        /// <summary>
        /// Set only after GetCamNames receives a non-empty list, so an empty reply lets a later
        /// call try again.
        /// </summary>
        private bool initCam = false;
        [HideInInspector]
        public bool isPendantMode;

        /// <summary>
        /// 启动标记
        /// </summary>
        [HideInInspector]
        public bool isStart = false;
        /// <summary>
        /// 摄像头异常标记
        /// </summary>
        [HideInInspector]
        public bool camError = false;

        /// <summary>
        /// 提示信息弹出标记
        /// </summary>
        [HideInInspector]
        public bool notified = false;

        public FaceImage image;
        /// <summary>
        /// 角色类型
        /// </summary>
        [HideInInspector]
        public string roleType;

        /// <summary>
        /// AppMain C#侧入口
        /// </summary>
        /// <returns></returns>
        public static AppMain GetInstance()
        {
            // Found lazily with FindObjectOfType; if the scene has no AppMain, this stays null and
            // the search runs again on the next call.
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(AppMain)) as AppMain;
            }
            return instance;
        }

        void Awake()
        {
            Debug.Log("AppMain Awake new!");
            isStart = CheckCmdArgs();
            // Split mode launches here only with a valid start flag and an existing UIProcess
            // instance; otherwise nothing launches in Awake.
            if (IsSplit && isStart && (UIProcess.GetInstance() != null))
            {
                App.Launcher();
            }
        }

        void Start()
        {
            // Non-split mode launches here whatever the command-line flag was.
            if (!IsSplit)
            {
                App.Launcher();
            }
            // RoleManager's role changes feed SetRoleType, which forwards them to the other
            // process in split mode.
            RoleManager.OnRoleTypeChanged += SetRoleType;
        }

        private void Update()
        {
            //获取摄像头数据
            if (!IsSplit || UIProcess.GetInstance() != null)
            {
                // In split mode, frames are read only while a UIProcess instance exists.
                GetFaceImage();
            }
            //更新画中画状态
            UpdatePendant();
        }

        private void OnApplicationQuit()
        {
            // Only non-split mode clears the shared memory and runs AppQuit here.
            if (!IsSplit)
            {
                MemoryMapper.Clear();
                AppQuit();
            }
        }

        private bool CheckCmdArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            bool flag;
            // The argument after the executable path must parse as true: "app.exe true" passes,
            // while "app.exe", "app.exe false" and "app.exe yes" fail and log an error.
            if (args.Length >= 2 && bool.TryParse(args[1], out flag) && flag)
            {
                return true;
            }
            Debug.LogError("Command line args error.");
            return false;
        }

        /// <summary>
        /// 程序启动函数
        /// </summary>
        public void StartUp()
        {
            Debug.Log("Start up.");
            // Roles and actions are set up before the data loads, and ActiveSceneCache comes last
            // because it reads SceneData.data.cache and the Live2D and VRM role lists.
            RoleManager.InitRoles();
            ActionManager.init();
            ParamData.Json2Instance();
            SceneData.Json2Instance();
            HotKeyData.Json2Instance();
            RoleTransJson.Json2Instance();
            UserData.Json2Instance();
            SettingData.Json2Instance();
            ActiveSceneCache();
        }

        /// <summary>
        /// 应用程序退出
        /// </summary>
        public void AppQuit()
        {
            // Saving comes first, while the camera, role and scene still hold what
            // ActiveSceneCache restores at the next start.
            SaveSceneCache();
            //卸载钩子
            HotKeyManager.GetInstance().UninstallHook();
            //清理动作数据
            ActionManager.Release();
            // Waits 3 s after ending a recording so it can finish writing before the process is
            // killed. Quitting is refused meanwhile, since a coroutine no longer runs once the
            // application quits.
            if (ScreenShotManager.GetInstance().isRecording)
            {
                ScreenShotManager.GetInstance().ScreenRecordEnd();
                GameUtils.SetWantToQuit(true);
                StartCoroutine(Close(3));
            }
            else
            {
                StartCoroutine(Close(0));
            }
        }

        /// <summary>
        /// 延迟关闭程序
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator Close(float time)
        {
            yield return new WaitForSeconds(time);
            // Kill ends the process at once after the delay, with no normal shutdown.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 画质开关
        /// </summary>
        /// <param name="value"></param>
        public void QualitySetting(int value)
        {
            // Unity takes 0, 2, 4 or 8 multisample steps here.
            QualitySettings.antiAliasing = value;
        }

        /// <summary>
        /// 帧率开关
        /// </summary>
        /// <param name="value"></param>
        public void FpsSetting(int value)
        {
            // A value of -1 lets Unity use the platform default; other values request that frame
            // rate.
            Application.targetFrameRate = value;
        }

        /// <summary>
        /// 分辨率设置
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void ResolutionSetting(int width, int height)
        {
            // The window is shown first, then WindowsTools sizes it to width by height.
            WindowsTools.ShowWindow(WindowsTools.ThisWnd, (int)SW.SW_SHOWNOMAL);
            WindowsTools.SetWndSizeWithCurPos(width, height);
        }

        private void GetCamNames()
        {
            if (initCam)
            {
                return;
            }
            // Asks the AIHandler for its camera list; the reply is read from the shared memory
            // string right after and then cleared, so the same reply is not read twice.
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "GetCameraData",
            });
            string camerList = MemoryMapper.ReadString();
            MemoryMapper.StringClear();

            if (!string.IsNullOrEmpty(camerList))
            {
                List<string> datas = new List<string>();
                // Names are comma-separated: "cam0,cam1" gives two entries and "cam0" gives one,
                // and the list reaches the UI through the refresh_cameralist notification.
                if (camerList.Contains(','))
                {
                    datas = camerList.Split(',').ToList();
                }
                else
                {
                    datas = new List<string>() { camerList };
                }
                Facade.Instance.SendNotification("refresh_cameralist", datas);
                initCam = true;
            }
        }
        
        /// <summary>
        /// Parses the same way as GetCamNames, for a list pushed in as a string, but does not set
        /// initCam.
        /// </summary>
        public void SetCamNames(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                List<string> datas = new List<string>();
                if (str.Contains(','))
                {
                    datas = str.Split(',').ToList();
                }
                else
                {
                    datas = new List<string>() { str };
                }
                Facade.Instance.SendNotification("refresh_cameralist", datas);
            }
        }
        
        public void SetFaceFullMessage(bool faceFull)
        {
            // Posts the flag to the UI first, then asks the AIHandler to fetch it from the menu.
            Facade.Instance.SendNotification("setFaceFullMessage", faceFull);
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "GetFaceFullMessageFromMenu",
            });
        }

        public void NoCamera()
        {
            // On confirm, the stored SettingData.CameraIndex is sent as a string to the
            // AIHandler's SetCamera to select the camera again, and then the box closes.
            messageBox_manager.getOneButton("摄像头连接异常，请重新连接", "确定", () =>
            {
                Facade.Instance.RetrieveMediator("PanelFaceCaptureMediator");
                int index = SettingData.CameraIndex;
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetCamera",
                    parameters = new FunParam[] { new FunParam() { IntValue = index.ToString() } }
                });
                messageBox_manager.Close();
            });
        }

        private void GetFaceImage()
        {
            try
            {
                // The frame is read from offset 0 of the shared memory; an empty byte array, a
                // width under 10 (for example 8) or any read exception counts as a camera fault.
                image = MemoryMapper.Read<FaceImage>(0);
                camError = image.bytes.Length == 0 || image.width < 10;
            }
            catch (Exception e)
            {
                camError = true;
                Debug.LogError(e);
            }
            if (camError)
            {
                // notified limits the dialog to one per run of faulty frames, and a good frame
                // clears it so that the next fault shows the dialog again.
                if (!notified)
                {
                    messageBox_manager.getOneButton("摄像头异常，请检查连接", "确定", () =>
                    {
                        Facade.Instance.RetrieveMediator("PanelFaceCaptureMediator");
                        int index = SettingData.CameraIndex;
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "",
                            className = "AIHandler",
                            MethodName = "SetCamera",
                            parameters = new FunParam[] { new FunParam() { IntValue = index.ToString() } }
                        });
                        messageBox_manager.Close();
                    });
                    notified = true;
                }
            }
            else
            {
                notified = false;
            }
        }

        /// <summary>
        /// 获取摄像头视频数据
        /// </summary>
        /// <param name="faceImage"></param>
        /// <returns>摄像头是否异常</returns>
        public bool GetFaceImage(out FaceImage faceImage)
        {
            // Hands back the frame read in the last Update; the result is true when that frame had
            // no camera fault.
            faceImage = image;
            return !camError;
        }

        /// <summary>
        /// 激活场景缓存
        /// </summary>
        private void ActiveSceneCache()
        {
            var cache = SceneData.data.cache;
            if (cache != null)
            {
                // A roleType of -1 or an empty roleIndex skips restoring the role, but the camera
                // and scene are still restored.
                if (cache.roleType != -1 && !string.IsNullOrEmpty(cache.roleIndex))
                {
                    // Default roles store a numeric index; if it fails to parse, none of the other
                    // branches match either, so only SetRoleType runs.
                    if (cache.roleType == (int)RoleType.Default && int.TryParse(cache.roleIndex, out int index))
                    {
                        RoleManager.ActiveDefault(index);
                    }
                    else if (cache.roleType == (int)RoleType.Custom)
                    {
                        if (RoleManager.IsDefaultCustom(cache.roleIndex))
                        {
                            RoleManager.ActiveCustomDefault(cache.roleIndex);
                        }
                        else
                        {
                            RoleManager.ActiveCustom(cache.roleIndex);
                        }
                    }
                    else if (cache.roleType == (int)RoleType.Live2D)
                    {
                        // Live2D and VRM roles are stored by id and turned back into a list
                        // position; FindIndex gives -1 when the id is no longer in the list.
                        RoleManager.ActiveLive2D(Live2DRoleData.data.roles.FindIndex(f => f.id == cache.roleIndex));
                    }
                    else if (cache.roleType == (int)RoleType.VRM)
                    {
                        RoleManager.ActiveVRM(VRMRoleData.data.roles.FindIndex(f => f.id == cache.roleIndex));
                    }
                    SetRoleType((RoleType)cache.roleType);
                }
                var mainCam = Camera.main;
                if (mainCam != null)
                {
                    // Camera state is applied only when a main camera exists, but is2D and the
                    // scene are restored either way.
                    mainCam.orthographic = cache.camIsOrt;
                    mainCam.transform.position = cache.camPos;
                    mainCam.transform.rotation = cache.camRot;
                    mainCam.orthographicSize = cache.camSize;
                }

                ViewInteractive.GetInstance().is2D = cache.camIsOrt;

                ScenesManager.ActiveScene(cache.sceneIndex);
            }
        }

        public void SaveSceneCache()
        {
            var cache = SceneData.data.cache;
            if (cache == null)
            {
                // A missing cache is created and attached, so the save always has somewhere to
                // write.
                cache = new SceneCache();
                SceneData.data.cache = cache;
            }
            // GetRoleInfo returns the role index and writes the role type through the out field,
            // giving the pair that ActiveSceneCache reads back.
            cache.roleIndex = RoleManager.GetRoleInfo(out cache.roleType);
            cache.tabIndex = (int)RoleManager.CurTabIndex;
            cache.camIsOrt = Camera.main.orthographic;
            cache.camPos = Camera.main.transform.position;
            cache.camRot = Camera.main.transform.rotation;
            cache.camSize = Camera.main.orthographicSize;
            cache.sceneIndex = ScenesManager.curIndex;
            // Every save writes out both the scene data and the role transform data.
            SceneData.Instance2Json();
            RoleTransJson.Instance2Json();
        }

        public void SetRoleType(RoleType type)
        {
            // The enum name is kept, so RoleType.VRM becomes "VRM"; in split mode it is sent to
            // the other process's AppMain.CurRoleType.
            roleType = type.ToString();
            if (IsSplit && !string.IsNullOrEmpty(roleType))
            {
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "AppMain",
                    className = "AppMain",
                    MethodName = "CurRoleType",
                    parameters = new FunParam[] { new FunParam() { StringValue = roleType } }
                });
            }
        }

        public void CurRoleType(string type)
        {
            // Receiving end of the split-mode call from SetRoleType; it only stores the string.
            roleType = type;
        }
        public void SwitchPendantMode(bool value)
        {
            isPendantMode = value;
            // Turning the mode off closes the pendant window; while it is on, UpdatePendant
            // refreshes the window every frame.
            if (!value)
            {
                PendantWindow.PendantOff();
            }
        }

        private void UpdatePendant()
        {
            if (isPendantMode)
            {
                PendantWindow.PendantRefresh();
            }
        }

        public void EnableScreenRecord()
        {
            Facade.Instance.SendNotification("enable_record");
        }
    }
}
