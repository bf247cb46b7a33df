/*
 * PureMVC mediator that shows, hides or resets the role-setting panel in response to two
 * notifications, letting the view handle exit when it isn't completed.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using System.Collections.Generic;

public class PanelRoleSettingMediator :Mediator {

    public const string NAME = "PanelRoleSettingMediator";
    /// <summary>
    /// Taken from the view GameObject at construction; completed is set to true there, so a hide
    /// before any edit is a plain hide.
    /// </summary>
    private PanelRoleSettingView View;

    private PlayerDataProxy playerData;

    public PanelRoleSettingMediator(object viewComponent): base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelRoleSettingView>();
        View.completed = true;

    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_roleSetting")
        {
            // The body must be a bool; any other body fails the cast.
            if ((bool)notification.Body)
            {

                View.gameObject.SetActive(true);
            }
            else
            {
                // When completed is false, hiding doesn't happen directly: the left bar is
                // switched to the role face frame and OnExitClick handles leaving.
                if (View.completed)
                {
                    View.gameObject.SetActive(false);
                }
                else
                {
                    Facade.SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
                    View.OnExitClick();
                }
            }

        }
        else if(notification.Name == "reset_roleSetting")
        {
            View.ResetView();
        }
    }

    /// <summary>
    /// Only these two names reach HandleNotification; a new case there also needs its name added
    /// here.
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        var noti = new List<string>
        {
            "show_roleSetting",
            "reset_roleSetting"
        };

        return noti;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }


}
