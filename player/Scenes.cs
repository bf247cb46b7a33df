// The scenes' root objects, built the way the scripts find them (the scene files are not part of the
// scripts): the loading scene (build index 0), the main scene (index 1) and the login launcher's scene;
// in split mode, by the name the program runs under, the view's scene, or the menu's loading and main scenes.
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Scenes
{
    /// <summary>Build index 0: the loading scene checks the command line and loads the main scene.</summary>
    public static void BuildLoading()
    {
        var canvas = Root("Canvas", typeof(Canvas));
        var loading = canvas.AddComponent<LoadingScene>();
        loading.text = Child(canvas, "Text").AddComponent<Text>();
        loading.image = Child(canvas, "Image").AddComponent<Image>();
        canvas.SetActive(true);
    }

    /// <summary>Build index 1: the main scene, single-process (AppMain.IsSplit false).</summary>
    public static void BuildMain()
    {
        var ai = Root("AIHandler", typeof(AIHandler));
        var appMain = Root("AppMain");
        appMain.AddComponent<AppMain.AppMain>().IsSplit = false;

        var appManager = AppManagerRoot();

        var sender = Root("ProcessSender").AddComponent<CdMsg.ProcessSender>();
        if (sender.OnSendMsg == null)
            sender.OnSendMsg = new CdMsg.MsgOperatorEvent();
        sender.OnSendMsg.AddListener(CdMsg.FunCallDispatcher.OnMsg);

        var ui = Root("UIProcess", typeof(UIProcess));
        var hotkeys = Root("HotKeyManager", typeof(AppMain.HotKeyManager));
        var shots = Shots();

        var camera = MainCamera();

        var events = Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        events.AddComponent<AppMain.UIExpansion.WindowsInput>();

        // The scene loads: every object's Awake and OnEnable, then Start on the first frame.
        foreach (var root in new[] { ai, appMain, appManager, sender.gameObject, ui, hotkeys, shots, camera, events })
            root.SetActive(true);
    }

    /// <summary>The login launcher's scene: its window, an AppMain of the split layout (FilePath reads it), the panel.</summary>
    public static void BuildLogin()
    {
        var login = Root("LoginProcess", typeof(LoginProcess));
        var appMain = Root("AppMain");
        appMain.AddComponent<AppMain.AppMain>().IsSplit = true;
        var events = Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        foreach (var root in new[] { login, appMain, events })
            root.SetActive(true);
        UnityEngine.Object.Instantiate(Resources.Load("uiprefab/Login"));
    }

    [DllImport("user32.dll")]
    static extern bool SetWindowTextA(IntPtr hWnd, string text);

    /// <summary>
    /// Split mode, when the program runs under the view's or the menu's name (AppVar): the window gets
    /// that program's title, and its first scene is built. False under any other name.
    /// </summary>
    public static bool BuildSplit()
    {
        string name = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        if (name == AppVar.MainName)
        {
            SetWindowTextA(WindowsTools.ThisWnd, AppVar.MainNameShow);
            BuildView();
            return true;
        }
        if (name == AppVar.UIName)
        {
            SetWindowTextA(WindowsTools.ThisWnd, AppVar.UINameShow);
            SceneManager.sceneBuilder = index => { if (index == 1) BuildMenu(); };
            BuildMenuLoading();
            return true;
        }
        return false;
    }

    /// <summary>The view: the character, its camera and devices; calls come from the menu's window.</summary>
    static void BuildView()
    {
        var receiver = Receiver();
        var sender = Sender(AppVar.UINameShow);
        var appManager = AppManagerRoot();
        var main = Root("MainProcess", typeof(MainProcess));
        var ai = Root("AIHandler", typeof(AIHandler));
        var hotkeys = Root("HotKeyManager", typeof(AppMain.HotKeyManager));
        var shots = Shots();

        var camera = MainCamera();
        var pendant = Root("PendantCam");
        var pendantCamera = Child(pendant, "pendantCamera").AddComponent<Camera>();
        pendantCamera.enabled = false;
        pendant.AddComponent<PendantCam>().pendantCam = pendantCamera;

        // the title bar of the borderless window
        var bar = Root("Canvas_TopBar", typeof(Canvas));
        var topBarObject = Child(bar, "TopBar");
        topBarObject.AddComponent<Image>();
        var topBar = topBarObject.AddComponent<TopBar>();
        topBar.btnMinimize = Child(topBarObject, "btnMinimize").AddComponent<Button>();
        topBar.btnMaximize = Child(topBarObject, "btnMaximize").AddComponent<Button>();
        topBar.btnNormal = Child(topBarObject, "btnNormal").AddComponent<Button>();
        topBar.btnNormal.gameObject.SetActive(false);
        topBar.btnClose = Child(topBarObject, "btnClose").AddComponent<Button>();

        // the panel that shows when the mouse reaches the screen's left edge
        var side = Root("Canvas_Hide", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        side.GetComponent<CanvasGroup>().alpha = 0;
        var hide = side.AddComponent<HideWindow>();
        hide.canvas = side.GetComponent<Canvas>();
        hide.panel = Child(side, "Panel");
        hide.panel.AddComponent<RectTransform>();

        var appMain = Root("AppMain");
        appMain.AddComponent<AppMain.AppMain>().IsSplit = true;
        var events = Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        events.AddComponent<AppMain.UIExpansion.WindowsInput>();

        foreach (var root in new[] { receiver, sender, appManager, main, ai, hotkeys, shots, camera, pendant, bar, side, appMain, events })
            root.SetActive(true);
    }

    /// <summary>The menu's loading scene: the single-instance check, then the log-in check of the command line.</summary>
    static void BuildMenuLoading()
    {
        var handle = Root("ProcessHandle");
        handle.AddComponent<Assets.Scripts.ProcessHandle>().lockedExe = AppVar.MainName;
        var canvas = Root("Canvas", typeof(Canvas), typeof(CanvasScaler));
        var loading = canvas.AddComponent<LoadingSceneUI>();
        loading.text = Child(canvas, "Text").AddComponent<Text>();
        loading.image = Child(canvas, "Image").AddComponent<Image>();
        foreach (var root in new[] { handle, canvas })
            root.SetActive(true);
    }

    /// <summary>The menu: the panels (StartUpCommand builds them from AppMain's Awake); calls go to the view's window.</summary>
    static void BuildMenu()
    {
        var appManager = AppManagerRoot();
        var ui = Root("UIProcess", typeof(UIProcess));
        var sender = Sender(AppVar.MainNameShow);
        var receiver = Receiver();
        var events = Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        events.AddComponent<AppMain.UIExpansion.WindowsInput>();
        var cursor = Root("UIRootCursor");
        cursor.AddComponent<UIRootCursor>().hoverCursorTexture = new Texture2D(32, 32);
        var appMain = Root("AppMain");
        appMain.AddComponent<AppMain.AppMain>().IsSplit = true;
        var recordTimer = Root("ScreenRecordHelper", typeof(ScreenRecordHelper));

        foreach (var root in new[] { appManager, ui, sender, receiver, events, cursor, appMain, recordTimer })
            root.SetActive(true);
    }

    /// <summary>The objects of the test scripts (src/Assets/Scripts/Debug, TestHotKey, testAction), added to the main scene.</summary>
    public static void BuildDebug()
    {
        var audio = Root("AudioRecordTest", typeof(Assets.scripts.Debug.AudioRecordTest));
        var bundle = Root("BundleLoadTest", typeof(Assets.scripts.Debug.BundleLoadTest));
        var hotkey = Root("TestHotKey", typeof(TestHotKey));
        var action = Root("testAction", typeof(Animator));
        action.AddComponent<testAction>().index = 1;
        foreach (var root in new[] { audio, bundle, hotkey, action })
            root.SetActive(true);
    }

    static GameObject AppManagerRoot()
    {
        var appManager = Root("AppManager");
        Child(appManager, "AppVersionManager").AddComponent<ObsaTo.AppVersionManager>();
        Child(appManager, "BIManager").AddComponent<BIManager>();
        appManager.AddComponent<AppManager>();
        return appManager;
    }

    /// <summary>Screenshots and recording.</summary>
    static GameObject Shots()
    {
        var shots = Root("ScreenShotManager");
        shots.AddComponent<AppMain.ScreenShotManager>().videoCapture = shots.AddComponent<Evereal.VideoCapture.VideoCapture>();
        shots.AddComponent<ScreenRecordHelper>();
        return shots;
    }

    /// <summary>The camera of the 3D view, with its mouse control and the recorder's encoder.</summary>
    static GameObject MainCamera()
    {
        var camera = Root("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<AppMain.ViewInteractive>();
        camera.AddComponent<Evereal.VideoCapture.FFmpegEncoder>();
        return camera;
    }

    /// <summary>The sender of calls to the window titled receiver.</summary>
    static GameObject Sender(string receiver)
    {
        var sender = Root("ProcessSender");
        sender.AddComponent<CdMsg.ProcessSender>().receiver = receiver;
        return sender;
    }

    /// <summary>The window procedure that hands the other process's calls to the dispatcher.</summary>
    static GameObject Receiver()
    {
        var receiver = Root("ProcessReceiver");
        var component = receiver.AddComponent<CdMsg.ProcessReceiver>();
        component.OnReceiveMsg = new CdMsg.MsgOperatorEvent();
        component.OnReceiveMsg.AddListener(CdMsg.FunCallDispatcher.OnMsg);
        return receiver;
    }

    static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in components)
            go.AddComponent(t);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
