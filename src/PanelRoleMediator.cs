/*
 * Runs the role tab area. At construction it makes sure a valid role is active, wires the four tab
 * toggles and registers one child mediator per sub-panel found by name. Tab changes are broadcast
 * as four show_* notifications and logged to BI as from/to pairs. From outside, show_role shows or
 * hides the whole view and set_role selects a tab by index.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelRoleMediator : Mediator
{
    public new const string NAME = "PanelRoleMediator";

    PanelRoleView View;

    PlayerDataProxy playerData;

    public PanelRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelRoleView>();
        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        InitDefaultRole();

        int i = 0;
        foreach (Toggle t in View.toggles)
        {
            int k = i;
            t.onValueChanged.AddListener(delegate (bool isOn) { OnValueChanged(k, isOn); });
            i++;
        }

        // Child panels are looked up by GameObject name, so these strings must match the
        // hierarchy.
        GameObject panelDefaultRole = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_DefaultRole");
        Facade.RegisterMediator(new PanelDefaultRoleMediator(panelDefaultRole));
        GameObject panelLive2D = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_Live2D");
        Facade.RegisterMediator(new PanelLive2DRoleMediator(panelLive2D));
        GameObject panelCustom = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_Custom");
        Facade.RegisterMediator(new PanelCustomRoleMediator(panelCustom));
        GameObject panelVRM = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_VRM");
        Facade.RegisterMediator(new PanelVRMRoleMediator(panelVRM));
    }

    /// <summary>
    /// Falls back to the default role when the cached role is unusable: a null cache, a roleType
    /// outside 0 to 3, or an empty roleIndex. For example, roleType 5 asks
    /// RoleManager.ActiveDefault to load index "2". A non-null cache is then set to Default and "2"
    /// so it matches what was activated.
    /// </summary>
    void InitDefaultRole()
    {
        var cache = AppMain.SceneData.data.cache;
        if (cache == null || cache.roleType < 0 || cache.roleType > 3 || string.IsNullOrEmpty(cache.roleIndex))
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveDefault",
                parameters = new FunParam[] { new FunParam { IntValue = "2" } }
            });
            if (cache != null)
            {
                cache.roleType = (int)AppMain.RoleType.Default;
                cache.roleIndex = "2";
            }
        }
    }

    /// <summary>
    /// Holds the tab that last turned off until the next on event pairs with it for the BI log; -1
    /// means no switch is pending. Leaving tab 0 for tab 2, with the off event arriving first, logs
    /// (0, 2).
    /// </summary>
    int lastToggleOnIndex = -1;
    void OnValueChanged(int index, bool b)
    {
        if (!b) lastToggleOnIndex = index;
        else if (lastToggleOnIndex != -1)
        {
            BI.BILog.Instance().LogEvent_ROLE_TAB_SWITH(lastToggleOnIndex, index);
            lastToggleOnIndex = -1;
        }

        // These four sends depend only on index, not on b, so off events send them too.
        SendNotification("show_defautrole", index == 0); //第一级tab切换
        SendNotification("show_customrole", index == 1); //第一级tab切换
        SendNotification("show_live2Drole", index == 2); //第一级tab切换
        SendNotification("show_VRMrole", index == 3); //第一级tab切换
    }

    public override void HandleNotification(INotification notification)
    {
        string n = notification.Name;

        if (n == "show_role")
        {
            bool b = (bool)notification.Body;
            View.gameObject.SetActive(b);
        }
        else if (n == "set_role")
        {
            // Setting isOn raises the toggle's listeners, which runs OnValueChanged as a click
            // would.
            int index = (int)notification.Body;
            View.toggles[index].isOn = true;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        var notificationInterests = new List<string>();
        notificationInterests.Add("show_role");
        notificationInterests.Add("set_role");
        return notificationInterests;
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }

}
