using System.Collections.Generic;
using AppMain;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The face-capture page: the camera preview (PanelCameraView), the list of cameras, which picks
/// the tracking camera, and the hint shown while the face is not fully in the frame.
/// </summary>
public class PanelFaceCaptureMediator : Mediator
{
    public new const string NAME = "PanelFaceCaptureMediator";
    GameObject View;
    Dropdown cameraList;
    GameObject faceFullTip;

    public PanelFaceCaptureMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = (GameObject)ViewComponent;
        cameraList = View.transform.Find("dropdown_camera").GetComponent<Dropdown>();
        faceFullTip = View.transform.Find("tip_faceFull").gameObject;
        faceFullTip.SetActive(false);
        cameraList.onValueChanged.AddListener(OnCameraChanged);
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_facecapture")
        {
            // No body (the side menu's first send) shows the page too.
            View.SetActive(notification.Body as bool? != false);
        }
        else if (notification.Name == "refresh_cameralist")
        {
            cameraList.options.Clear();
            foreach (string name in (List<string>)notification.Body)
            {
                cameraList.options.Add(new Dropdown.OptionData(name));
            }
            cameraList.value = Mathf.Clamp(SettingData.CameraIndex, 0, cameraList.options.Count - 1);
        }
        else if (notification.Name == "setFaceFullMessage")
        {
            faceFullTip.SetActive(!(bool)notification.Body);
        }
    }

    private void OnCameraChanged(int index)
    {
        SettingData.CameraIndex = index;
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "SetCamera",
            parameters = new FunParam[] { new FunParam() { IntValue = index.ToString() } }
        });
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string>
        {
            "show_facecapture",
            "refresh_cameralist",
            "setFaceFullMessage"
        };
    }
}
