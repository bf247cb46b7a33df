/*
 * Shows or hides the settings view from the boolean body of "show_setting". It forwards the same
 * value as a "mask_window" notification, so that whatever handles that notification shows or hides
 * a mask together with the panel.
 */
using PureMVC.Patterns;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using AppMain;

public class PanelSettingsMediator : Mediator
{
    public new const string NAME = "PanelSettingsMediator";
    PanelSettingsView View;
    public PanelSettingsMediator(object viewComponent) : base(NAME, viewComponent)
    {
        if (ViewComponent != null)
            View = ((GameObject)ViewComponent).GetComponent<PanelSettingsView>();
    }
    
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_setting")
        {
            bool state = (bool)notification.Body;
            View.gameObject.SetActive(state);
     
            Facade.SendNotification("mask_window", state);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_setting",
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
