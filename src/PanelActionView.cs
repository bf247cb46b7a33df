/*
 * Holds the action panel's scene references and two helpers the mediator calls: one destroys every
 * Toggle under group_ at once, the other shows or hides the no-actions notice and sets its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelActionView : MonoBehaviour
{
    public Transform group_;
    public ToggleGroup group;
    public GameObject noActionsObj;
    public Text noActionText;
    public ScrollRect scrollView;

    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] children = group_.GetComponentsInChildren<Toggle>();
        foreach (var child in children)
        {
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
    }
    
    public void SetIsHaveActions(bool isHave, string tips = "")
    {
        noActionsObj.SetActive(!isHave);
        if (!isHave)
        {
            noActionText.text = tips;
        }
    }
}
