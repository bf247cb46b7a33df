/*
 * Creates a fresh hover window on each call from a prefab loaded once, parents it under the UI
 * root and places it at the given mouse position; the caller owns each returned window.
 */
using UnityEngine;
using UnityEngine.Events;
using PureMVC.Patterns;
using UnityEngine.UI;

/// <summary>
/// 弹出动作窗口
/// </summary>
public class messageHover_manager {
    static GameObject messageHover, uiroot;
    float width, height;
    /// <summary>
    /// 生成一个消息悬浮窗口
    /// </summary>
    /// <param name="mouseVector">鼠标位置，将悬浮窗放置到该位置</param>
    public static GameObject getMessageHover(Vector2 mouseVector)
    {
        if(messageHover == null)
        {
            messageHover = Resources.Load("uiprefab/messageHover") as GameObject;
        }
        if(uiroot == null)
        {
            // The root is looked up only while the cached value is null, which in Unity also
            // covers a destroyed root.
            uiroot = Facade.Instance.RetrieveMediator("UIRootMediator").ViewComponent as GameObject;
        }
        GameObject newMessageHover = GameObject.Instantiate(messageHover);
        if (newMessageHover != null)
        {
            if (uiroot != null)
            {
                newMessageHover.transform.SetParent(uiroot.transform);
            }
            if (messageHover != null)
            {
                newMessageHover.transform.localPosition = messageHover.transform.localPosition;
                newMessageHover.transform.localScale = messageHover.transform.localScale;
            }
            // The world position overrides the template's local position copied above, so only its
            // scale carries over; the Vector2 point becomes (x, y, 0).
            newMessageHover.transform.position = mouseVector;
            newMessageHover.GetComponent<CanvasGroup>().alpha = 1;
            newMessageHover.GetComponent<CanvasGroup>().interactable = true;
            newMessageHover.GetComponent<CanvasGroup>().blocksRaycasts = true;
            return newMessageHover;
        }
        return null;
    }	
}
