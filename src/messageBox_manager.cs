/*
 * Shows modal dialogs built from prefab templates under the UI root found through UIRootMediator.
 * init resolves that root, loads the templates once and instantiates one shared background panel.
 * Each public method then calls getButton, which clones a template, shows the background and
 * destroys the previous dialog, so cur tracks at most one dialog. The method fills the clone's
 * Text components by index, hooks up its buttons and sends "mask_window" true. Close reverses
 * this: it hides the background, destroys cur and sends "mask_window" false.
 */
using UnityEngine;
using UnityEngine.Events;
using PureMVC.Patterns;
using UnityEngine.UI;
using PureMVC.Interfaces;

/// <summary>
/// 弹出mesbox对话框管理类
/// </summary>
public class messageBox_manager {
    static GameObject doubleButton, oneButton, input, upload, panel_Background, uiroot;
    public static GameObject cur;

    /// <summary>
    /// 调取UIroot父物体，作为对话框的父物体
    /// 并且获取对话框的资源
    /// </summary>
    static bool init()
    {
        // Unity's bool test on objects is also false for destroyed ones, so a destroyed root or
        // template is looked up or loaded again on the next call.
        if(!uiroot)
        {
            IMediator imed = Facade.Instance.RetrieveMediator("UIRootMediator");
            if (imed == null)
            {
                // Without the mediator nothing is loaded, and callers return without showing a
                // dialog; getUpload returns null.
                return false;
            }
            uiroot = imed.ViewComponent as GameObject;
        }
        if (!doubleButton)
        {
            doubleButton = Resources.Load("uiprefab/messageBox_doubleButton") as GameObject;
        }
        if (!oneButton)
        {
            oneButton = Resources.Load("uiprefab/messageBox_oneButton") as GameObject;
        }
        if (!input)
        {
            input = Resources.Load("uiprefab/messageBox_input") as GameObject;
        }
        if (!upload)
        {
            upload = Resources.Load("uiprefab/messageBox_upload") as GameObject;
        }
        if (!panel_Background)
        {
            // Unlike the templates, the background is a scene instance under the root; it is made
            // once and afterwards only shown or hidden.
            panel_Background = GameObject.Instantiate(Resources.Load("uiprefab/Panel_Background") as GameObject, uiroot.transform);
        }
        return true;
    }

    /// <summary>
    /// 创建新的对话框
    /// </summary>
    /// <param name="go">对话框模板</param>
    static void getButton(GameObject go)
    {
        GameObject newButton = GameObject.Instantiate(go);
        if (newButton != null)
        {
            // Position and scale are copied from the template after parenting, so the dialog sits
            // under the root wherever the prefab's own values place it.
            newButton.transform.SetParent(uiroot.transform);
            newButton.transform.localPosition = go.transform.localPosition;
            newButton.transform.localScale = go.transform.localScale;
            // The CanvasGroup values are forced so the clone is visible and clickable whatever the
            // template's group holds.
            newButton.GetComponent<CanvasGroup>().alpha = 1;
            newButton.GetComponent<CanvasGroup>().interactable = true;
            newButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
            panel_Background.SetActive(true);
            if (cur)
            {
                // The previous dialog is destroyed at once, along with its listeners, so a new
                // request replaces the open dialog rather than stacking on top of it.
                GameObject.DestroyImmediate(cur);
            }
            cur = newButton;
        }
    }

    /// <summary>
    /// 关闭当前对话框
    /// </summary>
    public static void Close()
    {
        if (panel_Background)
        {
            panel_Background.SetActive(false);
        }
        if (cur)
        {
            GameObject.DestroyImmediate(cur);
        }
        Facade.Instance.SendNotification("mask_window", false);
    }

    /// <summary>
    /// 获取一个双按钮对话框
    /// </summary>
    /// <param name="title">标题</param>
    /// <param name="content">主要内容</param>
    /// <param name="button1">左按钮名字</param>
    /// <param name="button2">右按钮名字</param>
    /// <param name="actionofone">左按钮动作</param>
    /// <param name="actionoftwo">右按钮动作</param>
    public static void getDoubleButton(string title,string content,string button1,string button2,UnityAction actionofone,UnityAction actionoftwo)
    {
        if (!init())
        {
            return;
        }
        getButton(doubleButton);
        // Indices follow GetComponentsInChildren order over the template hierarchy: title,
        // content, left label, right label.
        Text[] texts = cur.GetComponentsInChildren<Text>();
        texts[0].text = title;
        texts[1].text = content;
        texts[2].text = button1;
        texts[3].text = button2;
        Button[] buttons = cur.GetComponentsInChildren<Button>();
        buttons[0].onClick.AddListener(actionofone);
        buttons[1].onClick.AddListener(actionoftwo);
        // Only the third button closes the dialog; the left and right buttons run just the given
        // actions, so the dialog stays open after them unless the action calls Close.
        buttons[2].onClick.AddListener(Close);
        Facade.Instance.SendNotification("mask_window", true);

    }

    /// <summary>
    /// 获取一个单按钮对话框
    /// </summary>
    /// <param name="content">主要内容</param>
    /// <param name="button1">按钮名字</param>
    /// <param name="action">按钮动作</param>
    public static void getOneButton(string content, string button1, UnityAction action)
    {
        if (!init())
        {
            return;
        }
        getButton(oneButton);
        Text[] texts = cur.GetComponentsInChildren<Text>();
        texts[0].text = content;
        texts[1].text = button1;
        // The button is taken as the dialog root's second child rather than found by search, so
        // the template's child order matters.
        cur.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(action);
        Facade.Instance.SendNotification("mask_window", true);
    }

    /// <summary>
    /// 获取输入对话框
    /// </summary>
    /// <param name="content">主要内容</param>
    /// <param name="button1">左按钮名字</param>
    /// <param name="button2">右按钮名字</param>
    /// <param name="actionofone">左按钮动作</param>
    /// <param name="actionoftwo">右按钮动作</param>
    public static void getInput(string content, string button1, string button2, UnityAction actionofone,UnityAction actionoftwo)
    {
        if (!init())
        {
            return;
        }
        getButton(input);
        Text[] texts = cur.GetComponentsInChildren<Text>();
        texts[0].text = content;
        texts[1].text = button1;
        texts[2].text = button2;
        // The second and third children of the root hold the left and right buttons; neither one
        // closes the dialog by itself.
        cur.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(actionofone);
        cur.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(actionoftwo);
        Facade.Instance.SendNotification("mask_window", true);
    }

    /// <summary>
    /// 产生一个上传对话框
    /// </summary>
    /// <param name="title">标题</param>
    /// <param name="main">主要内容，大黑字</param>
    /// <param name="tips">小提示</param>
    /// <param name="content">截图被存储的位置</param>
    /// <param name="Upload">上传按钮动作</param>
    /// <param name="action">取消按钮动作</param>
    public static GameObject getUpload (string title,string main,string tips,string content, UnityAction Upload,UnityAction action)
    {
        if (!init())
        {
            return null;
        }
        getButton(upload);
        Text[] texts = cur.GetComponentsInChildren<Text>();
        texts[0].text = title;
        texts[1].text = main;
        texts[2].text = tips;
        texts[3].text = content;
        // The first button found gets the upload action and the second gets the cancel action;
        // neither is wired to Close.
        cur.transform.GetComponentsInChildren<Button>()[0].onClick.AddListener(Upload);
        cur.transform.GetComponentsInChildren<Button>()[1].onClick.AddListener(action);
        Facade.Instance.SendNotification("mask_window", true);
        // The upload dialog is detached from cur, so neither Close nor the next dialog destroys
        // it, and the background, which only Close hides, is not left on for it. The caller owns
        // the returned object and must destroy it.
        GameObject now = cur;
        cur = null;
        panel_Background.SetActive(false);
        return now;
    }
}
