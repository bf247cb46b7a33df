/*
 * Every frame, mirrors the toggle's state into the text, choosing strOn or strOff, and into the
 * image, choosing sprite sOn or sOff.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleExp : MonoBehaviour
{

    public Toggle toggle;
    public Text text;
    public Image image;
    public Sprite sOn;
    public Sprite sOff;
    public string strOn;
    public string strOff;

	void Start () {
	}

	// Update is called once per frame
	void Update ()
    {
        if (toggle != null)
        {
            var isOn = toggle.isOn;
            if (text != null)
            {
                text.text = isOn ? strOn : strOff;
            }
            // The sprite changes only when both sprites are set, so a half-filled pair leaves the
            // image as it is.
            if (image != null&&sOn!=null&& sOff != null)
            {
                image.sprite = isOn ? sOn : sOff;
            }
        }
    }
}
