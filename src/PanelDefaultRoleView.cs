/*
 * Lists the built-in roles followed by the bundled custom roles as read-only toggle tiles in one
 * ToggleGroup. Tiles share one global index: built-in roles take 0 to rolePaths.Length / 2 - 1,
 * and bundled custom roles continue from there. Clicking a tile requests RoleManager.ActiveDefault
 * with that index and caches the choice as a Default role with tab 0. GetSelected and
 * GetCustomSelected read that cache to decide which tile starts ticked.
 */
using AppMain;
using AppMain.UIExpansion;
using CDTU.Utils;
using CdMsg;
using HoneyFramework.MVC.CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class PanelDefaultRoleView : MonoBehaviour
{
    public Transform group;
    public ToggleGroup togglegroup;
    public ScrollRect scrollView;
    private int index_RightClick = 0;

    void OnEnable()
    {
        SetSelection();
    }

    // Use this for initialization
    void Start()
    {
        LoadToggles();
    }

    public void RemoveTogglesInPanelCustom()
    {
        Toggle[] Toggles = GetComponentsInChildren<Toggle>();

        foreach (Toggle item in Toggles)
        {
            DestroyImmediate(item.gameObject);
        }
    }


    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();
        var selectId = GetSelected();
        // Length / 2 is used as the number of built-in roles, e.g. a Length of 10 gives tiles 0 to
        // 4; integer division drops an odd remainder.
        for (int i = 0; i < RoleManager.rolePaths.Length / 2; i++)
        {
            Texture2D icontex = AssetsManager.LoadAsset<Texture2D>(RoleManager.roleIconPaths[i, 0], RoleManager.roleIconPaths[i, 1]);
            InitRole(i, i == selectId , RoleManager.roleNames[i], icontex);
        }
        // Bundled custom roles are ticked by id when the cache holds a custom choice (roleType 1),
        // or by the global index that a click on their tile stores as a built-in choice.
        var customId = GetCustomSelected();
        for (int i = 0; i < RoleManager.defaultCustomRoles.roles.Count; i++)
        {
            // With 5 built-in roles, bundled custom role 0 gets global index 5 and role 1 gets
            // index 6.
            var  globalIndex = RoleManager.rolePaths.Length / 2 + i;
            var role = RoleManager.defaultCustomRoles.roles[i];
            var icontex = LoadUtils.loadTexture(role.icon);
           
            InitRole(globalIndex, globalIndex == selectId || (!string.IsNullOrEmpty(customId) && role.id == customId), role.name, icontex);
        }
       
    }
   
    /// <summary>
    /// i is a parameter, so each tile's click lambda keeps its own index. isOn only ever turns a
    /// tile on and never off, and the tile is not renamed, unlike in the custom panel.
    /// </summary>
    void InitRole(int i, bool isOn, string roleName, Texture2D icontex) {
        GameObject newToggle = CustomToggle_manager.get();
        newToggle.transform.SetParent(group, false);
        newToggle.GetComponent<Toggle>().group = togglegroup;
        if (icontex)
        {
            var m_Sprite = Sprite.Create(icontex, new Rect(0, 0, icontex.width, icontex.height), new Vector2(0, 0));
            newToggle.transform.Find("front").GetComponent<Image>().sprite = m_Sprite;
        }
        newToggle.GetComponent<PropogateDrag>().scrollView = scrollView;
        var input = newToggle.transform.Find("InputField").GetComponent<InputField>();
        input.text = roleName;
        // Names cannot be edited here, and raycasts are turned off on the field's image and text
        // so clicks reach the tile's own listener.
        input.interactable = false;
        newToggle.transform.Find("InputField").GetComponent<Image>().raycastTarget = false;
        newToggle.transform.Find("InputField/Text").GetComponent<Text>().raycastTarget = false;
        EventListener.Get(newToggle.gameObject).onLeftClick = (e) => {
           
            StartCoroutine(ActiveRole(i));
            // The index is cached as a string; GetSelected parses it back.
            SetSelected(i.ToString());
            newToggle.GetComponent<Toggle>().isOn = true;
        };
        if (isOn)
        {
            newToggle.GetComponent<Toggle>().isOn = true;
        }
    }
    /// <summary>
    /// Same order as in the custom panel: show the mask, yield a frame, make the call, hide the
    /// mask. The index travels as a string in IntValue.
    /// </summary>
    IEnumerator ActiveRole(int index) {
        AppFacade.Instance.SendNotification("mask_windowLoading", true);
        yield return null;
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveDefault",
            parameters = new FunParam[] {
                    new FunParam() {
                        IntValue = index.ToString(),
                    }
                }
        });
        AppFacade.Instance.SendNotification("mask_windowLoading", false);
    }


    void SetSelected(string id)
    {
        AppMain.SceneData.data.cache.roleType = (int)RoleType.Default;
        AppMain.SceneData.data.cache.roleIndex = id;
        AppMain.SceneData.data.cache.tabIndex = 0;
    }

    int GetSelected()
    {
        var cacheData = AppMain.SceneData.data.cache;
        if (cacheData != null && cacheData.roleType != -1 && !string.IsNullOrEmpty(cacheData.roleIndex))
        {
            var roleType = cacheData.roleType;
            int roleIndex = -1;
            // Returns -1 for anything that is not a parsable Default choice, and -1 matches no
            // tile.
            if (roleType == (int)RoleType.Default && int.TryParse(cacheData.roleIndex, out roleIndex))
            {
                return roleIndex;
            }
        }
        return -1;
    }

    string GetCustomSelected()
    {
        var cacheData = AppMain.SceneData.data.cache;
        if (cacheData != null && cacheData.roleType != -1 && !string.IsNullOrEmpty(cacheData.roleIndex))
        {
            var roleType = cacheData.roleType;
            if (roleType == (int)RoleType.CustomRole)
            {
                return cacheData.roleIndex;
            }
        }
        return "";
    }

    public void SetSelection()
    {
        var selectId = GetSelected();
        var toggles = GetComponentsInChildren<Toggle>();
        if (toggles.Length > 0)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                // Compares each toggle's position in child order with the cached index. This
                // matches creation order because SetParent appends each tile as the last child; a
                // cached custom choice gives -1, so every tile is turned off.
                toggles[i].isOn = i == selectId ? true : false;
            }
        }
    }
}
