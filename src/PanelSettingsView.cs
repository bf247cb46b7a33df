/*
 * Builds the settings panel: it fills the anti-aliasing and frame-rate dropdowns from parallel
 * arrays, restores the saved indices from AppMain.SettingData, and forwards every change as a
 * FunCall through CdMsg.ProcessSender. The panel also toggles the FPS display, shows the current
 * version, and asks ForceUpdateManager whether an update exists. It offers a confirmed "clear
 * content" action that resets six data sets, reloads each one locally and on the receiving side,
 * and then notifies the matching views to refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelSettingsView : MonoBehaviour
{

    /// <summary>
    /// Parallel to aaDescs: dropdown index i shows aaDescs[i] and sends aaValues[i], so picking
    /// "8x" (index 2) sends 8.
    /// </summary>
    int[] aaValues = new int[] { 0, 2, 8 };
    string[] aaDescs = new string[] { "Disabled","2x", "8x" };

    /// <summary>
    /// The dropdown labels are these numbers themselves, so index 1 shows "30" and sends 30.
    /// </summary>
    int[] fpsValues = new int[] { 60, 30, 20 };

    public Button close;
    public Button btnClearCache;
    public Button updateBtn;
    public Dropdown aa;
    public Dropdown fps;
    public Toggle tgShowFps;

    public Text verionText;
    public GameObject latestVersion;

    void Start()
    {
        aa.options.Clear();
        for (int i = 0; i < aaDescs.Length; i++)
        {
            Dropdown.OptionData data = new Dropdown.OptionData();
            data.text = aaDescs[i];
            aa.options.Add(data);
        }
        // The same range rule as the fps block holds here: AAIndex must be a valid index into
        // aaDescs.
        if (aa.options.Count > 0)
        {
            int value = AppMain.SettingData.AAIndex;
            aa.value = value;
            aa.captionText.text = aaDescs[value];
        }
        // The listener is attached only after the saved value is applied, so that assignment does
        // not reach OnAaValueChanged.
        aa.onValueChanged.AddListener(OnAaValueChanged);

        fps.options.Clear();
        for (int i = 0; i < fpsValues.Length; i++)
        {
            Dropdown.OptionData data = new Dropdown.OptionData();
            data.text = fpsValues[i].ToString();
            fps.options.Add(data);
        }
        if (fps.options.Count > 0)
        {
            // The saved index must lie within fpsValues, or the caption below throws.
            int value = AppMain.SettingData.FPSIndex;
            fps.value = value;
            fps.captionText.text = fpsValues[value].ToString();

            // Only the frame rate is pushed to AppMain at startup; the saved anti-aliasing index
            // is shown but not sent until the user changes it.
            FunCall call = new FunCall();
            call.Namespace = "AppMain";
            call.className = "AppMain";
            call.MethodName = "FpsSetting";
            call.parameters = new FunParam[1]
            {
                new FunParam { IntValue = fpsValues[value].ToString() }
            };
            CdMsg.ProcessSender.Instance.DoProcessCall(call);
        }
        fps.onValueChanged.AddListener(OnFpsValueChanged);

        tgShowFps.onValueChanged.AddListener(OnSwitchShowFPS);

        close.onClick.AddListener(onclose);
        btnClearCache.onClick.AddListener(OnClearCache);
        updateBtn.onClick.AddListener(CheckUpdate);

        // Shows a Chinese "current version: V" label followed by the version string.
        verionText.text = "当前版本：V"+AppManager.AppVersion.CurrentAppVersion.AppVersionStr;
    }

    void OnEnable()
    {
        // Hides the latest-version marker each time the panel opens, until UpdateCallBack reports
        // again.
        latestVersion.SetActive(false);
    }

    void onclose()
    {
        // Asks whoever handles "show_setting" to hide this panel by passing false.
        PureMVC.Patterns.Facade.Instance.SendNotification("show_setting",false);
    }

    void OnAaValueChanged(int value)
    {
        // The !aa test uses Unity's destroyed-object check; returning on an unchanged index keeps
        // a repeated selection from sending a second call.
        if (!aa || AppMain.SettingData.AAIndex == value) return;
        AppMain.SettingData.AAIndex = value;

        FunCall call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "AppMain";
        call.MethodName = "QualitySetting";
        call.parameters = new FunParam[1]
        {
            new FunParam { IntValue = aaValues[AppMain.SettingData.AAIndex].ToString() }
        };
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
    }

    void OnFpsValueChanged(int value)
    {
        if (!fps || AppMain.SettingData.FPSIndex == value) return;
        // Stores the index, while the call below carries the frame rate, so index 2 saves 2 and
        // sends "20".
        AppMain.SettingData.FPSIndex = value;

        FunCall call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "AppMain";
        call.MethodName = "FpsSetting";
        call.parameters = new FunParam[1]
        {
            new FunParam { IntValue = fpsValues[value].ToString() }
        };
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
    }

    void OnSwitchShowFPS(bool value)
    {
        FunCall call = new FunCall();
        call.Namespace = "";
        call.className = "ShowFPS";
        call.MethodName = "SwitchShowFPS";
        // bool.ToString gives "True" or "False", and that string is what ShowFPS.SwitchShowFPS
        // receives; the namespace is left empty here, unlike the AppMain calls.
        call.parameters = new FunParam[1]
        {
            new FunParam { BoolValue = value.ToString() }
        };
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
    }

    void OnClearCache()
    {
        // A two-button dialog warns that all uploaded content will be deleted for good; confirming
        // closes the box and then runs ClearCache, and cancelling only closes it.
        messageBox_manager.getDoubleButton( "清空内容", "此操作会删除所有上传内容，且无法找回，确定要清空所有内容吗？", "确定", "取消",()=> {
               messageBox_manager.Close();
               ClearCache();
           }, messageBox_manager.Close);
    }

    void CheckUpdate()
    {
        StartCoroutine(CheckNeedForceUpdate());
    }

    IEnumerator CheckNeedForceUpdate()
    {
        // Passes UpdateCallBack as the callback that receives the result; the coroutine itself
        // yields once and ends.
        AppManager.ForceUpdateManager.SendMessage(UpdateCallBack);
        yield return null;
    }
    void UpdateCallBack(ForceUpdate.ForceUpdateInfo forceUpdateInfo)
    {
        // The marker is shown when IsCanUpdate returns false, so it appears exactly when no update
        // is reported.
        latestVersion.SetActive(!forceUpdateInfo.IsCanUpdate());
    }

    void ClearCache() {
        // The role is hidden first, before its backing data is reset below.
        FunCall call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "RoleManager";
        call.MethodName = "SetRoleVisible";
        call.parameters = new FunParam[1]
        {
            new FunParam { BoolValue = false.ToString() }
        };
        CdMsg.ProcessSender.Instance.DoProcessCall(call);

        // Each of the six blocks follows the same order: Reset, reload locally with Json2Instance,
        // send a FunCall with no parameters to the same-named class's Json2Instance, then send the
        // refresh notification for its view.
        AppMain.CustomRoleData.Reset();
        AppMain.CustomRoleData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "CustomRoleData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_customrole",null);

        AppMain.Live2DRoleData.Reset();
        AppMain.Live2DRoleData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "Live2DRoleData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_live2Drole", null);

        AppMain.VRMRoleData.Reset();
        AppMain.VRMRoleData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "VRMRoleData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_VRMrole", null);

        AppMain.HotKeyData.Reset();
        AppMain.HotKeyData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "HotKeyData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_hotkey", null);

        AppMain.ExpressionData.Reset();
        AppMain.ExpressionData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "ExpressionData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_expCreate", null);

        AppMain.SceneData.Reset();
        AppMain.SceneData.Json2Instance();
        call = new FunCall();
        call.Namespace = "AppMain";
        call.className = "SceneData";
        call.MethodName = "Json2Instance";
        CdMsg.ProcessSender.Instance.DoProcessCall(call);
        PureMVC.Patterns.Facade.Instance.SendNotification("refresh_scene", null);
    }
}
