/*
 * Shown after a successful login. It displays the saved user's name and avatar, launches the two
 * companion executables, and quits this application two seconds after Start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Login
{
    public class LoginStartUp : MonoBehaviour
    {
        public Image imgAvatar;
        public Text textUserName;
        public Text textLoading;

        void Start()
        {
            // Expects UserData.data.user to be set by a login panel or by the saved file.
            textUserName.text = UserData.data.user.name;
            StartCoroutine(LoadAvatar(UserData.data.user.avatar));
            StartProcess();
            StartCoroutine(Quit(2.0f));
        }


        IEnumerator LoadAvatar(string url)
        {
            UnityWebRequest wr = new UnityWebRequest(url);
            DownloadHandlerTexture textureHandler = new DownloadHandlerTexture(true);
            wr.downloadHandler = textureHandler;
            yield return wr.SendWebRequest();

            int width = 200;
            int height = 200;

            // Only network errors are checked before the downloaded texture becomes the avatar
            // sprite.
            if (!wr.isNetworkError)
            {
                Texture2D t = new Texture2D(width, height);
                t = textureHandler.texture;
                // The sprite covers the whole texture with a centred pivot.
                Sprite sp = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                imgAvatar.GetComponent<Image>().sprite = sp;
            }
        }


        void StartProcess()
        {
            DirectoryInfo root = new DirectoryInfo(string.Format(@"{0}..\..\", Application.dataPath));
            // Backslashes become forward slashes, matching the slashes in the path pattern below.
            string rootPath = root.FullName.Replace(@"\", "/");

            // {0} is the root and {1} the program name, so root "D:/Apps/" and name "Tool" give
            // "D:/Apps/Tool/Tool.exe".
            string app = @"{0}{1}/{1}.exe";
            string appMenu = string.Format(app, rootPath, "FentaRoVirtualMenu");
            string appViewer = string.Format(app, rootPath, "FentaRoVirtualView");
            
            UnityEngine.Debug.Log(appMenu + "\n" + appViewer);
            try
            {
                Process.Start(appViewer);
                // The viewer starts first, and the main thread pauses 500 ms before starting the
                // menu.
                System.Threading.Thread.Sleep(500);
                Process.Start(appMenu, "true asddd sadef");
            }
            catch
            {
                textLoading.text = "启动遇到错误！";
            }
        }

        IEnumerator Quit(float time)
        {
            yield return new WaitForSeconds(time);
            // Quits on schedule whether or not the launches succeeded.
            Application.Quit();
        }
    }
}
