/*
 * Sets the Text to the highlight color from the EventListener onEnter callback on the text's own
 * object and back to the normal color from onExit.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorChange : MonoBehaviour {

    public Text text;
    public Color colorNormal;
    public Color colorHigLighted;
    
	// Use this for initialization
	void Start () {
		EventListener.Get (text.gameObject).onEnter = (e) =>
		{
            text.color = colorHigLighted;
		};

		EventListener.Get (text.gameObject).onExit = (e) =>
		{
            text.color = colorNormal;
		};
    }	
}
