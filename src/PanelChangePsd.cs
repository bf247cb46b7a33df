/*
 * Drives the upload of a PSD file and the swap of the selected custom role's model to the files
 * the server produces from it. A file is picked in the Windows dialog (SelectAndUpload) or passed
 * in (StartUpLoad), then sent with HttpHelper.SendPsdToServer. The result returns through
 * HttpHelper.OnDownLoadCompleted into UpProgress(SendPSD, string), which only stores caseId or
 * errorMsg. Update turns those fields into work on the next frame: a case id starts the
 * UpProgress(string) coroutine, which polls, downloads and activates the new model, and an error
 * opens a message box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using AppMain;
using Newtonsoft.Json.Linq;
using CdMsg;
using PureMVC.Patterns;

public class PanelChangePsd : MonoBehaviour
{
    public Text textUpState;
    public Slider sliderProgress;
    /// <summary>
    /// StartGif runs whenever an upload begins, while EndGif runs only in UpLoadingError.
    /// </summary>
    public UploadSliderExp sliderHandle;
    public Button btnUpLoad, btnCancel;
    /// <summary>
    /// Message boxes this panel has opened and not yet closed; HideMsgMask removes entries and
    /// lifts the window mask once the list is empty.
    /// </summary>
    private List<GameObject> msgBoxs = new List<GameObject>();
    /// <summary>
    /// Display name used in the progress text, already cut to 13 characters plus "..." when it was
    /// longer.
    /// </summary>
    private string fileTitle;
    /// <summary>
    /// Last finished progress result; the three download URLs are read from it.
    /// </summary>
    private GetProgress resUrl;
    /// <summary>
    /// Handoff from the upload callback to Update: a non-empty value means a polling coroutine
    /// should start, and Update clears it right after starting one so it starts once.
    /// </summary>
    private string caseId;
    /// <summary>
    /// Handoff for failures: Update shows a non-empty value with the upload-failed prefix and then
    /// clears it.
    /// </summary>
    private string errorMsg;

    /// <summary>
    /// Raised only after the new model was activated with no reported problem and the icon request
    /// was sent.
    /// </summary>
    public Action OnPsdChanged;
    
    void Start()
    {
        // Buttons get listeners only in the Windows player and editor; on other platforms
        // StartUpLoad is the way to begin an upload.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            btnUpLoad.onClick.AddListener(SelectAndUpload);
            btnCancel.onClick.AddListener(() =>
            {
                // Cancel asks for confirmation first: the first callback performs the cancel, the
                // second only closes the box and lets the upload go on.
                messageBox_manager.getDoubleButton("取消上传", "确定要取消上传文件吗？", "确认", "继续上传", () =>
                {
                    messageBox_manager.Close();
                    // Ends a running UpProgress coroutine, so polling and downloads stop with it.
                    StopAllCoroutines();

                    btnUpLoad.gameObject.SetActive(true);
                    btnCancel.gameObject.SetActive(false);
                    sliderProgress.value = 0;
                    textUpState.text = "";
                    // Clearing caseId keeps Update from starting a poll for a result already
                    // stored, and clearing the hook detaches UpProgress from HttpHelper's
                    // completion callback.
                    caseId = "";
                    HttpHelper.OnDownLoadCompleted = null;
                    gameObject.SetActive(false);
                    // Re-enables the left-hand controls, as every path that hides this panel does.
                    Facade.Instance.SendNotification("enable_left",true);
                }, () =>
                {
                    messageBox_manager.Close();
                });
            });
        }
    }

    void Update()
    {
        // The upload callback only records values; the coroutine and message boxes are started
        // here instead. Example: the callback stores caseId "abc", the next Update starts
        // UpProgress("abc") and empties caseId, so only one poll runs.
        if (!string.IsNullOrEmpty(caseId))
        {
            StartCoroutine(UpProgress(caseId)); 
            caseId = "";
        }

        // Shown once and then cleared, so the error box is not reopened every frame.
        if (!string.IsNullOrEmpty(errorMsg))
        {
            UpLoadingError(errorMsg,"上传失败：");
            errorMsg = "";
        }
    }

    void SelectAndUpload()
    {
        // Switches to the cancel button before the dialog opens; the else branch switches back if
        // the dialog is dismissed.
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);
        OpenFileName ofn = new OpenFileName();
        ofn.structSize = Marshal.SizeOf(ofn);
        // The filter pairs a label with a pattern, separated and ended by null characters as the
        // Win32 filter format expects.
        ofn.filter = "psd(*.psd)\0*.psd\0\0";
        // Preallocated buffers of 256 and 64 characters receive the full path and the file title;
        // maxFile and maxFileTitle tell the dialog their sizes.
        ofn.file = new string(new char[256]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.initialDir = FilePath.AssetsPath.Replace('/', '\\');
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        if (LocalDialog.ShowDialog(ofn, DialogType.Open))
        {
            fileTitle = ofn.fileTitle;

            // Example: a 20-character title keeps its first 13 characters plus "...", 16
            // characters in all; titles of 13 or fewer stay unchanged.
            if (fileTitle.Length > 13)
            {
                fileTitle = fileTitle.Substring(0, 13) + "...";
            }

            textUpState.text = fileTitle + " 上传进度：0%";
            sliderProgress.value = 0;
            sliderHandle.StartGif();
            // The hook is set before sending so the result is routed to UpProgress(SendPSD,
            // string).
            HttpHelper.OnDownLoadCompleted = UpProgress;
            HttpHelper.SendPsdToServer(ofn.file);
            Debug.Log(ofn.file);
        }
        else
        {
            textUpState.text = "";
            sliderProgress.value = 0;
            btnUpLoad.gameObject.SetActive(true);
            btnCancel.gameObject.SetActive(false);
            // Dismissing the dialog closes the whole panel instead of leaving it idle.
            gameObject.SetActive(false);
            Facade.Instance.SendNotification("enable_left",true);
        }
    }

    /// <summary>
    /// Same start sequence as SelectAndUpload's success branch, for a file the caller has already
    /// chosen; there is no dialog and no platform check.
    /// </summary>
    public void StartUpLoad(OpenFileName openFileName)
    {
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);
        fileTitle = openFileName.fileTitle;
        if (fileTitle.Length > 13)
        {
            fileTitle = fileTitle.Substring(0, 13) + "...";
        }

        textUpState.text = fileTitle + " 上传进度：0%";
        sliderProgress.value = 0;
        sliderHandle.StartGif();
        HttpHelper.OnDownLoadCompleted = UpProgress;
        HttpHelper.SendPsdToServer(openFileName.file);
        Debug.Log(openFileName.file);
    }

    /// <summary>
    /// Upload callback: it starts no work itself, only sets errorMsg or caseId for Update. Success
    /// requires a non-null result whose data.succ is above zero.
    /// </summary>
    void UpProgress(SendPSD psd, string str)
    {
        if (psd != null && psd.data.succ > 0)
        {
            Debug.Log("########### sendpsd success");
        }
        else
        {
            if (psd == null)
            {
                Debug.Log("########### sendpsd fail");

                // With no result object, the text passed alongside is used as the message.
                errorMsg = str;
            }
            else
            {
                Debug.Log("########### sendpsd fail");
                errorMsg = psd.data.errorMsg;
            }
            // An empty message from either source is replaced with a fixed fallback, because
            // Update ignores empty strings and would otherwise never report the failure.
            if (string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = "未知异常";
            }
            return;
        }

        // A reported success without a case id is turned into an error, since polling needs the
        // id.
        caseId = psd.data.caseId;
        Debug.Log("caseId: " + caseId);

        if (string.IsNullOrEmpty(caseId))
        {
            errorMsg = "caseId为空";
        }
    }

    /// <summary>
    /// Older polling and download path that uses HttpHelper.HttpDownload. Update starts
    /// UpProgress(string) instead, and nothing calls this method.
    /// </summary>
    IEnumerator ProgressDownLoad(string caseID)
    {
        string newAdress = System.Guid.NewGuid().ToString();
        string dirPath = FilePath.DataPath + "/CustomRole/" + newAdress;
        string fbxPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/model.fbx";
        string facetexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/face.png";
        string bodytexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/body.png";
        while (true)
        {
            GetProgress progress_result = HttpHelper.getProgress(caseID);
            if (progress_result.data.succ > 0)
            {
                if (progress_result.data.finished == 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", progress_result.data.percent);
                    if (progress_result.data.percent > sliderProgress.value)
                    {
                        sliderProgress.value = progress_result.data.percent;
                    }

                    yield return null;
                }
                if (progress_result.data.finished > 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", 100);
                    sliderProgress.value = 100;

                    resUrl = progress_result;
                    yield return null;
                    Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
                    Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
                    Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);
                    yield return new WaitForSeconds(2f);

                    Directory.CreateDirectory(dirPath);
                    HttpHelper.HttpDownload http_download = new HttpHelper.HttpDownload();
                    http_download.DownloadAsyn(resUrl.data.fbxUrl, fbxPath);

                    HttpHelper.HttpDownload http_download_facetex = new HttpHelper.HttpDownload();
                    http_download_facetex.DownloadAsyn(resUrl.data.faceUrl, facetexPath);

                    HttpHelper.HttpDownload http_download_bodytex = new HttpHelper.HttpDownload();
                    http_download_bodytex.DownloadAsyn(resUrl.data.bodyUrl, bodytexPath);

                    while (true)
                    {
                        if (http_download.state == -1)
                        {
                            UpLoadingError(http_download.error,"下载模型失败：");
                            yield break;
                        }
                        else if (http_download.state == 1)
                            break;
                        yield return null;
                    }

                    while (true)
                    {
                        if (http_download_facetex.state == -1)
                        {
                            UpLoadingError(http_download_facetex.error,"下载脸部贴图失败：");
                            yield break;
                        }
                        else if (http_download_facetex.state == 1)
                            break;
                        yield return null;
                    }

                    while (true)
                    {
                        if (http_download_bodytex.state == -1)
                        {
                            UpLoadingError(http_download_bodytex.error,"下载身体贴图失败：");
                            yield break;
                        }
                        else if (http_download_bodytex.state == 1)
                            break;
                        yield return null;
                    }
                    textUpState.text = "";
                    break;
                }
            }
            else
            {
                Debug.Log("########### psd faild");
                UpLoadingError(progress_result.data.errorMsg,progress_result.code == 1?"网络异常：":"请检查PSD：");
                yield break;
            }

        }
        LoadNewProgress(newAdress);
    }

    void LoadNewProgress(string newAdress)
    {
        try
        {
            CustomRole role = CustomRoleData.data.FindRole(CustomRoleData.selId);
            string originAddress = role.modelAddress;
            CustomRoleData.cacheModelAdress = role.modelAddress;
            role.modelAddress = newAdress;
            CustomRoleData.Instance2Json();
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "CustomRoleData",
                MethodName = "Json2Instance"
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[]
                {
                    new FunParam()
                    {
                        BoolValue = "false"
                    }
                }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveCustom",
                parameters = new FunParam[]
                {
                    new FunParam()
                    {
                        StringValue = CustomRoleData.selId
                    }
                }
            });
            string checkResult = MemoryMapper.ReadString();
            MemoryMapper.StringClear();
            if (!string.IsNullOrEmpty(checkResult) && checkResult != "succeed")
            {
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetAllDrive",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            BoolValue = "true"
                        }
                    }
                });
                if (Directory.Exists(FilePath.DataPath + "/CustomRole/" + role.modelAddress))
                {
                    Directory.Delete(FilePath.DataPath + "/CustomRole/" + role.modelAddress, true);
                }
                role.modelAddress = originAddress;
                CustomRoleData.cacheModelAdress = null;
                CustomRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "CustomRoleData",
                    MethodName = "Json2Instance"
                });
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "ActiveCustom",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            StringValue = CustomRoleData.selId
                        }
                    }
                });
                
                UpLoadingError(checkResult, "系统检测出下列问题，修改后重新上传试试吧！");
            }
            else
            {
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "genIcon",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            StringValue = role.icon
                        },
                        new FunParam()
                        {
                            Vector3Value = JsonUtility.ToJson(Vector3.zero)
                        },
                        new FunParam()
                        {
                            Vector3Value = JsonUtility.ToJson(Vector3.zero)
                        },
                        new FunParam()
                        {
                            BoolValue = "true"
                        },
                        new FunParam()
                        {
                            FloatValue = "5"
                        }
                    }
                });
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetAllDrive",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            BoolValue = "true"
                        }
                    }
                });
                OnPsdChanged?.Invoke();
            }
        }catch(Exception e)
        {
            UpLoadingError(e.Message, "系统检测出下列问题，修改后重新上传试试吧！");
        } finally
        {
            textUpState.text = "";
            sliderProgress.value = 0;
            btnUpLoad.gameObject.SetActive(true);
            btnCancel.gameObject.SetActive(false);
            gameObject.SetActive(false);
            Facade.Instance.SendNotification("enable_left",true);
        }
    }

    /// <summary>
    /// Polls progress for a case id, downloads the model and two textures into a new GUID-named
    /// folder under CustomRole, then points the selected role at it. A server or download failure
    /// ends the coroutine through UpLoadingError before the role is touched, so the panel stays
    /// open until the message box is closed.
    /// </summary>
    IEnumerator UpProgress(string caseID)
    {
        // A fresh GUID per run keeps the new files apart from the folder the role uses now, which
        // the rollback below depends on.
        string newAdress = System.Guid.NewGuid().ToString();
        string fbxPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/model.fbx";
        string facetexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/face.png";
        string bodytexPath = FilePath.DataPath + "/CustomRole/" + newAdress + "/body.png";
        while (true)
        {
            // One progress request is made per loop pass, so polling runs about once a frame while
            // the job is unfinished.
            GetProgress progress_result = HttpHelper.getProgress(caseID);
            if (progress_result.data.succ > 0)
            {
                // finished == 0 means still processing; after the one-frame yield the finished > 0
                // check fails for the same result, so the loop polls again.
                if (progress_result.data.finished == 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", progress_result.data.percent);
                    // The slider only moves forward: after 40, a reported 35 updates the text but
                    // leaves the slider at 40.
                    if (progress_result.data.percent > sliderProgress.value)
                    {
                        sliderProgress.value = progress_result.data.percent;
                    }

                    yield return null;
                }
                if (progress_result.data.finished > 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", 100);
                    sliderProgress.value = 100;
                    // On a finished job, errorMsg carries suggestions rather than a failure, so it
                    // goes to a success box that does not stop this coroutine.
                    if (!string.IsNullOrEmpty(progress_result.data.errorMsg))
                    {
                        UpLoadSuccessMsg(progress_result.data.errorMsg);
                    }
                    resUrl = progress_result;
                    yield return null;
                    Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
                    Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
                    Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);
                    yield return new WaitForSeconds(2f);


                    // The three files are fetched one after another, each written straight to its
                    // path by DownloadHandlerFile; the first failure skips the rest.
                    UnityWebRequest uwr = new UnityWebRequest(resUrl.data.fbxUrl, UnityWebRequest.kHttpVerbGET);
                    uwr.downloadHandler = new DownloadHandlerFile(fbxPath);
                    yield return uwr.SendWebRequest();

                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        // Each failure path clears cacheModelAdress, as the rollback after a
                        // failed check does.
                        CustomRoleData.cacheModelAdress = null;
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error,"下载模型失败：");
                        yield break;
                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + fbxPath);
                    }

                    uwr = new UnityWebRequest(resUrl.data.faceUrl, UnityWebRequest.kHttpVerbGET);
                    uwr.downloadHandler = new DownloadHandlerFile(facetexPath);
                    yield return uwr.SendWebRequest();

                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        CustomRoleData.cacheModelAdress = null;
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error, "下载脸部贴图失败：");
                        yield break;
                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + facetexPath);
                    }

                    uwr = new UnityWebRequest(resUrl.data.bodyUrl, UnityWebRequest.kHttpVerbGET);
                    uwr.downloadHandler = new DownloadHandlerFile(bodytexPath);
                    yield return uwr.SendWebRequest();

                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        CustomRoleData.cacheModelAdress = null;
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error, "下载身体贴图失败：");
                        yield break;
                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + bodytexPath);
                    }

                    textUpState.text = "";


                    // The polling loop is left only after all three downloads succeeded.
                    break;
                }
            }
            else
            {
                CustomRoleData.cacheModelAdress = null;
                Debug.Log("########### psd faild");
                // code == 1 selects the network-error prefix; any other failure uses the generic
                // problem prefix.
                UpLoadingError(progress_result.data.errorMsg,progress_result.code == 1?"网络异常：":"系统检测出下列问题，修改后重新上传试试吧！");
                yield break;
            }

        }
        // From here exceptions are caught and the finally block always resets and hides the panel,
        // so it closes on success and on failure alike.
        try
        {
            CustomRole role = CustomRoleData.data.FindRole(CustomRoleData.selId);
            string originAddress = role.modelAddress;
            // The old folder name is kept in originAddress for rollback and published in
            // cacheModelAdress while the new model is tried.
            CustomRoleData.cacheModelAdress = role.modelAddress;
            role.modelAddress = newAdress;
            // The change is saved before Json2Instance is requested, so the receiving side reloads
            // data that already holds the new address before ActiveCustom activates the role.
            CustomRoleData.Instance2Json();
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "CustomRoleData",
                MethodName = "Json2Instance"
            });
            // SetAllDrive false is sent before activation; both branches of the check below send
            // true again.
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[]
                {
                    new FunParam()
                    {
                        BoolValue = "false"
                    }
                }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveCustom",
                parameters = new FunParam[]
                {
                    new FunParam()
                    {
                        StringValue = CustomRoleData.selId
                    }
                }
            });
            // The check result is read through MemoryMapper after activation and then cleared so
            // the next run can't read a stale value. An empty result or "succeed" counts as
            // success.
            string checkResult = MemoryMapper.ReadString();
            MemoryMapper.StringClear();
            if (!string.IsNullOrEmpty(checkResult) && checkResult != "succeed")
            {
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetAllDrive",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            BoolValue = "true"
                        }
                    }
                });
                // role.modelAddress still holds the new GUID here, so this deletes the
                // just-downloaded folder, not the old one; the original address is then restored,
                // saved, reloaded and reactivated in the same order as the forward swap.
                if (Directory.Exists(FilePath.DataPath + "/CustomRole/" + role.modelAddress))
                {
                    Directory.Delete(FilePath.DataPath + "/CustomRole/" + role.modelAddress, true);
                }
                role.modelAddress = originAddress;
                CustomRoleData.cacheModelAdress = null;
                CustomRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "CustomRoleData",
                    MethodName = "Json2Instance"
                });
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "ActiveCustom",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            StringValue = CustomRoleData.selId
                        }
                    }
                });

                UpLoadingError(checkResult, "模型加载失败");
            }
            else
            {
                // Success path: requests a new icon for the role with fixed arguments, re-enables
                // drive and notifies listeners.
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "genIcon",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            StringValue = role.icon
                        },
                        new FunParam()
                        {
                            Vector3Value = JsonUtility.ToJson(Vector3.zero)
                        },
                        new FunParam()
                        {
                            Vector3Value = JsonUtility.ToJson(Vector3.zero)
                        },
                        new FunParam()
                        {
                            BoolValue = "true"
                        },
                        new FunParam()
                        {
                            FloatValue = "5"
                        }
                    }
                });
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetAllDrive",
                    parameters = new FunParam[]
                    {
                        new FunParam()
                        {
                            BoolValue = "true"
                        }
                    }
                });
                // Listeners learn of the changed model only on this path.
                OnPsdChanged?.Invoke();
            }
        }
        catch (Exception e)
        {
            UpLoadingError(e.Message, "模型加载失败");
        }
        finally
        {
            textUpState.text = "";
            sliderProgress.value = 0;
            btnUpLoad.gameObject.SetActive(true);
            btnCancel.gameObject.SetActive(false);
            gameObject.SetActive(false);
            Facade.Instance.SendNotification("enable_left",true);
        }
    }

    /// <summary>
    /// Resets the progress UI, restores the upload button and opens a failure box with errorType
    /// and errorMsg. Either button removes the box, stops every coroutine on this panel, re-enables
    /// the left controls and hides the panel.
    /// </summary>
    void UpLoadingError(string errorMsg, string errorType = "系统检测出下列问题，修改后重新上传试试吧！")
    {
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
        //显示报错信息
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传失败", "啊哦，遇到了些小问题呢", errorType, errorMsg, () =>
        {
            HideMsgMask(msgBox);
            StopAllCoroutines();
            
            Facade.Instance.SendNotification("enable_left",true);
            gameObject.SetActive(false);
        }, () =>
        {
            HideMsgMask(msgBox);
            StopAllCoroutines();

            Facade.Instance.SendNotification("enable_left", true);
            gameObject.SetActive(false);
        });
        msgBoxs.Add(msgBox);
    }

    /// <summary>
    /// Informational box for suggestions returned with a finished upload; closing it only removes
    /// the box and leaves running work alone.
    /// </summary>
    void UpLoadSuccessMsg(string errorMsg)
    {
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传成功", "恭喜，上传成功！", "参考下列系统智能小建议，也许对提升效果有帮助哦！", errorMsg, () =>
        {
            HideMsgMask(msgBox);
        }, () =>
        {
            HideMsgMask(msgBox);
        });
        msgBoxs.Add(msgBox);
    }

    /// <summary>
    /// Each box removes itself from msgBoxs; the mask is lifted only when none remain, so with a
    /// success box and an error box open, closing one leaves the mask up.
    /// </summary>
    void HideMsgMask(GameObject msgBox)
    {
        msgBoxs.Remove(msgBox);
        Destroy(msgBox);
        if(msgBoxs.Count == 0)
        {
            Facade.Instance.SendNotification("mask_window", false);
        }

    }
}
