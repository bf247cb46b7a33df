/*
 * Controls the create panel and, when constructed, registers mediators for its two child panels,
 * so they exist as soon as this one does. On SHOW_CREATE it shows or hides the panel and sends
 * SHOW_HOTKEY with the opposite value, so the hotkey bar is hidden while the panel is open. A hide
 * request while role setting is unfinished leaves the panel open and routes to the setting view's
 * exit handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class PanelCreateMediator : Mediator
{
    public new const string NAME = "PanelCreateMediator";
    PanelCreateView View;
    PlayerDataProxy playerData;
    public PanelCreateMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelCreateView>();
        // The player-data proxy must already be registered, or this is null.
        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        // The create1 child is searched with true and the role-setting child with false as the
        // third argument of FindGameObjectInChildren.
        GameObject create1Obj = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_display_create1", true);
        Facade.RegisterMediator(new PanelCreate1Mediator(create1Obj));

        GameObject roleSetObj = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Panel_display_roleSetting", false);
        Facade.RegisterMediator(new PanelRoleSettingMediator(roleSetObj));
    }
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == NotifyMediator.SHOW_CREATE)
        {
            bool show = (bool)notification.Body;
            if (show == false)
            {
                // Hiding with role setting completed closes the setting view first and then hides
                // the whole panel.
                if (View.viewSetting.completed)
                {
                    View.viewSetting.gameObject.SetActive(false);
                }
                else
                {
                    // With role setting unfinished, the hide stops here: it sends set_left with 3,
                    // runs the exit handler, and leaves both the panel and the hotkey bar as they
                    // are.
                    PureMVC.Patterns.Facade.Instance.SendNotification("set_left", 3);
                    View.viewSetting.OnExitClick();
                    return;
                }
            }
            View.gameObject.SetActive((bool)notification.Body);
            PureMVC.Patterns.Facade.Instance.SendNotification(NotifyMediator.SHOW_HOTKEY, !show);
        }
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> list = new List<string>();
        list.Add(NotifyMediator.SHOW_CREATE);
        return list;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
