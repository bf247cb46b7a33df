/*
 * Builds and drives the list of default expressions: one toggle per entry in
 * ExpressionData.data.exps, placed under the view's exp_group_ and shown or hidden by the
 * "show_defaultexp" notification. A left click on a toggle asks the other process, through
 * ProcessSender, to play that expression by its list index. While HotKeyData.isSetting is true,
 * dragging a toggle carries a copy of its icon across the screen, and dropping it on an object
 * tagged "HotKeyPoll" writes the expression into that hot key slot. The new slot data is then
 * saved to JSON, the other process is told to reload it, and a BI event is logged.
 */
using System.Collections;
using System.Collections.Generic;
using AppMain;
using BI;
using CdMsg;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelDefaultExpMediator : Mediator
{
    public new const string NAME = "PanelDefaultExpMediator";
    private PanelDefaultExpView View;

    public PanelDefaultExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject carrying PanelDefaultExpView, or the cast or the
        // lookup fails. The toggles are built here at once, so ExpressionData.data has to be
        // loaded before this mediator is created.
        View = ((GameObject)ViewComponent).GetComponent<PanelDefaultExpView>();
        LoadToggles();
    }

    #region 接收通知

    public override void HandleNotification(PureMVC.Interfaces.INotification notification)
    {
        switch (notification.Name)
        {
            case "show_defaultexp":
                // The notification body must be a boxed bool; any other body makes the cast throw.
                View.gameObject.SetActive((bool)notification.Body);
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifacation = new List<string>();
        notifacation.Add("show_defaultexp");
        return notifacation;
    }

    #endregion

    #region 注册/移除

    public override void OnRegister()
    {

    }

    public override void OnRemove()
    {

    }

    #endregion

    /// <summary>
    /// Creates one toggle per default expression and wires its click and drag handlers; the work
    /// happens only while exp_group_ has no children.
    /// </summary>
    public void LoadToggles()
    {
        // Calling this again after the toggles exist does nothing, so the list is never
        // duplicated.
        if (View.exp_group_.childCount == 0)
        {
            for (int i = 0; i < ExpressionData.data.exps.Count; i++)
            {
                // A fresh copy per pass is captured by the handlers below; the shared loop
                // variable would leave every handler holding exps.Count once the loop ends.
                int index = i;
                GameObject newToggle = CustomToggle_manager.get();
                newToggle.transform.SetParent(View.exp_group_, false);
                newToggle.GetComponent<Toggle>().group = View.exp_toggle_group;
                newToggle.GetComponentInChildren<InputField>().text = ExpressionData.data.exps[i].name;
                // The name is shown in an InputField but cannot be edited from this list.
                newToggle.GetComponentInChildren<InputField>().interactable = false;
                // Hands drags on the toggle on to the scroll view so the list can still be
                // scrolled by dragging an item.
                newToggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = View.scrollView;
                Texture2D tmpTexture = LoadUtils.loadTexture(ExpressionData.data.exps[i].icon, false);
                // If the icon fails to load, the toggle keeps whatever sprite its "front" image
                // already has.
                if (tmpTexture)
                {
                    // The sprite covers the whole texture and its pivot (0,0) is the bottom-left
                    // corner.
                    Sprite tmpSprite = Sprite.Create(tmpTexture, new Rect(0, 0, tmpTexture.width, tmpTexture.height), new Vector2(0, 0));
                    newToggle.transform.Find("front").GetComponent<Image>().sprite = tmpSprite;
                }
                EventListener.Get(newToggle.gameObject).onLeftClick = (PointerEventData e) =>
                {
                    FunCall fc = new FunCall()
                    {
                        Namespace = "AppMain",
                        className = "ExpressionManager",
                        MethodName = "playExp",
                        parameters = new FunParam[] { new FunParam() { IntValue = index.ToString() } }
                    };
                    // The index is sent as a string parameter, so toggle 2 plays exps[2] in the
                    // receiving process.
                    ProcessSender.Instance.DoProcessCall(fc);
                };
                //长按绑定快捷键
                EventListener.Get(newToggle.gameObject).onBeginDrag = (PointerEventData e) =>
                {

                    // Dragging does nothing unless hot key setting mode is on; onDrag and
                    // onEndDrag check the same flag.
                    if (HotKeyData.isSetting)
                    {
                        //生成拖拽物体
                        HotKeyDragObj.dragObj = Object.Instantiate<GameObject>(newToggle.transform.Find("front").gameObject, View.transform.parent.parent);
                        // The hot key being dragged is kept in static HotKeyDragObj fields, which
                        // the drop handler reads later; its type is always Expression here.
                        HotKeyDragObj.hotkey = new ModelHotKey(newToggle.transform.GetComponentInChildren<InputField>().text)
                        {
                            name = ExpressionData.data.exps[index].name,
                            type = HotKeyType.Expression.ToString(),
                            mapId = ExpressionData.data.exps[index].id
                        };
                        RectTransform dragObjRT = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                        // The dragged copy is forced to 72 by 72 units, whatever the size of the
                        // original icon.
                        dragObjRT.sizeDelta = Vector2.one * 72f;
                        Vector3 globalMouse;
                        // The screen point is turned into a world point on the rect's plane; the
                        // position changes only when that conversion succeeds.
                        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(dragObjRT, e.position,
                            e.pressEventCamera, out globalMouse))
                        {
                            dragObjRT.position = globalMouse;
                        }
                    }
                };
                EventListener.Get(newToggle.gameObject).onDrag = (PointerEventData e) =>
                {
                    if (HotKeyData.isSetting)
                    {
                        DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
                    }
                };
                EventListener.Get(newToggle.gameObject).onEndDrag = (PointerEventData e) =>
                {
                    if (HotKeyData.isSetting)
                    {
                        //接触其他按钮
                        PointerEventData curPoint = new PointerEventData(EventSystem.current);
                        // The drop point is the current mouse position, not the position stored in
                        // the drag event.
                        curPoint.position = Input.mousePosition;
                        List<RaycastResult> results = new List<RaycastResult>();
                        EventSystem curEventSystem = EventSystem.current;
                        // With no current EventSystem the results list stays empty, so nothing is
                        // assigned and the drag copy is just destroyed.
                        if (curEventSystem)
                        {
                            curEventSystem.RaycastAll(curPoint, results);
                        }

                        for (int j = 0; j < results.Count; j++)
                        {
                            // Every hit carrying the "HotKeyPoll" tag is written, so two
                            // overlapping slots would both receive the expression.
                            if (results[j].gameObject.CompareTag("HotKeyPoll"))
                            {
                                // The slot index is the slot's sibling index minus one, so one
                                // child sits in front of the slots; a slot that is the third child
                                // (sibling index 2) maps to models[1].
                                int hotKeyIndex = results[j].gameObject.transform.GetSiblingIndex() - 1;
                                ModelHotKey modelHotKey = HotKeyData.data.models[hotKeyIndex];
                                // The old icon of the slot is cleared before its fields are
                                // overwritten.
                                HotKeyData.data.ClearItemIcon(hotKeyIndex);
                                modelHotKey.name = HotKeyDragObj.hotkey.name;
                                modelHotKey.mapId = HotKeyDragObj.hotkey.mapId;
                                modelHotKey.type = HotKeyDragObj.hotkey.type;
                                Sprite tmpIcon = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                                Texture2D tmpIconTexture = tmpIcon.texture;
                                // Action hot keys store an unread version of the icon texture,
                                // while every other type stores the dragged texture as it is.
                                if(modelHotKey.type == HotKeyType.Action.ToString())
                                    LoadUtils.saveTexture(LoadUtils.getUnreadTexture(tmpIconTexture), modelHotKey.icon);//存为未读表情图标
                                else
                                    LoadUtils.saveTexture(tmpIconTexture, modelHotKey.icon);//存为默认表情图标
                                // Takes the second Image found under the hit object and shows the
                                // dropped icon in it.
                                results[j].gameObject.GetComponentsInChildren<Image>()[1].sprite = tmpIcon;
                                results[j].gameObject.GetComponentInChildren<Text>().text =
                                    HotKeyDragObj.hotkey.name;
                                // The hot key data is written to JSON first, and only then is the
                                // other process asked to reload it through Json2Instance.
                                HotKeyData.Instance2Json();
                                ProcessSender.Instance.DoProcessCall(new FunCall
                                {
                                    Namespace = "AppMain",
                                    className = "HotKeyData",
                                    MethodName = "Json2Instance",
                                });
                                //数据采集  open
                                BILog.Instance().LogEvent_EMOJI_USE_SHORTCUT(modelHotKey.mapId, modelHotKey.name );
                                //数据采集  end
                            }
                        }
                        // The drag copy is destroyed on every drop, whether or not it landed on a
                        // slot.
                        Object.Destroy(HotKeyDragObj.dragObj);
                    }
                };
            }
        }
    }
}
