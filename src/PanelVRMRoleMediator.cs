/*
 * Connects the VRM role sub-panel to PureMVC. show_VRMrole carries a bool that activates or hides
 * the PanelVRMRoleView, and refresh_VRMrole makes it rebuild its toggles. PanelRoleMediator
 * registers this mediator and sends show_VRMrole true when tab index 3 is chosen.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelVRMRoleMediator : Mediator
{
    public new const string NAME = "PanelVRMRoleMediator";

    PanelVRMRoleView View;

    public PanelVRMRoleMediator(object viewComponent) : base(NAME, viewComponent)
    {
        if (ViewComponent != null)
        {
            View = ((GameObject)ViewComponent).GetComponent<PanelVRMRoleView>();
        }
    }

    public override void HandleNotification(INotification notification)
    {
        string n = notification.Name;

        if (n == "show_VRMrole")
        {
            // The body is unboxed as a bool, so any other body type throws here.
            bool b = (bool)notification.Body;
            View.gameObject.SetActive(b);
        }
        else if (n == "refresh_VRMrole")
        {
            View.LoadToggles();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        var notificationInterests = new List<string>();
        notificationInterests.Add("show_VRMrole");
        notificationInterests.Add("refresh_VRMrole");
        return notificationInterests;
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }
}
