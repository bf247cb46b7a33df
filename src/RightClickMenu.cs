using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 右键菜单类
/// 在想调用右键的Panel中直接调用InitMenu()、AddItem()、ShowMenu()三个函数即可实例化右键菜单
/// </summary>
public class RightClickMenu : MonoBehaviour
{
    /// <summary>
    /// 整个右键菜单的背景面板
    /// </summary>
    GameObject Panel_MenuBackground;
    /// <summary>
    /// 右键菜单面板
    /// </summary>
    GameObject Panel_rightClickMenu;
    /// <summary>
    /// 记录右键菜单按键个数
    /// </summary>
    int itemNum;
    /// <summary>
    /// 右键菜单宽度
    /// </summary>
    float Panel_rightClickMenu_width;
    /// <summary>
    /// 右键菜单高度
    /// </summary>
    float Panel_rightClickMenu_height;
    /// <summary>
    /// 每个按键的高度
    /// </summary>
    float button_height;
    /// <summary>
    /// 每个按键在右键菜单中所占的高度比
    /// </summary>
    float button_height_anchor;


    /// <summary>
    /// 初始化右键菜单
    /// </summary>
    public void InitMenu()
    {
        // Each InitMenu gets a fresh background instance, and it is destroyed after one use, so
        // InitMenu must run again before the menu is shown again.
        Panel_MenuBackground = RightMenu_manager.get();
        
        //找到存放右键菜单按键的面板
        Panel_rightClickMenu = (Panel_MenuBackground.transform.GetChild(0)).gameObject;

        //初始化背景的点击事件
        EventListener.Get(Panel_MenuBackground).onClick = delegate (UnityEngine.EventSystems.PointerEventData e) {
            // A click on the background outside the items closes the whole menu.
            DestroyMenu();
        };
        //初始化数值
        itemNum = 0;
        // The width is fixed and the height grows by one button each. For example, 3 items give a
        // height of 84.
        Panel_rightClickMenu_width = 100;
        button_height = 28;
    }
    /// <summary>
    /// 展示右键菜单
    /// </summary>
    /// <param name="mouseVector">鼠标点击屏幕时的位置向量</param>
    public void ShowMenu(Vector2 mouseVector)
    {
        // This puts the item panel's pivot at the given position before the menu is shown.
        Panel_rightClickMenu.transform.position = mouseVector;
        Panel_MenuBackground.SetActive(true);

    }

    /// <summary>
    /// 向右键菜单中添加条目
    /// </summary>
    /// <param name="str">条目名</param>
    /// <param name="action">条目点击事件回调</param>
    public void AddItem(string str,Action action)
    {
        //添加右键菜单按键;
        if (itemNum == 0)
        {
            ///change the click button text to item name
            Panel_rightClickMenu.GetComponentsInChildren<Text>()[0].text = str;
            ///add Listeners to the button
            EventListener.Get(Panel_rightClickMenu.GetComponentsInChildren<Button>()[0].gameObject).onClick = delegate (UnityEngine.EventSystems.PointerEventData e) {
                // The first item reuses the prefab's own button, and later items clone it.
                action();
                // The callback runs before the menu is destroyed.
                DestroyMenu();
            };
        }
        else
        {
            ///copy the left Button component
            Button item= Panel_rightClickMenu.GetComponentsInChildren<Button>()[0];
            Button button = Instantiate(item);
            button.transform.parent = item.transform.parent;
            button.name = "Button" + itemNum;
            ///change the click button text to item name
            button.GetComponentsInChildren<Text>()[0].text = str;
            ///add Listeners to the button
            EventListener.Get(button.gameObject).onClick = delegate (UnityEngine.EventSystems.PointerEventData e) {
                action();
                DestroyMenu();
            };

        }
        //改变右键菜单数值
        itemNum++;
        //调整布局
        AdjustButtonLayout();
    }

    /// <summary>
    /// 调整右键菜单按钮布局
    /// </summary>
    private void AdjustButtonLayout()
    {
        // For example, 4 items give a height of 112 and an anchor share of 0.25. The buttons then
        // span 1–0.75, 0.75–0.5 and so on, in hierarchy order, with clones last.
        Panel_rightClickMenu_height = itemNum * button_height;
        button_height_anchor = 1f / itemNum;
        Panel_rightClickMenu.GetComponent<RectTransform>().sizeDelta = new Vector2(Panel_rightClickMenu_width, Panel_rightClickMenu_height);
        float Max = 1;
        for (int i = 0; i < itemNum; i++)
        {
            Panel_rightClickMenu.GetComponentsInChildren<Button>()[i].GetComponent<RectTransform>().anchorMin = new Vector2(0, Max - button_height_anchor);
            Panel_rightClickMenu.GetComponentsInChildren<Button>()[i].GetComponent<RectTransform>().anchorMax = new Vector2(1, Max);
            Max -= button_height_anchor;
        }

    }

    private void DestroyMenu()
    {
        Destroy(Panel_MenuBackground);
    }
}
