/*
 * Shows or hides the expression recording panel when a "show_recordexp" notification arrives,
 * using the bool body as the active state. The constructor needs a GameObject with
 * PanelRecordExpView; registering and removing do nothing extra.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using UnityEngine;

public class PanelRecordExpMediator : Mediator
{
    public new const string NAME = "PanelRecordExpMediator";
    private PanelRecordExpView View;
    private int index_RightClick;

    public PanelRecordExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelRecordExpView>();
    }

    #region 接收通知
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_recordexp":
                // A body that is not a bool makes this cast throw.
                View.gameObject.SetActive((bool)notification.Body);
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifacation = new List<string>();
        notifacation.Add("show_recordexp");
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
