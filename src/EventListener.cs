using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hands the event system's pointer and drag events on one object to callbacks that the panels
/// assign. Get adds the listener on first use and returns the same one afterwards, so a later
/// assignment replaces the earlier callback. onClick fires for any button, onLeftClick only for the
/// left one.
/// </summary>
public class EventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public delegate void PointerDelegate(PointerEventData eventData);

    public PointerDelegate onClick;
    public PointerDelegate onLeftClick;
    public PointerDelegate onMouseDown;
    public PointerDelegate onMouseUp;
    public PointerDelegate onEnter;
    public PointerDelegate onExit;
    public PointerDelegate onBeginDrag;
    public PointerDelegate onDrag;
    public PointerDelegate onEndDrag;

    public static EventListener Get(GameObject go)
    {
        EventListener listener = go.GetComponent<EventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<EventListener>();
        }
        return listener;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick?.Invoke(eventData);
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            onLeftClick?.Invoke(eventData);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onMouseDown?.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onMouseUp?.Invoke(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter?.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExit?.Invoke(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        onBeginDrag?.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        onDrag?.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag?.Invoke(eventData);
    }
}
