/*
 * Shows or hides the first creation panel on SHOW_CREATE1, whose body must be a bool, and tells
 * its view to reset its upload state on RESET_CREATE1. PanelCreateMediator registers it with the
 * panel's child GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using CdMsg;

public class PanelCreate1Mediator : Mediator
{
    public new const string NAME = "PanelCreate1Mediator";
    PanelCreate1View View;
    public PanelCreate1Mediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelCreate1View>();
    }
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == NotifyMediator.SHOW_CREATE1)
        {
            // Any body that is not a bool makes this cast throw.
            bool show = (bool)notification.Body;
            View.gameObject.SetActive(show);
        }
        else if (notification.Name == NotifyMediator.RESET_CREATE1)
        {
            View.UpLoadingReset();
        }
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> list = new List<string>();
        list.Add(NotifyMediator.SHOW_CREATE1);
        list.Add(NotifyMediator.RESET_CREATE1);
        return list;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
