/*
 * Holds the tab toggles whose positions index the expression sub-panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelExpressionView : MonoBehaviour
{
    public Toggle[] tgs;
}
