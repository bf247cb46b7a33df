/*
 * Shows the Live2D roles held in Live2DRoleData.data.roles as a scrollable toggle list and lets
 * the user select, rename, delete, map expressions for, and add roles. After every change to role
 * data the panel saves with Live2DRoleData.Instance2Json and then sends a FunCall naming
 * Live2DRoleData.Json2Instance through ProcessSender; role activation, icon generation and
 * visibility are also requested as FunCalls. The shared field index_RightClick tells delete,
 * expression mapping and icon generation which role to act on. Left click, right click and hover
 * set it, and adding a model resets it to 0. The chosen role is kept by id in
 * SceneData.data.cache, so LoadToggles and SetSelection can restore it after the toggles are
 * rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AppMain;
using CdMsg;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Live2D.Cubism.Rendering;
using Live2D.Cubism.Rendering.Masking;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Object = System.Object;
using RuntimeConfig = AppMain.RuntimeConfig;
using UIExpansion = AppMain.UIExpansion;

public class PanelLive2DRoleView : MonoBehaviour
{
    /// <summary>
    /// Parent of every role toggle: LoadToggles adds toggles here and RemoveTogglesInPanelCustom
    /// clears it.
    /// </summary>
    public Transform       group;//多人物体列表
    public ToggleGroup     togglegroup;
    public Button          addmodel;
    public ScrollRect      scrollView;
    /// <summary>
    /// Role index read by RemoveToggle, DeleteToggle, MapperAnimoji and getIcon, so it must be set
    /// before any of them runs.
    /// </summary>
    int index_RightClick;
    /// <summary>
    /// Set only while getIcon runs. While it is true, addModel skips the file dialog and only sends
    /// the ActiveLive2D call for index 0.
    /// </summary>
    bool loading;

    /// <summary>
    /// Re-applies the cached selection to the existing toggles each time the panel is shown,
    /// without rebuilding them.
    /// </summary>
    protected void OnEnable()
    {
        SetSelection();
    }
    void Start()
    {
        LoadToggles();
        addmodel.onClick.AddListener(addModel);
    }
    public void RemoveTogglesInPanelCustom()
    {
//遍历删除模型Toggle
        foreach(Toggle v in group.GetComponentsInChildren<Toggle>())
        {
            // DestroyImmediate removes the old toggles at once, whereas Destroy would leave them
            // until the end of the frame. Index-based lookups through GetComponentsInChildren,
            // such as MapperAnimoji's, would then still see them.
            DestroyImmediate(v.gameObject);
        }
    }
    public void RemoveToggle()
    {
        // The role named in the dialog is deleted, though the pointer touches other tiles meanwhile.
        int index = index_RightClick;
        // The message names the role at the current index. The second callback only closes the box
        // and leaves the data untouched.
        messageBox_manager.getDoubleButton("确认删除",
            "删除【"+Live2DRoleData.data.roles[index_RightClick].name+"】" +
            " 角色将无法恢复", "删除", "取消", () =>
            {
                index_RightClick = index;
                DeleteToggle();
                messageBox_manager.Close();
            }, () =>
            {
                messageBox_manager.Close();
            });
    }

    /// <summary>
    /// Steps run in order: delete the role's folder if present, drop the entry, save, request the
    /// reload, clamp the index, activate a role or hide, then rebuild the toggles.
    /// </summary>
    public void DeleteToggle()
    {
        //移除文件夹
        if (Directory.Exists(Live2DRoleData.data.roles[index_RightClick].dir))
        {
            Directory.Delete(Live2DRoleData.data.roles[index_RightClick].dir,true);
        }

        Live2DRoleData.data.RemoveItem(index_RightClick);
        Live2DRoleData.Instance2Json();
        
        // Sent only after Instance2Json has saved, which is the order every data change in this
        // class follows.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "Live2DRoleData",
            MethodName = "Json2Instance",

        });
        // Keeps the index inside the shrunk list: with 3 roles, deleting index 2 leaves Count 2
        // and the index becomes 1. Deleting the last role leaves -1.
        if (index_RightClick >= Live2DRoleData.data.roles.Count)
        {
            index_RightClick = Live2DRoleData.data.roles.Count-1;
        }
        //选中第一个
        if (Live2DRoleData.data.roles.Count>0)
        {
        
            // Whichever role was deleted, the first remaining role is activated and recorded as
            // the selection.
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveLive2D",
                parameters = new FunParam[]
                {
                    new(){IntValue = "0"},
                }
            });     
            SetSelected(Live2DRoleData.data.roles[0].id);
        }
        else
        {

            // With no roles left, the role is hidden instead of activated.
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "SetRoleVisible",
                parameters = new FunParam[]
                {
                    new() { BoolValue = "False" }
                }
            });
        }
  
        LoadToggles();
    }

    /// <summary>
    /// A new menu is built on every right click. Both items act on the index stored here.
    /// </summary>
    public void ToggleRightClick(int index)
    {
        index_RightClick = index;
        var menu = new RightClickMenu();
        menu.InitMenu();
        menu.ShowMenu(Input.mousePosition);
        menu.AddItem("删除",RemoveToggle);
        menu.AddItem("表情",MapperAnimoji);
    }

    /// <summary>
    /// Toggles are looked up by position, which relies on LoadToggles creating them in the same
    /// order as the roles list.
    /// </summary>
    void MapperAnimoji()
    {
        Live2DRoleData.editingIndex = index_RightClick;
        var list = GetComponentsInChildren<Toggle>();
        if (list.Length > 0)
        {
            list[index_RightClick].isOn = true;
            // Turns drive off with SetAllDrive(false) first, then opens the mapping for this role
            // index with the Live2D role type.
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetAllDrive",
                parameters = new FunParam[]
                {
                    new() {BoolValue = "false"} 
                }
            });
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleExpManager",
                MethodName = "ActiveExpMapping",
                parameters = new FunParam[]
                {
                    new() {IntValue = index_RightClick.ToString()} ,  
                    new() {StringValue = RoleType.Live2D.ToString()}
                }
            }); 
        }
        // Sent even when no toggles exist and the two FunCalls were skipped.
        Facade.Instance.SendNotification("show_ExpMapping", true);
        
    }

    /// <summary>
    /// Rebuilds the list from scratch. Each toggle's GameObject name is set to the role id, which
    /// the selection logic compares against the cache.
    /// </summary>
    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();
        var currentItem = GetSelected();
        for (int i = 0; i < Live2DRoleData.data.roles.Count; i++)
        {
            // Copies the loop variable for the closures below. Capturing i directly would make
            // every handler see the final value, roles.Count.
            int index = i;
            GameObject newToggle = CustomToggle_manager.get();
            newToggle.name= Live2DRoleData.data.roles[i].id;
            newToggle.transform.SetParent(group, false);
            newToggle.GetComponent<Toggle>().group = togglegroup;
            //icon
            Transform              iconTran     =      newToggle.transform.Find("front");
            // If the icon fails to load, the toggle keeps the sprite it was created with.
            Texture2D img = LoadUtils.loadTexture(Live2DRoleData.data.roles[i].icon, false);
            if (img)
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                Sprite newIcon =  Sprite.Create(img, new Rect(0,0,img.width,img.height) , new Vector2(0, 0));
            
                iconTran.GetComponent<Image>().sprite = newIcon;
            }
           
            // Left click activates the role through the loading-mask coroutine, stores its id as
            // the selection and checks the toggle.
            EventListener.Get(newToggle.gameObject).onLeftClick = e =>
            {
                index_RightClick = index;
                StartCoroutine(ActiveRole($"{index}"));
                // 记录最新选中项
                SetSelected(newToggle.name);
                newToggle.GetComponent<Toggle>().isOn = true;
            };
            // This handler reacts only to the right button. Left clicks go through onLeftClick
            // above.
            EventListener.Get(newToggle).onClick = e =>
            {
                if (e.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
                    ToggleRightClick(index);
            };
     
            // The name is assigned before the change listener is attached, so filling the field
            // does not trigger a save.
            newToggle.GetComponentInChildren<InputField>().text = Live2DRoleData.data.roles[i].name;
            newToggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = scrollView;
            // Every edit, down to each keystroke, writes the name into the role, saves, and
            // requests the reload.
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener(delegate(string value) {
                Live2DRoleData.data.roles[index].name = value;
                Live2DRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "Live2DRoleData",
                    MethodName = "Json2Instance",
                });
            });
            // The delete action calls RemoveToggle, which uses index_RightClick. The onEnter
            // handler below sets that index to this tile first.
            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter,
                new HoverAction [] {new HoverAction(){action = ()=>
                        {
                            RemoveToggle();
                        },type = ActionType.Delete}
                });
            
            hoverMask.transform.SetParent(newToggle.transform,false);
            // The mask is placed over the icon and given the icon's size, and stays hidden until
            // the pointer enters the tile.
            hoverMask.transform.position = iconTran.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = iconTran.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);
          
            EventListener.Get(newToggle).onEnter = e=>
            {
                index_RightClick = index;
                hoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = e=>
            {
                hoverMask.SetActive(false);
            };

            // Restores the cached selection by matching the role id stored in the toggle's name.
            if (! String.IsNullOrEmpty(currentItem) && newToggle.name == currentItem)
            {
                newToggle.GetComponent<Toggle>().isOn = true;
            }
        }
      

    }

    /// <summary>
    /// The one-frame yield lets the loading mask appear before the ActiveLive2D call runs. The mask
    /// is turned off right after the call returns.
    /// </summary>
    IEnumerator ActiveRole(string index)
    {
       //窗口loading遮罩
       Facade.Instance.SendNotification("mask_windowLoading",true);
       yield return null;
       ProcessSender.Instance.DoProcessCall(new FunCall()
       {
           Namespace = "AppMain",
           className = "RoleManager",
           MethodName = "ActiveLive2D",
           parameters = new FunParam[]
           {
               new(){IntValue = index},  
           }
       });
       //窗口loading 遮罩关闭
       Facade.Instance.SendNotification("mask_windowLoading",false);
    }
    /// <summary>
    /// Stores the role id, not its index, along with the Live2D role type and tab 2.
    /// </summary>
    void SetSelected(string id)
    {
        SceneData.data.cache.roleType = (int)AppMain.RoleType.Live2D;
        SceneData.data.cache.roleIndex = id;
        SceneData.data.cache.tabIndex = 2;
    }

    /// <summary>
    /// Returns "" unless a cache exists, roleType is not -1, roleIndex is non-empty, and the cached
    /// type is Live2D.
    /// </summary>
    string GetSelected()
    {
        // 读缓存中选中项
        var scenarioCache = SceneData.data.cache;
        if (scenarioCache != null && scenarioCache.roleType != -1 && !String.IsNullOrEmpty(scenarioCache.roleIndex))
        {
            if (scenarioCache.roleType == (int)AppMain.RoleType.Live2D)
            {
                return scenarioCache.roleIndex;
            }
        }

        return "";
    }

    public void SetSelection()
    {

        // 载入按钮显示状态
        var currentSelected = GetSelected();
        // Turns on the toggle whose name equals the cached id and turns every other toggle off.
        var list = GetComponentsInChildren<Toggle>();
        if (list.Length > 0)
        {
            for (int i = 0; i < list.Length; i++)
            {
                list[i].isOn = currentSelected == list[i].name;
            }
        }
    }

    public void addModel()
    {
        // The native open-file dialog is used only on the Windows player and editor. Every other
        // platform falls through to the ActiveLive2D call at the end.
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (!loading)
            {
                string  defaultDir = FilePath.AssetsPath; 
                OpenFileName openFileName = new OpenFileName();
                // The native dialog needs the struct size, which comes from the marshalled layout.
                openFileName.structSize = Marshal.SizeOf(openFileName);
                // Win32 filter format: description and pattern pairs separated by null characters
                // and ended by a double null.
                openFileName.filter = "model3.json(*.model3.json)\0*.model3.json\0\0";
                // Empty 256- and 64-character buffers receive the full path and the file title.
                // The max lengths are taken from them.
                openFileName.file = new string(new char[256]);
                openFileName.maxFile = openFileName.file.Length;
                openFileName.fileTitle = new string(new char[64]);
                openFileName.maxFileTitle = openFileName.fileTitle.Length;
                openFileName.initialDir = defaultDir.Replace('/', '\\');//默认路径
                openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;


                if (LocalDialog.ShowDialog(openFileName,DialogType.Open))
                {
                    //角色复制到对应文件夹
                    string id = Guid.NewGuid().ToString();
                    // The role name is the file title up to its first dot, so "hiyori.model3.json"
                    // becomes "hiyori".
                    Live2DRole role = new Live2DRole(openFileName.fileTitle.Split('.')[0],id);
                    role.id = Guid.NewGuid().ToString();

                    Live2DRoleData.data.AddItem(role);
                    string dir = role.dir;
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    string assetsDir = Path.GetDirectoryName(openFileName.file);
                    string sn = Path.GetFileName(openFileName.file);
                    // The whole folder containing the chosen file is copied, because a model3.json
                    // refers to its textures and other files by relative paths.
                    LoadUtils.CopyFolder(assetsDir,dir);
                    //沙盒下统一加载main.model3.json
                    if (!sn.Equals("main.model3.json", StringComparison.OrdinalIgnoreCase))
                        File.Copy(dir+"/"+sn,dir+"/main.model3.json",true);
                    //如果同时删除多个角色，会导致index选中角色错误，表情编辑器错位
                    index_RightClick = 0;
                    // The default parameter config is built before saving, so it is written
                    // together with the new role.
                    InitBlendShape(role);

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
                        parameters = new FunParam[]
                        {
                            new(){IntValue = index_RightClick.ToString()} ,  
                        }
                    }); 
                    SetSelected(role.id);
                // getIcon waits 0.1 s before requesting the icon, so AutoMapperAnimoji below runs
                // before the icon request is sent.
                StartCoroutine(getIcon());
                AutoMapperAnimoji();
                return;
                }
                // A cancelled dialog returns without changing anything.
                return;
            }
        }
        // Reached on non-Windows platforms or while loading is set.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveLive2D",
            parameters = new FunParam[]
            {
                new(){IntValue = "0"} ,  
            }
        }); 
    }

    /// <summary>
    /// Instantiates the model only to read its Cubism parameters, and destroys it before returning.
    /// </summary>
    void InitBlendShape(Live2DRole role)
    {
        if (role == null || string.IsNullOrEmpty(role.json))
        {
            return;
        }
        // LoadModelTemp returns null when the file is missing or fails to parse.
        var model = LoadModelTemp(role.json);
        if (model == null)
            return;
        var blends = model.FindCubismModel().Parameters;
     
        // A default config is built only when the role has no blend-shape info. Existing mappings
        // are left as they are.
        if (role.runtimeConfigInfo == null || role.runtimeConfigInfo.bsInfo == null || role.runtimeConfigInfo.bsInfo.Count == 0)
        {
            //使用预设
            role.runtimeConfigInfo = new RuntimeConfig();
            
            role.runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
            //mapList 长度固定为53，用户的动捕的表情值 -1
            for (int i = 0; i < 53; i++)
            {
                role.runtimeConfigInfo.mapList.Add(-1);
            }
            if (blends != null)
            {
                // Each Cubism parameter becomes one entry in mesh 0, indexed by its position, with
                // bias 0, gain 1 and the parameter's own min and max.
                for (int i = 0; i < blends.Length; i++)
                {
                    BsQudongElement element = new BsQudongElement();
                    element.idx_mesh = 0;
                    element.idx_bs_in_mesh = i;
                    element.bs_name = blends[i].Id;
                    element.bias = 0.0f;
                    element.gain = 1;
                    element.min_v = blends[i].MinimumValue;
                    element.max_v = blends[i].MaximumValue;
            
                    role.runtimeConfigInfo.bsInfo.Add(element);
                }
            }
        }
        // The temporary model is destroyed whether or not a default config was built, and
        // CombiExpression runs in both cases.
        Destroy(model);
        //去掉角色中的组合表情
        Live2DBSMapperUtility.CombiExpression(role.runtimeConfigInfo);
  
    }

    /// <summary>
    /// Returns the root GameObject of a newly instantiated model, which the caller must destroy.
    /// Load or parse errors are logged and give null.
    /// </summary>
    public static GameObject LoadModelTemp(string path)
    {
        if (!File.Exists(path))
        {
            return null;
            
        }

        try
        {
            var model3Json = CubismModel3Json.LoadAtPath(path);
            return model3Json.ToModel().gameObject;
 
        }
        catch (Exception e)
        {
            Debug.LogError("Load vrm temp error:" + e.Message);
        }
        return null;
    }

    /// <summary>
    /// 自动生成表情系统
    /// </summary>
    void AutoMapperAnimoji()
    {
        // Always maps the role at index 0, the same index addModel activates.
        Live2DBSMapperUtility.AutoMapperAnimoji(Live2DRoleData.data.roles[0]);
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
            parameters = new FunParam[]
            {
                new(){IntValue = "0"} ,  
            }
        }); 
    }
    /// <summary>
    /// loading stays true from the start of this coroutine until the rebuilt toggles are in place,
    /// so addModel cannot open another dialog in between.
    /// </summary>
    IEnumerator getIcon()
    {
        loading = true;
        yield return new WaitForSeconds(0.1f);
        //获取缩略图
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "genIcon",
            parameters = new FunParam[]
            {
                new(){StringValue = Live2DRoleData.data.roles[index_RightClick].icon} ,
                new(){Vector3Value = JsonUtility.ToJson(Vector3.up)} ,
                new(){Vector3Value = JsonUtility.ToJson(Vector3.zero)} ,
                new(){BoolValue = "true"} ,
                new(){FloatValue = "5"} ,
            }
        });
        // The list is rebuilt so the tile shows the icon requested above.
        LoadToggles();
        loading = false;
    }
}
