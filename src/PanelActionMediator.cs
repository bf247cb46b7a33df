/*
 * Rebuilds the action panel's list of toggles each time a SHOW_ACTION notification with true
 * arrives, using a layout that depends on the current role type. VRM and default roles get one
 * toggle per 3D clip. Live2D roles ask another process for their action count and model index and
 * get a stop toggle plus one toggle per action. Custom roles get only a no-actions tip. Clicking a
 * toggle sends a play or stop call across processes and stores the index in index_Selected, so the
 * next rebuild checks the same toggle again. While HotKeyData.isSetting is true, a toggle can be
 * dragged onto a hotkey slot; the begin, drag and end handlers pass state through the static
 * HotKeyDragObj, so begin must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using AppMain;
using CdMsg;


public class PanelActionMediator : Mediator
{
    public new const string NAME = "PanelActionMediator";
    private PanelActionView View;

    /// <summary>
    /// Position of the last clicked toggle, kept across rebuilds. In the Live2D list, 0 is the stop
    /// toggle and action n is stored as n+1, so it lines up with toggle positions.
    /// </summary>
    private int index_Selected = 0;
    public PanelActionMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject that carries a PanelActionView, or the cast or
        // later View calls fail.
        View = ((GameObject)base.ViewComponent).GetComponent<PanelActionView>();
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == NotifyMediator.SHOW_ACTION)
        {
            // Body must be a bool or the cast throws; hiding the panel skips the rebuild.
            View.gameObject.SetActive((bool)notification.Body);
            if ((bool)notification.Body == true)
            {
                LoadToggles();
            }
        }
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> list = new List<string>();
        list.Add(NotifyMediator.SHOW_ACTION);
        return list;
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

    public void LoadToggles()
    {
        string roleType = null;

        // The role type comes from AppMain's roleType if it is set, otherwise from the scene
        // cache, otherwise it is Default.
        if (string.IsNullOrEmpty(AppMain.AppMain.GetInstance().roleType))
        {
            if (SceneData.data.cache == null)
            {
                roleType = RoleType.Default.ToString();
            }
            else
            {
                // The cached number is cast to RoleType and compared by name. A value with no enum
                // member prints as its digits, so -1 gives "-1", which the first branch below
                // treats like Default.
                roleType = ((RoleType)SceneData.data.cache.roleType).ToString();
            }
        }
        else
        {
            roleType = AppMain.AppMain.GetInstance().roleType;
        }

        // Old toggles are destroyed before new ones are added; without this, each rebuild would
        // append a second copy of the list.
        View.RemoveTogglesInPanelCustom();
        // Resets the no-actions notice; the Live2D-without-actions and Custom branches turn it
        // back on afterwards.
        View.SetIsHaveActions(true);

        if (roleType == RoleType.VRM.ToString() || roleType == RoleType.Default.ToString() || roleType == RoleType.Null.ToString() || roleType == "-1")
        {
            for (int a = 0; a < ActionManager.clips3d.Count; a++)
            {
                // A per-iteration copy, because the closures below would otherwise all capture the
                // shared loop variable and see its final value.
                int index = a;
                GameObject toggle = CustomToggle_manager.get();
                toggle.transform.SetParent(View.group_, false);
                toggle.GetComponent<Toggle>().group = View.group;

                Texture2D tex = ActionManager.clips3dIcon[a];
                if (tex)
                {
                    // The sprite covers the whole texture, with its pivot at the bottom-left
                    // corner.
                    Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                    toggle.transform.Find("front").GetComponent<Image>().sprite = sp;
                }
                // A clip without an icon takes the placeholder name that init gives an unknown icon.
                string name = tex ? ActionManager.clipTransName[tex.name] : "未定义";
                toggle.GetComponentInChildren<InputField>().text = name;
                toggle.GetComponentInChildren<InputField>().interactable = false;
                toggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = View.scrollView;

                EventListener.Get(toggle.gameObject).onLeftClick = delegate (PointerEventData e)
                {
                    // Recording the index before the call lets the next LoadToggles re-check this
                    // toggle.
                    index_Selected = index;
                    // The clip index goes to the other process as a string in IntValue.
                    CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                    {
                        Namespace = "AppMain",
                        className = "RoleManager",
                        MethodName = "PlayAction3D",
                        parameters = new FunParam[1] {
                                    new FunParam(){ IntValue = index.ToString() }},

                    });
                };

                // Restores the previous selection; the ToggleGroup keeps it the only toggle that
                // is on.
                if (a == index_Selected) toggle.GetComponent<Toggle>().isOn = true;

                EventListener.Get(toggle.gameObject).onBeginDrag = delegate (PointerEventData e)
                {
                    // Outside hotkey-setting mode, drags do nothing here.
                    if (HotKeyData.isSetting == false)
                        return;
                    // Clones the toggle's icon and parents it two levels above the panel, outside
                    // the toggle list, as the drag image.
                    HotKeyDragObj.dragObj = UnityEngine.Object.Instantiate(toggle.transform.Find("front").gameObject, View.transform.parent.parent);
                    // This model is what a drop copies into the slot: its type is Action and its
                    // mapId is the clip index, the same value a click would play.
                    HotKeyDragObj.hotkey = new ModelHotKey(toggle.GetComponentInChildren<InputField>().text) { name = name, type = HotKeyType.Action.ToString(), mapId = index.ToString() };

                    RectTransform rectTransform = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                    // The drag image is fixed at 72 by 72, whatever size the icon had.
                    rectTransform.sizeDelta = Vector2.one * 72;
                    // The clone is moved to the pointer only if the screen point converts to a
                    // world point on its rect.
                    if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, e.position, e.pressEventCamera, out Vector3 delPos))
                    {
                        rectTransform.position = delPos;
                    }
                };

                EventListener.Get(toggle.gameObject).onDrag = delegate (PointerEventData e)
                {
                    if (HotKeyData.isSetting == false)
                        return;

                    DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
                };

                EventListener.Get(toggle.gameObject).onEndDrag = delegate (PointerEventData e)
                {
                    if (HotKeyData.isSetting == false)
                        return;
                    // The drop test uses the current mouse position, not the position in the
                    // event.
                    PointerEventData data = new PointerEventData(EventSystem.current);
                    data.position = Input.mousePosition;

                    List<RaycastResult> results = new List<RaycastResult>();
                    if (EventSystem.current)
                    {
                        EventSystem.current.RaycastAll(data, results);
                    }
                    // Every raycast hit tagged HotKeyPoll gets the hotkey, so overlapping slots
                    // would all be written.
                    for (int i = 0; i < results.Count; i++)
                    {
                        if (results[i].gameObject.CompareTag("HotKeyPoll"))
                        {
                            // The slot's sibling position minus one is its index in models. For
                            // example, the third child (sibling index 2) maps to models[1].
                            int pollIndex = results[i].gameObject.transform.GetSiblingIndex() - 1;
                            ModelHotKey model = HotKeyData.data.models[pollIndex];
                            // The slot's old icon is cleared before its name, mapId and type are
                            // overwritten.
                            HotKeyData.data.ClearItemIcon(pollIndex);

                            model.name = HotKeyDragObj.hotkey.name;
                            model.mapId = HotKeyDragObj.hotkey.mapId;
                            model.type = HotKeyDragObj.hotkey.type;

                            Sprite dragSprite = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                            Texture2D tex2d = dragSprite.texture;

                            // Action hotkeys save their icon through getUnreadTexture, other types
                            // save the texture directly; in this branch the type is always Action.
                            if (model.type == HotKeyType.Action.ToString())
                                LoadUtils.saveTexture(LoadUtils.getUnreadTexture(tex2d), model.icon);
                            else
                                LoadUtils.saveTexture(tex2d, model.icon);
                            // The dragged sprite goes on the second Image found under the slot,
                            // and the label goes on its first Text.
                            results[i].gameObject.GetComponentsInChildren<Image>()[1].sprite = dragSprite;
                            results[i].gameObject.GetComponentInChildren<Text>().text = HotKeyDragObj.hotkey.name;

                            // The hotkey data is saved to JSON first, so the Json2Instance call
                            // that follows makes the other process reload the new assignment.
                            HotKeyData.Instance2Json();
                            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                            {
                                Namespace = "AppMain",
                                className = "HotKeyData",
                                MethodName = "Json2Instance"
                            });
                            BI.BILog.Instance().LogEvent_ACTION_USE_SHORTCUT(model.mapId, model.name);
                        }
                    }

                    // The drag clone is destroyed whether or not a slot was hit.
                    UnityEngine.Object.Destroy(HotKeyDragObj.dragObj);
                };
            }
        }
        else if (roleType == RoleType.Live2D.ToString())
        {
            // Each query's reply is read from MemoryMapper as a JSON int right after DoProcessCall
            // returns, then cleared before the next query.
            FunCall funcall = new FunCall()
            {
                Namespace = "AppMain",
                className = "ActionManager",
                MethodName = "GetLive2DActionCount"
            };
            CdMsg.ProcessSender.Instance.DoProcessCall(funcall);

            int count = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(MemoryMapper.ReadString());
            MemoryMapper.StringClear();
            // A count of zero or less shows the Live2D no-actions tip instead of any toggles.
            if (count > 0)
            {
                FunCall getLive2DIndex_funcall = new FunCall()
                {
                    Namespace = "AppMain",
                    className = "RoleManager",
                    MethodName = "GetLive2DIndex"
                };
                CdMsg.ProcessSender.Instance.DoProcessCall(getLive2DIndex_funcall);
                string msg = MemoryMapper.ReadString();
                // Index into Live2DRoleData.data.roles, used below for the action icon and the
                // hotkey mapId.
                int live2DIndex = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(msg);
                MemoryMapper.StringClear();

                // Builds count + 1 toggles: position 0 is a stop toggle, and positions 1 to count
                // play actions 0 to count-1. For example, count 3 gives four toggles, and toggle 3
                // plays action 2.
                for (int i = 0; i < count + 1; i++)
                {
                    GameObject toggle = CustomToggle_manager.get();

                    if (i == 0)
                    {
                        toggle.transform.SetParent(View.group_, false);
                        toggle.GetComponent<Toggle>().group = View.group;

                        // The stop toggle borrows the first 3D clip's icon and translated name.
                        Texture2D tex = ActionManager.clips3dIcon[i];
                        if (tex)
                        {
                            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                            toggle.transform.Find("front").GetComponent<Image>().sprite = sp;
                        }
                        string name = ActionManager.clipTransName[tex.name];
                        toggle.GetComponentInChildren<InputField>().text = name;
                        toggle.GetComponentInChildren<InputField>().interactable = false;

                        EventListener.Get(toggle.gameObject).onLeftClick = delegate (PointerEventData e)
                        {
                            // Stopping resets the selection to the stop toggle's position.
                            index_Selected = 0;
                            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                            {
                                Namespace = "AppMain",
                                className = "RoleManager",
                                MethodName = "StopAction",
                            });
                        };

                        EventListener.Get(toggle.gameObject).onBeginDrag = delegate (PointerEventData e)
                        {
                            if (HotKeyData.isSetting == false)
                                return;
                            HotKeyDragObj.dragObj = UnityEngine.Object.Instantiate(toggle.transform.Find("front").gameObject, View.transform.parent.parent);

                            // A stop hotkey is stored as an Action type with mapId "0".
                            HotKeyDragObj.hotkey = new ModelHotKey(toggle.GetComponentInChildren<InputField>().text) { name = name, type = HotKeyType.Action.ToString(), mapId = "0" };

                            RectTransform rectTransform = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                            rectTransform.sizeDelta = Vector2.one * 72;
                            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, e.position, e.pressEventCamera, out Vector3 delPos))
                            {
                                rectTransform.position = delPos;
                            }
                        };
                    }
                    else
                    {
                        int index = i - 1;
                        toggle.transform.SetParent(View.group_, false);
                        toggle.GetComponent<Toggle>().group = View.group;
                        // Every action toggle shows the current Live2D role's icon, loaded from
                        // its path.
                        Texture2D tex = LoadUtils.loadTexture(AppMain.Live2DRoleData.data.roles[live2DIndex].icon, false);
                        if (tex)
                        {
                            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                            toggle.transform.Find("front").GetComponent<Image>().sprite = sp;
                        }
                        // The label is a fixed prefix plus the 0-based action index.
                        string name = "动作" + (index);
                        toggle.GetComponentInChildren<InputField>().text = name;
                        toggle.GetComponentInChildren<InputField>().interactable = false;

                        EventListener.Get(toggle.gameObject).onLeftClick = delegate (PointerEventData e)
                        {
                            // Stored as index + 1 so it equals this toggle's position i when the
                            // list is rebuilt.
                            index_Selected = index + 1;
                            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                            {
                                Namespace = "AppMain",
                                className = "RoleManager",
                                MethodName = "PlayAction2D",
                                parameters = new FunParam[1] {
                                    new FunParam(){ IntValue = index.ToString() }},
                            });
                        };

                        // The first Text under the toggle shows the 1-based position i.
                        toggle.GetComponentsInChildren<Text>()[0].text = (i).ToString();

                        EventListener.Get(toggle.gameObject).onBeginDrag = delegate (PointerEventData e)
                        {
                            if (HotKeyData.isSetting == false)
                                return;
                            HotKeyDragObj.dragObj = UnityEngine.Object.Instantiate(toggle.transform.Find("front").gameObject, View.transform.parent.parent);
                            // For L2dAction hotkeys, mapId is the role id, a colon and the 0-based
                            // action index. For example, action 2 of a role with id 7 gives "7:2".
                            HotKeyDragObj.hotkey = new ModelHotKey(toggle.GetComponentInChildren<InputField>().text) { name = name, type = HotKeyType.L2dAction.ToString(),
                                mapId= AppMain.Live2DRoleData.data.roles[live2DIndex].id + ":" + index };

                            RectTransform rectTransform = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                            rectTransform.sizeDelta = Vector2.one * 72;
                            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, e.position, e.pressEventCamera, out Vector3 delPos))
                            {
                                rectTransform.position = delPos;
                            }
                        };
                    }

                    // This compares with position i, because index_Selected holds positions in
                    // this branch.
                    if (i == index_Selected) toggle.GetComponent<Toggle>().isOn = true;

                    EventListener.Get(toggle.gameObject).onDrag = delegate (PointerEventData e)
                    {
                        if (HotKeyData.isSetting == false)
                            return;

                        DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
                    };

                    EventListener.Get(toggle.gameObject).onEndDrag = delegate (PointerEventData e)
                    {
                        if (HotKeyData.isSetting == false)
                            return;
                        PointerEventData data = new PointerEventData(EventSystem.current);
                        data.position = Input.mousePosition;

                        List<RaycastResult> results = new List<RaycastResult>();
                        if (EventSystem.current)
                        {
                            EventSystem.current.RaycastAll(data, results);
                        }
                        for (int r = 0; r < results.Count; r++)
                        {
                            if (results[r].gameObject.CompareTag("HotKeyPoll"))
                            {
                                int pollIndex = results[r].gameObject.transform.GetSiblingIndex() - 1;
                                ModelHotKey model = HotKeyData.data.models[pollIndex];
                                HotKeyData.data.ClearItemIcon(pollIndex);

                                model.name = HotKeyDragObj.hotkey.name;
                                model.mapId = HotKeyDragObj.hotkey.mapId;
                                model.type = HotKeyDragObj.hotkey.type;

                                Sprite dragSprite = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                                Texture2D tex2d = dragSprite.texture;

                                // Here the stop toggle has the Action type and the action toggles
                                // have L2dAction, so only the stop icon goes through
                                // getUnreadTexture.
                                if (model.type == HotKeyType.Action.ToString())
                                    LoadUtils.saveTexture(LoadUtils.getUnreadTexture(tex2d), model.icon);
                                else
                                    LoadUtils.saveTexture(tex2d, model.icon);
                                results[r].gameObject.GetComponentsInChildren<Image>()[1].sprite = dragSprite;
                                results[r].gameObject.GetComponentInChildren<Text>().text = HotKeyDragObj.hotkey.name;

                                HotKeyData.Instance2Json();
                                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                                {
                                    Namespace = "AppMain",
                                    className = "HotKeyData",
                                    MethodName = "Json2Instance"
                                });
                                BI.BILog.Instance().LogEvent_ACTION_USE_SHORTCUT(model.mapId, model.name);
                            }
                        }

                        UnityEngine.Object.Destroy(HotKeyDragObj.dragObj);
                    };
                }
            }
            else
            {
                View.SetIsHaveActions(false, "当前live2D角色没有自带动作哦！");
            }
        }
        else if (roleType == RoleType.Custom.ToString())
        {
            // The cache is read without a null check, so it must be set whenever the role type is
            // Custom.
            int tabIndex = SceneData.data.cache.tabIndex;

            string tips = "PSD生成的角色无法使用动作哦！";

            // Tab 0 gets the general tip; any other tab keeps the PSD tip.
            if (tabIndex == 0)
            {
                tips = "当前角色无法使用动作哦！";
            }

            View.SetIsHaveActions(false, tips);
        }
    }
}
