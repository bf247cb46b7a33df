/*
 * Downloads three files for one hard-coded resource key, a model and two textures, to fixed
 * desktop paths when the scene starts. Each download runs on its own thread through
 * HttpDownload.DownloadSync.
 */
using static HttpHelper;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Assets.scripts.Debug
{
    public class BundleLoadTest : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            string rawkey = "7fe22652-1d7d-4089-8f57-e9f3b0e24865_1611140112";//要下载的资源id
            string downloadpath = "C:/Users/Administrator/AppData/LocalLow/fentaro/ARLiveData/CustomRole/33dd99e0-3f9a-4be2-a439-cb7b4aba0780_1610542758/";
            // Each request path is the key plus a suffix, so key K requests rawKey=K_model.fbx,
            // K_face_texture.png and K_body_texture.png.
            string modelPath = string.Format("/belridex/api/virtual/reconstruct/resource?rawKey={0}_model.fbx",rawkey);
            string modelDesPath = "C:/Users/Administrator/Desktop/model.fbx";
            string facePath = string.Format("/belridex/api/virtual/reconstruct/resource?rawKey={0}_face_texture.png", rawkey);
            string faceDesPath = "C:/Users/Administrator/Desktop/face.png";
            string bodyPath = string.Format("/belridex/api/virtual/reconstruct/resource?rawKey={0}_body_texture.png", rawkey);
            string bodyDesPath = "C:/Users/Administrator/Desktop/body.png";

            if (!Directory.Exists(downloadpath))
                Directory.CreateDirectory(downloadpath);

            UnityEngine.Debug.Log("Start download: " + modelPath);
            // The three threads run at once and Start does not join them, so the final log line is
            // written right after they are launched, while downloads may still be running.
            var model = new Thread(() => {
                HttpDownload.DownloadSync(modelPath, modelDesPath);
            });
            model.Start();
            UnityEngine.Debug.Log("Start download: " + facePath);
            var face = new Thread(() => {
                HttpDownload.DownloadSync(facePath, faceDesPath);
            });
            face.Start();
            UnityEngine.Debug.Log("Start download: " + bodyPath);
            var body = new Thread(() => {
                HttpDownload.DownloadSync(bodyPath, bodyDesPath);
            });
            body.Start();

            UnityEngine.Debug.Log("All completed");
        }
    }
}
