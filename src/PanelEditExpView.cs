/*
 * Provides the editor for custom expressions, with one slider per blend-shape channel read from
 * Others/Animoji.txt. Each time the panel is enabled, Init switches the other process into edit
 * mode, resets the face, and loads either a new expression or a clone of createsExps[editingIndex]
 * into the sliders. Slider moves are sent live as SetFaceExpression calls unless isSetValue is
 * set, which marks values being set from code. Save, Save As, Exit and Reset write to
 * ExpressionData or restore state, then notify the mediators so the panel closes.
 */
using System;
using System.Collections.Generic;
using AppMain;
using CdMsg;
using Newtonsoft.Json;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PanelEditExpView : MonoBehaviour
{
    public Button btnExit;
    public Button btnReSet;

    public Button btnSave;
    public Button btnSaveAs;
    public InputField inputName;
    public InputField inputTime;
    public Button btnSnapShot;

    /// <summary>
    /// Toggles that filter sliders by category; their GameObject names are used as match keys by
    /// SetSlidersEnabled.
    /// </summary>
    public Toggle[] tgs;
    public Transform slidersPanel;
    public RectTransform contentRect;
    [HideInInspector]
    public bool completed = true;

    private List<SliderInputField> sliderInputs = new List<SliderInputField>();
    private List<SliderInputField> roleSliderInputs = new List<SliderInputField>();

    /// <summary>
    /// The expression being edited; Save writes the current slider values into its first expbs
    /// entry.
    /// </summary>
    private Expression curExp;
    /// <summary>
    /// While true, slider changes come from code and are not sent to the other process.
    /// </summary>
    private bool isSetValue;

    private void OnEnable()
    {
        Init();
    }

    private void Start()
    {
        btnExit.onClick.AddListener(OnExitClick);
        btnSave.onClick.AddListener(OnSaveClick);
        btnSaveAs.onClick.AddListener(OnSaveAsClick);
        btnReSet.onClick.AddListener(OnReSetClick);
        btnSnapShot.onClick.AddListener(OnSnapShotClick);

        //各类参数tagle切换逻辑
        int index = 0;
        foreach (Toggle tg in tgs)
        {
            // Each handler keeps its own copy of the toggle's position in tgs.
            int curIndex = index++;
            tg.onValueChanged.AddListener((value) =>
            {
                SetSlidersEnabled(curIndex, value);
            });
        }
    }

    /// <summary>
    /// 切换指定类型参数的显示
    /// </summary>
    private void SetSlidersEnabled(int index, bool isOn)
    {
        if (isOn)
        {
            // Only switching a toggle on changes anything; "all" shows every slider.
            if (tgs[index].name == "all")
            {
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    sliderInputs[i].gameObject.SetActive(true);
                }
            }
            else if (tgs[index].name == "else")
            {
                //除眼睛嘴巴眉毛之外
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    string name = sliderInputs[i].name.ToLower();
                    // "else" shows only sliders whose lowercased names contain none of "eye",
                    // "brow" or "mouth".
                    sliderInputs[i].gameObject.SetActive(!name.Contains("eye") && !name.Contains("brow") && !name.Contains("mouth"));
                }
            }
            else
            {
                for (int i = 0; i < sliderInputs.Count; i++)
                {
                    string name = sliderInputs[i].name.ToLower();
                    // Any other toggle shows sliders whose lowercased name contains the toggle's
                    // name as it stands, so a toggle named "mouth" shows a slider named
                    // "MouthOpen".
                    sliderInputs[i].gameObject.SetActive(name.Contains(tgs[index].name));
                }
            }
        }
    }

    private void Update()
    {
        // Content height is recomputed every frame, so it follows any slider that is shown or
        // hidden.
        SetContentSize();
    }

    /// <summary>
    /// 设置内容物高度
    /// </summary>
    private void SetContentSize()
    {
        // The height is set to zero first and then to the sum of all child heights; children of
        // 40, 60 and 100 give a height of 200.
        contentRect.sizeDelta = new Vector2(contentRect.rect.width, 0);
        float h = 0;
        for (int i = 0; i < contentRect.childCount; i++)
        {
            h += contentRect.GetChild(i).GetComponent<RectTransform>().rect.height;
        }
        contentRect.sizeDelta = new Vector2(contentRect.rect.width, h);
    }

    /// <summary>
    /// 进入编辑面板时初始化
    /// </summary>
    private void Init()
    {
        // The order matters: edit mode for the role is switched on, AI drive is turned off, and
        // then expression 0 is reset before any values are loaded.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveEditRole"
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam() { BoolValue = "false" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "ReSetFaceExpression",
            parameters = new FunParam[] { new FunParam() { IntValue = "0" } }
        });
        // Marks the edit as open, so a close request now asks for confirmation.
        completed = false;
        if (sliderInputs == null || sliderInputs.Count == 0)
        {
            // The sliders are built only once, on the first enable, and then reused.
            InitExpPanels();
        }
        // An editingIndex of -1 means a new expression; Save As is hidden because there is no
        // original to copy from.
        if (ExpressionData.editingIndex == -1)
        {
            curExp = new Expression()
            {
                name = "未命名",
                type = ExpressionType.Create.ToString()
            };
            // A new expression gets one ExpBss entry sized to the slider count.
            curExp.expbs.Add(new ExpBss(sliderInputs.Count));
            btnSaveAs.gameObject.SetActive(false);

        }
        else
        {
            // An existing expression is edited as a clone, and the stored list is changed only in
            // Save.
            curExp = ExpressionData.data.createsExps[ExpressionData.editingIndex].Clone();
            btnSaveAs.gameObject.SetActive(true);
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ExpressionManager",
                MethodName = "playCreateExp",
                parameters = new FunParam[] { new FunParam() { IntValue = ExpressionData.editingIndex.ToString() } }
            });
        }
        inputName.text = curExp.name;
        inputTime.text = curExp.transTime.ToString();
        //设置value初始值
        if (sliderInputs != null && sliderInputs.Count > 0)
        {
            // Values are pushed under the guard, so loading does not send one SetFaceExpression
            // call per slider.
            isSetValue = true;
            for (int i = 0; i < sliderInputs.Count; i++)
            {
                // Channels that are missing or null load as 0, so a stored list shorter than the
                // slider list still fills every slider.
                if (curExp.expbs[0].bss.Count > i && curExp.expbs[0].bss[i] != null)
                {
                    sliderInputs[i].SetValue(curExp.expbs[0].bss[i].value);
                }
                else
                {
                    sliderInputs[i].SetValue(0);
                }
            }
            isSetValue = false;
        }
    }

    /// <summary>
    /// 按类别加载自定义表情参数面板
    /// </summary>
    private void InitExpPanels()
    {
        // Each line of the file is one channel; fields [1] and [2] are read, so every line needs
        // at least three space-separated fields.
        string[][] bss = InitExpArray();
        if (bss.Length > 0)
        {
            for (int i = 0; i < bss.Length; i++)
            {
                GameObject sliderObj = UILoadManager.get("SliderInputField");
                sliderObj.transform.SetParent(slidersPanel, false);
                // The object name becomes the channel key; SetSlidersEnabled filters on it and
                // Save stores it in ExpressionBs.
                sliderObj.name = bss[i][1];
                SliderInputField sliderInput = sliderObj.GetComponent<SliderInputField>();
                sliderInput.title.text = bss[i][2];
                sliderInput.slider.onValueChanged.AddListener((float value) =>
                {
                    if (!isSetValue)
                    {
                        // The channel index sent is the slider's sibling index, which equals its
                        // position in sliderInputs only if nothing else sits under slidersPanel
                        // before it.
                        OnValueChanged(sliderObj.transform.GetSiblingIndex(), sliderInput.GetValue());
                    }
                });
                sliderInput.min = 0;
                // Every slider covers the range 0 to 1.
                sliderInput.max = 1;
                sliderInputs.Add(sliderInput);
            }
        }
    }
    /// <summary>
    /// 加载自定义表情参数数据格式
    /// </summary>
    /// <returns>The exp array.</returns>
    private string[][] InitExpArray()
    {
        string[] lines = TxtUtility.ReadTxtLine(FilePath.AssetsPath + "Others/Animoji.txt");
        string[][] bss = new string[lines.Length][];
        for (int index = 0; index < lines.Length; index++)
        {
            // Splits on single spaces, so two spaces in a row produce an empty field and shift the
            // later fields.
            string[] vals = lines[index].Split(' ');
            bss[index] = vals;
        }
        return bss;
    }

    //实时响应参数更改
    private void OnValueChanged(int index, float value)
    {
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetFaceExpression",
            parameters = new FunParam[] {
                new FunParam(){
                    // The first parameter is always 0, the same target used by ReSetFaceExpression
                    // in Init.
                    IntValue = "0"
                },
                new FunParam(){
                    IntValue = index.ToString()
                },
                new FunParam(){
                    FloatValue = value.ToString()
                }
            }
        });
    }

    /// <summary>
    /// 退出点击
    /// </summary>
    public void OnExitClick()
    {
        // Both branches lead to CreateCancel when confirmed; only the dialog text differs between
        // a new expression and an existing one.
        if (ExpressionData.editingIndex == -1)
        {
            messageBox_manager.getDoubleButton("取消创建", "确定要取消创建表情吗？",
                "确定", "继续创建", () =>
                {
                    CreateCancel();
                    messageBox_manager.Close();
                }, messageBox_manager.Close);
        }
        else
        {
            messageBox_manager.getDoubleButton("取消编辑", "表情未保存，确定返回？",
                "确定", "取消", () =>
                {
                    CreateCancel();
                    messageBox_manager.Close();
                }, messageBox_manager.Close);
        }
    }

    /// <summary>
    /// Restores the state from before the edit: AI drive is turned back on, the edit role is
    /// cleared, and the flags are reset before the panels are switched.
    /// </summary>
    private void CreateCancel()
    {
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam { BoolValue = "true" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });
        // This must be set before "show_editexp" false is sent, or the mediator would open the
        // exit dialog again instead of hiding the panel.
        completed = true;
        ExpressionData.editingIndex = -1;
        (Facade.Instance).SendNotification("set_left", 5);
        (Facade.Instance).SendNotification("show_expression", true);
        (Facade.Instance).SendNotification("show_createexp", true);
        (Facade.Instance).SendNotification("show_editexp", false);
    }

    /// <summary>
    /// A new expression is saved at once; editing an existing one asks before replacing it.
    /// </summary>
    private void OnSaveClick()
    {
        if (ExpressionData.editingIndex == -1)
        {
            Save();
        }
        else
        {
            messageBox_manager.getDoubleButton("保存确认", ExpressionData.editingIndex == -1 ? "确认保存表情？" : "确定保存新表情，替换掉原表情？",
            "保存", "取消", () =>
            {
                messageBox_manager.Close();
                Save();
            }, () => { messageBox_manager.Close(); });
        }


    }

    private void Save()
    {
        completed = true;
        curExp.name = inputName.text;

        float timeValue = 0;
        // A time that does not parse is stored as 0, so "abc" gives 0 and "0.5" gives 0.5.
        curExp.transTime = float.TryParse(inputTime.text, out timeValue) ? timeValue : 0;
        for (int i = 0; i < sliderInputs.Count; i++)
        {
            // A stored channel list shorter than the sliders, as Init allows, is filled up.
            if (curExp.expbs[0].bss.Count > i)
                curExp.expbs[0].bss[i] = new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue());
            else
                curExp.expbs[0].bss.Add(new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue()));
        }
        //创建表情：保存
        if (ExpressionData.editingIndex == -1)
        {
            // New expressions go in at position 1, leaving entry 0 first; this needs at least one
            // entry to exist already.
            ExpressionData.data.createsExps.Insert(1, curExp);

        }
        else
        {//编辑表情：保存替换
            ExpressionData.data.createsExps[ExpressionData.editingIndex] = curExp;
            // Resetting the index makes the next Init start a new expression.
            ExpressionData.editingIndex = -1;
        }

        //保存Json
        ExpressionData.Instance2Json();

        // The JSON is written before the other process is told to reload it.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance"
        });

        //生成表情资源文件目录
        if (!System.IO.Directory.Exists(curExp.resDir))
        {
            // The resource folder is created before the icon request, which is given curExp.icon
            // as its path.
            System.IO.Directory.CreateDirectory(curExp.resDir);
        }
        //生成图标
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new FunParam[] {
                new FunParam() {
                    StringValue = curExp.icon
                },
                new FunParam() {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0, 1.75f, 1))
                },
                new FunParam() {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0, -180f, 0))
                },
                new FunParam() {
                    BoolValue = "true"
                },
                new FunParam() {
                    FloatValue = "0.14"
                }
            }
        });
        // After saving, AI drive is turned back on and the edit role is cleared, as in
        // CreateCancel.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam() { BoolValue = "true" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });
        (Facade.Instance).SendNotification("show_createexp", true);
        (Facade.Instance).SendNotification("show_editexp", false);
    }

    private void OnSaveAsClick()
    {
        completed = true;
        // Works on a clone, so the edited entry at editingIndex stays as it was stored.
        Expression expE = curExp.Clone();
        expE.name = inputName.text;

        float timeValue = 0;
        expE.transTime = float.TryParse(inputTime.text, out timeValue) ? timeValue : 0;
        for (int i = 0; i < sliderInputs.Count; i++)
        {
            if (expE.expbs[0].bss.Count > i)
                expE.expbs[0].bss[i] = new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue());
            else
                expE.expbs[0].bss.Add(new ExpressionBs(sliderInputs[i].name, sliderInputs[i].GetValue()));
        }
        ExpressionData.editingIndex = -1;
        // The copy's id gets "(1)" appended, so an id of "smile" becomes "smile(1)".
        expE.id += "(1)";
        // The copy is inserted at position 1 like a new expression, and the original keeps its
        // place.
        ExpressionData.data.createsExps.Insert(1, expE);

        //保存Json
        ExpressionData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance"
        });
        //生成表情资源文件目录
        if (!System.IO.Directory.Exists(expE.resDir))
        {
            System.IO.Directory.CreateDirectory(expE.resDir);
        }
        //生成图标
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new FunParam[] {
                new FunParam() {
                    StringValue = expE.icon
                },
                new FunParam() {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0, 1.75f, 1))
                },
                new FunParam() {
                    Vector3Value = JsonUtility.ToJson(new Vector3(0, -180f, 0))
                },
                new FunParam() {
                    BoolValue = "true"
                },
                new FunParam() {
                    FloatValue = "0.14"
                }
            }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam() { BoolValue = "true" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "Clear"
        });
        (Facade.Instance).SendNotification("show_createexp", true);
        (Facade.Instance).SendNotification("show_editexp", false);
    }

    //重置
    public void OnReSetClick()
    {
        // On confirm, every channel is set to zero; on cancel, the dialog just closes.
        messageBox_manager.getDoubleButton("确认重制", "重制后将覆盖现有参数",
            "确定", "取消", OnClick_RestoreDefault_Yes, messageBox_manager.Close);
    }

    public void OnClick_RestoreDefault_Yes()
    {
        messageBox_manager.Close();
        isSetValue = true;
        // Stored values and sliders are both zeroed under the guard, and then a single
        // ReSetFaceExpression call resets the face in one step.
        for (int i = 0; i < curExp.expbs[0].bss.Count; i++)
        {
            curExp.expbs[0].bss[i].value = 0;
        }
        foreach (SliderInputField sliderInput in sliderInputs)
        {
            sliderInput.SetValue(0);
        }
        isSetValue = false;
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "ReSetFaceExpression",
            parameters = new FunParam[] { new FunParam { IntValue = "0" } }
        });
    }

    /// <summary>
    /// 快照点击
    /// </summary>
    public void OnSnapShotClick()
    {
         // The other process is asked to take a frame first; its result is then read from shared
         // memory, so this order is required.
         ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "GetExpPreFrameAndPlay"

        });
         AIHandler.KsFaceInfo faceInfo = JsonConvert.DeserializeObject<AIHandler.KsFaceInfo>(MemoryMapper.ReadString());
                // The shared string is cleared after it is read.
                MemoryMapper.StringClear();
        isSetValue = true;
        for(int i = 0; i < sliderInputs.Count; i++)
        {
            // Each value is rounded to five decimals, so 0.1234567 becomes 0.12346; expressions
            // must have at least as many entries as there are sliders.
            float value = (float) Math.Round(faceInfo.expressions[i], 5);
            sliderInputs[i].SetValue(value);
        }
        isSetValue = false;
       
    }
}
