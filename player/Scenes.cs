// The scenes' root objects, built the way the scripts find them (the scene files are not part of the
// scripts): the loading scene (build index 0), the main scene (index 1) and the login launcher's scene.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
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

        var appManager = Root("AppManager");
        Child(appManager, "AppVersionManager").AddComponent<ObsaTo.AppVersionManager>();
        Child(appManager, "BIManager").AddComponent<BIManager>();
        appManager.AddComponent<AppManager>();

        var sender = Root("ProcessSender").AddComponent<CdMsg.ProcessSender>();
        if (sender.OnSendMsg == null)
            sender.OnSendMsg = new CdMsg.MsgOperatorEvent();
        sender.OnSendMsg.AddListener(CdMsg.FunCallDispatcher.OnMsg);

        var ui = Root("UIProcess", typeof(UIProcess));
        var hotkeys = Root("HotKeyManager", typeof(AppMain.HotKeyManager));
        var shots = Root("ScreenShotManager");
        shots.AddComponent<AppMain.ScreenShotManager>().videoCapture = shots.AddComponent<Evereal.VideoCapture.VideoCapture>();
        shots.AddComponent<ScreenRecordHelper>();

        var camera = Root("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<AppMain.ViewInteractive>();
        camera.AddComponent<Evereal.VideoCapture.FFmpegEncoder>();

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
