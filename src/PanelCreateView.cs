/*
 * Holds the create panel's two sub-views, which PanelCreateMediator reads.
 */
using UnityEngine;

public class PanelCreateView : MonoBehaviour
{
    public PanelCreate1View viewCreate;
    public PanelRoleSettingView viewSetting;
}
