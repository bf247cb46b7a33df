/*
 * Each time the panel is enabled, the first toggle under exp_group_ is switched on and every other
 * toggle is switched off.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelDefaultExpView : MonoBehaviour
{
    public Transform exp_group_;
    public ToggleGroup exp_toggle_group;
    public ScrollRect scrollView;
    private void OnEnable()
    {
        Toggle[] expTgs = exp_group_.GetComponentsInChildren<Toggle>();
        if (expTgs.Length > 0)
        {
            for (int i = 0; i < expTgs.Length; i++)
            {
                expTgs[i].isOn = i == 0;
            }
        }
    }
}
