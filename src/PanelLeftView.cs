/*
 * Holds the scene references that PanelLeftMediator wires up.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelLeftView : MonoBehaviour
{
    public Toggle[] toggles;
    public ObjUser objUser;
    public Button btnSetting;
    public GameObject mask;

    public Text text_staging;
}
