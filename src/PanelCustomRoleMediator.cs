/*
 * Mediates the custom-role list panel. It fills a scroll list with one toggle per entry in
 * CustomRoleData.data.roles, and turns clicks, hovers and name edits on those toggles into three
 * kinds of action: updates of the role data and selection cache, calls through ProcessSender, and
 * PureMVC notifications to other panels. The constructor resolves the view, wires the create
 * button and builds the list once. After that, the list is rebuilt on the refresh_customrole
 * notification or after a delete. CustomRoleData.selId is the shared current tile that the hover,
 * click, edit and delete paths all read, so the last hovered or clicked tile decides which role an
 * edit or delete acts on. The selection that survives a rebuild lives in SceneData.data.cache, not
 * on the toggles.
 */
using AppMain;
using AppMain.UIExpansion;
using CdMsg;
using PureMVC.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
/// <summary>
/// 角色编辑面板逻辑脚本
/// </summary>
public class PanelCustomRoleMediator : PureMVC.Patterns.Mediator
{
    /// <summary>
    /// Hides the base Mediator.NAME with this mediator's own registration key, which is passed to
    /// the base constructor below.
    /// </summary>
    public new const string NAME = "PanelCustomRoleMediator";

    private PanelCustomRoleView View;
    public PanelCustomRoleMediator(System.Object viewComponent)
        : base(PanelCustomRoleMediator.NAME, viewComponent)
    {
        // The lines after this block dereference View, so the constructor needs a GameObject that
        // carries PanelCustomRoleView.
        if (this.ViewComponent != null)
        {
            View = ((GameObject)viewComponent).GetComponent<PanelCustomRoleView>();
        }
        // 注册侦听事件
        View.btnCreateNew.onClick.AddListener(CreateNewRole);
        LoadToggles();
    }
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_customrole":
                // The body must be a boxed bool; a missing or non-bool body makes this cast throw.
                bool show = (bool)notification.Body;
                View.gameObject.SetActive(show);
                break;
            case "refresh_customrole":
                LoadToggles();
                break;
        }
    }
    // 列出关注的通知
    public override IList<string> ListNotificationInterests()
    {
        // Each name here must match a case in HandleNotification, since only listed names are
        // routed to this mediator.
        List<string> notiList = new List<string>();

        notiList.Add("show_customrole");
        notiList.Add("refresh_customrole");

        return notiList;
    }
    public override void OnRegister()
    {

    }
    public override void OnRemove()
    {
    }

    /// <summary>
    /// 新建角色
    /// </summary>
    void CreateNewRole()
    {
        // Opens both creation screens, resets the second one, selects the face-frame left tab and
        // hides the role panel, in that order.
        SendNotification("show_create", true);
        SendNotification("show_create1", true);
        SendNotification("reset_create1");
        SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        SendNotification("show_role", false);
    }

    //添加toggle
    public void LoadToggles()
    {
        // Old toggles are destroyed first so a rebuild never doubles the list; the cached id is
        // read before the loop so the matching new toggle can be turned on as it is built.
        View.RemoveTogglesInPanelCustom();
        string selId = GetSelected();
        for (int i = 0; i < CustomRoleData.data.roles.Count; i++)
        {
            // Per-iteration copy captured by the name-edit delegate, so each toggle writes to its
            // own role slot rather than to the final value of i.
            int index = i;
            //新建一个UIButton的对象
            var newToggle = CustomToggle_manager.get();
            // The GameObject name carries the role id; the click and hover handlers read it back
            // as the selection key.
            newToggle.name = CustomRoleData.data.roles[i].id;

            Texture2D icontex = LoadUtils.loadTexture(CustomRoleData.data.roles[i].icon);
            Transform imageTrans = newToggle.transform.Find("front");
            // When the icon fails to load, the toggle keeps its default front image.
            if (icontex)
            {
                // Uses the whole texture as the sprite, with the pivot at the bottom-left corner
                // (0,0).
                Sprite sprite = Sprite.Create(icontex, new Rect(0, 0, icontex.width, icontex.height), new Vector2(0, 0));
                imageTrans.GetComponent<Image>().sprite = sprite;
            }

            newToggle.transform.SetParent(View.content, false);
            // Lets a drag that starts on a toggle scroll the list instead of being swallowed by
            // the toggle.
            newToggle.GetComponent<PropogateDrag>().scrollView = View.scrollView;
            newToggle.GetComponent<Toggle>().group = View.togglegroup;


            //设置toggle上文字
            newToggle.GetComponentInChildren<InputField>().text = CustomRoleData.data.roles[i].name;
            //toggle文字改变时改变名称
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener(delegate (string value)
            {
                // Every keystroke renames the role, writes the data to JSON and requests
                // CustomRoleData.Json2Instance through ProcessSender, so the reloaded data matches
                // the typed name.
                CustomRoleData.data.roles[index].name = value;
                CustomRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance"});
            }
            );

            //toggle点击后切换聚焦的组件
            EventListener.Get(newToggle.gameObject).onLeftClick = delegate (PointerEventData e)
            {
                // Makes this role current: it sets selId, activates the role by id through
                // RoleManager.ActiveCustom, stores the id in the scene cache and turns the toggle
                // on.
                CustomRoleData.selId = newToggle.name;
                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall(){
                           Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom",
                           parameters = new FunParam[]{new FunParam(){StringValue = newToggle.name}}});
                SetSelected(newToggle.name);
                newToggle.GetComponent<Toggle>().isOn = true;
            };

            //鼠标悬停的时候显示操作蒙版
            GameObject toggleHoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction[]
            {
                new HoverAction(){action = ()=>{ RemoveToggle();}, type = ActionType.Delete},
                new HoverAction(){action = ()=>{EditToggle();}, type = ActionType.Edit},
            });
            
            // The mask's Delete and Edit actions take no id; they act on CustomRoleData.selId,
            // which the onEnter handler below sets to this toggle's id.
            toggleHoverMask.transform.SetParent(newToggle.transform, false);
            // Lays the mask over the icon image with the same position and size, hidden until the
            // pointer enters.
            toggleHoverMask.transform.position = imageTrans.transform.position;
            toggleHoverMask.GetComponent<RectTransform>().sizeDelta = imageTrans.GetComponent<RectTransform>().sizeDelta;
            toggleHoverMask.SetActive(false);
            EventListener.Get(newToggle).onEnter = delegate (PointerEventData e)
            {
                CustomRoleData.selId = newToggle.name;
                toggleHoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = delegate (PointerEventData e)
            {
                toggleHoverMask.SetActive(false);
            };


            // Restores the cached selection after a rebuild; with an empty id no toggle is turned
            // on.
            if (!string.IsNullOrEmpty(selId) && newToggle.name == selId)
                newToggle.GetComponent<Toggle>().isOn = true;
        }
    }

    void SetSelected(string id)
    {
        // SceneData.data.cache is also written by the VRM panel, so roleType records which list
        // roleIndex belongs to.
        SceneData.data.cache.roleType = (int)RoleType.CustomRole;
        SceneData.data.cache.roleIndex = id;
    }
    string GetSelected()
    {
        SceneCache cache = SceneData.data.cache;
        // Returns the id only when the cache exists, roleType is not -1, roleIndex is non-empty
        // and the type is the custom one. Otherwise it returns "", which LoadToggles treats as no
        // selection.
        if (cache != null && cache.roleType != -1 && !string.IsNullOrEmpty(cache.roleIndex))
            if (cache.roleType == (int)RoleType.CustomRole)
                return cache.roleIndex;
        return "";
    }

    /// <summary>
    /// 清空所有toggle选择
    /// </summary>
    public void ClearSelection()
    {
        // Uses the default GetComponentsInChildren, so only toggles on active objects are found
        // and cleared.
        var tempToggleArray = View.gameObject.GetComponentsInChildren<Toggle>();
        if (tempToggleArray.Length != 0)
        {
            foreach (var item in tempToggleArray)
            {
                item.isOn = false;
            }
        }
    }


    public void EditToggle()
    {
        Onclick_Edit_2();
    }
    public void Onclick_Edit_1()
    {
        // Closes the message box, then runs the same edit path as EditToggle.
        messageBox_manager.Close();
        Onclick_Edit_2();
    }
    public void Onclick_Edit_2()
    {
        // Activates and selects the hovered role (selId). It then opens the create screen with the
        // role-setting page rather than the second creation page.
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall(){
                           Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom",
                           parameters = new FunParam[]{new FunParam(){StringValue = CustomRoleData.selId}}});
        SetSelected(CustomRoleData.selId);
        messageBox_manager.Close();
        SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        SendNotification("show_create", true);
        SendNotification("show_create1", false);
        SendNotification("show_roleSetting", true);

        CustomRole tempRole = CustomRoleData.data.FindRole(CustomRoleData.selId);
        int count = ParamData.data.models.Count;
        for (int i = 0; i < count; i++)
        {
            if (ParamData.data.models[i].name == tempRole.paramName)
            {
                break;
            }
        }
    }

    /// <summary>
    /// 点击右上角△退出按钮后的逻辑
    /// </summary>
    public void OnClick_Save()
    {
        // Closes the dialog, returns to the creation screen with role settings shown, and hides
        // this panel.
        messageBox_manager.Close();
        SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        SendNotification("show_create", true);
        SendNotification("show_roleSetting", true);

        View.gameObject.SetActive(false);
    }


    public void RemoveToggle()
    {
        // FindRole is given the hovered selId for the role name in the message; the buttons route
        // to Onclick_Delete and OnClick_Cancel.
        messageBox_manager.getDoubleButton("确认删除", "删除【" + CustomRoleData.data.FindRole(CustomRoleData.selId).name + "】 角色将无法恢复", "删除", "取消", Onclick_Delete, OnClick_Cancel);
    }
    public void OnClick_Cancel()
    {
        messageBox_manager.Close();
    }
    public void Onclick_Delete()
    {
        // Removes the hovered role, saves the JSON and requests a reload through ProcessSender
        // before anything is activated.
        CustomRoleData.data.RemoveItem(CustomRoleData.selId);
        CustomRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "CustomRoleData", MethodName = "Json2Instance"});

        // When roles remain, the first one is activated by index 0 and cached as selected. When
        // none remain but a role is shown, that role is hidden.
        if (CustomRoleData.data.roles.Count > 0)
        {
            ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "ActiveCustom", parameters = new FunParam[]{new FunParam(){IntValue = "0"}}});
            SetSelected(CustomRoleData.data.roles[0].id);
        }
        else if(RoleManager.roleCurrent != null)
        {
            ProcessSender.Instance.DoProcessCall(new FunCall(){Namespace = "AppMain", className = "RoleManager", MethodName = "SetRoleVisible", parameters = new FunParam[]{new FunParam(){BoolValue = false.ToString()}}});
        }
        // selId is cleared before the rebuild so no handler reads the id of the deleted role.
        CustomRoleData.selId = null;
        LoadToggles();
        messageBox_manager.Close();
    }
}
