using UnityEngine;
using UnityEngine.UI.Extensions.ColorPicker;

/// <summary>
/// Tracks only one picker clone at a time. A second getColorPicker call replaces the reference, and
/// DestroyMenu then destroys only the newest clone.
/// </summary>
public class ColorPicker_manmager
{
    private static ColorPickerControl colorPickerBox;
    private static ColorPickerControl colorPickerBox_clone;
    private static GameObject Panel_Background;
    private static GameObject uiroot;

    private static Color colorBackup;

    public static ColorPickerControl getColorPicker(Color color)
    {
        // Unity's bool check also treats destroyed objects as missing, so these cached objects are
        // reloaded or recreated once destroyed.
        if (!colorPickerBox)
        {
            colorPickerBox = (Resources.Load("uiprefab/PickerColor") as GameObject).GetComponent<ColorPickerControl>();
        }

        if (!uiroot)
        {
            uiroot = PureMVC.Patterns.Facade.Instance.RetrieveMediator("UIRootMediator").ViewComponent as GameObject;
        }

        if (!Panel_Background)
        {
            Panel_Background = GameObject.Instantiate(Resources.Load("uiprefab/Panel_Background") as GameObject, uiroot.transform);
        }

        // Kept so Cancel can send the starting color back through onValueChanged before closing.
        colorBackup = color;
        colorPickerBox_clone = GameObject.Instantiate(colorPickerBox);

        if (uiroot != null)
            colorPickerBox_clone.transform.SetParent(uiroot.transform);

        // SetParent keeps the world position by default, so the prefab's local position and scale
        // are copied after reparenting.
        colorPickerBox_clone.transform.localPosition = colorPickerBox.transform.localPosition;
        colorPickerBox_clone.transform.localScale = colorPickerBox.transform.localScale;

        colorPickerBox_clone.onValueChanged.Invoke(colorBackup);
        colorPickerBox_clone.btnCancel.onClick.AddListener( () =>
        {
            colorPickerBox_clone.onValueChanged.Invoke(colorBackup);
            DestroyMenu();
        });
        colorPickerBox_clone.btnOK.onClick.AddListener(DestroyMenu);

        if (Panel_Background != null)
        {
            Panel_Background.SetActive(true);
        }

        return colorPickerBox_clone;
    }

    public static void DestroyMenu()
    {
        GameObject.Destroy(colorPickerBox_clone.gameObject);
        if (Panel_Background != null)
        {
            Panel_Background.SetActive(false);
        }
    }
}
