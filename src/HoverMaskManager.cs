/*
 * Builds hover button bars from UI prefabs. GetHoverMask instantiates a mask prefab, picks and
 * aligns one of its two rows, then adds one button per HoverAction to that row. Each button takes
 * its click callback from the action and its icon from a static sprite dictionary keyed by action
 * type. That dictionary is filled on the first button request by loading one texture per type from
 * Resources and wrapping it in a sprite, and all later calls share it.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HoverMaskManager
{
    private const string hoverMaskPath = "uiprefab/HoverMask";
    private const string btnHoverPath = "uiprefab/BtnHover";
    static string btnIconPath = "UI/Others/HoverIcon/";
    private static System.Collections.Generic.Dictionary<ActionType, Sprite> hoverSpriteDic;

    // 初始化浮窗按钮的Sprite 那三个按钮都是底部浮窗的 所以合成一个字典
    static void InitHoverSprite()
    {
        if (hoverSpriteDic == null)
        {
            hoverSpriteDic=new System.Collections.Generic.Dictionary<ActionType, Sprite>();
        }

        // Only these three types get entries; asking for a button of any other type, or of one
        // whose texture failed to load, makes the dictionary lookup at the end of GetBtnHover
        // throw.
        InitHoverSprite(ActionType.Delete);
        InitHoverSprite(ActionType.Animoji);
        InitHoverSprite(ActionType.Edit);
    }

    static void InitHoverSprite(ActionType type)
    {
        // The texture name is the enum name, so Delete loads UI/Others/HoverIcon/Delete; the
        // sprite spans the full texture with its pivot at the bottom-left corner.
        Texture2D tex = Resources.Load<Texture2D>(btnIconPath + type.ToString());
        if (tex)
        {
            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            hoverSpriteDic.Add(type, sp);
        }
    }
    
    //获取一个浮窗按钮组
    public static GameObject GetHoverMask(HoverLayout layout,params HoverAction[] hoverActions)
    {
        var mask =Object.Instantiate(Resources.Load(hoverMaskPath)) as GameObject;

        // The chosen row receives the buttons; with no actions the mask is still returned, with
        // that row shown and empty.
        var targetTr = GetHoverLayout(mask, layout);
        if (hoverActions.Length > 0)
        {
            foreach (var action in hoverActions)
            {
                GetBtnHover(action).SetParent(targetTr);
            }
        }

        return mask;
    }

    static Transform GetHoverLayout(GameObject mask,HoverLayout layout)//获取浮窗按钮组排列布局
    {
        Transform tr;
        // The top layouts share the TopLayout row and the bottom ones the BotoomLayout row,
        // differing only in child alignment; any layout not listed falls to the bottom row,
        // centered.
        switch (layout)
        {
            case HoverLayout.TopLeft:
                tr = mask.transform.Find("TopLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
                break;
            case HoverLayout.TopCenter:
                tr = mask.transform.Find("TopLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
                break;
            case HoverLayout.TopRight:
                tr = mask.transform.Find("TopLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
                break;
            case HoverLayout.BotoomLeft:
                tr = mask.transform.Find("BotoomLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
                break;
            case HoverLayout.BotoomRight:
                tr = mask.transform.Find("BotoomLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
                break;
            default:
                tr = mask.transform.Find("BotoomLayout");
                tr.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
                break;
        }
        tr.gameObject.SetActive(true);
        return tr;
    }

    static Transform GetBtnHover(HoverAction hover)//单个按钮
    {
        if (hoverSpriteDic == null)
        {
            InitHoverSprite();
        }
        var btnHover = Object.Instantiate(Resources.Load(btnHoverPath)) as GameObject;
        btnHover.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(hover.action);
        btnHover.GetComponent<UnityEngine.UI.Image>().sprite = hoverSpriteDic[hover.type];
        return btnHover.transform;
    }
}

public class HoverAction
{
    public UnityAction action;
    public ActionType type;
}
