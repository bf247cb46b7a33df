/*
 * Holds the panel's toggle group, content parent and create button, and destroys every active
 * child Toggle immediately so that a rebuild starts empty.
 */
using ArKit;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using UnityDirectory;
using CdMsg;
using AppMain;

public class PanelCreateExpView : MonoBehaviour
{
    public ToggleGroup toggleGroup;
    public Transform toggleContent;
    public Button btnCreateNew;

    public void RemoveTogglesInPanelCreate()
    {
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        foreach (Toggle tg in toggles)
        {
            DestroyImmediate(tg.gameObject);
        }
    }
}
