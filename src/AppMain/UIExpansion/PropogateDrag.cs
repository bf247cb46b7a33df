/*
 * Forwards drag and scroll events received by this object's EventTrigger to a ScrollRect, so
 * dragging or wheeling over interactive content still scrolls the list. Start registers one
 * callback per event type, each casting the event data to PointerEventData and calling the
 * matching ScrollRect handler; nothing is registered when scrollView is unassigned.
 */
using UnityEngine.UI;
using UnityEngine;

namespace AppMain.UIExpansion
{
    /// <summary>
    /// 传递拖拽
    /// 因为UI操作的不良体验 制作传递拖拽滚动条的方式 使滑动条可以随意拖拽而不会点击到内容
    /// </summary>
    public class PropogateDrag : MonoBehaviour
    {
        public ScrollRect scrollView;
        // Start is called before the first frame update
        void Start()
        {
            if (scrollView == null)
            {
                return;
            }

            // An EventTrigger on the same GameObject is required; it handles these events itself,
            // so the ScrollRect higher up would not receive them unless they are passed on here.
            var eventTrigger = GetComponent<UnityEngine.EventSystems.EventTrigger>();

            var onBeginDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            var onDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            var onEndDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            var onPotentialDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            var onScrollEntry = new UnityEngine.EventSystems.EventTrigger.Entry();

            onBeginDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.BeginDrag;
            // The trigger hands over BaseEventData; drag and scroll events carry pointer data, so
            // the cast holds for each type registered here.
            onBeginDragEntry.callback.AddListener((data) => { scrollView.OnBeginDrag((UnityEngine.EventSystems.PointerEventData)data); });
            eventTrigger.triggers.Add(onBeginDragEntry);

            onDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.Drag;
            onDragEntry.callback.AddListener((data) => { scrollView.OnDrag((UnityEngine.EventSystems.PointerEventData)data); });
            eventTrigger.triggers.Add(onDragEntry);

            onEndDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.EndDrag;
            onEndDragEntry.callback.AddListener((data) => { scrollView.OnEndDrag((UnityEngine.EventSystems.PointerEventData)data); });
            eventTrigger.triggers.Add(onEndDragEntry);

            // This one reaches the ScrollRect on press, before any drag has begun.
            onPotentialDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.InitializePotentialDrag;
            onPotentialDragEntry.callback.AddListener((data) => { scrollView.OnInitializePotentialDrag((UnityEngine.EventSystems.PointerEventData)data); });
            eventTrigger.triggers.Add(onPotentialDragEntry);

            onScrollEntry.eventID = UnityEngine.EventSystems.EventTriggerType.Scroll;
            onScrollEntry.callback.AddListener((data) => { scrollView.OnScroll((UnityEngine.EventSystems.PointerEventData)data); });
            eventTrigger.triggers.Add(onScrollEntry);
        }
    }
}
