/*
 * Role settings panel that edits one custom role and pushes each change to the model as it
 * happens, through a cross-process call. The role is either a temporary role being created at
 * index 0 of the role list or a clone of the selected role. Enabling the panel runs Init, which
 * fills the controls and rebuilds the parameter-set toggles. Slider, color picker, parameter
 * detail and PSD callbacks all end in ModifyProperty. Save, Save As and cancel each write the role
 * list to JSON, ask the other process to reload it and activate a role, then send PureMVC
 * notifications. CustomRoleData's static createId, selId and cacheModelAdress decide which branch
 * runs and which model folders get deleted.
 */
using System.Linq;
using System;
using System.IO;
using TriLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using AppMain;
using UI = UnityEngine.UI;

public class PanelRoleSettingView : MonoBehaviour
{
    /// <summary>
    /// Alpha values within this distance of 1 count as opaque, and Init sets any other alpha to
    /// exactly 1.
    /// </summary>
    private float TOLERANCE = 0.00001f;

    public UnityEngine.UI.Button btnExit;
    public UnityEngine.UI.Button btnSave;
    public UnityEngine.UI.Button btnSaveAs;
    public UnityEngine.UI.Button btnChangePsd;
    public UnityEngine.UI.InputField inputName;
    public UnityEngine.UI.Button btnSkinColor;

    private ColorPickerControl colorPicker;
    public SliderInputField skinSliderInput;
    public UnityEngine.UI.Button btnMouthColor;

    /// <summary>
    /// Parent of the parameter-set toggles: LoadToggles empties and refills it, and Save and Save
    /// As read the label of its toggle that is on.
    /// </summary>
    public Transform tgPanel = null;

    public UnityEngine.UI.Button btnRollBack;
    public PanelParameterDetail parameterDetail;

    public PanelChangePsd panelChangePsd;

    /// <summary>
    /// False while the panel is open with edits neither kept nor discarded. Init clears it, and
    /// Save, Save As and CreateCancel set it.
    /// </summary>
    [HideInInspector]
    public bool completed = true;


    /// <summary>
    /// Index into curRole.modelParams that rollback, rename and delete act on. Both selecting a set
    /// and right-clicking one set it, so it holds whichever happened last.
    /// </summary>
    private int index_RightClick = 0;
    /// <summary>
    /// While true, ModifyProperty returns at once, so controls filled in by code do not each push
    /// the role to the model.
    /// </summary>
    private bool isChangingTab = false;

    /// <summary>
    /// Working role: in create mode it is the very object stored at roles[0], and in edit mode it
    /// is a clone, so stored data only changes when Save copies fields back.
    /// </summary>
    private CustomRole curRole;
    private ModelParam curParam;

    private void OnEnable()
    {
        // OnEnable runs each time the panel is shown, so every opening re-reads the role from
        // CustomRoleData into the controls.
        Init();
    }

    void Start()
    {
        // Start runs once, after the first OnEnable, so these listeners are added a single time
        // however often the panel reopens.
        btnExit.onClick.AddListener(OnExitClick);
        btnSave.onClick.AddListener(OnSaveClick);
        btnSaveAs.onClick.AddListener(OnSaveAsClick);
        btnChangePsd.onClick.AddListener(OnChangePSDClick);
        btnSkinColor.onClick.AddListener(OnSkinColorClick);
        skinSliderInput.slider.onValueChanged.AddListener((v) =>
        {
            ModifyProperty();
        });
       
        btnMouthColor.onClick.AddListener(OnMouthColorClick);
        btnRollBack.onClick.AddListener(OnRollBackClick);

        //callBack
        parameterDetail.OnParamChanged = () => ModifyProperty();
    }

    private void Init()
    {
        completed = false;
        // A non-empty createId means a new role is being created; otherwise the role with id selId
        // is edited.
        if (!string.IsNullOrEmpty(CustomRoleData.createId))
        {
            //创建
            curRole = CustomRoleData.data.roles[0];
            // Save As clones the stored role found by selId, so it is offered only in edit mode.
            btnSaveAs.gameObject.SetActive(false);
        }
        else
        {
            //编辑
            curRole = CustomRoleData.data.FindRole(CustomRoleData.selId).Clone();
            btnSaveAs.gameObject.SetActive(true);
        }

        inputName.text = curRole.name;

        // The guard keeps any onValueChanged raised by SetValue from reaching ModifyProperty
        // before a parameter set is chosen.
        isChangingTab = true;
        skinSliderInput.SetValue(curRole.skinWidth);

        // Colors are stored opaque. For example, an alpha of 0.5 becomes 1, while 0.999995 differs
        // by less than TOLERANCE and is left as is.
        if (Math.Abs(curRole.skinColor.a - 1f) > TOLERANCE)
        {
            curRole.skinColor.a = 1f;
        }
        btnSkinColor.GetComponent<UI.Image>().color = curRole.skinColor;

        if (Math.Abs(curRole.mouthColor.a - 1f) > TOLERANCE)
        {
            curRole.mouthColor.a = 1f;
        }
        btnMouthColor.GetComponent<Image>().color = curRole.mouthColor;
        isChangingTab = false;
        // Runs after the guard is lifted, so selecting the stored current set pushes the full role
        // once through ModifyProperty.
        LoadToggles();

        // Hotkeys stay off while the panel is open, and CreateCancel, Save and Save As each turn
        // them back on.
        Facade.Instance.SendNotification("show_hotkey", false);
    }

    public void OnExitClick()
    {
        // Both branches confirm with CreateCancel and differ only in wording.
        if (!string.IsNullOrEmpty(CustomRoleData.createId))
        {
            //创建
            messageBox_manager.getDoubleButton("取消创建", "确定要取消创建角色吗？", "确定", "继续创建", CreateCancel, messageBox_manager.Close);
        }
        else
        {
            //编辑
            messageBox_manager.getDoubleButton("取消编辑", "角色未保存，确定返回？", "确定", "取消", CreateCancel, messageBox_manager.Close);
        }
    }

    /// <summary>
    /// 创建取消
    /// </summary>
    private void CreateCancel()
    {
        completed = true;
        messageBox_manager.Close();
        if (!string.IsNullOrEmpty(CustomRoleData.createId))
        {
            //创建时退出
            DeleteTempRole();

            Facade.Instance.SendNotification("show_create", true);
            Facade.Instance.SendNotification("show_create1", true);
            Facade.Instance.SendNotification("reset_create1");
            Facade.Instance.SendNotification("show_roleSetting", false);
        }
        else
        {
            //编辑时退出
            if (!string.IsNullOrEmpty(CustomRoleData.cacheModelAdress))
            {
                bool ret = CustomRoleData.data.FindRole(CustomRoleData.selId, out CustomRole role);
                if (ret)
                {
                    string modelAdress = role.modelAddress;
                    if (Directory.Exists(FilePath.DataPath + "/CustomRole/" + modelAdress))
                    {
                        Directory.Delete(FilePath.DataPath + "/CustomRole/" + modelAdress, true);
                    }
                    role.modelAddress = CustomRoleData.cacheModelAdress;
                    CustomRoleData.Instance2Json();
                    CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
                }
            }


            // Reactivates the stored role by its id, then the notifications leave the settings
            // screen.
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain"
                                                                        , className = "RoleManager"
                                                                        , MethodName = "ActiveCustom"
                                                                        , parameters = new FunParam[] { new FunParam { StringValue = CustomRoleData.selId } } });

            Facade.Instance.SendNotification("show_role", true);
            Facade.Instance.SendNotification("refresh_customrole");
            Facade.Instance.SendNotification("show_customrole", true);
            Facade.Instance.SendNotification("set_left", 1);
            Facade.Instance.SendNotification("set_role", 1);
            Facade.Instance.SendNotification("show_create", false);
            Facade.Instance.SendNotification("show_roleSetting", false);
        }
        Facade.Instance.SendNotification("show_hotkey", true);
        CustomRoleData.cacheModelAdress = null;
    }

    /// <summary>
    /// Removes the temporary role at index 0, saves and reloads the list, hides the current role if
    /// one is loaded, and deletes the cached model folder when it exists. Clearing createId takes
    /// CustomRoleData out of create mode.
    /// </summary>
    public void DeleteTempRole()
    {
        CustomRoleData.data.RemoveItem(0); ;
        CustomRoleData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });

        if (RoleManager.roleCurrent != null)
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "RoleManager", MethodName = "SetRoleVisible", parameters = new FunParam[] { new FunParam { BoolValue = "False" } } });
        }

        if (!string.IsNullOrEmpty(CustomRoleData.cacheModelAdress))
        {
            // cacheModelAdress is nulled here only when the folder exists, and CreateCancel clears
            // it afterwards in any case.
            if (System.IO.Directory.Exists(FilePath.DataPath + "/CustomRole/" + CustomRoleData.cacheModelAdress))
            {
                System.IO.Directory.Delete(FilePath.DataPath + "/CustomRole/" + CustomRoleData.cacheModelAdress, true);
                CustomRoleData.cacheModelAdress = null;
            }
        }
        CustomRoleData.createId = null;
    }

    private void OnSaveClick()
    {
        // Creating saves at once. Editing overwrites the stored role, so Save runs only from the
        // confirm button.
        if (!string.IsNullOrEmpty(CustomRoleData.createId))
        {
            //创建
            Save();
        }
        else
        {
             //编辑              
            messageBox_manager.getDoubleButton("保存确认", "确定保存新角色，替换掉原角色？", "保存", "取消", ()=> {
                messageBox_manager.Close();

                Save();
             }, ()=> {
                messageBox_manager.Close();
            });
        }
    }

    
    /// <summary>
    /// In create mode the target is curRole itself, already in the list, and createId becomes
    /// selId. In edit mode the target is the stored role, so the clone's values are copied onto it.
    /// </summary>
    private void Save()
    {
        completed = true;

        //更新数据
        CustomRole role;
        if (!string.IsNullOrEmpty(CustomRoleData.createId))
        {
            //创建
            role = this.curRole;
            CustomRoleData.selId = CustomRoleData.createId;
            CustomRoleData.createId = null;
        }
        else
        {
            //编辑
            role = CustomRoleData.data.FindRole(CustomRoleData.selId);
        }
        role.name = inputName.text;       
        role.skinColor = btnSkinColor.GetComponent<UI.Image>().color;
        role.skinWidth = skinSliderInput.GetValue();
        role.mouthColor = btnMouthColor.GetComponent<Image>().color;
        // The label of the toggle that is on names the selected set; if no toggle is on, First
        // throws.
        role.paramName = tgPanel.GetComponentsInChildren<Toggle>().First(f => f.isOn).GetComponentInChildren<Text>().text;
        // Every parameter set of the edited copy is copied back: edits, renames and deletions.
        role.modelParams = curRole.modelParams.Select(f => f.Clone()).ToList();
        role.curParam = curParam.name;

        // Saving keeps the role's current model folder, so the folder at the cached address is
        // deleted and the cache cleared.
        if (!string.IsNullOrEmpty(CustomRoleData.cacheModelAdress))
        {
            if (Directory.Exists(FilePath.DataPath + "/CustomRole/" + CustomRoleData.cacheModelAdress))
            {
                Directory.Delete(FilePath.DataPath + "/CustomRole/" + CustomRoleData.cacheModelAdress, true);
            }
            CustomRoleData.cacheModelAdress = null;
        }

        // The list is written before the Json2Instance call, so the other process reloads the
        // saved data before ActiveCustom looks up selId.
        CustomRoleData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain"
                                                                    , className = "RoleManager"
                                                                    , MethodName = "ActiveCustom"
                                                                    , parameters = new FunParam[] { new FunParam { StringValue = CustomRoleData.selId } } });

        Facade.Instance.SendNotification("show_role", true);
        Facade.Instance.SendNotification("refresh_customrole");
        Facade.Instance.SendNotification("show_customrole", true);
        Facade.Instance.SendNotification("set_left", 1);
        Facade.Instance.SendNotification("set_role", 1);
        Facade.Instance.SendNotification("show_create", false);
        Facade.Instance.SendNotification("show_roleSetting", false);
        Facade.Instance.SendNotification("show_hotkey", true);
        messageBox_manager.getOneButton("保存成功", "确定", messageBox_manager.Close);
    }

    /// <summary>
    /// The new role clones the stored role, inheriting its modelAddress. It gets a fresh id and
    /// takes the edited name, colors, width and parameter sets.
    /// </summary>
    private void OnSaveAsClick()
    {
        completed = true;

        CustomRole oldRole = CustomRoleData.data.FindRole(CustomRoleData.selId);

        CustomRole newRole = oldRole.Clone();
        newRole.id = Guid.NewGuid().ToString();
        newRole.name = inputName.text;
        newRole.skinColor = btnSkinColor.GetComponent<UI.Image>().color;
        newRole.skinWidth = skinSliderInput.GetValue();
        newRole.mouthColor = btnMouthColor.GetComponent<Image>().color;
        newRole.paramName = tgPanel.GetComponentsInChildren<Toggle>().First(f => f.isOn).GetComponentInChildren<Text>().text;

        newRole.modelParams = curRole.modelParams.Select(f => f.Clone()).ToList();
        newRole.curParam = curParam.name;

        //缓存地址
        if (!string.IsNullOrEmpty(CustomRoleData.cacheModelAdress) && Directory.Exists(FilePath.DataPath + "/CustomRole/" + CustomRoleData.cacheModelAdress))
        {
            oldRole.modelAddress = CustomRoleData.cacheModelAdress;
            CustomRoleData.cacheModelAdress = null;
        }
        else
        {
            string copyFromPath = FilePath.DataPath + "/CustomRole/" + newRole.modelAddress;
            newRole.modelAddress = Guid.NewGuid().ToString();
            string copyToPath = FilePath.DataPath + "/CustomRole/" + newRole.modelAddress;
            LoadUtils.CopyFolder(copyFromPath, copyToPath);
        }

        CustomRoleData.data.AddItem(newRole);
        CustomRoleData.Instance2Json();

        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance" });
        // ActiveCustom receives the integer 0 here, and selId moves to the new role only after
        // this call.
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain"
                                                                    , className = "RoleManager"
                                                                    , MethodName = "ActiveCustom"
                                                                    , parameters = new FunParam[] { new FunParam { IntValue = "0" } } });

        CustomRoleData.selId = newRole.id;

        Facade.Instance.SendNotification("show_role", true);
        Facade.Instance.SendNotification("refresh_customrole");
        Facade.Instance.SendNotification("show_customrole", true);
        Facade.Instance.SendNotification("set_left", 1);
        Facade.Instance.SendNotification("set_role", 1);
        Facade.Instance.SendNotification("show_create", false);
        Facade.Instance.SendNotification("show_roleSetting", false);
        Facade.Instance.SendNotification("show_hotkey", true);
        messageBox_manager.getOneButton("保存成功", "确定", messageBox_manager.Close);
    }

    private void OnChangePSDClick()
    {
        SelectAndUpload();
    }

    private void SelectAndUpload()
    {
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = System.Runtime.InteropServices.Marshal.SizeOf(openFileName);
        // The filter is a display/pattern pair of null-terminated strings ended by an extra null.
        // file and fileTitle are 256- and 64-character buffers whose lengths go into maxFile and
        // maxFileTitle.
        openFileName.filter = "psd(*.psd)" + '\0' + "*.psd" + '\0' + '\0';
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        // The dialog takes a Windows path, so forward slashes become backslashes.
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径
        openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;

        // Only a confirmed choice starts the upload. The left panel is disabled meanwhile, and a
        // PSD change pushes the role again through ModifyProperty.
        if (LocalDialog.ShowDialog(openFileName, DialogType.Open))
        {
            Facade.Instance.SendNotification("enable_left", false);
            panelChangePsd.gameObject.SetActive(true);
            panelChangePsd.StartUpLoad(openFileName);
            panelChangePsd.OnPsdChanged = () => ModifyProperty();
        }
    }

    /// <summary>
    /// 加载参数组
    /// </summary>
    public void LoadToggles()
    {
        // Builds one toggle per parameter set from uiprefab/ToggleParam. The set named
        // curRole.curParam is switched on and selected, and if names repeat, the last match
        // becomes curParam. With no match, curParam keeps its earlier value.
        tgPanel.DestroyChildren(false);
        for (int i = 0; i < curRole.modelParams.Count; i++)
        {
            // A per-iteration copy is needed because the for loop's i is shared, so the lambdas
            // below would all see its final value.
            int index = i;
            ModelParam param = curRole.modelParams[i];
            GameObject item = Instantiate(Resources.Load("uiprefab/ToggleParam")) as GameObject;
            item.transform.SetParent(tgPanel);
            item.name = param.name;
            item.GetComponentsInChildren<UI.Text>()[0].text = param.name;
            item.GetComponent<UI.Toggle>().group = tgPanel.GetComponent<UI.ToggleGroup>();

            // A left click selects the set and pushes the role; a right click opens the rename and
            // delete menu for that set.
            EventListener.Get(item).onLeftClick = (e) =>
            {
                ChangeParameters(index);
                ModifyProperty();
            };
            EventListener.Get(item).onClick = (e) =>
            {
                if (e.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right) ToggleRightClick(index);
            };

            if (param.name == curRole.curParam)
            {
                item.GetComponent<UI.Toggle>().isOn = true;
                ChangeParameters(index);
                ModifyProperty();
            }
        }
    }

    /// <summary>
    /// 切换参数组
    /// </summary>
    public void ChangeParameters(int index)
    {
        // The guard keeps OnParamChanged callbacks raised by SwitchParam from each pushing the
        // role. LoadToggles and the left click push once afterwards.
        isChangingTab = true;
        // Selecting a set also makes it the rollback target, so the button label and the restore
        // act on the same set.
        index_RightClick = index;
        this.curParam = curRole.modelParams[index];
        curRole.curParam = curParam.name;
        //RollBack
        btnRollBack.GetComponentInChildren<UI.Text>().text = string.Format("恢复<color=#FF695A>【{0}】</color>初始值", curParam.name);

        parameterDetail.SwitchParam(curParam);
        isChangingTab = false;
    }

    /// <summary>
    /// 修改属性实时生效
    /// </summary>
    private void ModifyProperty()
    {
        // Skips while controls are filled in by code. Otherwise it copies the slider and button
        // colors into curRole and sends the whole role as an AppMain.CustomRole object to
        // RoleManager.ParamApplyModel.
        if (isChangingTab)
            return;

        curRole.skinWidth = skinSliderInput.GetValue();
        curRole.skinColor = btnSkinColor.GetComponent<UI.Image>().color;
        curRole.mouthColor = btnMouthColor.GetComponent<Image>().color;

        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ParamApplyModel",
            parameters = new FunParam[] { new FunParam { objectValue = new ObjValue(curRole, "CustomRole", "AppMain") } }
        });
    }



    #region btnRollBack
    public void OnRollBackClick()
    {
        messageBox_manager.getDoubleButton("确认恢复", "恢复默认值后将覆盖现有参数", "确定", "取消", OnClick_RestoreDefault_Yes, OnClick_Cancel);
    }

    public void OnClick_RestoreDefault_Yes()
    {
        messageBox_manager.Close();
        // The default set replaces the set at index_RightClick and becomes current by name, so
        // LoadToggles selects it. On null nothing is replaced, but the toggles are still rebuilt.
        ModelParam param = ParamData.Json2Instance_default();
        // Unused.
        string name = curRole.modelParams[index_RightClick].name;
        if (param != null)
        {
            curRole.modelParams[index_RightClick] = param;
            curRole.curParam = param.name;
        }
        LoadToggles();
    }

    public void OnClick_Rename_Save()
    {
        // The new name is the text of the first InputField in the open input box, and any text,
        // even empty, is accepted.
        string name = messageBox_manager.cur.GetComponentsInChildren<UnityEngine.UI.InputField>()[0].text;
        // The right-clicked set is renamed; the selection follows it when it is the selected set.
        ModelParam param = curRole.modelParams[index_RightClick];
        if (param == curParam)
            curRole.curParam = name;
        param.name = name;
        CustomRoleData.Instance2Json();
        LoadToggles();
        messageBox_manager.Close();
    }

    public void OnClick_Cancel()
    {
        messageBox_manager.Close();
    }

    public void Onclick_Delete()
    {
        // RemoveToggle only confirms with two or more sets, so one always remains. The first
        // remaining set then becomes current: for sets A, B and C with B selected, deleting C
        // selects A.
        curRole.modelParams.RemoveAt(index_RightClick);
        if (curRole.modelParams.Count > 0)
        {
            curRole.curParam = curRole.modelParams.First().name;
        }
        LoadToggles();
        CustomRoleData.Instance2Json();
        messageBox_manager.Close();
    }

    public void RenameToggle()
    {
        messageBox_manager.getInput("重命名", "保存", "取消", OnClick_Rename_Save, OnClick_Cancel);
    }

    public void RemoveToggle()
    {
        //至少保留一个
        if (curRole.modelParams.Count == 1)
        {
            // With a single set left, deletion is refused and only an acknowledge box appears.
            messageBox_manager.getOneButton("至少保留一项", "我知道了", OnClick_Cancel);
            return;
        }
        messageBox_manager.Close();
        messageBox_manager.getDoubleButton("确认删除", "删除【" + curRole.modelParams[index_RightClick].name + "】参数组将无法恢复", "删除", "取消", Onclick_Delete, OnClick_Cancel);
    }

    //右键菜单
    public void ToggleRightClick(int index)
    {
        // Stored first because the rename and delete handlers take no argument and read this index
        // back.
        index_RightClick = index;
        RightClickMenu menu = new RightClickMenu();
        menu.InitMenu();
        menu.ShowMenu(Input.mousePosition);
        menu.AddItem("重命名", RenameToggle);
        menu.AddItem("删除", RemoveToggle);
    }
    #endregion

    public void OnSkinColorClick()
    {
        // The picker opens on the button's color, and each change is written to the button image,
        // where ModifyProperty and Save read skin color. The picker sits at an offset of (-80,
        // -100) from the button.
        colorPicker = ColorPicker_manmager.getColorPicker(btnSkinColor.GetComponent<UI.Image>().color);
        colorPicker.CurrentColor = btnSkinColor.GetComponent<UI.Image>().color;
        colorPicker.onValueChanged.AddListener((color) =>
        {
            btnSkinColor.GetComponent<UI.Image>().color = color;
            ModifyProperty();
        });

        colorPicker.transform.position = btnSkinColor.transform.position + new Vector3(-80, -100);
    }

    public void OnMouthColorClick()
    {
        colorPicker = ColorPicker_manmager.getColorPicker(btnMouthColor.GetComponent<Image>().color);
        // A null picker leaves everything unchanged. Otherwise the first six preset swatches get
        // mouth tones, so btnsDefult needs at least six entries.
        if (colorPicker != null)
        {
            colorPicker.CurrentColor = btnMouthColor.GetComponent<Image>().color;
            colorPicker.btnsDefult[0].GetComponent<Image>().color = new Color(1f, 0.49019608f, 0.49411765f);
            colorPicker.btnsDefult[1].GetComponent<Image>().color = new Color(1f, 0.7294118f, 0.7294118f);
            colorPicker.btnsDefult[2].GetComponent<Image>().color = new Color(0.4f, 0.26666668f, 0.26666668f);
            colorPicker.btnsDefult[3].GetComponent<Image>().color = new Color(1f, 0.5686275f, 0.4f);
            colorPicker.btnsDefult[4].GetComponent<Image>().color = new Color(1f, 0.39215687f, 0.49411765f);
            colorPicker.btnsDefult[5].GetComponent<Image>().color = new Color(0.6313726f, 0.26666668f, 0.26666668f);

            colorPicker.onValueChanged.AddListener((color) =>
            {
                btnMouthColor.GetComponent<Image>().color = color;
                ModifyProperty();
            });

            colorPicker.transform.position = btnMouthColor.transform.position + new Vector3(-80, -100);
        }
    }

    /// <summary>
    /// Rebuilds the parameter-set toggles from curRole without re-reading the role from
    /// CustomRoleData as Init does.
    /// </summary>
    public void ResetView()
    {
        LoadToggles();
        
    }
}
