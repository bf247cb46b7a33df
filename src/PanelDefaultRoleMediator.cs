/*
 * Binds PanelDefaultRoleView to PureMVC. The mediator listens only for "show_defautrole" and shows
 * or hides the view's GameObject from the notification body, which must be a bool or the cast
 * throws.
 */
using AppMain;
using AppMain.UIExpansion;
using CDTU.Utils;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelDefaultRoleMediator : Mediator
{
    public new const string NAME = "PanelDefaultRoleMediator";
    private PanelDefaultRoleView View;
    private PlayerDataProxy playerData;

    public PanelDefaultRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // viewComponent must be a GameObject; if it has no PanelDefaultRoleView, GetComponent
        // returns null and HandleNotification fails.
        View = ((GameObject)viewComponent).GetComponent<PanelDefaultRoleView>();

    }
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name== "show_defautrole")
        {
            View.gameObject.SetActive((bool)notification.Body);
        }
       

    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notificationList = new List<string>();
        notificationList.Add("show_defautrole");
        return notificationList;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
