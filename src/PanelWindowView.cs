/*
 * Holds the mask object that PanelWindowMediator toggles.
 */
using UnityEngine;

public class PanelWindowView : MonoBehaviour
{
    public GameObject mask;
}
