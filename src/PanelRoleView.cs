/*
 * Holds the role tab toggles, which PanelRoleMediator wires in array order.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AppMain;

public class PanelRoleView : MonoBehaviour
{
    public Toggle[] toggles;
}
