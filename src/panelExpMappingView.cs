/*
 * Edits how a fixed list of expressions, plus each role's extra expressions, map onto the blend
 * shapes of the VRM or Live2D role whose editingIndex is not -1, with VRM checked first. Enabling
 * the panel clones that role's runtime config and shows one row per expression. Each row has a
 * dropdown where option 0 is Null and option k+1 is bsInfo[k]. Dropdown changes write the value
 * minus one into the clone, so -1 means unmapped. Save writes the clone back to the role,
 * serializes it and sends reload and activate calls, while exit discards the clone.
 */
using AppMain;
using CdMsg;
using PureMVC.Patterns;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelExpMappingView : MonoBehaviour
{
    //界面控件
    public Button btnExit;
    public Button btnClear;
    public Button btnSave;
    public Button btnAutoMap;
    /// <summary>
    /// Parent of the rows. The mappers list holds them in display order: normal rows first, then
    /// one row per expExpandList entry. Row i is tied to mapList[i] when i is below mapList.Count,
    /// and to expExpandList[i - mapList.Count] otherwise.
    /// </summary>
    public Transform mapperPanel;

    //表情名列表
    private List<ExpMapperObj> mappers = new List<ExpMapperObj>();
    /// <summary>
    /// Display names read from the text file. It stays null until the first Init builds the normal
    /// rows, which are then kept for later openings.
    /// </summary>
    private string[] expArray;

    //外部配置
    private RuntimeConfig configInfo;
    /// <summary>
    /// The model file of the edited role, either the VRM path or the Live2D json, passed to
    /// auto-mapping.
    /// </summary>
    private string modelPath;

    /// <summary> 匹配是否完成 </summary>
    [HideInInspector]
    public bool completed = true;

    private void OnEnable()
    {
        Init();
    }

    private void Start()
    {
        // The exit button passes false, which gives the plain confirm-to-discard dialog.
        btnExit.onClick.AddListener(() => OnBtnExitClick(false));
        btnClear.onClick.AddListener(OnBtnClearClick);
        btnSave.onClick.AddListener(OnBtnSaveClick);
        btnAutoMap.onClick.AddListener(OnBtnAutoMapClick);
    }

    /// <summary>
    /// 匹配退出
    /// </summary>
    public void OnBtnExitClick(bool isSwitch)
    {
        // With isSwitch true, the dialog offers only continue editing or save-and-exit. With
        // false, it offers to discard the changes through MappingExit.
        if (isSwitch)
        {
            messageBox_manager.getDoubleButton("取消匹配", "需要先结束本次编辑才能使用其他功能哦！", "继续编辑", "保存并退出", () =>
            {
                messageBox_manager.Close();
            }, () =>
            {
                messageBox_manager.Close();
                OnBtnSaveClick();
            });
        }
        else
        {
            messageBox_manager.getDoubleButton("取消匹配", "确定要退出表情匹配吗？", "确定", "继续匹配", () =>
            {
                messageBox_manager.Close();
                MappingExit();
            }, messageBox_manager.Close);
        }
        
    }
    private void MappingExit()
    {
        // Leaves without saving: the cloned config is dropped, so all edits since Init are lost.
        completed = true;
        // Both exit paths send SetAllDrive true and ExitExpMapping before they touch the role
        // data.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam { BoolValue = "true" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleExpManager",
            MethodName = "ExitExpMapping"
        });
        //临时数据清理
        configInfo = null;
        modelPath = null;

        // Clears the editing index, sends the notifications for the VRM or Live2D role panel, and
        // hides this one.
        if (VRMRoleData.editingIndex != -1)
        {
            VRMRoleData.editingIndex = -1;
            Facade.Instance.SendNotification("show_role", true);
            Facade.Instance.SendNotification("show_VRMrole", true);
            Facade.Instance.SendNotification("set_left", 1);
            Facade.Instance.SendNotification("set_role", 3);
            Facade.Instance.SendNotification("show_ExpMapping", false);
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DRoleData.editingIndex = -1;
            Facade.Instance.SendNotification("show_role", true);
            Facade.Instance.SendNotification("show_live2Drole", true);
            Facade.Instance.SendNotification("set_left", 1);
            Facade.Instance.SendNotification("set_role", 2);
            Facade.Instance.SendNotification("show_ExpMapping", false);
        }
    }
    /// <summary>
    /// 匹配列表清空
    /// </summary>
    private void OnBtnClearClick()
    {
        messageBox_manager.getDoubleButton("清空确认", "是否清空已匹配内容？", "清空", "取消", () =>
        {
            messageBox_manager.Close();
            ClearMapping();
        }, messageBox_manager.Close);

    }
    private void ClearMapping()
    {
        // Sets each dropdown to Null and each config entry to -1 directly, so the clone is cleared
        // even when no change event fires.
        for (int i = 0; i < mappers.Count; i++)
        {
            mappers[i].dpShape.value = 0;
            if (i < configInfo.mapList.Count)
            {
                configInfo.mapList[i] = -1;
            }
            else
            {
                int index = i - configInfo.mapList.Count;
                configInfo.expExpandList[index].map = -1;
            }
        }
    }
    /// <summary>
    /// 匹配保存
    /// </summary>
    private void OnBtnSaveClick()
    {
        completed = true;
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetAllDrive",
            parameters = new FunParam[] { new FunParam { BoolValue = "true" } }
        });
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleExpManager",
            MethodName = "ExitExpMapping"
        });

        // Saves only if a clone exists. The clone replaces the role's runtimeConfigInfo, and the
        // index is passed to ActiveVRM before it is reset to -1, so this order must stay.
        if (VRMRoleData.editingIndex != -1 && configInfo != null)
        {
            VRMRoleData.data.roles[VRMRoleData.editingIndex].runtimeConfigInfo = configInfo;
            VRMRoleData.Instance2Json();

            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "VRMRoleData",
                MethodName = "Json2Instance"
            });

            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveVRM",
                parameters = new FunParam[] { new FunParam { IntValue = VRMRoleData.editingIndex.ToString() } }
            });
            
            VRMRoleData.editingIndex = -1;
        }
        else if (Live2DRoleData.editingIndex != -1  && configInfo != null)
        {
            // The same save path for Live2D roles, activated through ActiveLive2D.
            Live2DRoleData.data.roles[Live2DRoleData.editingIndex].runtimeConfigInfo = configInfo;
            Live2DRoleData.Instance2Json();

            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "Live2DRoleData",
                MethodName = "Json2Instance"
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveLive2D",
                parameters = new FunParam[] { new FunParam { IntValue = Live2DRoleData.editingIndex.ToString() } }
            });
            Live2DRoleData.editingIndex = -1;
        }
        //临时数据清理
        configInfo = null;
        modelPath = null;
        // The panel is hidden whether or not anything was saved.
        Facade.Instance.SendNotification("show_ExpMapping", false);
    }
    /// <summary>
    /// 自动匹配
    /// </summary>
    private void OnBtnAutoMapClick()
    {
        // Needs the config and model path that only a successful Init sets.
        if (configInfo == null || string.IsNullOrEmpty(modelPath))
            return;
        if (VRMRoleData.editingIndex != -1)
        {
            // The utility receives the clone and the model path, and the dropdowns are then
            // refreshed from the clone's values.
            VRMBSMapperUtility.AutoMapperAnimoji(configInfo, modelPath);
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DBSMapperUtility.AutoMapperAnimoji(configInfo, modelPath);
        }

        //匹配UI同步
        for (int i = 0; i < mappers.Count; i++)
        {
            ExpMapperObj cell = mappers[i];
            //2-> bs的值应该+1
            if (i < configInfo.mapList.Count)
            {
                // For example, mapList[i] = 4 shows option 5, which is bsInfo[4], and -1 shows
                // Null.
                cell.dpShape.value = configInfo.mapList[i] + 1;
            }
            else
            {
                int index = i - configInfo.mapList.Count;
                cell.dpShape.value = configInfo.expExpandList[index].map + 1;
            }
        }
    }
    private void Init()
    {
        // The panel is marked incomplete before the checks, so completed stays false even when
        // Init returns early.
        completed = false;
        // 首先获取BS配置和模型路径数据
        List<BsQudongElement> bsList;

        //判断类型 获取对应角色配置信息
        if (VRMRoleData.editingIndex != -1)
        {
            VRMRole role = VRMRoleData.data.roles[VRMRoleData.editingIndex];
            // A role without runtimeConfigInfo or bsInfo ends Init here, before any rows are built
            // or refreshed.
            if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null)
            {
                return;
            }
            // Edits go into this copy, so the role's own config changes only on save.
            configInfo = role.runtimeConfigInfo.Clone(); // 克隆配置用于编辑
            modelPath = role.vrm;  // VRM模型路径
        }
        else if (Live2DRoleData.editingIndex != -1)
        {
            Live2DRole role = Live2DRoleData.data.roles[Live2DRoleData.editingIndex];
            if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null)
            {
                return;
            }
            configInfo = role.runtimeConfigInfo.Clone(); // 克隆配置用于编辑
            modelPath = role.json;  // Live2D模型路径
        }
        else
        {
            return;  // 如果没有找到要编辑的角色则直接返回
        }

        // 初始化表情映射器界面
        InitMappers();

        // 获取BS列表数据用于下拉框选项
        bsList = configInfo.bsInfo;
        UnityEngine.UI.Dropdown.OptionDataList optionDataList = new UnityEngine.UI.Dropdown.OptionDataList();
        // There is one option per bsInfo entry, in order, so once Null is inserted, option k+1
        // stands for bsInfo[k].
        optionDataList.options = bsList.Select((f) => new UnityEngine.UI.Dropdown.OptionData(f.bs_name)).ToList();
        // 添加"Null"选项到列表开头
        optionDataList.options.Insert(0, new UnityEngine.UI.Dropdown.OptionData("Null"));

        // 刷新所有表情映射界面
        for (int i = 0; i < mappers.Count; i++)
        {
            ExpMapperObj cell = mappers[i];

            // 为下拉框选项赋值
            cell.dpShape.options = optionDataList.options;

            // 根据配置计算当前映射对应的选项索引
            if (i < configInfo.mapList.Count)
            {
                // 常规表情映射 - 由于添加了"Null"选项，索引需要+1
                cell.dpShape.value = configInfo.mapList[i] + 1;
            }
            else
            {
                // 扩展表情映射 - 需要减去常规表情数量得到扩展表情索引
                int index = i - configInfo.mapList.Count;
                // 由于添加了"Null"选项，索引需要+1
                cell.dpShape.value = configInfo.expExpandList[index].map + 1;
            }
        }
    }
    private void InitMappers()
    {
        // The normal rows must exist before the expand rows, because InitExpandExpMapper reads
        // expArray and trims the children past expArray.Length.
        InitNormalExpMapper();
        InitExpandExpMapper();
    }
    /// <summary>
    /// 初始化表情表
    /// </summary>
    private void InitNormalExpMapper()
    {
        // The normal rows are built once; later openings reuse them, and Init only refills their
        // dropdowns.
        if (expArray == null)
        {
            InitExpArray1();
            if (expArray.Length > 0)
            {
                for (int i = 0; i < expArray.Length; i++)
                {
                    GameObject go = ExpMapperObj_manager.get();
                    go.transform.SetParent(mapperPanel, false);

                    ExpMapperObj mapper = go.GetComponent<ExpMapperObj>();
                    mapper.textExp.text = expArray[i];

                    mappers.Add(mapper);
                    //add expbutton listener
                    int cacheInt = i;
                    // Play 1 sends the row's position in expArray. Play 2 sends the selected blend
                    // shape index, or -1 for Null, read at click time.
                    mapper.btnPlay1.onClick.AddListener(() =>
                    {
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleExpManager",
                            MethodName = "PlayExpDefault",
                            parameters = new FunParam[] { new FunParam { IntValue = cacheInt.ToString() } }
                        });
                    });
                    mapper.btnPlay2.onClick.AddListener(() =>
                    {
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "AppMain",
                            className = "RoleExpManager",
                            MethodName = "PlayExpRole",
                            parameters = new FunParam[] { new FunParam { IntValue = (mapper.dpShape.value - 1).ToString() } }
                        });
                    });
                    //add bsdropdown listener  
                    mapper.dpShape.onValueChanged.AddListener(value =>
                               {
                                   // The listener reads the field configInfo when the event fires,
                                   // so it writes into whichever clone the latest Init made.
                                   configInfo.mapList[cacheInt] = value - 1;
                               });
                }
            }
        }

    }
    /// <summary>
    /// 初始化扩展表情表
    /// </summary>
    private void InitExpandExpMapper()
    {
        // Expand rows left from a previous opening are removed from the end down to index
        // expArray.Length. For example, with 50 normal rows and 3 old expand rows, children 52, 51
        // and 50 are removed.
        if (mapperPanel.childCount > expArray.Length)
        {
            //delete unneecssary expexpand mapper
            for (int j = mapperPanel.childCount - 1; j > expArray.Length - 1; j--)
            {
                // Destroy takes effect at the end of the frame, so the child count does not shrink
                // inside this loop. The mappers list is trimmed at the same index so it stays
                // aligned with the children.
                Destroy(mapperPanel.GetChild(j).gameObject);
                mappers.RemoveAt(j);
            }
        }

        //add expExpand mapper
        if (configInfo.expExpandList.Count > 0)
        {
            for (int i = 0; i < configInfo.expExpandList.Count; i++)
            {
                GameObject go = ExpMapperObj_manager.get();
                go.transform.SetParent(mapperPanel, false);

                ExpMapperObj mapper = go.GetComponent<ExpMapperObj>();
                mapper.textExp.text = configInfo.expExpandList[i].name;
                mappers.Add(mapper);
                //add expbutton listener
                int cacheInt = i;
                // Play 1 here sends the row's position within expExpandList, to
                // PlayExpExpandDefault.
                mapper.btnPlay1.onClick.AddListener(() =>
                {
                    ProcessSender.Instance.DoProcessCall(new FunCall
                    {
                        Namespace = "AppMain",
                        className = "RoleExpManager",
                        MethodName = "PlayExpExpandDefault",
                        parameters = new FunParam[] { new FunParam { IntValue = cacheInt.ToString() } }
                    });
                });
                mapper.btnPlay2.onClick.AddListener(() =>
                {
                    ProcessSender.Instance.DoProcessCall(new FunCall
                    {
                        Namespace = "AppMain",
                        className = "RoleExpManager",
                        MethodName = "PlayExpRole",
                        parameters = new FunParam[] { new FunParam { IntValue = (mapper.dpShape.value - 1).ToString() } }
                    });
                });
                //add bsdropdown listener  
                mapper.dpShape.onValueChanged.AddListener(value =>
                {
                    configInfo.expExpandList[cacheInt].map = value - 1;
                });
            }
        }
    }
    private void InitExpArray()
    {
        // Keeps the third space-separated field of each line that has at least three fields.
        // Shorter lines are kept whole.
        string path = FilePath.AssetsPath + "Others/Animoji.txt";
        expArray = TxtUtility.ReadTxtLine(path);
        for (int i = 0; i < expArray.Length; i++)
        {
            string[] name = expArray[i].Split(' ');
            if (name.Length >= 3)
            {
                expArray[i] = name[2];
            }
        }
    }
    private void InitExpArray1()
    {
        // Keeps the second underscore-separated part of each line, so a line a_b_c becomes b.
        // Lines without an underscore are kept whole.
        string path = FilePath.AssetsPath + "Others/Animoji1.txt";
        expArray = TxtUtility.ReadTxtLine(path);
        for (int i = 0; i < expArray.Length; i++)
        {
            string[] name = expArray[i].Split('_');
            if (name.Length >= 2)
            {
                expArray[i] = name[1];
            }
        }
    }
}
