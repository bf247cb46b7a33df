/*
 * Sets the image to the highlight color from the EventListener onEnter callback and back to the
 * normal color from onExit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorChange : MonoBehaviour {

	public Image image;
	public Color colorNormal;
	public Color colorHigLighted;

	// Use this for initialization
	void Start () {
		EventListener.Get (gameObject).onEnter = (e) =>
		{
			image.color = colorHigLighted;
		};

		EventListener.Get (gameObject).onExit = (e) =>
		{
			image.color = colorNormal;
		};
	}

}
