/*
 * Drives a panel that uploads a PSD file, follows its server-side processing, downloads the
 * resulting model and textures, and registers them as a new custom role. On Windows,
 * SelectAndUpload opens a native file dialog and sends the file through HttpHelper. The completion
 * callback UpProgress(SendPSD,string) only records a case id or an error message, and Update turns
 * those fields into a polling coroutine or an error box. That coroutine polls progress, downloads
 * three files, then LoadNewProgress saves the role and drives another process through
 * ProcessSender calls, rolling back if that process reports a failure.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using AppMain;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using PureMVC.Patterns;
using Debug = UnityEngine.Debug;

public class PanelCreate1View : MonoBehaviour
{
    public Button button_openWeb;

    public static Process webPage;//网页，需要保证变量切换场景时不会销毁

    public Text textUpState;
    public Slider sliderProgress;
    /// <summary>
    /// Animated indicator started when an upload begins and stopped by UpLoadingReset and
    /// UpLoadingError.
    /// </summary>
    public UploadSliderExp sliderHandle;
    /// <summary>
    /// Display name of the chosen file, shortened to 13 characters plus an ellipsis, reused as the
    /// prefix of every progress text.
    /// </summary>
    private string fileTitle;

    public Button btnUpLoad;
    public Button btnCancel;
    /// <summary>
    /// Last progress result with finished &gt; 0; the download URLs are read from it after the
    /// coroutine has yielded.
    /// </summary>
    private GetProgress resUrl;

    /// <summary>
    /// Message boxes currently open from this panel; HideMsgMask lifts the window mask only when
    /// this list becomes empty.
    /// </summary>
    List<GameObject> msgBoxs = new List<GameObject>();

    public void OnClick_openWeb()
    {
        webPage = Process.Start("https://www.acfun.cn/a/ac20977739"); 
    }
    void Start()
    {
        // The click handler goes on the button's first child, not on the button itself, and also
        // turns the button's label white.
        EventListener.Get(button_openWeb.transform.GetChild(0).gameObject).onClick = e =>
        {
             
            OnClick_openWeb();

            button_openWeb.GetComponentInChildren<Text>().color = Color.white;
        };
        // Only Windows players and the editor get the file-dialog upload; on other platforms the
        // upload button just switches from this panel to role settings.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            btnUpLoad.onClick.AddListener(SelectAndUpload);
            btnCancel.onClick.AddListener(() =>
            {
                // Confirming the cancel ends every running coroutine on this component, which
                // stops any progress polling or download in progress.
                messageBox_manager.getDoubleButton("取消上传", "确定要取消上传文件吗？", "确认", "继续上传",
                    () =>
                    {
                        messageBox_manager.Close();
                        this.StopAllCoroutines();
                        UpLoadingReset();
                        // Clearing caseId stops Update from starting a new polling coroutine for a
                        // reply that was already recorded.
                        caseId = "";
                        // Detaches UpProgress as the completion handler, so a reply arriving after
                        // cancel no longer reaches this panel.
                        HttpHelper.OnDownLoadCompleted = null;

                        BI.BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();
                        Facade.Instance.SendNotification("enable_left", true);
                    },
                    () => { messageBox_manager.Close(); });
            });
        }
        else
        {
            btnUpLoad.onClick.AddListener(() =>
            {
                Facade.Instance.SendNotification("show_create1", false);
                Facade.Instance.SendNotification("show_roleSetting", true);
            });
        }
    }
    /// <summary>
    /// Handoff fields: the upload callback writes them and Update reads and clears them, so no UI
    /// work or coroutine starts inside the callback itself.
    /// </summary>
    private string caseId;
    private string errorMsg;
    // Update is called once per frame
    void Update()
    {
        // While the panel is fully transparent nothing is processed, so a pending caseId or
        // errorMsg waits until the panel is visible again.
        if (gameObject.GetComponent<CanvasGroup>().alpha == 0) return;
        if (dragpsd.trigger)
        {
            dragpsd.trigger = false;
            Debug.Log(dragpsd.triggerfile);
        }
        if (!string.IsNullOrEmpty(caseId))
        {
            // Each non-empty caseId starts exactly one polling coroutine, because the field is
            // cleared right after.
            StartCoroutine(UpProgress(caseId));
            caseId = "";
        }

        if (!string.IsNullOrEmpty(errorMsg))
        {
            UpLoadingError(errorMsg, "上传失败：");
            errorMsg = "";
            // Logs a failed upload only for errors reported by the upload callback; failures
            // inside the coroutines log their own result.
            BIUpdatePsd(false);
        }
    }
    private void SelectAndUpload()             //用于开启文件选取对话框
    {
        BI.BILog.Instance().LogEvent_CLICK_PSD_UPLOAD_BUTTON();
        // The buttons are swapped before the dialog opens; if the dialog is dismissed,
        // UpLoadingReset swaps them back.
        btnUpLoad.gameObject.SetActive(false);
        btnCancel.gameObject.SetActive(true);
        OpenFileName file=new OpenFileName();
        file.structSize = Marshal.SizeOf(file);
        // Win32 filter format: description and pattern separated by null characters, with the list
        // ended by a double null.
        file.filter = "psd(*.psd)" + '\0' + "*.psd" + '\0' + '\0';
        // The dialog writes the chosen path into this preallocated buffer; maxFile tells it the
        // capacity of 256 characters.
        file.file = new string(new char[256]);
        file.maxFile = file.file.Length;
        file.fileTitle = new string(new char[64]);
        file.maxFileTitle = file.fileTitle.Length;
        file.initialDir = FilePath.AssetsPath.Replace('/','\\');//设置默认路径
        file.flags = 0x81808;
        
        if (LocalDialog.ShowDialog(file,DialogType.Open))
        {
            fileTitle = file.fileTitle;
            // Example: a 22-character title such as "character_model_v2.psd" becomes
            // "character_mod..." (first 13 characters plus three dots).
            if(fileTitle.Length>13)
            {
                fileTitle = fileTitle.Substring(0, 13) + "...";
            }
            textUpState.text = fileTitle + " 上传进度：0%";
            sliderProgress.value = 0;
            sliderProgress.gameObject.SetActive(true);
            sliderHandle.StartGif();
            // Registers the handler before sending, so the reply from SendPsdToServer reaches
            // UpProgress(SendPSD,string).
            HttpHelper.OnDownLoadCompleted = new Action<SendPSD,string>(UpProgress);
            HttpHelper.SendPsdToServer(file.file);
            Debug.Log(file.file);
            // Disables the left-side panel for the whole upload; every finishing path (error box,
            // cancel, LoadNewProgress) sends the matching enable.
            Facade.Instance.SendNotification("enable_left", false);
        }
        else
        {
           UpLoadingReset();
        }
    }


    /// <summary>
    /// Completion handler for the upload request: a null reply or succ &lt;= 0 is a failure, and
    /// the message comes from str or from the server's errorMsg, with a generic text if both are
    /// empty.
    /// </summary>
    private void UpProgress(SendPSD psd,string str)
    {
        if (psd == null || psd.data.succ <= 0)
        {
            if (psd == null) {
                Debug.Log("########### sendpsd fail");
                errorMsg = str;
            }
            else {
                Debug.Log("########### sendpsd fail");
                errorMsg = psd.data.errorMsg;
            }
            if (string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = "未知异常";
            }
            return;
        }
        Debug.Log("########### sendpsd success");
        // A successful reply that still carries no case id is also treated as an error, because
        // polling needs that id.
        caseId = psd.data.caseId;
        Debug.Log("caseId: "+caseId);
        if (String.IsNullOrEmpty(caseId))
        {
            errorMsg = "caseId为空";
        }
    }

    /// <summary>
    /// Polls progress like UpProgress(string), but starts all three downloads at once through
    /// HttpHelper.HttpDownload and then waits for each in turn by checking its state every frame:
    /// -1 means failure, 1 means done, anything else keeps waiting.
    /// </summary>
    IEnumerator ProgressDownLoad(string caseID)
    {
        CustomRole tempRole = new CustomRole("未命名", Guid.NewGuid().ToString());
        tempRole.id = Guid.NewGuid().ToString();
        tempRole.version = 1;
        GetProgress progress_result;
        do
        {
            progress_result = HttpHelper.getProgress(caseID);
            // getProgress is called directly inside the loop, so each frame makes one progress
            // request until the server reports finished or failure.
            if (progress_result.data.succ > 0)
            {
                if (progress_result.data.finished == 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", progress_result.data.percent);
                    // The slider only moves forward, so a lower percent in a later reply never
                    // makes the bar go back.
                    if (progress_result.data.percent > sliderProgress.value) {
                        sliderProgress.value = progress_result.data.percent;
                    }
                    yield return null;
                }
                else if (progress_result.data.finished > 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", 100);
                    sliderProgress.value = 100;
                    resUrl = progress_result;
                    yield return null;
                    Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
                    Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
                    Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);

                    yield return new WaitForSeconds(2f);
                    // The role's directory is created before the downloads begin, because they
                    // write straight into tempRole's file paths.
                    if (!Directory.Exists(tempRole.dir))
                    {
                        Directory.CreateDirectory(tempRole.dir);
                    }
                    HttpHelper.HttpDownload fbxDownload = new HttpHelper.HttpDownload();
                    fbxDownload.DownloadAsyn(resUrl.data.fbxUrl, tempRole.fbx);
                    HttpHelper.HttpDownload faceDownload = new HttpHelper.HttpDownload();
                    faceDownload.DownloadAsyn(resUrl.data.faceUrl, tempRole.facetex);
                    HttpHelper.HttpDownload bodyDownload = new HttpHelper.HttpDownload();
                    bodyDownload.DownloadAsyn(resUrl.data.bodyUrl, tempRole.bodytex);

                    // The three waits run in order, but since all downloads were already started,
                    // waiting on the model does not delay the textures.
                    while (true)
                    {
                        if (fbxDownload.state==-1)
                        {
                            UpLoadingError(fbxDownload.error, "下载模型失败：");
                            BIUpdatePsd(false);
                            yield break;
                        }
                        else if(fbxDownload.state==1)
                        {
                            break;     
                        }          
                        yield return null;
                    }

                    while (true)
                    {
                        if (faceDownload.state == -1)
                        {
                            UpLoadingError(faceDownload.error, "下载脸部贴图失败：");
                            BIUpdatePsd(false);
                            yield break;
                        }
                        else if (faceDownload.state == 1)
                        {
                            break;
                        }
                        yield return null;
                    }

                    while (true)
                    {
                        if (bodyDownload.state == -1)
                        {
                            UpLoadingError(bodyDownload.error, "下载身体贴图失败：");
                            BIUpdatePsd(false);
                            yield break;
                        }
                        else if (bodyDownload.state == 1)
                        {
                            break;
                        }
                        yield return null;
                    }

                    textUpState.text = "";
                    LoadNewProgress(tempRole);
                    yield break;
                }
            }
            else
            {
                Debug.Log("########### psd faild");
                BIUpdatePsd(false);
                // Response code 1 selects the network error prefix; any other code is reported as
                // a problem with the PSD.
                UpLoadingError(progress_result.data.errorMsg, progress_result.code == 1 ? "网络异常：" : "请检查PSD：");
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Registers the downloaded role locally, saves it to JSON, and then makes the other process
    /// reload the role data and activate the role at index 0, with driving switched off meanwhile.
    /// The result string that process leaves in MemoryMapper decides the path: empty or "succeed"
    /// counts as success, anything else rolls the role back.
    /// </summary>
    void LoadNewProgress(CustomRole newRole)
    {
        try{
            CustomRoleData.data.AddItem(newRole);
            // A default parameter set is attached only when one exists; the role is still saved
            // without it.
            ModelParam mp = ParamData.Json2Instance_default();
            if (mp != null)
            {
                newRole.curParam = mp.name;
                newRole.modelParams.Add(mp);
            }
            // The JSON must be written before the Json2Instance call, since that call makes the
            // other process reload from the saved data.
            CustomRoleData.Instance2Json();

            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "CustomRoleData",
                MethodName = "Json2Instance"
            });
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[]
                {
                    new FunParam(){BoolValue = "false"},
                }
            });

            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveCustom",
                parameters = new FunParam[]
                {
                    new FunParam(){IntValue = "0"},
                }
            });

            // The result is cleared after reading, so a later load cannot see this load's status.
            string res = MemoryMapper.ReadString();
            MemoryMapper.StringClear();

            if (!string.IsNullOrEmpty(res)&&res!="succeed")
            {
                // Rollback removes index 0, the same index that ActiveCustom was asked to
                // activate, then saves and reloads so both processes drop the role.
                CustomRoleData.data.RemoveItem(0);
                CustomRoleData.Instance2Json();
                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "CustomRoleData",
                    MethodName = "Json2Instance"
                });
                if (RoleManager.roleCurrent != null)
                {
                    CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                    {
                        Namespace = "AppMain",
                        className = "RoleManager",
                        MethodName = "SetRoleVisible",
                        parameters =
                            new FunParam[]
                            {
                            new FunParam()
                            {
                                BoolValue = "False"
                            }
                            }
                    });
                }
                // Driving is switched back on in the failure path as well, undoing the earlier
                // SetAllDrive false.
                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "",
                    className = "AIHandler",
                    MethodName = "SetAllDrive",
                    parameters = new FunParam[]
                    {
                    new FunParam(){BoolValue = "true"},
                    }
                });
                UpLoadingError(res, "模型加载失败");
                BIUpdatePsd(false);
                return;
            }
            // Marks the new role as both the created and the selected role before its icon is
            // generated and the panel switches to role settings.
            CustomRoleData.createId = newRole.id;
            CustomRoleData.selId = newRole.id;
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "genIcon",
                parameters =
                    new FunParam[]
                    {
                new FunParam()
                {
                    // genIcon takes the icon path, two zero vectors sent as JSON, a flag and a
                    // float, all passed as strings as FunParam requires.
                    StringValue = newRole.icon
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
           
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[]
                {
                    new FunParam(){BoolValue = "true"},
                }
            });
            Facade.Instance.SendNotification("show_create1", false);
            Facade.Instance.SendNotification("show_roleSetting", true);
            BIUpdatePsd(true);
            return;
        }
        catch (Exception ex)
        {
            UpLoadingError(ex.Message, "模型加载失败");
            BIUpdatePsd(false);
            return;

        }
        finally
        {
            // Runs on success, on failure and on any exception, so the upload controls always
            // return to idle and the left panel is re-enabled.
            UpLoadingReset();

            Facade.Instance.SendNotification("enable_left", true);
        }
    }   

    /// <summary>
    /// Polling coroutine started by Update: it requests progress every frame until finished, then
    /// downloads the model, face texture and body texture one after another with UnityWebRequest
    /// and passes the role to LoadNewProgress. Any failed request shows an error box, logs a failed
    /// upload and ends the coroutine.
    /// </summary>
    IEnumerator UpProgress(string caseID)
    {
        CustomRole newRole = new CustomRole("未命名", Guid.NewGuid().ToString());
        // The role's id is set to its own new GUID, separate from the GUID passed to the
        // constructor.
        newRole.id = Guid.NewGuid().ToString();
        newRole.version = 1;
        GetProgress progress_result;
        do
        {
            progress_result = HttpHelper.getProgress(caseID);
            if (progress_result.data.succ > 0)
            {
                if (progress_result.data.finished == 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", progress_result.data.percent);
                    if (progress_result.data.percent>sliderProgress.value)
                    {
                        sliderProgress.value = progress_result.data.percent;
                    }
                    yield return null;
                }
                else if (progress_result.data.finished > 0)
                {
                    textUpState.text = string.Format(fileTitle + " 上传进度：{0}%", 100);
                    sliderProgress.value = 100;
                    // On a finished reply, errorMsg holds suggestions rather than an error; they
                    // are shown in a success box while the downloads go on.
                    if (!string.IsNullOrEmpty(progress_result.data.errorMsg))
                    {
                        UpLoadSuccessMsg(progress_result.data.errorMsg);
                    }
                    resUrl = progress_result;
                    yield return null;
                    Debug.Log("########### getprogress fbxUrl: " + progress_result.data.fbxUrl);
                    Debug.Log("########### getprogress faceUrl: " + progress_result.data.faceUrl);
                    Debug.Log("########### getprogress bodyUrl: " + progress_result.data.bodyUrl);
                    // The two-second pause lets the 100% state stay visible before downloading
                    // starts.
                    yield return new WaitForSeconds(2f);
                    UnityWebRequest uwr = new UnityWebRequest(resUrl.data.fbxUrl, "GET");
                    // DownloadHandlerFile streams the response straight to the role's file path
                    // instead of keeping it in memory.
                    uwr.downloadHandler = new DownloadHandlerFile(newRole.fbx);
                    yield return uwr.SendWebRequest();
                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error, "下载模型失败：");
                        BIUpdatePsd(false);
                        yield break;
                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + newRole.fbx);
                    }
                    uwr = new UnityWebRequest(resUrl.data.faceUrl, "GET");
                    uwr.downloadHandler = new DownloadHandlerFile(newRole.facetex);
                    yield return uwr.SendWebRequest();
                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error, "下载脸部贴图失败：");
                        BIUpdatePsd(false);
                        yield break;
                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + newRole.facetex);
                    }
                    uwr = new UnityWebRequest(resUrl.data.bodyUrl, "GET");
                    uwr.downloadHandler = new DownloadHandlerFile(newRole.bodytex);
                    yield return uwr.SendWebRequest();
                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        Debug.LogError(uwr.error);
                        UpLoadingError(uwr.error, "下载身体贴图失败：");
                        BIUpdatePsd(false);
                        yield break;

                    }
                    else
                    {
                        Debug.Log("File successfully downloaded and saved to " + newRole.bodytex);
                    }
                    textUpState.text = "";
                    LoadNewProgress(newRole);
                    yield break;
                }
            }
            else
            {
                Debug.Log("########### psd faild");
                // A failed progress reply breaks out of the loop, so the failure is logged once by
                // the statement after it; the success and download-error paths leave through yield
                // break and never reach it.
                UpLoadingError(progress_result.data.errorMsg, progress_result.code == 1 ? "网络异常：" : "系统检测出下列问题，修改后重新上传试试吧！");
                break;
            }
        } while (true);
        BIUpdatePsd(false);
    }

    /// <summary>
    /// 上传模型时打点
    /// </summary>
    /// <param name="isSuccess"></param>
    private void BIUpdatePsd(bool isSuccess)
    {
        BI.BILog.Instance().LogEvent_PSD_UPLOAD(isSuccess);
    }
   
    /// <summary>
    /// Returns the controls to idle as UpLoadingReset does, logs that the upload button is shown
    /// again, and opens an error box. Both of its buttons close it, stop every coroutine on this
    /// component and re-enable the left panel.
    /// </summary>
    private void UpLoadingError(string errorMsg, string errorType)
    {
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderProgress.gameObject.SetActive(false);
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
        BI.BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();
        // Declared before the call so both callbacks capture the variable and see the box once
        // getUpload has returned it.
        GameObject msgBox = null;
        msgBox=messageBox_manager.getUpload("上传失败", "啊哦，遇到了些小问题呢", errorType, errorMsg,
            () =>
            {
                HideMsgMask(msgBox);
                this.StopAllCoroutines();
                Facade.Instance.SendNotification("enable_left", true);
            },
            () =>
            {
                HideMsgMask(msgBox);
                this.StopAllCoroutines();
                Facade.Instance.SendNotification("enable_left", true);
            });

        msgBoxs.Add(msgBox);
    }
    /// <summary>
    /// Both buttons only close the box and re-enable the left panel; unlike the error box they stop
    /// no coroutines, so the downloads keep running.
    /// </summary>
    private void UpLoadSuccessMsg(string errorMsg)
    {
        GameObject msgBox = null;
        msgBox = messageBox_manager.getUpload("上传成功", "恭喜，上传成功！", "参考下列系统智能小建议，也许对提升效果有帮助哦！", errorMsg,
            () =>
            {
                HideMsgMask(msgBox);
                Facade.Instance.SendNotification("enable_left", true);
            },
            () =>
            {
                HideMsgMask(msgBox);
                Facade.Instance.SendNotification("enable_left", true);
            });
        msgBoxs.Add(msgBox);
    }
    private void HideMsgMask(GameObject msgBox)
    {
        msgBoxs.Remove(msgBox);
        Destroy(msgBox);
        // With an error box and a suggestion box open together, the mask stays until the last one
        // is closed.
        if (msgBoxs.Count == 0)
        {
            Facade.Instance.SendNotification("mask_window", false);
        }
    }
    /// <summary>
    /// Puts the upload controls back to idle without logging and without touching open message
    /// boxes; cancel, a dismissed file dialog and LoadNewProgress's finally block all use it.
    /// </summary>
    public void UpLoadingReset()
    {
        textUpState.text = "";
        sliderProgress.value = 0;
        sliderProgress.gameObject.SetActive(false);
        sliderHandle.EndGif();
        btnUpLoad.gameObject.SetActive(true);
        btnCancel.gameObject.SetActive(false);
    }
}
