/*
 * Mediator for the UI root: it looks up UIRootView on the given GameObject and sends a "play"
 * notification with no body from OnClickPlay. It lists "reset_canvas" as its only notification of
 * interest.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.UI;

public class UIRootMediator : PureMVC.Patterns.Mediator
{
    public new const string NAME = "UIRootMediator";

    UIRootView View;
    public UIRootMediator(object viewComponent) : base(NAME, viewComponent)
    {
        if (ViewComponent != null)
        {
            // View stays null when no view component is passed.
            View = ((GameObject)ViewComponent).GetComponent<UIRootView>();
        }
        Debug.Log("panel mediator");
    }

    public void OnClickPlay()
    {
        Debug.Log("start game");
        SendNotification("play");
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "reset_canvas")
        {
            float scale = (float)notification.Body;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>()
        {
            "reset_canvas"
        };
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {
    }

}
