/*
 * Runs the QR-code login. Each time the panel is enabled it fetches a new QR image and starts
 * waiting for a phone to scan it. A successful scan shows a mask and starts the accept step.
 * Acceptance fills and saves the user record, then switches to the startup panel. Any failure
 * writes its message onto a button that retries when clicked.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Login
{
    public class LoginQRCode : MonoBehaviour
    {
        public Image imgQR;

        public GameObject ObjQRMask;
        public Button btnQRError;
        public Text btnQRErrorText;

        public Toggle tgAutoLogin;

        public Button btnBackVer;
        public Button btnProtocol;

        public GameObject objVerCode;
        public GameObject objStartUp;

        private void OnEnable()
        {
            RefreshQR();
        }
        private void Start()
        {
            // Clicking the error button both hides it and requests a new QR code.
            btnQRError.onClick.AddListener(delegate ()
            {
                HideErrorMsg();
                RefreshQR();
            });

            btnBackVer.onClick.AddListener(delegate ()
            {
             
                this.gameObject.SetActive(false);
                objVerCode.SetActive(true);
            });

            btnProtocol.onClick.AddListener(OnClickProtocol);
        }

        /// <summary>
        /// 刷新二维码
        /// </summary>
        private void RefreshQR()
        {
            string json = LoginAPI.GetQRCode();
            if (string.IsNullOrEmpty(json))
            {
                ShowErrorMsg("出错了,请检查网络环境");
                return;
            }
            JObject jo = JsonConvert.DeserializeObject(json) as JObject;

            // A result of "0" means success; any other value shows the server's error_msg.
            string result = jo["result"].ToString();
            Debug.Log(json);
            if (result != "0")
            {
                ShowErrorMsg(jo["error_msg"].ToString());
                return;
            }

            // imageData is a base64 image turned into the sprite shown to the user.
            Sprite qr = LoadUtils.LoadSpriteFromBase64(jo["imageData"].ToString());
            imgQR.GetComponent<Image>().sprite = qr;

            // Not awaited, so RefreshQR returns at once while the scan wait continues
            // asynchronously.
            ScanQRAsync(jo["qrLoginToken"].ToString(), jo["qrLoginSignature"].ToString());
        }

        async void ScanQRAsync(string qrLoginToken, string qrLoginSignature)
        {
            string json = await LoginAPI.ScanQRCode(qrLoginToken, qrLoginSignature);
            Debug.Log("Scan result:" + json);
            if (string.IsNullOrEmpty(json))
            {
                ShowErrorMsg("出错了,请重试");
                return;
            }
            JObject jo = JsonConvert.DeserializeObject(json) as JObject;

            string result = jo["result"].ToString();
            if (result != "0")
            {
                ShowErrorMsg(jo["error_msg"].ToString());
                return;
            }

            ObjQRMask.SetActive(true);

            // The accept call takes the signature from the scan response, not the one from the QR
            // request.
            ScanAcceptQR(qrLoginToken, jo["qrLoginSignature"].ToString());
        }

        async void ScanAcceptQR(string qrLoginToken, string qrLoginSignature)
        {
            string json = await LoginAPI.AcceptQRCode(qrLoginToken, qrLoginSignature);
            Debug.Log("Accept result:" + (string.IsNullOrEmpty(json) ? "empty" : "received"));
            // The mask is hidden as soon as the accept call returns, whatever the outcome.
            ObjQRMask.SetActive(false);
            if (string.IsNullOrEmpty(json))
            {
                ShowErrorMsg("出错了,请重试");
                return;
            }
            JObject jo = JsonConvert.DeserializeObject(json) as JObject;

            string result = jo["result"].ToString();
            if (result != "0")
            {
                ShowErrorMsg(jo["error_msg"].ToString());
                return;
            }

            if (UserData.data.user == null)
            {
                UserData.data.user = new User();
            }
            // QR login supplies no mobile number, so the stored account is cleared.
            UserData.data.user.account = "";
            UserData.data.user.id = jo["userId"].ToString();
            UserData.data.user.name = jo["ac_username"].ToString();
            UserData.data.user.token = jo["acPasstoken"].ToString();
            UserData.data.user.avatar = jo["ac_userimg"].ToString();
            UserData.data.user.auto = tgAutoLogin.isOn;

            // Saved before switching panels so the startup panel and later launches see the new
            // user.
            UserData.Instance2Json();


            this.gameObject.SetActive(false);
            objStartUp.SetActive(true);
        }

        private void ShowErrorMsg(string msg)
        {
            btnQRErrorText.text = msg;
            btnQRError.gameObject.SetActive(true);
        }
        private void HideErrorMsg()
        {
            btnQRError.gameObject.SetActive(false);
        }

        private void OnClickProtocol()
        {
            LoginAPI.OpenProtocol();
        }
    }
}
