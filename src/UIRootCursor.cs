/*
 * Each frame it raycasts the UI under the mouse and checks the first hit and its parents for an
 * interactable Selectable. When it finds one it sets the hover texture as the cursor; otherwise it
 * passes null, which restores the default cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIRootCursor : MonoBehaviour
{

    /// <summary>
    /// 鼠标悬停时的纹理
    /// </summary>
    public Texture2D hoverCursorTexture;

    void Start()
    {
    }

    void Update()
    {
        Texture2D texture = null;
        if (IsSelectableHover())
        {
            texture = hoverCursorTexture;
        }
        // The hotspot is Vector2.zero, the texture's top-left corner.
        Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// A reused static buffer, so the mouse position is copied into it every frame without a new
    /// allocation.
    /// </summary>
    private static Vector2 s_tmpPos;
    /// <summary>
    /// 是否有可用的Selectable
    /// </summary>
    private static bool IsSelectableHover()
    {
        s_tmpPos.x = Input.mousePosition.x;
        s_tmpPos.y = Input.mousePosition.y;
        GameObject rayHit = GetFirstRaycastGameObject(s_tmpPos);
        if (rayHit != null)
        {
            // GetComponentsInParent also includes the hit object itself, so a label inside a
            // button still counts as hovering the button.
            Selectable[] selectables = rayHit.GetComponentsInParent<Selectable>();
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable != null && selectable.interactable)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 获取鼠标命中的第一个game object
    /// </summary>
    private static GameObject GetFirstRaycastGameObject(Vector2 position)
    {
        var eventData = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventData.position = position;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        // Needs EventSystem.current to be present; RaycastAll sorts the results, so index 0 is the
        // frontmost hit.
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, raycastResults);
        if (raycastResults.Count > 0)
        {
            return raycastResults[0].gameObject;
        }
        return null;
    }

}
