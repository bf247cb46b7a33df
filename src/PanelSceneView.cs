/*
 * Holds the scene panel's inspector references and clears its toggles so the mediator can rebuild
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelSceneView : MonoBehaviour
{
    public Transform group_;
    public ToggleGroup group;
    public Button addbuilding;
    public ScrollRect scrollView;
    public bool enabled3D;
    
    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] toggles = this.group_.GetComponentsInChildren<Toggle>();
        foreach (Toggle t in toggles)
        {
            // Destroyed immediately so that the toggles no longer appear when LoadToggles queries
            // the group's children later in the same call.
            DestroyImmediate(t.gameObject);
        }
    }
}
