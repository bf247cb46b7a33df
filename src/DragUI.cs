/*
 * Lets a UI element be dragged with the pointer while keeping it inside the screen. OnPointerDown
 * must run first: it records the offset between pointer and element and computes the clamp bounds,
 * which OnDrag then applies on every move so the grab point stays under the pointer. The static
 * ModifyDragPosition does a similar clamp in one call without that per-press state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI拖拽，拖拽时限制在屏幕范围内
/// </summary>
public class DragUI : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler
{
    public RectTransform eventRect;

    /// <summary>
    /// Pointer position minus element position at press time; subtracting it during the drag keeps
    /// the element from snapping its pivot to the pointer.
    /// </summary>
    private Vector2 offsetPos;

    /// <summary>
    /// Clamp bounds for the element's position, set in OnPointerDown and compared against screen
    /// pixels.
    /// </summary>
    private float minWidth;
    private float maxWidth;
    private float minHeight;
    private float maxHeight;

    private float rangeX;
    private float rangeY;

    /// <summary>
    /// 将RectTransform转换为屏幕空间矩形
    /// </summary>
    private static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        // Scaled size plus a flipped y give a top-left-origin rect; e.g. a 100x50 rect with a
        // centred pivot at (300,200) on a 1080-high screen yields x 250, y 855.
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Vector3 position = transform.position;
        Rect rect = new Rect(position.x, Screen.height - position.y, size.x, size.y);
        rect.x -= transform.pivot.x * size.x;
        rect.y -= (1f - transform.pivot.y) * size.y;
        return rect;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventRect)
        {
            Vector2 target = eventData.position - offsetPos;
            rangeX = Mathf.Clamp(target.x, minWidth, maxWidth);
            rangeY = Mathf.Clamp(target.y, minHeight, maxHeight);
            eventRect.position = new Vector2(rangeX, rangeY);
            return;
        }

        transform.position = eventData.position - offsetPos;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!eventRect)
        {
            eventRect = GetComponent<RectTransform>();
        }

        if (eventRect)
        {
            offsetPos = eventData.position - (Vector2)eventRect.position;
        }
        else
        {
            // With no RectTransform only the offset is kept, and OnDrag then moves the transform
            // without clamping.
            offsetPos = eventData.position - (Vector2)transform.position;
            return;
        }

        Vector3 scale = eventRect.lossyScale;
        // Bounds keep the whole rect on screen given its pivot: width 200, pivot 0.5 and scale 1
        // on a 1920-wide screen give 100 to 1820.
        minWidth = eventRect.rect.width * eventRect.pivot.x * scale.x;
        maxWidth = Screen.width - eventRect.rect.width * (1f - eventRect.pivot.x) * scale.x;
        minHeight = eventRect.rect.height * eventRect.pivot.y * scale.y;
        maxHeight = Screen.height - eventRect.rect.height * (1f - eventRect.pivot.y) * scale.y;
    }

    /// <summary>
    /// 根据拖拽事件修改位置，并限制在屏幕范围内
    /// </summary>
    public static void ModifyDragPosition(RectTransform rt, PointerEventData e)
    {
        Vector3 worldPos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, e.position, e.pressEventCamera, out worldPos)
            && Input.mousePosition.x >= 0f && Input.mousePosition.y >= 0f
            && Input.mousePosition.x <= Screen.width && Input.mousePosition.y <= Screen.height)
        {
            rt.position = worldPos;
            float minX = rt.rect.width * rt.pivot.x * rt.lossyScale.x;
            float maxX = Screen.width - rt.rect.width * (1f - rt.pivot.x) * rt.lossyScale.x;
            float minY = rt.rect.height * rt.pivot.y * rt.lossyScale.y;
            float maxY = Screen.height - rt.rect.height * (1f - rt.pivot.y) * rt.lossyScale.y;
            float x = Mathf.Clamp(rt.position.x, minX, maxX);
            float y = Mathf.Clamp(rt.position.y, minY, maxY);
            rt.position = new Vector3(x, y, rt.position.z);
        }
    }
}
