/*
 * Drives the screenshot and recording panel. Start wires the controls, loads both output paths
 * from SettingData and hooks the scene's ScreenRecordHelper. Each frame it shows the elapsed
 * recording time and pulls a preview image from shared memory. Enabling or disabling the panel
 * switches the preview camera through a process call. Turning recording on starts it remotely and
 * starts a countdown; turning it off ends it and locks the toggle until EnableRecord runs.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanelScreenShotView : MonoBehaviour
{
    public Dropdown windowIndex;
    public RawImage imgPreview;
    public Button btnShot;
    public Toggle tgRecord;
    public GameObject recordToast;
    public GameObject afterRecordToast;
    public Text textSign;
    public InputField inputShotPath;
    public Button btnOpenShotPath;
    public Button btnEditShotPath;
    public InputField inputRecordPath;
    public Button btnOpenRecordPath;
    public Button btnEditRecordPath;

    private bool isRecording;
    /// <summary>
    /// Recording limit in seconds: 10800 / 3600 = 3 hours, the length named in the continue prompt.
    /// </summary>
    private float dur = 10800;

    private ScreenRecordHelper helper;
    private RecordImage image;

    private void Start()
    {
        windowIndex.onValueChanged.AddListener(OnWindowIndexChanged);
        btnShot.onClick.AddListener(OnBtnShot);
        tgRecord.onValueChanged.AddListener(OnTgRecord);
        btnOpenShotPath.onClick.AddListener(OnBtnOpenShotPath);
        btnEditShotPath.onClick.AddListener(OnBtnEditShotPath);
        btnOpenRecordPath.onClick.AddListener(OnBtnOpenRecordPath);
        btnEditRecordPath.onClick.AddListener(OnBtnEditRecordPath);

        inputShotPath.text = AppMain.SettingData.ScreenShotPath;
        inputRecordPath.text = AppMain.SettingData.RecordPath;

        if (helper == null)
        {
            // A ScreenRecordHelper must exist in the scene, because its OnCountEnd is assigned
            // right after.
            helper = FindObjectOfType<ScreenRecordHelper>();
        }
        helper.OnCountEnd = RecordCountEnd;
    }

    private void Update()
    {
        if (isRecording)
        {
            textSign.text = $"正在录制…  {GetTime(helper.GetCountTime())}";
        }
        UpdatePreviewPanel();
    }

    void OnEnable()
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ScreenShotManager",
            MethodName = "PreviewCamState",
            parameters = new[]
            {
                new FunParam()
                {
                    BoolValue = "true",
                },
            }
        });
    }

    void OnDisable()
    {
        // Checks that the sender object still exists, since OnDisable can also run while objects
        // are being torn down.
        if (CdMsg.ProcessSender.Instance)
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ScreenShotManager",
                MethodName = "PreviewCamState",
                parameters = new[]
                {
                    new FunParam()
                    {
                        BoolValue = "false",
                    },
                }
            });
        }
    }

    void RecordCountEnd()
    {
        if (isRecording)
        {
            // Ends the timed-out recording first; choosing continue sets isOn to true, which fires
            // OnTgRecord(true) through the listener and starts a new recording.
            OnTgRecord(false);
            messageBox_manager.getDoubleButton("继续录制", "已成功录制3小时视频，是否继续录制新的视频？", "继续录制", "不用了",
                () =>{ messageBox_manager.Close(); tgRecord.isOn = true; }, () => { messageBox_manager.Close();OnBtnOpenRecordPath(); });
            // Unchecks the toggle without re-entering OnTgRecord, which has already stopped the
            // recording.
            tgRecord.SetIsOnWithoutNotify(false);
        }
    }
    
    private void OnWindowIndexChanged(int index)
    {

    }

    public void OnBtnShot()
    {
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ScreenShotManager",
            MethodName = "ScreenShot",
            parameters = new[]
            {
                new FunParam()
                {
                    StringValue = inputShotPath.text,
                },
            }
        });
        messageBox_manager.getOneButton("截图成功！", "确定", () => { messageBox_manager.Close();});
    }

    public void OnTgRecord(bool value)
    {
        // Set first so that Update stops or starts showing the timer at once.
        isRecording = value;

        
        if ( value)
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ScreenShotManager",
                MethodName = "ScreenRecordStart",
                parameters = new[]
                {
                    new FunParam()
                    {
                        StringValue = inputRecordPath.text,
                    },
                }
            });
            helper.StartCountTime(dur);
        }
        else
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ScreenShotManager",
                MethodName = "ScreenRecordEnd",
            });
            

            afterRecordToast.SetActive(true);
            // The toggle stays locked until the "enable_record" notification reaches EnableRecord.
            tgRecord.interactable = false;
        }
        
        recordToast.SetActive(value);
    }
    
    public void EnableRecord()
    {
        // The success box is shown only when no other message box is open.
        if (messageBox_manager.cur == null )
        {
            messageBox_manager.getOneButton("视频录制成功！", "确定", () => { messageBox_manager.Close();});
        }
        
        afterRecordToast.SetActive(false);
        tgRecord.interactable = true;
    }

    /// <summary>
    /// 把float转成时间格式
    /// </summary>
    /// <param name="time">秒为单位</param>
    /// <returns>返回的时间格式 : 00:00:00 </returns>
    private String GetTime(float time)
    {
        float hour = Mathf.FloorToInt(time / 3600);
        float minute = Mathf.FloorToInt(time / 60 - hour * 60);
        // Example: 3725 seconds gives hour 1, minute floor(62.08 - 60) = 2 and second 3725 - 120 -
        // 3600 = 5, so "01:02:05".
        float second = Mathf.FloorToInt(time - minute * 60 - hour * 3600);

        return hour.ToString("00") + ":" + minute.ToString("00") + ":" + second.ToString("00");
    }

    public void OnBtnOpenShotPath()
    {
        try
        {
            // The folder is created if it is missing, so that opening it as a file URL works; any
            // failure is logged.
            if (!Directory.Exists(inputShotPath.text))
            {
                Directory.CreateDirectory(inputShotPath.text);
            }
            Application.OpenURL("file:///" + inputShotPath.text);
        }
        catch (Exception e)
        {
            Debug.LogError("打开文件夹错误：" + e.ToString());
            return;
        }
    }

    public void OnBtnEditShotPath()
    {
        if (!Directory.Exists(inputShotPath.text))
        {
            Directory.CreateDirectory(inputShotPath.text);
        }
        // The folder picker starts at the current path; an empty result keeps the old path, while
        // a new one is also stored in SettingData.
        string temp_str = LocalDialog.SelectFolder1("", inputShotPath.text);
        if (!string.IsNullOrEmpty(temp_str))
        {
            inputShotPath.text = temp_str;
            AppMain.SettingData.ScreenShotPath = temp_str;
        }

        Debug.Log(temp_str);
    }
    
    public void OnBtnOpenRecordPath()
    {
       
        try
        {
            if (!Directory.Exists(inputRecordPath.text))
            {
                Directory.CreateDirectory(inputRecordPath.text);
            }
            Application.OpenURL("file:///" + inputRecordPath.text);
        }
        catch (Exception e)
        {
            Debug.LogError("打开文件夹错误：" + e.ToString());
            return;
        }
    }

    public void OnBtnEditRecordPath()
    {
        // The path can't change during recording; the "好的" button stops the recording and unchecks
        // the toggle without firing it again.
        if (isRecording)
        {
            messageBox_manager.getDoubleButton("提示", "正在录屏，需要先终止录屏哦", "好的", "取消",
                () =>{ messageBox_manager.Close(); OnTgRecord(false); tgRecord.SetIsOnWithoutNotify(false);}, () => { messageBox_manager.Close();});
            return;
        }

        EditRecordPath();
    }

    void EditRecordPath()
    {
        if (!Directory.Exists(inputRecordPath.text))
        {
            Directory.CreateDirectory(inputRecordPath.text);
        }
        string temp_str = LocalDialog.SelectFolder1("", inputRecordPath.text);
        if (!string.IsNullOrEmpty(temp_str))
        {
            inputRecordPath.text = temp_str;
            AppMain.SettingData.RecordPath = temp_str;
        }

        Debug.Log(temp_str);
    }
    
    private void UpdatePreviewPanel()
    {
        Texture2D texture = null;
        try
        {

            // Runs every frame: it reads RecordImage slot 1 from MemoryMapper and builds an RGBA32
            // texture from its raw bytes, which must match width and height.
            image = MemoryMapper.Read<RecordImage>(1);
            texture = new Texture2D(image.width, image.height, TextureFormat.RGBA32, false); // 注意此处的参数
            texture.LoadRawTextureData(image.bytes);
            texture.Apply();
            
            if (imgPreview.texture != null)
            {
                // The previous frame's texture is destroyed so that replacing it each frame does
                // not pile up textures.
                Destroy(imgPreview.texture);
                imgPreview.texture = null;
            }
            imgPreview.texture = texture;
        }
        catch (Exception e)
        {
            // On failure only the new texture is destroyed, so the last good preview stays on
            // screen.
            Destroy(texture);
            UnityEngine.Debug.LogError(e.ToString());
        }
    }
}
