using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;

/// <summary>
/// Mediator for the top panel: its constructor finds PanelTopView on the GameObject and wires the
/// minimize and close buttons. Minimize goes through WindowsTools, and close quits the application.
/// With an empty interest list it never receives notifications.
/// </summary>
public class PanelTopMediator : PureMVC.Patterns.Mediator
{
    public new const string NAME = "PanelTopMediator";
    PanelTopView View;
    public PanelTopMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // ViewComponent must be a GameObject carrying PanelTopView, or the cast or the listener
        // wiring fails.
        View = ((GameObject)ViewComponent).GetComponent<PanelTopView>();
        View.btnMinisize.onClick.AddListener(onMiniSize);
        View.btnClose.onClick.AddListener(onClose);
    }

    void onMiniSize()
    {
        WindowsTools.ShowWindow(WindowsTools.ThisWnd, (int)WindowsTools.SW.SW_SHOWMINIMIZED);
    }

    void onClose()
    {
        Application.Quit();
    }

    public override void HandleNotification(INotification notification)
    {

    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>();
    }

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {
    }

}
