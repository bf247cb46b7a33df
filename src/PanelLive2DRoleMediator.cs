/*
 * Binds PanelLive2DRoleView to PureMVC with two notifications: "show_live2Drole" shows or hides
 * the view's GameObject from a bool body, and "refresh_live2Drole" rebuilds its tiles through
 * LoadToggles and ignores the body.
 */
using AppMain;
using AppMain.UIExpansion;
using CDTU.Utils;
using CdMsg;
using HoneyFramework;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelLive2DRoleMediator : Mediator
{
    public new const string NAME = "PanelLive2DRoleMediator";
    private PanelLive2DRoleView View;
    public PanelLive2DRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // viewComponent must be a GameObject carrying PanelLive2DRoleView; otherwise View stays
        // null and both notification branches fail.
        View = ((GameObject)viewComponent).GetComponent<PanelLive2DRoleView>();
        
    }
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_live2Drole")
        {
            View.gameObject.SetActive((bool)notification.Body);
        } else if (notification.Name == "refresh_live2Drole") {

            View.LoadToggles();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notificationList = new List<string>();
        notificationList.Add("show_live2Drole");
        notificationList.Add("refresh_live2Drole");
        return notificationList;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
