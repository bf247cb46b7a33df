/*
 * On each left or right mouse press, hides this panel unless the canvas raycaster reports a hit
 * object with this panel's name under the pointer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class LostFocusExitPanel : MonoBehaviour
{
    public GraphicRaycaster RaycastInCanvas;
    EventSystem eventSystem;
	
	// Update is called once per frame

	void Update ()
	{
		if (Input.GetMouseButtonDown (0) || Input.GetMouseButtonDown (1)) {
			CheckPickerRaycast ();
		}
	}

	public bool CheckPickerRaycast ()
	{
		PointerEventData eventData = new PointerEventData (eventSystem);
		eventData.pressPosition = Input.mousePosition;
		eventData.position = Input.mousePosition;
		List<RaycastResult> list = new List<RaycastResult> ();

		RaycastInCanvas.Raycast (eventData, list);
		if (list.Count > 0) {
			for (int i = 0; i < list.Count; i++) {
                // Matching is by name, not by reference, so any hit object that shares the panel's
                // name counts as a click inside.
                if (list[i].gameObject.name == gameObject.name) {           
					return false;
				}
			}
		}
        // Returns true when the panel was hidden and false when the click landed on it.
        this.gameObject.SetActive (false);
		return true;
	}
}
