using AppMain;
using System.Collections;
using UnityEngine;
using PureMVC.Interfaces;

/// <summary>
/// Builds the UI root, registers one mediator per panel, shows the face capture and default role,
/// then starts the version check.
/// </summary>
public class StartUpCommand : PureMVC.Patterns.SimpleCommand
{
    public override void Execute(INotification notification)
    {

        // When IsSplit is true, role, action, parameter and scene data are initialized here before
        // the StartUp call. Otherwise only the call is sent.
        if (AppMain.AppMain.GetInstance().IsSplit)
        {
            RoleManager.InitRoles();
            ActionManager.init();
            ParamData.Json2Instance();
            SceneData.Json2Instance();
        }
        // The target is named by namespace, class and method strings, so renaming AppMain.StartUp
        // is not caught at compile time.
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "AppMain",
            MethodName = "StartUp"
        });

        // ColorPicker_manmager retrieves the mediator named "UIRootMediator" to parent its picker,
        // so this root must be registered before any picker opens.
        GameObject uiRoot = GameObjectUtility.Instance.CreateGameObject("uiprefab/UI_root");
        Facade.RegisterMediator(new UIRootMediator(uiRoot));

        GameObject Panel_window = GameObjectUtility.Instance.CreateGameObject("uiprefab/Panel_window", uiRoot.transform);
        Facade.RegisterMediator(new PanelWindowMediator(Panel_window));

        // Panels are found by child name under Panel_window, so each string must match the prefab
        // hierarchy. Only Panel_left and Panel_display_hotkey use the default third argument.
        GameObject Pannel_left = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_left");
        Facade.RegisterMediator(new PanelLeftMediator(Pannel_left));

        GameObject Panel_top = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_top", false);
        Facade.RegisterMediator(new PanelTopMediator(Panel_top));

        GameObject Panel_display_faceCapture = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_faceCapture", false);
        Facade.RegisterMediator(new PanelFaceCaptureMediator(Panel_display_faceCapture));

        GameObject Panel_display_role = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_role", false);
        Facade.RegisterMediator(new PanelRoleMediator(Panel_display_role));

        GameObject Panel_display_scene = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_scene", false);
        Facade.RegisterMediator(new PanelSceneMediator(Panel_display_scene));

        GameObject Panel_display_create = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_create", false);
        Facade.RegisterMediator(new PanelCreateMediator(Panel_display_create));

        GameObject Panel_display_action = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_action", false);
        Facade.RegisterMediator(new PanelActionMediator(Panel_display_action));

        GameObject Panel_display_expression = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_expression", false);
        Facade.RegisterMediator(new PanelExpressionMediator(Panel_display_expression));

        GameObject Panel_display_expMapping = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_expMapping", false);
        Facade.RegisterMediator(new PanelExpMappingMediator(Panel_display_expMapping));

        GameObject Panel_display_editExp = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_editExp", false);
        Facade.RegisterMediator(new PanelEditExpMediator(Panel_display_editExp));

        // The lookup uses "Panel_Setting", not the variable's plural spelling.
        GameObject Panel_Settings = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_Setting", false);
        Facade.RegisterMediator(new PanelSettingsMediator(Panel_Settings));

        GameObject Panel_display_screenShot = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_screenShot", false);
        Facade.RegisterMediator(new PanelScreenShotMediator(Panel_display_screenShot));

        GameObject Panel_display_mcn = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_mcn", false);
        Facade.RegisterMediator(new PanelMcnMediator(Panel_display_mcn));

        GameObject Panel_display_hotkey = GameObjectUtility.Instance.FindGameObjectInChildren(Panel_window, "Panel_display_hotkey");
        Facade.RegisterMediator(new PanelHotKeyMediator(Panel_display_hotkey));

        // Sent only after every panel mediator is registered, so all of them exist when these
        // notifications go out.
        SendNotification("show_facecapture", true);
        SendNotification("show_defautrole", true);

        // SimpleCommand is not a MonoBehaviour, so the coroutine runs on AppManager. appAppManager
        // must already be set here.
        AppManager.appAppManager.StartCoroutine(BeginCheckAppVersion());
    }

    /// <summary>
    /// Wraps the checker as a coroutine and passes null as its only argument.
    /// </summary>
    public IEnumerator BeginCheckAppVersion()
    {
        yield return ObsaTo.AppVersionChecker.CheckAppVersion(null);
    }
}
