/*
 * Sets up the expression page. It loads ExpressionData locally, sends a Json2Instance FunCall for
 * it, and registers mediators for the default, create and record sub-panels. The tab toggles in
 * View.tgs choose which sub-panel is shown by sending one show notification per panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using AppMain;
using CdMsg;
using UnityDirectory;
using ArKit;

public class PanelExpressionMediator : Mediator
{
    public new const string NAME = "PanelExpressionMediator";

    PanelExpressionView View;
    bool isEditing = false;
    int index_RightClick;
    bool isRecording = true;

    public PanelExpressionMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = ((GameObject)ViewComponent).GetComponent<PanelExpressionView>();
        ExpressionData.Json2Instance();
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance"
        });
        int index = 0;
        foreach (var item in View.tgs)
        {
            // All lambdas share index, so each listener captures its own copy.
            var i = index++;
            item.onValueChanged.AddListener(
                (bool isOn) => { OnValueChanged(i, isOn); }
                );
        }

        GameObject panelDefault = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Default_Panel", true);
        Facade.RegisterMediator(new PanelDefaultExpMediator(panelDefault));

        GameObject panelCreate = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Create_Panel", false);
        Facade.RegisterMediator(new PanelCreateExpMediator(panelCreate));

        GameObject panelRecord = GameObjectUtility.Instance.FindGameObjectInChildren(View.gameObject, "Record_Panel", false);
        Facade.RegisterMediator(new PanelRecordExpMediator(panelRecord));
    }

    void OnValueChanged(int index, bool b)
    {
        // Every toggle change sends all three notifications. Turning on tab 1 sends false, true,
        // false, and turning a tab off sends false to all three.
        SendNotification("show_defaultexp", index == 0 & b);
        SendNotification("show_createexp", index == 1 & b);
        SendNotification("show_recordexp", index == 2 & b);
    }

    void onRecord(bool record)
    {
        // Stores the flag, and only when it is true sends SetExpDrive true; false sends nothing.
        isRecording = record;
        if (isRecording)
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetExpDrive",
                parameters = new FunParam[] { new FunParam { BoolValue = "true" } }
            });
    }

    void OnValueChanged(int index, float value)
    {
        // Sends SetFaceExpression with a fixed first argument of 0, then the index and the value
        // as text.
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetFaceExpression",
            parameters = new FunParam[] { new FunParam { IntValue = "0" }, new FunParam { IntValue = index.ToString() }, new FunParam { FloatValue = value.ToString() } }
        });
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_expression":
                View.gameObject.SetActive((bool)notification.Body);
                // On hide, expression drive is turned back on, and the notifications for the first
                // tab that is on are sent again.
                if (!(bool)notification.Body)
                {
                    ProcessSender.Instance.DoProcessCall(new FunCall
                    {
                        Namespace = "",
                        className = "AIHandler",
                        MethodName = "SetExpDrive",
                        parameters = new FunParam[] { new FunParam { BoolValue = "true" } }
                    });
                    int index = 0;
                    foreach (var item in View.tgs)
                    {
                        var i = index++;
                        if (item.isOn)
                        {
                            OnValueChanged(i, true);
                            break;
                        }
                    }
                }
                break;
            case "set_exp":
                int tabIndex = (int)notification.Body;
                // The body is a tab index. Setting isOn lets the toggle's own listener send the
                // show notifications when the value changes.
                View.tgs[tabIndex].isOn = true;
                break;
            default:
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>()
    {
        "show_expression",
        "set_exp"
    };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

    /// <summary>
    /// A face data layout with a track id and arrays for expressions, miscs and extended
    /// expressions.
    /// </summary>
    struct KsFaceInfo
    {
        public int track_id;
        public float[] expressions;
        public float[] miscs;
        public float[] extend_exps;
    }
}
