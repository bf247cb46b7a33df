/*
 * Drives the panel that lists the user-created expressions in ExpressionData.data.createsExps. On
 * a show or refresh notification it destroys the old toggles and builds one pooled toggle per
 * entry, wiring rename, play, hover edit/delete and drag-to-hotkey handlers. After any change to
 * the list it serializes the data with Instance2Json and sends a FunCall naming
 * ExpressionData.Json2Instance through ProcessSender. The field index_RightClick holds the
 * selected entry: hovering or ToggleRightClick sets it, and EditToggle, RemoveToggle and
 * DeleteToggle act on the entry it names.
 */
using AppMain;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using ArKit;
using System.Collections.Generic;
using System.IO;
using UnityDirectory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelCreateExpMediator : Mediator
{
    public new const string NAME = "PanelCreateExpMediator";

    PanelCreateExpView View;
    int index_RightClick;

    public PanelCreateExpMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component must be a GameObject carrying PanelCreateExpView, or the cast fails,
        // and every later handler relies on View.
        View = ((GameObject)ViewComponent).GetComponent<PanelCreateExpView>();
        View.btnCreateNew.onClick.AddListener(() => { CreateNewExp(); });
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "show_createexp":
                // The body is the visibility flag, and the list is rebuilt on both show and hide.
                View.gameObject.SetActive((bool)notification.Body);
                LoadToggles();
                break;
            case "refresh_expCreate":
                LoadToggles();
                break;
            default:
                break;
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>()
    {
            "show_createexp",
            "refresh_expCreate"
    };
    }

    public override void OnRegister()
    {
    }

    public override void OnRemove()
    {
    }

    public void LoadToggles()
    {
        // The old toggles are destroyed first, so repeated calls do not stack duplicates under
        // toggleContent.
        View.RemoveTogglesInPanelCreate();

        for (int i = 0; i < ExpressionData.data.createsExps.Count; i++)
        {
            // This is a copy of i for the closures below: all lambdas share one for-loop variable,
            // so without the copy every handler would see the final count instead of its own
            // entry.
            int index = i;
            GameObject toggle = CustomToggle_manager.get();
            toggle.name = ExpressionData.data.createsExps[i].id;

            Texture2D tex = LoadUtils.loadTexture(ExpressionData.data.createsExps[i].icon, false);
            Transform front = toggle.transform.Find("front");
            // If the icon fails to load, the pooled toggle keeps whatever sprite its front image
            // already had.
            if (tex)
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                Sprite newsprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                front.GetComponent<Image>().sprite = newsprite;
            }

            toggle.transform.SetParent(View.toggleContent, false);
            toggle.GetComponent<Toggle>().group = View.toggleGroup;
            toggle.GetComponentInChildren<InputField>().text = ExpressionData.data.createsExps[i].name;
            toggle.GetComponentInChildren<InputField>().onValueChanged.AddListener((string value) =>
            {
                // Each keystroke renames the entry in place, serializes the data again and resends
                // Json2Instance.
                ExpressionData.data.createsExps[index].name = value;
                ExpressionData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "AppMain",
                    className = "ExpressionData",
                    MethodName = "Json2Instance"
                });
            });


            EventListener.Get(toggle.gameObject).onLeftClick = (PointerEventData e) =>
            {
                // A left click sends the entry's list position, not its id, as the playCreateExp
                // argument.
                ProcessSender.Instance.DoProcessCall(new FunCall
                {
                    Namespace = "AppMain",
                    className = "ExpressionManager",
                    MethodName = "playCreateExp",
                    parameters = new FunParam[] { new FunParam { IntValue = index.ToString() } }
                });
            };

            // The first entry gets no hover mask, so it cannot be edited or deleted from the hover
            // buttons.
            if (i != 0)
            {
                GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction
                { action = () => { RemoveToggle(); }, type = ActionType.Delete }, new HoverAction
                { action = () => { EditToggle(); }, type = ActionType.Edit });
                hoverMask.transform.SetParent(toggle.transform, false);
                // The mask is placed over the front image and given its size, then stays hidden
                // until the pointer enters.
                hoverMask.transform.position = front.position;
                hoverMask.GetComponent<RectTransform>().sizeDelta = front.GetComponent<RectTransform>().sizeDelta;
                hoverMask.SetActive(false);

                // Entering makes this entry the target of the mask's Delete and Edit actions.
                EventListener.Get(toggle).onEnter = (PointerEventData e) =>
                { index_RightClick = index; hoverMask.SetActive(true); };
                EventListener.Get(toggle).onExit = (PointerEventData e) => hoverMask.SetActive(false);
            }
            EventListener.Get(toggle.gameObject).onBeginDrag = (PointerEventData e) =>
            {
                // Dragging does nothing unless HotKeyData.isSetting is true.
                if (!HotKeyData.isSetting)
                    return;
                // The drag image is a copy of the front image, parented two levels above the view,
                // sized 72 by 72 and moved to the pointer. HotKeyDragObj holds it together with a
                // ModelHotKey that describes this expression for the drop handler.
                HotKeyDragObj.dragObj = GameObject.Instantiate(toggle.transform.Find("front").gameObject, View.transform.parent.parent);
                HotKeyDragObj.hotkey = new ModelHotKey(toggle.transform.GetComponentInChildren<InputField>().text)
                {
                    name = ExpressionData.data.createsExps[index].name,
                    type = HotKeyType.Expression.ToString(),
                    mapId = ExpressionData.data.createsExps[index].id
                };
                RectTransform rect = HotKeyDragObj.dragObj.GetComponent<RectTransform>();
                rect.sizeDelta = Vector2.one * 72;
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, e.position, e.pressEventCamera, out Vector3 worldPoint))
                {
                    rect.position = worldPoint;
                }
            };
            EventListener.Get(toggle.gameObject).onDrag = (PointerEventData e) =>
            {
                if (!HotKeyData.isSetting)
                    return;
                DragUI.ModifyDragPosition(HotKeyDragObj.dragObj.GetComponent<RectTransform>(), e);
            };
            EventListener.Get(toggle.gameObject).onEndDrag = (PointerEventData e) =>
            {
                if (!HotKeyData.isSetting)
                    return;
                // On release, a raycast finds everything under the mouse, and each hit tagged
                // HotKeyPoll becomes a target.
                PointerEventData hitPointData = new PointerEventData(EventSystem.current);
                hitPointData.position = Input.mousePosition;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                if (EventSystem.current)
                    EventSystem.current.RaycastAll(hitPointData, raycastResults);

                for (int r = 0; r < raycastResults.Count; r++)
                {
                    if (raycastResults[r].gameObject.CompareTag("HotKeyPoll"))
                    {
                        // The slot index is the sibling position minus one, so a hit at sibling 3
                        // edits HotKeyData.data.models[2]. This assumes exactly one sibling comes
                        // before the slots.
                        int hotKeyIndex = raycastResults[r].gameObject.transform.GetSiblingIndex() - 1;
                        ModelHotKey tempHotKey = HotKeyData.data.models[hotKeyIndex];
                        HotKeyData.data.ClearItemIcon(hotKeyIndex);
                        tempHotKey.name = HotKeyDragObj.hotkey.name;
                        tempHotKey.mapId = HotKeyDragObj.hotkey.mapId;
                        tempHotKey.type = HotKeyDragObj.hotkey.type;
                        Sprite newSprite = HotKeyDragObj.dragObj.GetComponent<Image>().sprite;
                        Texture2D newTex = newSprite.texture;
                        // Action-type hotkeys pass the texture through getUnreadTexture before
                        // saving. Other types save the sprite's texture directly to the slot's
                        // icon path.
                        if (tempHotKey.type == HotKeyType.Action.ToString())
                        {
                            LoadUtils.saveTexture(LoadUtils.getUnreadTexture(newTex), tempHotKey.icon);
                        }
                        else
                        {
                            LoadUtils.saveTexture(newTex, tempHotKey.icon);
                        }

                        // The second Image found on the slot or its children gets the new sprite,
                        // and the first Text gets the name.
                        raycastResults[r].gameObject.GetComponentsInChildren<Image>()[1].sprite = newSprite;
                        raycastResults[r].gameObject.GetComponentInChildren<Text>().text = HotKeyDragObj.hotkey.name;

                        HotKeyData.Instance2Json();
                        ProcessSender.Instance.DoProcessCall(new FunCall
                        {
                            Namespace = "AppMain",
                            className = "HotKeyData",
                            MethodName = "Json2Instance"
                        });


                        // 数据打点，表情装备快捷键
                        BI.BILog.Instance().LogEvent_EMOJI_USE_SHORTCUT(tempHotKey.mapId, tempHotKey.name);
                    }
                }
                // The drag image is destroyed whether or not a slot was hit.
                UnityEngine.Object.Destroy(HotKeyDragObj.dragObj);
            };
        }
    }

    void CreateNewExp()
    {
        // Opens the edit panel and hides this one, leaving ExpressionData.editingIndex as it was.
        SendNotification("show_editexp", true);
        SendNotification("show_createexp", false);
    }

    /// <summary>
    /// Builds a context menu at the mouse position, with Edit and Delete items bound to the entry
    /// at index.
    /// </summary>
    public void ToggleRightClick(int index)
    {
        index_RightClick = index;
        RightClickMenu rightClickMenu = new RightClickMenu();
        rightClickMenu.InitMenu();
        rightClickMenu.ShowMenu(Input.mousePosition);
        rightClickMenu.AddItem("编辑", EditToggle);
        rightClickMenu.AddItem("删除", RemoveToggle);

    }

    public void EditToggle()
    {
        // Stores the selection in ExpressionData.editingIndex before swapping the panels.
        ExpressionData.editingIndex = index_RightClick;
        SendNotification("show_editexp", true);
        SendNotification("show_createexp", false);
    }

    public void RemoveToggle()
    {
        // Asks for confirmation. Only the delete button reaches DeleteToggle; cancel just closes
        // the box.
        messageBox_manager.getDoubleButton("确认删除", "确定要删除此表情？", "删除", "取消", () =>
         {
             DeleteToggle();
             messageBox_manager.Close();
         }, messageBox_manager.Close);


    }

    public void DeleteToggle()
    {
        //remove dir from disk
        if (Directory.Exists(ExpressionData.data.createsExps[index_RightClick].resDir))
        {
            // The entry's resource folder is deleted recursively before the list entry is removed,
            // while resDir can still be read.
            Directory.Delete(ExpressionData.data.createsExps[index_RightClick].resDir, true);
        }
        ExpressionData.data.createsExps.RemoveAt(index_RightClick);
        ExpressionData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "ExpressionData",
            MethodName = "Json2Instance"
        });

        // The rebuild is required because removal shifts later entries down, and the old toggles'
        // captured indices would then point at the wrong entries.
        LoadToggles();
        messageBox_manager.Close();
    }
}
