/*
 * Colors a tab's image and text with colorOn when its toggle turns on and colorOff when it turns
 * off. While the toggle is off, hovering previews colorOn and leaving restores colorOff. Because
 * the pointer handlers act only while off, a selected tab keeps colorOn through hover and exit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 左侧分割面板选项卡
/// </summary>
public class ToggleLeftTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    public Toggle toggle;
    public Text text;
    public Image image;
    public Color colorOn;
    public Color colorOff;
    public Sprite highlightedSprite;
    public Sprite pressedSprite;
    public Sprite selectedSprite;
    public Sprite disabledSprite;

    // Use this for initialization
    void Start ()
    {
        // Colors change only on value changes, so until the first change the tab shows the colors
        // set in the scene.
        toggle.onValueChanged.AddListener((isOn) => {
            if (image != null) {
                image.color = isOn ? colorOn : colorOff;
            }
            if (text != null) {
                text.color = isOn ? colorOn : colorOff;
            }
        });
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (!toggle.isOn) {
            if (image != null) {
                image.color = colorOn;
            }
            if (text != null) {
                text.color = colorOn;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (!toggle.isOn) {
            if (image != null) {
                image.color = colorOff;
            }
            if (text != null) {
                text.color = colorOff;
            }
        }
    }
}
