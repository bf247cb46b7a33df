/*
 * Builds and runs the scene-selection panel. Each "show_scene" or "refresh_scene" notification
 * rebuilds one toggle per entry of SceneData.data.scenes, in list order, so toggle i stands for
 * scene i. Selecting, recoloring, adding or deleting a scene changes SceneData. Saving changes
 * means calling SceneData.Instance2Json and then sending a Json2Instance call through
 * CdMsg.ProcessSender, while scene activation goes out as an ActiveScene call with the index as a
 * string. The field index_RightClick is shared state: right-click and hover handlers set it, and
 * DeleteToggle reads it, so it must point at the intended scene before a delete is confirmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AppMain;
using AppMain.UIExpansion;

using PureMVC.Interfaces;
using PureMVC.Patterns;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;

public class PanelSceneMediator : Mediator
{
    /// <summary>
    /// Hides the base mediator name; this string is the key the mediator is registered under.
    /// </summary>
    public new const string NAME = "PanelSceneMediator";
    PanelSceneView View;
    /// <summary>
    /// Starts at -1 and is set by ToggleRightClick or by hovering a toggle; DeleteToggle uses it
    /// directly as an index into SceneData.data.scenes.
    /// </summary>
    int index_RightClick = -1;
    public PanelSceneMediator(object viewComponent) : base(NAME, viewComponent)
    {
        // The view component is expected to be a GameObject carrying PanelSceneView; the panel's
        // add button is routed to addScene.
        if (ViewComponent != null) View = ((GameObject)ViewComponent).GetComponent<PanelSceneView>();
        View.addbuilding.onClick.AddListener(addScene);
    }
    
    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_scene")
        {
            // The body is read as a bool both here and below; toggles are rebuilt only when
            // showing, so a hidden panel is not refreshed.
            if ((bool) notification.Body)
            {
                LoadToggles();
            }
            View.gameObject.SetActive((bool) notification.Body);
            return;
        }
        if (notification.Name == "refresh_scene")
        {
            LoadToggles();
            //刷新界面上的场景
        }
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_scene",
            "refresh_scene"
        };
    }

    public override void OnRegister()
    {
    }

    //对象销毁
    public override void OnRemove()
    {
    }

    public void RemoveToggle()
    {
        // Only the confirm button deletes; both buttons close the message box.
        messageBox_manager.getDoubleButton("确认删除", "确定要删除场景？", "删除", "取消",
            () =>
            {
                DeleteToggle();
                messageBox_manager.Close();
            }, () => { messageBox_manager.Close(); });
    }

    public void DeleteToggle()
    {
        // The folder path is read before RemoveItem, because after removal the same index refers
        // to a different scene.
        if (Directory.Exists(SceneData.data.scenes[this.index_RightClick].dir))
        {
            Directory.Delete(SceneData.data.scenes[this.index_RightClick].dir,true);
        }
        SceneData.data.RemoveItem(this.index_RightClick);
                
        //如果删掉的比当前选中的序号小，那么自动重定位到当前选中的位置
        if (this.index_RightClick <= SceneData.data.cache.sceneIndex)
        {
            // Example: with scene 3 selected, deleting index 1 gives 2, so the same scene stays
            // selected; deleting index 3 itself also gives 2, selecting the previous scene;
            // deleting index 0 while 0 is selected gives -1, and LoadToggles then selects nothing.
            SceneData.data.cache.sceneIndex--;
        }

        // Writes the changed list to JSON, then asks the other process to reload it from that
        // JSON.
        SceneData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "SceneData",
            MethodName = "Json2Instance",
        });
        // Rebuilding is required so every toggle's captured index again matches its position in
        // the shortened list.
        LoadToggles();
    }
    
    /// <summary>
    /// Stores the index, then opens a context menu at the mouse with one delete item, which still
    /// goes through the confirmation in RemoveToggle.
    /// </summary>
    public void ToggleRightClick(int index)
    {
        this.index_RightClick = index;
        
        //插入右键菜单
        RightClickMenu menu = new RightClickMenu();
        menu.InitMenu();
        menu.ShowMenu(Input.mousePosition);
        menu.AddItem("删除", RemoveToggle);
    }

    public void ToggleRightClick(GameObject toggle)
    {
        // Toggles are named after their scene in LoadToggles, so the lookup is by name; if nothing
        // is found, IndexOf gives -1 and the context menu below is shown.
        Scene sce = SceneData.FindScene(toggle.name);
        this.index_RightClick = SceneData.data.scenes.IndexOf(sce);
        if ( sce != null)
        {
            // Prefab scenes never get the delete menu: "SolidColor" opens the color picker and any
            // other prefab returns with no action.
            if (sce.type == SceneType.Prefab.ToString())
            {
                if (sce.name == "SolidColor")
                {
                    // The picker opens on the scene's stored color, and its six preset buttons are
                    // given fixed colors.
                    ColorPickerControl ic_colorControl = ColorPicker_manmager.getColorPicker(sce.color);
                    ic_colorControl.CurrentColor = sce.color;
                    ic_colorControl.btnsDefult[0].GetComponent<Image>().color = new Color(46f/255, 247f/255, 45f/255);
                    ic_colorControl.btnsDefult[1].GetComponent<Image>().color = new Color(41f/255, 231f/255, 253f/255);
                    ic_colorControl.btnsDefult[2].GetComponent<Image>().color = new Color(0, 0, 0);
                    ic_colorControl.btnsDefult[3].GetComponent<Image>().color = new Color(128f/255, 128f/255, 128f/255);
                    ic_colorControl.btnsDefult[4].GetComponent<Image>().color = new Color(255f/255, 255f/255, 255f/255);
                    ic_colorControl.btnsDefult[5].GetComponent<Image>().color = new Color(253f/255, 68f/255, 71f/255);
                    // Each color change updates the toggle's front image, the scene data and the
                    // local background, saves the JSON, and sends the color serialized with
                    // JsonUtility to the remote setImage call.
                    ic_colorControl.onValueChanged.AddListener(delegate(Color color) {
                        toggle.transform.Find("front").GetComponent<Image>().color = color;
                        sce.color = color;
                        BackgroundCanvas.setImage(sce.color);
                        SceneData.Instance2Json();
                        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                        {
                            Namespace = "",
                            className = "BackgroundCanvas",
                            MethodName = "setImage",
                            parameters = new[]
                            {
                                new FunParam()
                                {
                                    ColorValue = JsonUtility.ToJson(sce.color),
                                },
                            }
                        });
                    });
                    // Places the picker 80 units right of and 100 units below the toggle, in
                    // world-space units.
                    ic_colorControl.transform.position = toggle.transform.position + new Vector3(80,-100,0);
                    return;
                }
                return;
            }
        }
        //插入右键菜单
        RightClickMenu menu = new RightClickMenu();
        menu.InitMenu();
        menu.ShowMenu(Input.mousePosition);
        menu.AddItem("删除", RemoveToggle);
    }

    /// <summary>
    /// Same picker as the right-click path, but it first activates scene 0 remotely and checks the
    /// first toggle, so the remote state and the UI selection both point at index 0.
    /// </summary>
    void EditSolidColorScene(GameObject toggle, Scene scene)
    {
        
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
        {
            Namespace = "AppMain",
            className = "ScenesManager",
            MethodName = "ActiveScene",
            parameters = new[]
            {
                new FunParam()
                {
                    IntValue = "0",
                },
            }
        });
        View.group_.GetComponentsInChildren<Toggle>()[0].isOn = true;
        var ic_colorControl = ColorPicker_manmager.getColorPicker(scene.color);
        ic_colorControl.CurrentColor = scene.color;
        ic_colorControl.btnsDefult[0].GetComponent<Image>().color = new Color(46f/255, 247f/255, 45f/255);
        ic_colorControl.btnsDefult[1].GetComponent<Image>().color = new Color(41f/255, 231f/255, 253f/255);
        ic_colorControl.btnsDefult[2].GetComponent<Image>().color = new Color(0, 0, 0);
        ic_colorControl.btnsDefult[3].GetComponent<Image>().color = new Color(128f/255, 128f/255, 128f/255);
        ic_colorControl.btnsDefult[4].GetComponent<Image>().color = new Color(255f/255, 255f/255, 255f/255);
        ic_colorControl.btnsDefult[5].GetComponent<Image>().color = new Color(253f/255, 68f/255, 71f/255);
        // Changes here are applied live but not saved; saving is left to onEditCompleted below.
        ic_colorControl.onValueChanged.AddListener(delegate(Color color) {
            toggle.transform.Find("front").GetComponent<Image>().color = color;
            scene.color = color;
            BackgroundCanvas.setImage(scene.color);
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "",
                className = "BackgroundCanvas",
                MethodName = "setImage",
                parameters = new[]
                {
                    new FunParam()
                    {
                        ColorValue = JsonUtility.ToJson(scene.color),
                    },
                }
            });
        });
        // Persists and reloads once when editing ends, rather than on every color change.
        ic_colorControl.onEditCompleted.AddListener((() =>
        {
            SceneData.Instance2Json();
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "SceneData",
                MethodName = "Json2Instance",
            });
            
        }));
        ic_colorControl.transform.position = toggle.transform.position + new Vector3(80,-100,0);
    }
    /// <summary>
    /// Clears the group, creates toggles in list order, attaches click and hover behavior, then
    /// restores the cached selection.
    /// </summary>
    public void LoadToggles()
    {
        var role = AppMain.AppMain.GetInstance().roleType;
        View.RemoveTogglesInPanelCustom();
        for (int i = 0; i < SceneData.data.scenes.Count; i++)
        {
            // The loop variable is copied so that each lambda captures its own index rather than
            // the shared loop counter.
            int index = i;
            GameObject newToggle = CustomToggle_manager.get();
            newToggle.name = SceneData.data.scenes[i].name;
            newToggle.transform.SetParent(View.group_,false);
            newToggle.GetComponent<Toggle>().group = View.group;
            
            // The toggle's input field is hidden for scene entries.
            newToggle.GetComponentInChildren<InputField>().gameObject.SetActive(false);

            // Gives the toggle's PropogateDrag component the panel's ScrollRect.
            newToggle.GetComponent<PropogateDrag>().scrollView = View.scrollView;

            Transform toggle_front = newToggle.transform.Find("front");
            var texture = LoadUtils.loadTexture(SceneData.data.scenes[i].icon,false);
            // When the icon can't be loaded, the front image keeps its default sprite and color;
            // otherwise the sprite uses the whole texture with pivot (0,0) and the scene's RGB
            // with alpha forced to 1.
            if (texture)
            {
                var img_sprite = Sprite.Create(texture, new Rect(0, 0,texture.width, texture.height), new Vector2(0, 0));
                toggle_front.GetComponent<Image>().sprite = img_sprite;
                toggle_front.GetComponent<Image>().color =
                    new Color(SceneData.data.scenes[i].color.r, SceneData.data.scenes[i].color.g, SceneData.data.scenes[i].color.b,
                        1.0f);
            }

            // A left click stores the index as the cached selection, activates that scene in the
            // other process and logs the use.
            EventListener.Get(newToggle).onLeftClick = e =>
            {
                //通知当前场景更新
                SceneData.data.cache.sceneIndex = index;
                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "ScenesManager",
                    MethodName = "ActiveScene",
                    parameters = new[]
                    {
                        new FunParam()
                        {
                            IntValue = index.ToString(),
                        },
                    }
                });
                BI.BILog.Instance().LogEvent_SCENE_USE(index, index.ToString());
            };

            // SolidColor scenes get an edit overlay, shown only while the pointer is over the
            // toggle.
            if (SceneData.data.scenes[i].name == "SolidColor")
            {
                var sce = SceneData.data.scenes[i];

                
                GameObject edit = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new[] { new HoverAction{
                    action = () =>
                    {
                        EditSolidColorScene(newToggle, sce);
                    }, 
                    type = ActionType.Edit,
                } });
                edit.transform.SetParent(newToggle.transform, false);
                edit.transform.position = toggle_front.position;
                edit.GetComponent<RectTransform>().sizeDelta
                    = toggle_front.GetComponent<RectTransform>().sizeDelta;
                edit.SetActive(false);

                // These handlers are assigned rather than added, so the custom-scene block below
                // would replace them if both conditions held.
                EventListener.Get(newToggle).onEnter = e=>
                {
                    // Hovering also records the index, so actions started from the overlay act on
                    // this scene.
                    this.index_RightClick = index;
                    edit.SetActive(true);
                };
                EventListener.Get(newToggle).onExit = e =>
                {
                    edit.SetActive(false);
                }; 
            }
            
            if ( SceneData.data.scenes[i].type == SceneType.Custom.ToString())
            {
                // Custom scenes get a delete overlay; its action calls RemoveToggle, which deletes
                // the scene recorded by the hover handler.
                GameObject del = HoverMaskManager.GetHoverMask(HoverLayout.BotoomCenter, new[] { new HoverAction{
                    action = () =>
                    {
                        RemoveToggle();
                    }, 
                    type = ActionType.Delete,
                } });
                del.transform.SetParent(newToggle.transform, false);
                del.transform.position = toggle_front.position;
                del.GetComponent<RectTransform>().sizeDelta
                    = toggle_front.GetComponent<RectTransform>().sizeDelta;
                del.SetActive(false);

                EventListener.Get(newToggle).onEnter = e=>
                {
                    this.index_RightClick = index;
                    del.SetActive(true);
                };
                EventListener.Get(newToggle).onExit = e =>
                {
                    del.SetActive(false);
                }; 
            }
            
        }

        // Children come back in creation order, so the toggle at sceneIndex is the cached scene; a
        // value of -1 skips both the selection and the ActiveScene call.
        var toggles = View.group_.GetComponentsInChildren<Toggle>();
        if ( SceneData.data.cache.sceneIndex >=0 )
        {
            toggles[SceneData.data.cache.sceneIndex].isOn = true;
            
            //通知场景当前场景
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ScenesManager",
                MethodName = "ActiveScene",
                parameters = new[]
                {
                    new FunParam()
                    {
                        IntValue = SceneData.data.cache.sceneIndex.ToString(),
                    },
                }
            });
            
        }
    }

    /// <summary>
    /// On Windows player or editor, lets the user pick an image and turns it into a new custom
    /// scene; on other platforms it only activates scene 0. The upload click is logged either way.
    /// </summary>
    public void addScene()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor )
        {
            OpenFileName openFileName = new OpenFileName();
            // The struct size is taken from the marshalled layout, and the filter is a
            // NUL-separated description/pattern pair ending in a double NUL, as the Win32 dialog
            // expects.
            openFileName.structSize = Marshal.SizeOf(openFileName);
            openFileName.filter = "图片文件(*.jpg*.png)\0*.jpg;*.png" + "\0\0";
            // These fixed-length strings act as output buffers of 256 and 64 characters; their
            // lengths are passed as the maximum sizes, and the chosen path is read back from file.
            openFileName.file = new string(new char[256]);
            openFileName.maxFile = openFileName.file.Length;
            openFileName.fileTitle = new string(new char[64]);
            openFileName.maxFileTitle = openFileName.fileTitle.Length;

            openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');
            openFileName.title = "窗口标题";
            openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
            if (LocalDialog.ShowDialog(openFileName, DialogType.Save))
            {
                // A new GUID names both the scene and its folder under DataPath/scenes, so each
                // upload gets its own directory.
                Guid newGuid = Guid.NewGuid();
                string guidString = newGuid.ToString();

                var path = FilePath.DataPath + "/scenes/"+guidString;

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }


                var src  = LoadUtils.loadTexture(openFileName.file, false);
                // The full-size image is saved as back.png before the texture is scaled in place
                // to 256x256 and saved as icon.png; the order matters because the scaling changes
                // src.
                LoadUtils.saveTexture(src, path + "/back.png");
                TextureScale.Bilinear(src, 256, 256);
                LoadUtils.saveTexture(src, path + "/icon.png");

            
                Scene newItem = new Scene(guidString, guidString);
                // Marking the scene Custom gives it the delete overlay and the right-click menu.
                newItem.type = SceneType.Custom.ToString();
                newItem.is3D = false;
                SceneData.data.AddItem(newItem);
                SceneData.Instance2Json();
                CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
                {
                    Namespace = "AppMain",
                    className = "SceneData",
                    MethodName = "Json2Instance",
                });
            
                LoadToggles();
                // The new scene was appended, so its index is Count - 1.
                int i = SceneData.data.scenes.Count - 1;
                BI.BILog.Instance().LogEvent_SCENE_UPLOAD(i, i.ToString(), true);
            }
        }
        else
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall()
            {
                Namespace = "AppMain",
                className = "ScenesManager",
                MethodName = "ActiveScene",
                parameters = new[]
                {
                    new FunParam()
                    {
                        IntValue = "0",
                    },
                }
            });
        }

        BI.BILog.Instance().LogEvent_CLICK_SCENE_UPLOAD_BUTTON();
    }
}
