using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

/// <summary>
/// Shows or hides the MCN page.
/// </summary>
public class PanelMcnMediator : Mediator
{
    public new const string NAME = "PanelMcnMediator";
    GameObject View;

    public PanelMcnMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = (GameObject)ViewComponent;
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_mcn")
        {
            View.SetActive((bool)notification.Body);
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_mcn" };
    }
}
