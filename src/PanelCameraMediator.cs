/*
 * Shows or hides the camera panel when a SHOW_CAMERA notification arrives, and keeps no state
 * besides the PanelCameraView taken from its GameObject.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using UnityEngine;
using System.Collections.Generic;

public class PanelCameraMediator : Mediator
{
    public new const string NAME = "PanelCameraMediator";
    PanelCameraView View;
    public PanelCameraMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)base.ViewComponent).GetComponent<PanelCameraView>();
        Debug.Log("panel mediator");
    }
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case NotifyMediator.SHOW_CAMERA:
                // A body that is not a bool, null included, hides the panel instead of throwing on
                // a cast.
                if (notification.Body is bool)
                {
                    bool showCamera = (bool)notification.Body;
                    View.gameObject.SetActive(showCamera);
                }
                else
                {
                    View.gameObject.SetActive(false);
                }
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> list = new List<string>();
        list.Add(NotifyMediator.SHOW_CAMERA);
        return list;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
