using System;
// Stand-in for the engine's pointer input module (the part that turns a user's mouse into UI events): the player
// names the object the user points at, and this delivers the events in the order and to the receivers that the
// engine's event system uses (enter/exit, down, up, click bubbling to the first handler up the parents, potential
// drag, begin/drag/end and drop), and typing, slider, dropdown and toggle changes as a user makes them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UserInput
    {
        static GameObject s_Enter;
        static readonly List<GameObject> s_Hovered = new List<GameObject>();

        internal static Vector2 ScreenPoint(GameObject go) => go.transform.position;

        /// <summary>Moves the pointer over go (null: over no UI, e.g. the 3D view): exit and enter events as the engine
        /// sends them. Returns whether something under the pointer receives raycasts.</summary>
        public static bool Hover(GameObject go)
        {
            Point(go, null, PointerEventData.InputButton.Left, out var hit);
            return hit != null;
        }

        // points at go: the pointer targets become go, the front-most hit is what the pointer is over, hover follows
        static PointerEventData Point(GameObject go, PointerEventData e, PointerEventData.InputButton button, out GameObject hit)
        {
            hit = null;
            EventSystem.pointerTargets.Clear();
            if (go != null) EventSystem.pointerTargets.Add(go);
            var es = EventSystem.current;
            if (es == null) return null;
            var hits = EventSystem.Hits();
            if (e == null)
            {
                e = new PointerEventData(es) { button = button, pointerId = -1 - (int)button, pointerEnter = s_Enter };
                e.hovered.AddRange(s_Hovered);
            }
            e.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();
            if (hits.Count > 0) hit = hits[0].gameObject;
            if (go != null) e.position = ScreenPoint(go);
            HoverTo(hit, e);
            return e;
        }

        static void HoverTo(GameObject target, PointerEventData e)
        {
            if (target != null && s_Enter != null && target == s_Enter) return;
            if (target == null || s_Enter == null)
            {
                foreach (var h in s_Hovered.ToArray()) ExecuteEvents.Execute(h, e, ExecuteEvents.pointerExitHandler);
                s_Hovered.Clear();
                e.hovered.Clear();
                if (target == null) { s_Enter = null; e.pointerEnter = null; return; }
            }
            Transform common = null;
            if (s_Enter != null)
                for (var t = target.transform; t != null && common == null; t = t.parent)
                    if (s_Enter.transform.IsChildOf(t)) common = t;
            if (s_Enter != null)
                for (var t = s_Enter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerExitHandler);
                    s_Hovered.Remove(t.gameObject);
                }
            s_Enter = target;
            e.pointerEnter = target;
            for (var t = target.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, e, ExecuteEvents.pointerEnterHandler);
                s_Hovered.Add(t.gameObject);
            }
            e.hovered.Clear();
            e.hovered.AddRange(s_Hovered);
        }

        // a click or drag handled by something other than a Selectable that refuses it
        static bool Handled(GameObject handler, PointerEventData e) =>
            handler != null && handler.GetComponents<IEventSystemHandler>().Any(h =>
                (!(h is Behaviour b) || b.isActiveAndEnabled) &&
                (!(h is Selectable s) || (e.button == PointerEventData.InputButton.Left && s.IsInteractable())));

        // button goes down over hit: selection changes, down bubbles up, the drag handler is prepared
        static void Press(GameObject hit, PointerEventData e)
        {
            e.eligibleForClick = true;
            e.delta = Vector2.zero;
            e.dragging = false;
            e.useDragThreshold = true;
            e.pressPosition = e.position;
            e.pointerPressRaycast = e.pointerCurrentRaycast;
            var es = EventSystem.current;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(hit) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, e);
            var press = ExecuteEvents.ExecuteHierarchy(hit, e, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            e.pointerPress = press;
            e.rawPointerPress = hit;
            e.clickTime = Time.unscaledTime;
            e.clickCount = 1;
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
            if (e.pointerDrag != null) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.initializePotentialDrag);
        }

        // button goes up over hit: up to the pressed object, click if it is still the click handler, else drop
        static void Release(GameObject hit, PointerEventData e)
        {
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            if (e.pointerPress != null && e.pointerPress == clickHandler && e.eligibleForClick)
                ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerClickHandler);
            else if (e.pointerDrag != null && e.dragging)
                ExecuteEvents.ExecuteHierarchy(hit, e, ExecuteEvents.dropHandler);
            e.eligibleForClick = false;
            e.pointerPress = null;
            e.rawPointerPress = null;
            if (e.pointerDrag != null && e.dragging) ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
            e.dragging = false;
            e.pointerDrag = null;
        }

        /// <summary>A click with BUTTON on go: the pointer moves over it, then down, up and click are delivered.
        /// False when go is inactive, receives no raycasts (or there is no EventSystem), or no enabled handler takes
        /// the press or click (a Selectable that is not interactable, or a non-left button on one, does not count).</summary>
        public static bool Click(GameObject go, PointerEventData.InputButton button)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var e = Point(go, null, button, out var hit);
            if (hit == null) return false;
            Press(hit, e);
            var press = e.pointerPress;
            var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
            bool handled = Handled(press, e) || Handled(click, e);
            Release(hit, e);
            return handled;
        }

        /// <summary>A left-button press on go, held while whileHeld runs, then released there (down, then up and click,
        /// as the engine delivers them). False when go is inactive or not hit.</summary>
        public static bool Hold(GameObject go, Action whileHeld)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var e = Point(go, null, PointerEventData.InputButton.Left, out var hit);
            if (hit == null) return false;
            Press(hit, e);
            whileHeld();
            Release(hit, e);
            return true;
        }

        /// <summary>A left-button drag from one object onto another: down and potential drag on from, begin drag and drag
        /// as the pointer reaches to, then up, drop on to's hierarchy and end drag. False when from is inactive or not
        /// hit, or nothing there handles a drag.</summary>
        public static bool Drag(GameObject from, GameObject to)
        {
            if (from == null || !from.activeInHierarchy || to == null || !to.activeInHierarchy) return false;
            var e = Point(from, null, PointerEventData.InputButton.Left, out var hit);
            if (hit == null) return false;
            Press(hit, e);
            var start = e.position;
            Point(to, e, PointerEventData.InputButton.Left, out var target);
            e.delta = e.position - start;
            bool dragged = e.pointerDrag != null;
            if (dragged)
            {
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
                e.dragging = true;
                if (e.pointerPress != e.pointerDrag)
                {
                    ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
                    e.eligibleForClick = false;
                    e.pointerPress = null;
                    e.rawPointerPress = null;
                }
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
            }
            Release(target, e);
            return dragged;
        }

        /// <summary>What a user does to give go the value: an input field is clicked, its text replaced by typing
        /// VALUE and Enter pressed (onValueChanged per typed character, then onEndEdit); a slider's value and a
        /// dropdown's option (index or option text) are picked; a toggle is clicked when its state differs from VALUE
        /// (true/false, on/off, 1/0). False when go has none of these, is inactive, not interactable or not hit.</summary>
        public static bool Set(GameObject go, string value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            value = value ?? "";
            var input = go.GetComponent<InputField>();
            if (input != null)
            {
                if (!Click(go, PointerEventData.InputButton.Left) || !input.isFocused || !input.TypeReplacingAll(value)) return false;
                input.DeactivateInputField();
                return true;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                string v = value.Trim().ToLowerInvariant();
                if (v != "true" && v != "false" && v != "on" && v != "off" && v != "1" && v != "0") return false;
                bool want = v == "true" || v == "on" || v == "1";
                if (toggle.isOn != want) return Click(go, PointerEventData.InputButton.Left);
                return toggle.IsActive() && toggle.IsInteractable();
            }
            var slider = go.GetComponent<Slider>();
            var dropdown = go.GetComponent<Dropdown>();
            var control = (Selectable)slider ?? dropdown;
            if (control == null || !control.IsActive() || !control.IsInteractable()) return false;
            float f = 0;
            int index = dropdown != null ? dropdown.options.FindIndex(o => o.text == value) : -1;
            if (slider != null ? !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f)
                : index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count)) return false;
            var e = Point(go, null, PointerEventData.InputButton.Left, out var hit);
            if (hit == null) return false;
            // the slider's handle is pressed, moved and released; the dropdown is opened by a click and an item picked
            Press(hit, e);
            if (slider != null) slider.value = f;
            Release(hit, e);
            if (dropdown != null) dropdown.value = index;
            return true;
        }
    }
}
