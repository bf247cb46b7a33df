/*
 * Sets the label to the selected or disabled color to match the toggle, once at Start and again on
 * every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoleTypeToggleExp : MonoBehaviour {

	public Toggle toggle;
	public Text label;
	public Color selectedColor;
	public Color disabledColor;

	// Use this for initialization
	void Start () {
		label.color = toggle.isOn ? selectedColor : disabledColor;
		toggle.onValueChanged.AddListener( (isOn) =>{
			label.color = isOn ? selectedColor : disabledColor;
		});
	}
}
