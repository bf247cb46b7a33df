/*
 * Routes two PureMVC notifications to the PanelHotKeyView on the given GameObject. show_hotkey
 * carries a bool that activates or hides the view, and refresh_hotkey redraws both the quick
 * buttons and the settings slots from the current hotkey data. Only names returned by
 * ListNotificationInterests reach HandleNotification.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelHotKeyMediator : Mediator
{
    public new const string NAME = "PanelHotKeyMediator";

    PanelHotKeyView View;

    public PanelHotKeyMediator(object viewComponent) : base(NAME, viewComponent)
    {
        if (ViewComponent != null)
        {
            View = ((GameObject)ViewComponent).GetComponent<PanelHotKeyView>();
        }
    }

    public override void HandleNotification(INotification notification)
    {
        string n = notification.Name;

        if (n == "show_hotkey")
        {
            // The body is unboxed as a bool, so any other body type throws here.
            bool b = (bool)notification.Body;
            View.gameObject.SetActive(b);
        }
        else if (n == "refresh_hotkey")
        {
            View.LoadHotKeyBtns();
            View.LoadHotKeySetting();
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        var notificationInterests = new List<string>();
        notificationInterests.Add("show_hotkey");
        notificationInterests.Add("refresh_hotkey");
        return notificationInterests;
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }
}
