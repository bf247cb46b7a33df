/*
 * Builds a scrollable list of toggle tiles, one per entry in CustomRoleData.data.roles, and turns
 * clicks on those tiles into role activation, rename, edit and delete actions. LoadToggles
 * destroys the existing tiles and rebuilds them, wiring each tile's name field, left click and
 * hover mask. The hover mask's delete and edit actions work on CustomRoleData.selId, which
 * hovering over or clicking a tile sets to that tile's role id. The current choice is stored in
 * SceneData.data.cache by SetSelected and read back by GetSelected, so OnEnable can tick the
 * matching tile again. Other panels are driven by named AppFacade notifications, and role changes
 * are requested by passing FunCall objects to ProcessSender.
 */
using AppMain;
using CDTU.Utils;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelCustomRoleView : MonoBehaviour
{
    /// <summary>
    /// Every created tile joins this group, so turning one tile on turns the others off.
    /// </summary>
    public ToggleGroup togglegroup;
    public Transform content;
    public Button btnCreateNew;
    public ScrollRect scrollView;

    void OnEnable()
    {
        // On the first enable this runs before Start has built any tiles, so it ticks nothing;
        // LoadToggles ticks the cached tile itself in that case.
        SetSelection();
    }

    // Use this for initialization
    void Start()
    {
        LoadToggles();
        btnCreateNew.onClick.AddListener(CreateNewRole);
    }

    public void RemoveTogglesInPanelCustom()
    {
        // This overload returns only toggles on active GameObjects, so a hidden tile is neither
        // found nor destroyed here.
        Toggle[] Toggles = GetComponentsInChildren<Toggle>();

        foreach (Toggle item in Toggles)
        {
            // DestroyImmediate removes the tiles at once rather than at the end of the frame, so
            // the rebuild that follows in the same frame does not find the old ones.
            DestroyImmediate(item.gameObject);
        }
    }

    void CreateNewRole()
    {
        AppFacade.Instance.SendNotification("show_create", true);
        AppFacade.Instance.SendNotification("show_create1", true);
        AppFacade.Instance.SendNotification("reset_create1");
        AppFacade.Instance.SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        AppFacade.Instance.SendNotification("show_role", false);
    }

    public void LoadToggles()
    {
        RemoveTogglesInPanelCustom();
        // The cached id is read once, before the loop, so each tile can be ticked as soon as it is
        // created.
        string selectId = GetSelected();
        for (int i = 0; i < CustomRoleData.data.roles.Count; i++)
        {
            // j copies i because a C# for-loop variable is shared by all iterations; a lambda that
            // captured i would see roles.Count once the loop had ended.
            int j = i;
            GameObject newToggle = CustomToggle_manager.get();
            // The tile is named by its role id, and SetSelection and the click and hover handlers
            // use that name to identify the role.
            newToggle.name = CustomRoleData.data.roles[i].id;
            var icontex = LoadUtils.loadTexture(CustomRoleData.data.roles[i].icon);
            var thumb = newToggle.transform.Find("front");
            // If no texture loads, the front image keeps the sprite the tile already had.
            if (icontex)
            {
                var m_Sprite = Sprite.Create(icontex, new Rect(0, 0, icontex.width, icontex.height), new Vector2(0, 0));
                thumb.GetComponent<Image>().sprite = m_Sprite;
            }
            newToggle.transform.SetParent(content, false);
            newToggle.GetComponent<AppMain.UIExpansion.PropogateDrag>().scrollView = scrollView;
            newToggle.GetComponent<Toggle>().group = togglegroup;
            newToggle.GetComponentInChildren<InputField>().text = CustomRoleData.data.roles[i].name;
            // Runs on every character typed: it writes the name into roles[j], serializes the data
            // with Instance2Json and then requests CustomRoleData.Json2Instance. The index stays
            // valid because deleting a role rebuilds every tile.
            newToggle.GetComponentInChildren<InputField>().onValueChanged.AddListener((string value) =>
            {
                CustomRoleData.data.roles[j].name = value;
                CustomRoleData.Instance2Json();
                ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "CustomRoleData",
                    MethodName = "Json2Instance",
                });
            });
            // selId is set before the coroutine starts, and the choice is cached, so later edit or
            // delete actions and the next OnEnable refer to this tile.
            EventListener.Get(newToggle.gameObject).onLeftClick = (e)=> {
                    AppMain.CustomRoleData.selId = newToggle.name;
                    StartCoroutine(ActiveRole(newToggle.name));
                    SetSelected(newToggle.name);
                    newToggle.GetComponent<Toggle>().isOn = true;
                };

            // Both actions read CustomRoleData.selId rather than this tile's id. They hit the
            // right role because onEnter sets selId to this tile before the mask is shown.
            GameObject hoverMask = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new HoverAction[]{
                new HoverAction() {
                     action= () => {
                        RemoveToggle();
                    },
                     type = ActionType.Delete
                },
                  new HoverAction() {
                     action= () => {
                        EditToggle();
                    } ,
                     type = ActionType.Edit
                }
                });
            hoverMask.transform.SetParent(newToggle.transform, false);
            // The mask takes the thumbnail's world position and size, so it covers only the icon,
            // and it stays hidden until the pointer enters the tile.
            hoverMask.transform.position = thumb.position;
            hoverMask.GetComponent<RectTransform>().sizeDelta = thumb.GetComponent<RectTransform>().sizeDelta;
            hoverMask.SetActive(false);
            EventListener.Get(newToggle).onEnter = (e) =>
            {
                AppMain.CustomRoleData.selId = newToggle.name;
                hoverMask.SetActive(true);
            };
            EventListener.Get(newToggle).onExit = (e) =>
            {
                hoverMask.SetActive(false);
            };
            // An empty selectId never ticks a tile.
            if (!string.IsNullOrEmpty(selectId) && newToggle.name == selectId) {
                
                newToggle.GetComponent<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// The loading mask is shown, then one frame is yielded so it can appear before the blocking
    /// call, and it is hidden afterwards. index holds a role id string, not a position.
    /// </summary>
    IEnumerator ActiveRole(string index)  {

        AppFacade.Instance.SendNotification("mask_windowLoading", true);
        yield return null;
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveCustom",
            parameters = new FunParam[] {
                new FunParam() {
                    StringValue = index,
                }
            }
        });
        AppFacade.Instance.SendNotification("mask_windowLoading", false);
    }


    /// <summary>
    /// Caches the choice as a custom role with tab 1; the default-role panel writes tab 0.
    /// </summary>
    void SetSelected(string id)
    {
        AppMain.SceneData.data.cache.roleType = (int)RoleType.CustomRole;
        AppMain.SceneData.data.cache.roleIndex = id;
        AppMain.SceneData.data.cache.tabIndex= 1;
    }

    string GetSelected()
    {
        var cacheData = AppMain.SceneData.data.cache;
        // Returns "" when the cache is null, roleType is -1, roleIndex is empty, or the cached
        // choice is not a custom role.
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
                // Ticks only the tile whose name equals the cached id and turns every other tile
                // off.
                toggles[i].isOn = selectId == toggles[i].name ? true : false;
            }
        }
    }

    public void ClearSelection()
    {
        var tos = gameObject.GetComponentsInChildren<Toggle>();
        if (tos.Length > 0)
        {
            for (int i = 0; i < tos.Length; i++)
            {
                tos[i].isOn = false;
            }
        }
    }
    
    public void EditToggle()
    {
        Onclick_Edit_2();
    }
    /// <summary>
    /// Closes a message box first and then does the same work as EditToggle.
    /// </summary>
    public void Onclick_Edit_1()
    {
        messageBox_manager.Close();
        Onclick_Edit_2();
    }
    public void Onclick_Edit_2()
    {
        // Activates the selected role, caches it, and opens the creation view in its role-setting
        // mode (show_create1 false, show_roleSetting true) instead of the blank creation form.
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "RoleManager",
            MethodName = "ActiveCustom",
            parameters = new FunParam[] {
                    new FunParam() {
                        StringValue = CustomRoleData.selId,
                    }
                }
        });
        SetSelected(CustomRoleData.selId);
        messageBox_manager.Close();
        AppFacade.Instance.SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        AppFacade.Instance.SendNotification("show_create", true);
        AppFacade.Instance.SendNotification("show_create1", false);
        AppFacade.Instance.SendNotification("show_roleSetting", true);
        CustomRole role = CustomRoleData.data.FindRole(CustomRoleData.selId);
        for (int i = 0; i < ParamData.data.models.Count; i++)
        {
            if (ParamData.data.models[i].name == role.paramName)
            {
                break;
            }
        }
        
    }


    /// <summary>
    /// Opens the role-setting view and deactivates this panel; when the panel is shown again,
    /// OnEnable ticks the cached tile.
    /// </summary>
    public void OnClick_Save()
    {
        messageBox_manager.Close();
        AppFacade.Instance.SendNotification("set_left", (int)LeftButtonEvent.RoleFaceFrame);
        AppFacade.Instance.SendNotification("show_create", true);
        AppFacade.Instance.SendNotification("show_roleSetting", true);
        gameObject.SetActive(false);
    }





    public void RemoveToggle()
    {
        // Shows a two-button message box whose body includes the selected role's name, with
        // Onclick_Delete and OnClick_Cancel as its two callbacks.
        messageBox_manager.getDoubleButton("确认删除", $"删除【{AppMain.CustomRoleData.data.FindRole(AppMain.CustomRoleData.selId).name}】 角色将无法恢复", "删除", "取消", Onclick_Delete , OnClick_Cancel);
    }

    public void OnClick_Cancel()
    {
        messageBox_manager.Close();
    }

    public void Onclick_Delete()
     { 
        // The role is removed and saved, then a reload is requested through Json2Instance before
        // any role is activated.
        AppMain.CustomRoleData.data.RemoveItem(AppMain.CustomRoleData.selId);
        AppMain.CustomRoleData.Instance2Json();
        ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "CustomRoleData",
            MethodName = "Json2Instance",
        });

        // If roles remain, the first one is activated and cached; if none remain but a role is
        // active, that role is hidden through SetRoleVisible. Parameters are passed as strings.
        if (AppMain.CustomRoleData.data.roles.Count != 0) {
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "ActiveCustom",
                parameters = new FunParam[] {
                    new FunParam() {
                        IntValue = "0",
                    }
                }
            });
            SetSelected(AppMain.CustomRoleData.data.roles[0].id);
        } else  if(AppMain.RoleManager.roleCurrent!=null) { 
            ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "RoleManager",
                MethodName = "SetRoleVisible",
                parameters = new FunParam[] {
                    new FunParam() {
                        BoolValue = "False",
                    }
                }
            });
        }
        // The deleted id no longer exists, so selId is cleared until the next hover or click sets
        // it.
        AppMain.CustomRoleData.selId = null;
        LoadToggles();
        messageBox_manager.Close();
    }
}
