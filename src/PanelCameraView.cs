/*
 * Shows the live face-camera image in a RawImage once per frame, after Update. LateUpdate hides
 * the image while AIHandler.cur_mode is 1; otherwise it asks AppMain for a FaceImage and turns its
 * bytes into a new RGB24 texture that replaces the previous one. The reconnect button shows
 * whenever no image is available, and its click sends SetCamera with the saved camera index, but
 * only while the face-capture mediator is registered.
 */
using AppMain;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class PanelCameraView : MonoBehaviour
{
    public static bool isSetCameraSize;
    /// <summary>
    /// camRaw and tex are static, so all instances share them; Start must run before LateUpdate
    /// uses camRaw.
    /// </summary>
    private static RawImage camRaw;
    private static Texture2D tex;
    private bool notified;
    public Button btnRecon;
    private bool key_visible = true;
    private void Start()
    {
        camRaw = GetComponent<RawImage>();
        btnRecon.onClick.AddListener(OnReconCam);
    }

    private void LateUpdate()
    {
        if (AIHandler.cur_mode == 1)
        {
            camRaw.enabled = false;
        }
        else
        {
            // key_visible is never changed in this class, so the image shows whenever the mode is
            // not 1.
            camRaw.enabled = key_visible;
            UpdateCamPanel();
        }
    }
    public void UpdateCamPanel()
    {
        bool get_img = AppMain.AppMain.GetInstance().GetFaceImage(out FaceImage image);
        btnRecon.gameObject.SetActive(!get_img);
        if (get_img == true)
        {
            try
            {
                tex = new Texture2D(image.width, image.height, TextureFormat.RGB24, false);
                // RGB24 needs width*height*3 bytes, for example 921600 for 640x480; too few bytes
                // make this throw, and the catch frees the new texture.
                tex.LoadRawTextureData(image.bytes);
                tex.Apply();
                if (camRaw.texture != null)
                {
                    // The previous frame's texture is destroyed before the new one is assigned, so
                    // only one camera texture stays alive.
                    Destroy(camRaw.texture);
                    camRaw.texture = null;
                }
                camRaw.texture = tex;
            }
            catch (System.Exception e)
            {
                // The texture is destroyed only when it has not been assigned yet, so a texture
                // still on display is kept.
                if (tex != camRaw.texture) Destroy(tex);
                Debug.LogError(e.ToString());
            }
        }
    }

    void OnReconCam()
    {
        if (Facade.Instance.RetrieveMediator(PanelFaceCaptureMediator.NAME) is PanelFaceCaptureMediator)
        {
            int cameraIndex = SettingData.CameraIndex;
            FunCall funcall = new FunCall()
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "SetCamera",
                parameters = new FunParam[1] {
                    new FunParam(){ IntValue = cameraIndex.ToString() }},
            };
            ProcessSender.Instance.DoProcessCall(funcall);
        }
    }
}
