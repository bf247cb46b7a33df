/*
 * Drives the left tab bar: a toggle turning on broadcasts a set of show_* notifications in which
 * only the matching panel gets true. Other code selects a tab with set_left and shows or hides the
 * mask with enable_left, and the settings button sends show_setting.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelLeftMediator : Mediator
{
    public new const string NAME = "PanelLeftMediator";

    PanelLeftView View;

    PlayerDataProxy playerData;

    public PanelLeftMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelLeftView>();

        playerData = Facade.RetrieveProxy(PlayerDataProxy.NAME) as PlayerDataProxy;

        int i = 0;
        foreach (Toggle t in View.toggles)
        {
            // k copies i on each pass so every listener keeps its own tab index; capturing i
            // directly would give every listener the final count.
            int k = i;
            t.onValueChanged.AddListener(delegate (bool isOn) { OnValueChanged(k, isOn); });
            i++;
        }

        View.btnSetting.onClick.AddListener(onSetting);

        // Sent once at construction with a null body.
        SendNotification("show_facecapture");

        // The staging label is visible only when HttpHelper.IsPsdEnvStaging is true.
        View.text_staging.gameObject.SetActive(HttpHelper.IsPsdEnvStaging);

    }

    private void OnValueChanged(int index, bool b)
    {
        // Off events are ignored, so only the tab turning on drives the panels. For example, index
        // 4 sends show_action true and false to every other panel. Index 3 turns on both
        // show_create and show_create1, and show_ExpMapping and show_editexp are always sent
        // false.
        if (b)
        {
            if (index == 2)
            {
                BI.BILog.Instance().LogEvent_SHOW_SCENE_UPLOAD_BUTTON();
            }
            else if (index == 3)
            {
                BI.BILog.Instance().LogEvent_SHOW_PSD_UPLOAD_BUTTON();
            }

            SendNotification("show_facecapture", (index == 0) && b);
            SendNotification("show_role", (index == 1) && b);
            SendNotification("show_scene", (index == 2) && b);
            SendNotification("show_action", (index == 4) && b);
            SendNotification("show_expression", (index == 5) && b);
            SendNotification("show_screenShot", (index == 6) && b);
            SendNotification("show_mcn", (index == 7) && b);
            SendNotification("show_create", (index == 3) && b);
            SendNotification("show_create1", (index == 3) && b);
            SendNotification("show_ExpMapping", false);
            SendNotification("show_editexp", false);
        }
    }

    private void onSetting() { SendNotification("show_setting", true); }

    public override void HandleNotification(INotification notification)
    {
        string n = notification.Name;

        if (n == "set_left")
        {
            int index = (int)notification.Body;
            // Setting isOn fires the toggle's listener, so this runs OnValueChanged just as a
            // click would. An index outside the toggles array throws.
            View.toggles[index].isOn = true;
        }
        else if (n == "enable_left")
        {
            // A true body hides the mask and false shows it.
            View.mask.gameObject.SetActive(!(bool)notification.Body);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        var notificationInterests = new List<string>();
        notificationInterests.Add("set_left");
        notificationInterests.Add("enable_left");
        return notificationInterests;
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }

}
