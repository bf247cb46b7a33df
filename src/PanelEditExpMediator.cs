/*
 * Shows and hides the expression editing panel when a "show_editexp" notification arrives. A true
 * body always opens it. A false body closes it only if the view's completed flag is set; otherwise
 * it sends "set_left" with 5 and opens the view's exit confirmation.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using UnityEngine;

public class PanelEditExpMediator : Mediator
{
    public new const string NAME = "PanelEditExpMediator";

    private PanelEditExpView View;

    public PanelEditExpMediator(object viewComponent)
        : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelEditExpView>();
        // The flag starts true, so a close request before the first edit hides the panel at once;
        // enabling the view sets it to false.
        View.completed = true;
    }

    #region 接收通知
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_editexp":
                if ((bool)notification.Body)
                {
                    View.gameObject.SetActive(true);
                }
                else
                {
                    // An edit that is still open is not closed directly; the user must confirm
                    // through the dialog, and its confirm path sets completed before sending
                    // "show_editexp" false again.
                    if (View.completed)
                    {
                        View.gameObject.SetActive(false);
                    }
                    else
                    {
                        SendNotification("set_left", 5);
                        View.OnExitClick();
                    }
                }
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifacation = new List<string>();
        notifacation.Add("show_editexp");
        return notifacation;
    }
    #endregion

    #region 注册/移除
    override public void OnRegister()
    {

    }

    override public void OnRemove()
    {

    }
    #endregion
}
