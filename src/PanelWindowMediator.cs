/*
 * Mediator that shows or hides the main window panel and its mask. It reacts to three
 * notifications, each carrying a bool body.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;

public class PanelWindowMediator : PureMVC.Patterns.Mediator
{
    public new const string NAME = "PanelWindowMediator";
    PanelWindowView View;
    public PanelWindowMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // View stays null when no view component is given, and any later notification would then
        // fail on it.
        if (ViewComponent != null)
        {
            View = ((GameObject)ViewComponent).GetComponent<PanelWindowView>();
        }
        Debug.Log("panel mediator");
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_window")
        {
            // Each branch casts Body to bool, so senders must pass a bool.
            View.gameObject.SetActive((bool)notification.Body);
        }
        else if (notification.Name == "mask_window")
        {
            View.mask.SetActive((bool)notification.Body);
        }
        else if (notification.Name == "mask_windowLoading")
        {
            bool flag = (bool)notification.Body;
            View.mask.SetActive(flag);
            // Switches the mask and its first child together, so the loading child appears only
            // while the mask is shown.
            View.mask.transform.GetChild(0).gameObject.SetActive(flag);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>()
        {
            "show_window",
            "mask_window",
            "mask_windowLoading"
        };
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {
    }

}
