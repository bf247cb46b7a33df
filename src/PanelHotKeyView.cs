/*
 * Shows hotkeys in two modes: a compact row of up to five quick buttons and an expanded grid of up
 * to eight settings slots, both drawn from AppMain.HotKeyData.data.models. Start loads the saved
 * data, binds click handlers once through InitHotKey, then restores the modifier choice. Later
 * redraws go through LoadHotKeyBtns and LoadHotKeySetting, which, unlike InitHotKey, fall back to
 * default sprites when an icon does not load. Each edit saves the data with Instance2Json, then
 * asks the AppMain side through ProcessSender to run Json2Instance so it rereads what was saved.
 */
using AppMain;
using CdMsg;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelHotKeyView : MonoBehaviour
{
    public Toggle tgExpand;
    public Button[] btnsHotKey;
    public GameObject[] objHotKeySettings;
    public GameObject panelHotKey;
    public GameObject panelHotKeySetting;
    public MainHotKeySettingPanel mainKeySetting;

    public Sprite[] mainKeySprites;

    private Sprite defaultBtnSprite;
    private Sprite defaultSlotSprite;

    // Start is called before the first frame update
    void Start()
    {
        // The default sprites are read before InitHotKey swaps in icons. Moving these lines below
        // it could capture a model icon instead of the prefab art.
        defaultBtnSprite = btnsHotKey[0].gameObject.GetComponentsInChildren<Image>()[1].sprite;
        defaultSlotSprite = objHotKeySettings[0].GetComponentsInChildren<Image>()[1].sprite;

        tgExpand.onValueChanged.AddListener(OnTgExpandChanged);
        // Must run before InitHotKey and the Enum.Parse below, both of which read HotKeyData.data.
        AppMain.HotKeyData.Json2Instance();
        InitHotKey();
        // Enum.Parse turns the stored name, such as "Ctrl", into its MainKeyType value, and that
        // integer is used directly as the toggle index. OnMainKeyChanged casts back the same way,
        // so toggle order must match the enum values. A stored name that is not an enum member
        // makes Enum.Parse throw.
        mainKeySetting.InitTgValues((int)Enum.Parse(typeof(MainKeyType), HotKeyData.data.mainKey));
        // Because this is assigned only after InitTgValues, setting the restored toggle raises no
        // callback: the panel invokes the action with ?. and it is still null at that point.
        mainKeySetting.OnKeySelectChanged = OnMainKeyChanged;
    }

    /// <summary>
    /// A newly chosen modifier key (an index into MainKeyType) is saved, the main process reloads it, and
    /// the button labels show it.
    /// </summary>
    void OnMainKeyChanged(int index)
    {
        // Returning on an unchanged key skips the save and the cross-process reload. It also
        // absorbs the report the settings panel sends when it is disabled.
        if (HotKeyData.data.mainKey == ((MainKeyType)index).ToString())
            return;
        HotKeyData.data.mainKey = ((MainKeyType)index).ToString();
        // The data is saved before the reread is requested, so the AppMain side loads the new key
        // rather than the old one.
        AppMain.HotKeyData.Instance2Json();
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "HotKeyData",
            MethodName = "Json2Instance",
        });
        // Only the quick-button labels include the modifier, so the settings slots need no redraw.
        LoadHotKeyBtns();
    }

    void OnTgExpandChanged(bool value)
    {
        // true shows the compact row and hides the settings grid, false does the reverse, and
        // isSetting is set to match the grid being visible.
        panelHotKey.SetActive(value);
        panelHotKeySetting.SetActive(!value);
        AppMain.HotKeyData.isSetting = !value;

        if (value)
        {
            LoadHotKeyBtns();
        }
        else
        {
            LoadHotKeySetting();
        }

        // The offset is 165 scaled pixels, negative for true and positive for false, so turning
        // the toggle on then off cancels out. With scaleRate 1.5, (int)247.5 gives 247, sent as
        // -247 and then +247.
        var offset = (value ? -1 : 1) * (int)(165 * AppVar.scaleRate);
        WindowsTools.SetWndSizeWithDefaultPos(0, offset);
    }

    /// <summary>
    /// Binds each model to its controls once: models 0 to 4 get a quick button and models 0 to 7
    /// get a settings slot. btnsHotKey therefore needs five entries and objHotKeySettings eight
    /// when that many models exist. Null models are skipped and their controls left as they are.
    /// </summary>
    void InitHotKey()
    {
        if (AppMain.HotKeyData.data.models.Count > 0)
        {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                ModelHotKey m = AppMain.HotKeyData.data.models[i];
                if (m != null)
                {
                    // A null texture leaves the prefab sprite in place here; only the Load methods
                    // reset controls to the defaults.
                    Texture2D tex = LoadUtils.loadTexture(m.icon);
                    if (i < 8)
                    {
                        if (i < 5)
                        {
                            GameObject btnHotKey = btnsHotKey[i].gameObject;
                            btnHotKey.name = m.id;
                            // The hotkey index is read from the button's sibling position at click
                            // time, not from i, so the buttons' order under their parent decides
                            // which hotkey fires.
                            EventListener.Get(btnHotKey).onLeftClick = (e) =>
                            {
                                FunCall call = new FunCall
                                {
                                    Namespace = "AppMain",
                                    className = "HotKeyManager",
                                    MethodName = "ActiveHotKey",
                                    parameters = new FunParam[] { new FunParam { IntValue = btnHotKey.transform.GetSiblingIndex().ToString() } }
                                };
                                CdMsg.ProcessSender.Instance.DoProcessCall(call);
                            };
                            // Modifier Ctrl with keycode "q" gives the label "Ctrl+Q".
                            btnHotKey.GetComponentInChildren<Text>().text = $"{HotKeyData.data.mainKey}+{AppMain.HotKeyData.data.models[i].keycode.ToUpper()}";
                            if (tex)
                            {
                                Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                                // GetComponentsInChildren lists the object's own Image first if it
                                // has one, so index 1 is the second Image found; every icon write
                                // and default capture in this class uses that same index.
                                btnHotKey.GetComponentsInChildren<Image>()[1].sprite = sp;
                            }
                        }

                        GameObject btnHotKeySetting = objHotKeySettings[i];

                        // Slots subtract one from their sibling index, so one sibling precedes
                        // them under their parent: the slot at sibling 1 activates model 0.
                        EventListener.Get(btnHotKeySetting).onLeftClick = (e) =>
                        {
                            FunCall call = new FunCall
                            {
                                Namespace = "AppMain",
                                className = "HotKeyManager",
                                MethodName = "ActiveHotKey",
                                parameters = new FunParam[] { new FunParam { IntValue = (btnHotKeySetting.transform.GetSiblingIndex() - 1).ToString() } }
                            };
                            CdMsg.ProcessSender.Instance.DoProcessCall(call);
                        };

                        btnHotKeySetting.GetComponentInChildren<Text>().text = m.name;
                        if (tex)
                        {
                            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                            btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = sp;
                        }

                        // The slot's child Button clears that model's name, mapId and icon,
                        // returns the slot to the default art, then saves and triggers the AppMain
                        // reread. Its index also comes from the sibling position at click time.
                        btnHotKeySetting.GetComponentInChildren<Button>().onClick.AddListener(() =>
                        {
                            var index = btnHotKeySetting.transform.GetSiblingIndex() - 1;
                            var data = HotKeyData.data.models[index];
                            data.name = "";
                            data.mapId = "";
                            HotKeyData.data.ClearItemIcon(index);

                            btnHotKeySetting.GetComponentInChildren<Text>().text = "";
                            btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = defaultSlotSprite;

                            AppMain.HotKeyData.Instance2Json();
                            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
                            {
                                Namespace = "AppMain",
                                className = "HotKeyData",
                                MethodName = "Json2Instance",
                            });
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Redraws labels and icons for the first five models from the current data and falls back to
    /// defaultBtnSprite when an icon does not load, so a cleared icon shows the default. Click
    /// handlers stay as InitHotKey bound them.
    /// </summary>
    public void LoadHotKeyBtns()
    {
        if (AppMain.HotKeyData.data.models.Count > 0)
        {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                if (i < 5)
                {
                    GameObject btnHotKey = btnsHotKey[i].gameObject;
                    var hotKey = HotKeyData.data.models[i];
                    btnHotKey.GetComponentInChildren<Text>().text = $"{HotKeyData.data.mainKey} + {AppMain.HotKeyData.data.models[i].keycode.ToUpper()}";

                    var tex = LoadUtils.loadTexture(hotKey.icon);

                    if (tex)
                    {
                        Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                        btnHotKey.GetComponentsInChildren<Image>()[1].sprite = sp;
                    }
                    else
                        btnHotKey.GetComponentsInChildren<Image>()[1].sprite = defaultBtnSprite;
                }
            }
        }
    }

    /// <summary>
    /// Does the same redraw for up to eight settings slots, using the model name as the label and
    /// defaultSlotSprite as the fallback.
    /// </summary>
    public void LoadHotKeySetting()
    {
        if (AppMain.HotKeyData.data.models.Count > 0)
        {
            for (int i = 0; i < AppMain.HotKeyData.data.models.Count; i++)
            {
                if (i < 8)
                {
                    ModelHotKey m = AppMain.HotKeyData.data.models[i];
                    Texture2D tex = LoadUtils.loadTexture(m.icon);
                    GameObject btnHotKeySetting = objHotKeySettings[i];

                    btnHotKeySetting.GetComponentInChildren<Text>().text = m.name;
                    if (tex)
                    {
                        Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                        btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = sp;
                    }
                    else
                        btnHotKeySetting.GetComponentsInChildren<Image>()[1].sprite = defaultSlotSprite;
                }
            }
        }
    }
}
