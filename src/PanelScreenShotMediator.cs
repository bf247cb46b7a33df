/*
 * Shows or hides the screenshot panel from the boolean body of "show_screenShot". On
 * "enable_record" it calls the view's EnableRecord, which unlocks the record toggle once a
 * recording has been finished elsewhere. The view component must be a GameObject carrying
 * PanelScreenShotView.
 */
using UnityEngine;
using PureMVC.Patterns;
using System.Collections.Generic;
using PureMVC.Interfaces;

public class PanelScreenShotMediator : Mediator
{
    public new const string NAME = "PanelScreenShotMediator";
    PanelScreenShotView View;
    public PanelScreenShotMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelScreenShotView>();
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_screenShot")
        {
            View.gameObject.SetActive((bool)notification.Body);
        }
        else if (notification.Name == "enable_record")
        {
            View.EnableRecord();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_screenShot",
            "enable_record",
        };
    }

    public override void OnRegister()
    {
    }

    //对象销毁
    public override void OnRemove()
    {
    }
}
