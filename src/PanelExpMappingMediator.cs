/*
 * Mediates the expression-mapping panel and listens only for "show_ExpMapping", whose bool body
 * shows the panel when true. A false body hides the panel only when the view reports completed.
 * Otherwise it sends "set_left" with 1 and runs the view's exit handler with true instead of
 * hiding.
 */
using AppMain;
using ExchangeUtils;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

//表情映射
public class PanelExpMappingMediator : Mediator
{
    public new const string NAME = "PanelExpMappingMediator";

    private PanelExpMappingView View;
    public PanelExpMappingMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // ViewComponent must be a GameObject that carries PanelExpMappingView, and the view
        // reference is fetched only here.
        View = ((GameObject)ViewComponent).GetComponent<PanelExpMappingView>();
        View.completed = true;
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_ExpMapping")
        {
            // The body must be a bool, or this cast throws.
            if ((bool)notification.Body)
            {
                View.gameObject.SetActive(true);
            }
            else
            {
                if(View.completed)
                {
                    View.gameObject.SetActive(false);
                }
                else
                {
                    Facade.SendNotification("set_left", 1);
                    View.OnBtnExitClick(true);
                }
            }
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_ExpMapping"
        };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }
}
