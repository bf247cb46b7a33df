/*
 * Drives the VRM role panel: it builds one toggle per entry in VRMRoleData.data.roles under group,
 * imports .vrm files picked in a native open-file dialog, and deletes roles together with their
 * folders. Name edits, deletes and imports all follow one order: change VRMRoleData.data, write it
 * with Instance2Json, then request Json2Instance through ProcessSender before RoleManager is told
 * to activate or hide a role. The field index_RightClick is a shared cursor that hover, click,
 * right-click, delete, expression mapping and icon generation all read, so the last tile touched
 * decides which role these act on. The selection itself is kept in SceneData.data.cache, shared
 * with the custom-role panel and told apart by roleType.
 */
using AppMain;
using AppMain.UIExpansion;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using UniGLTF;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using System.IO;
using UnityEngine.EventSystems;
using VRM;

/// <summary>
/// VRM角色面板对应script
/// </summary>
public class PanelVRMRoleView : MonoBehaviour {
    /// <summary>
    /// Parent for the role toggles and for the upload placeholder bar.
    /// </summary>
    public Transform group;
    public ToggleGroup togglegroup;
    public Button addmodel;
    public ScrollRect scrollView;
    /// <summary>
    /// Index into VRMRoleData.data.roles of the tile last hovered, clicked or right-clicked.
    /// AddModel sets it to 0 and DeleteToggle clamps it.
    /// </summary>
    int index_RightClick;
    private void OnEnable()
    {
        // Re-syncs the toggles with the cached selection each time the panel is shown, because
        // other panels also write that cache.
        SetSelection();
    }

    void Start(){
        // Builds the list once on first start; later rebuilds come from delete, from icon
        // generation after an import, and from the refresh paths.
        LoadToggles();
        addmodel.onClick.AddListener(addModel);
    }

    /// <summary>
    /// Deletes the role index_RightClick names when the dialog opens, though hovering over another
    /// tile before confirming changes index_RightClick.
    /// </summary>
    public void RemoveToggle()
    {
        // Captures the index when the dialog opens and writes it back in the confirm callback, so
        // DeleteToggle removes the role named in the message.
        int index = index_RightClick;
        messageBox_manager.getDoubleButton("确认删除", "删除【"+ VRMRoleData.data.roles[index_RightClick].name + "】 角色将无法恢复", "删除", "取消", () =>
        {
            this.index_RightClick = index;
            this.DeleteToggle();
            messageBox_manager.Close();
        }, () =>
        {
            messageBox_manager.Close();
        });
    }
 
    public void DeleteToggle()
    {
        //清空角色下所有文件
        if (System.IO.Directory.Exists(VRMRoleData.data.roles[index_RightClick].dir))
        {
            // The role's folder is deleted recursively while index_RightClick still points at the
            // role, before the entry itself is removed.
            System.IO.Directory.Delete(VRMRoleData.data.roles[index_RightClick].dir, true);
        }
        //从角色列表时移除角色
        VRMRoleData.data.RemoveItem(index_RightClick);
        // Saves the list and requests a reload through ProcessSender before any role is activated.
        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance"});

        //角色列表还有角色
        if (index_RightClick >= VRMRoleData.data.roles.Count)
        {
            // Clamps the cursor to the last remaining index; with an empty list it becomes -1.
            index_RightClick = VRMRoleData.data.roles.Count - 1;
        }
        if (VRMRoleData.data.roles.Count > 0)
        {
            // The first remaining role is activated by index 0 and cached as selected; with no
            // roles left, the displayed role is hidden.
            ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveVRM", parameters = new FunParam[]{new FunParam(){IntValue = "0"}}});
            SetSelected(VRMRoleData.data.roles[0].id);
        }
        else
        {
            ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "SetRoleVisible", parameters = new FunParam[]{new FunParam(){BoolValue = false.ToString()}}});
        }

        LoadToggles();
    }
    //清空所有toggle
    public void RemoveTogglesInPanelCustom()
    {
        foreach (var t in GetComponentsInChildren<Toggle>())
        {
            // DestroyImmediate removes the toggles at once, so the rebuild that follows in the
            // same frame does not find the old ones.
            DestroyImmediate(t.gameObject);
        }
    }
    /// <summary>
    /// 点击角色图标角里显示菜单
    /// </summary>
    /// <param name="index"></param>
    public void ToggleRightClick(int index)
    {
        // Records the clicked index so that both menu items act on that role.
        this.index_RightClick = index;
        RightClickMenu tempMenu = new RightClickMenu();
        tempMenu.InitMenu();
        tempMenu.ShowMenu(Input.mousePosition);
        //添加按钮
        tempMenu.AddItem("删除", RemoveToggle);
        tempMenu.AddItem("表情", MapperAnimoji);
    }

    private void MapperAnimoji()
    {
        // Stores the index in VRMRoleData.editingIndex before the mapping panel is shown.
        VRMRoleData.editingIndex = index_RightClick;

        var tempToggleArray = GetComponentsInChildren<Toggle>();
        if (tempToggleArray.Length != 0)//如果是list.Count==0，不需要做整个判断，否则不显示
        {
            // Indexing toggles by role index relies on LoadToggles creating them in list order.
            // This selects the tile, calls AIHandler.SetAllDrive(false), and then starts
            // expression mapping for that index as a VRM role.
            tempToggleArray[index_RightClick].isOn = true;
            ProcessSender.Instance.DoProcessCall(new FunCall() { Namespace = "", className = "AIHandler", MethodName = "SetAllDrive", parameters = new FunParam[] { new FunParam() { BoolValue = "false" } } });
            ProcessSender.Instance.DoProcessCall(new FunCall() { Namespace = "AppMain", className = "RoleExpManager", MethodName = "ActiveExpMapping", parameters = new FunParam[] { new FunParam() { IntValue = index_RightClick.ToString() }, new FunParam() { StringValue = RoleType.VRM.ToString()} } });
        }
        // The mapping panel is shown even when the list has no toggles.
        Facade.Instance.SendNotification("show_ExpMapping", true);
    }

    /// <summary>
    /// 加载toggle集合
    /// </summary>
    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();

        string tempId = GetSelected();
        for (var i = 0; i < VRMRoleData.data.roles.Count; i++)
        {
            // Per-iteration copy captured by the handlers below, so each tile keeps its own index.
            var index = i;

            //新建一个UIButton的对象
            var newToggle = CustomToggle_manager.get();
            // The toggle's name is the role id, which is compared with the cached selection.
            newToggle.gameObject.name = VRMRoleData.data.roles[i].id;
            newToggle.transform.SetParent(group, false);
            newToggle.GetComponent<Toggle>().group = togglegroup;
            Transform imageTrans = newToggle.transform.Find("front");
            Texture2D icontex = LoadUtils.loadTexture(VRMRoleData.data.roles[i].icon);
            if (icontex)
            {
                Sprite sprite = Sprite.Create(icontex, new Rect(0, 0, icontex.width, icontex.height), new Vector2(0, 0));
                imageTrans.GetComponent<Image>().sprite = sprite;
            }

            //设置toggle上文字
            newToggle.GetComponentInChildren<InputField>().text = VRMRoleData.data.roles[i].name;
            newToggle.GetComponent<PropogateDrag>().scrollView = this.scrollView;
            //toggle文字改变时改变名称
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener(delegate (string value)
            {
                // Every keystroke renames the role, saves it and requests a reload through
                // ProcessSender.
                VRMRoleData.data.roles[index].name = value;
                VRMRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance"});
            }
            );
            //toggle点击后切换显示模型
            EventListener.Get(newToggle).onLeftClick = delegate (PointerEventData e)
            {
                // Sets the cursor, then activates the role by index in a coroutine so the loading
                // mask can draw first.
                this.index_RightClick = index;
                StartCoroutine(ActiveRole(index.ToString()));
                SetSelected(newToggle.name);
                newToggle.GetComponent<Toggle>().isOn = true;
            };

            //鼠标悬停的时候显示操作蒙版
            GameObject toggleHoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction[]
            {
                new HoverAction(){action = ()=>{ RemoveToggle();}, type = ActionType.Delete},
                new HoverAction(){action = ()=>{MapperAnimoji();}, type = ActionType.Animoji},
            });
            
            // The Delete and Animoji actions read index_RightClick, which the onEnter handler
            // below sets to this tile.
            toggleHoverMask.transform.SetParent(newToggle.transform, false);
            toggleHoverMask.transform.position = imageTrans.transform.position;
            toggleHoverMask.GetComponent<RectTransform>().sizeDelta = imageTrans.GetComponent<RectTransform>().sizeDelta;
            toggleHoverMask.SetActive(false);
            EventListener.Get(newToggle.gameObject).onEnter = delegate (PointerEventData e)
            {
                this.index_RightClick = index;
                toggleHoverMask.SetActive(true);
            };
            EventListener.Get(newToggle.gameObject).onExit = delegate (PointerEventData e)
            {
                toggleHoverMask.SetActive(false);
            };

            // Restores the cached selection after a rebuild; with an empty id no toggle is turned
            // on.
            if (!string.IsNullOrEmpty(tempId)&& newToggle.name == tempId)
                newToggle.GetComponent<Toggle>().isOn = true;
        }
    }

    IEnumerator ActiveRole(string index)
    {
        // Shows the loading mask and yields one frame so it can render. ActiveVRM then runs, and
        // the mask is hidden in that same later frame.
        Facade.Instance.SendNotification("mask_windowLoading", true);

        yield return null;
        ProcessSender.Instance.DoProcessCall(
                new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveVRM",
                parameters = new FunParam[]{new FunParam(){IntValue = index.ToString()}}});

        Facade.Instance.SendNotification("mask_windowLoading", false);
    }

    void SetSelected(string id)
    {
        // Also stores tabIndex 3 together with the selection.
        SceneData.data.cache.roleType = (int)RoleType.VRM;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = 3;
    }
    string GetSelected()
    {
        SceneCache cache = SceneData.data.cache;
        // Returns the id only for a non-empty cached index of the VRM type, and "" in every other
        // case.
        if (cache != null && cache.roleType != -1 && !string.IsNullOrEmpty(cache.roleIndex))
            if (cache.roleType == (int)RoleType.VRM)
                return cache.roleIndex;
        return "";
    }
    /// <summary>
    /// 设置聚焦
    /// </summary>
    public void SetSelection()
    {
        string t = GetSelected();
        var tempToggleArray = GetComponentsInChildren<Toggle>();
        if (tempToggleArray.Length != 0)//如果是list.Count==0，不需要做整个判断，否则不显示
        {
            for (int i = 0; i < tempToggleArray.Length; i++)
            {
                // Each toggle is set on or off by comparing its name with the cached id, so at
                // most the matching tile stays on.
                tempToggleArray[i].isOn = (t == tempToggleArray[i].name);
            }
        }
    }
    /// <summary>
    /// 导入vrm模型
    /// </summary>
    public void addModel()
    {
        // Fills the OpenFileName struct for the native dialog. structSize comes from marshaling,
        // and the .vrm filter uses NUL separators ending in a double NUL. The buffers are fixed at
        // 256 and 64 chars, and their lengths are passed as maxFile and maxFileTitle.
        var tempParameter = new OpenFileName();
        tempParameter.structSize = Marshal.SizeOf(tempParameter);
        tempParameter.filter = "vrm(*.vrm)\0*.vrm\0\0";//筛选条件
        tempParameter.file = new string(new char[256]);
        tempParameter.maxFile = tempParameter.file.Length;
        tempParameter.fileTitle = new string(new char[64]);
        tempParameter.maxFileTitle = tempParameter.fileTitle.Length;
        // Starts in the assets folder, with forward slashes turned into backslashes.
        tempParameter.initialDir = FilePath.AssetsPath.Replace('/', '\\');//默认路径
        tempParameter.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        string tempFilePath = "";

        // A cancelled dialog or an empty path returns without importing.
        if (LocalDialog.ShowDialog(tempParameter,DialogType.Open))
            tempFilePath = tempParameter.file;

        if (string.IsNullOrEmpty(tempFilePath))
            return;

        // The full path and the file title are read from the struct buffers after the dialog fills
        // them.
        StartCoroutine(AddModel(tempParameter.file, tempParameter.fileTitle));
    }
    IEnumerator AddModel(string filePath, string fileName)
    {
        // The role name is the file title up to its first dot; for example, "hero.v2.vrm" gives
        // "hero".
        string name = fileName.Split('.')[0];
        GameObject addVRMObject = UILoadManager.get("UploadingToggleBar");
        // Placeholder bar shown while the import runs. Its Toggle lets the rebuild after the icon
        // remove it with the role toggles.
        addVRMObject.name = "processObj";
        addVRMObject.transform.SetParent(group, false);
        addVRMObject.GetComponentInChildren<InputField>().text = name;

        // Disables the left navigation for the import; it is enabled again after the role is
        // activated.
        Facade.Instance.SendNotification("enable_left", false);

        //让界面先更新
        yield return null;

        //set role
        string id = Guid.NewGuid().ToString();
        // The object initializer runs after the constructor, so id ends up as a second new Guid
        // rather than the one passed in.
        VRMRole role = new VRMRole(name, id)
        {
            id = Guid.NewGuid().ToString()
        };
        VRMRoleData.data.AddItem(role);

        //copy file
        string _dir = role.dir;
        // Creates role.dir if it is missing. File.Copy without overwrite throws when model.vrm
        // already exists there.
        if (!System.IO.Directory.Exists(_dir))
        {
            System.IO.Directory.CreateDirectory(_dir);
        }
        
        System.IO.File.Copy(filePath, _dir + "/model.vrm");       
        // Sets the cursor to 0; activation and icon generation below use that index.
        index_RightClick = 0;

        // Builds the blend-shape table from a temporary load before saving, so the written JSON
        // includes it.
        InitBlendShape(role);

        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance"});

        //active
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveVRM", parameters = new FunParam[]{new FunParam(){IntValue = index_RightClick.ToString()}}});
        SetSelected(role.id);

        // Icon generation runs as its own coroutine after a short delay and rebuilds the list when
        // it is done.
        StartCoroutine(getIcon());
        Facade.Instance.SendNotification("enable_left", true);
        // Offers automatic expression mapping; the first button runs AutoMapperAnimoji and the
        // second only closes the box.
        messageBox_manager.getDoubleButton("导入3D角色模型", "上传成功！\n\n是否要自动匹配面部映射表情？\n在【角色】中可单独更改映射哦～", "一键匹配", "稍后设置",
            () =>
        {
            messageBox_manager.Close();
            AutoMapperAnimoji();
        }, () =>
        {
            messageBox_manager.Close();
        }
    );
    }

    void InitBlendShape(VRMRole role)
    {
        // Returns without changes when there is no role or model path, or when the model fails to
        // load.
        if (role == null || string.IsNullOrEmpty(role.vrm))
            return;

        var model = LoadModelTemp(role.vrm);
        if (model == null)
            return;
        var sms = model.GetComponentsInChildren<SkinnedMeshRenderer>();
        // Fills the table only when none exists yet, so existing entries are kept; the temporary
        // model is destroyed either way.
        if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null || role.runtimeConfigInfo.bsInfo.Count == 0)
        {
            role.runtimeConfigInfo = new RuntimeConfig();
            role.runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
            // Appends 53 entries of -1 (52 + 1) to mapList.
            for (int j = 0; j < 52 + 1; j++)
            {
                role.runtimeConfigInfo.mapList.Add(-1);
            }
            for (int j = 0; j < sms.Length; j++)
            {
                var sm = sms[j];
                if (sm && sm.sharedMesh)
                {
                    for (int i = 0; i < sm.sharedMesh.blendShapeCount; i++)
                    {
                        // Adds one entry per blend shape of each skinned mesh, keyed by mesh index
                        // and shape index, with gain 1, bias 0 and a 0 to 1 range.
                        BsQudongElement tempBSQ = new BsQudongElement();
                        tempBSQ.idx_mesh = j;
                        tempBSQ.idx_bs_in_mesh = i;
                        tempBSQ.mesh_name = sm.name;
                        tempBSQ.bs_name = sm.sharedMesh.GetBlendShapeName(i);
                        tempBSQ.idx_bs_use = 0;
                        tempBSQ.bias = 0;
                        tempBSQ.gain = 1;
                        tempBSQ.min_v = 0;
                        tempBSQ.max_v = 1;
                        try
                        {
                            // A name of the form ...A<n>_... maps to index n-1 when that is below
                            // 52; for example, "Face.A12_Smile" has A at 5 and _ at 8, so "12"
                            // gives 11. Non-digits between A and _ make int.Parse throw, which is
                            // logged, and the entry keeps index 0.
                            if (tempBSQ.bs_name.Contains("A"))
                            {
                                int idx = tempBSQ.bs_name.IndexOf("A", 0);
                                int idx2 = tempBSQ.bs_name.IndexOf("_", idx);
                                if (idx2 > 0)
                                {
                                    int w = int.Parse(tempBSQ.bs_name.Substring(idx + 1, idx2 - idx - 1)) - 1;
                                    if (w < 52)
                                    {
                                        tempBSQ.idx_bs_use = w;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e);
                        }

                        role.runtimeConfigInfo.bsInfo.Add(tempBSQ);
                    }
                }
            }
        }
        // Object.Destroy removes the temporary model at the end of the frame.
        UnityEngine.Object.Destroy(model);
    }

    void AutoMapperAnimoji()
    {
        // Auto-maps roles[0], saves and reloads, then activates index 0, the same index AddModel
        // sets.
        VRMBSMapperUtility.AutoMapperAnimoji(VRMRoleData.data.roles[0]);
        VRMRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "VRMRoleData", MethodName = "Json2Instance"});

        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveVRM", parameters = new FunParam[]{new FunParam(){IntValue = "0"}}});
    }

    GameObject LoadModelTemp(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            // The extension picks the importer. Only .vrm and .glb are loaded; any other type, or
            // any exception, is logged and returns null.
            var fileType = Path.GetExtension(path).ToLower();
            switch (fileType)
            {
                case ".vrm":
                    {
                        ImporterContext context = new VRMImporterContext();
                        byte[] bytes = File.ReadAllBytes(path);
                        context.ParseGlb(bytes);
                        context.Load();
                        context.ShowMeshes();
                        context.EnableUpdateWhenOffscreen();
                        context.ShowMeshes();
                        // Only VRM models are scaled by 6 and lowered by 4.7 units.
                        context.Root.transform.localScale = Vector3.one * 6;
                        context.Root.transform.localPosition = new Vector3(0, -4.7f, 0);
                        return context.Root;
                    }
                case ".glb":
                    {
                        ImporterContext context = new ImporterContext();
                        byte[] bytes = File.ReadAllBytes(path);
                        context.ParseGlb(bytes);
                        context.Load();
                        context.ShowMeshes();
                        context.EnableUpdateWhenOffscreen();
                        context.ShowMeshes();
                        return context.Root;
                    }
                default:
                    Debug.LogWarningFormat("unknown file type: {0}", path);
                    break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Load vrm temp error:" + ex.Message);
        }
        return null;
    }
    IEnumerator getIcon()
    {
        // Waits 0.1 s after activation, then asks RoleManager.genIcon to write the icon path of
        // the role at index_RightClick, passing two vectors, false and 5. The list is then rebuilt
        // so it loads the new icon file.
        yield return new WaitForSeconds(0.1f);
        //save and genicon
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "genIcon", parameters = new FunParam[]{
            new FunParam(){StringValue = VRMRoleData.data.roles[index_RightClick].icon}, 
            new FunParam(){Vector3Value = JsonUtility.ToJson(new Vector3(0.0f, 1.0f, 2.0f))}, 
            new FunParam(){Vector3Value = JsonUtility.ToJson(new Vector3(0.0f, -180, 0.0f))}, 
            new FunParam(){BoolValue = "false"},
            new FunParam(){FloatValue = "5"}}});

        LoadToggles();
    }

}
