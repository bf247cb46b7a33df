/*
 * Phone-number login by SMS code. Start fills in the saved account and auto-login choice and wires
 * the buttons. Requesting a code locks the button for a 60-second countdown. A successful login
 * stores the returned user fields, saves them and switches to the startup panel. Another button
 * switches to the QR panel.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Login
{
    public class LoginVerCode : MonoBehaviour
    {
        public Button btnSwitch;
        public InputField inputAccount;
        public InputField inputVer1;
        public Button btnGetVerCode;

        public InputField inputVer2;
        public Image ImgVer;
        public Button btnChange;

        public Text textError;

        public Toggle tgAutoLogin;
        public Button btnLogin;
        public Button btnProtocol;


        public GameObject objQRCode;
        public GameObject objStartUp;


        void Start()
        {
            if (UserData.data.user != null)
            {
                inputAccount.text = UserData.data.user.account;
                tgAutoLogin.isOn = UserData.data.user.auto;
            }

            btnSwitch.onClick.AddListener(delegate ()
            {
                this.gameObject.SetActive(false);
                objQRCode.SetActive(true);
            });
            //普通账号
            btnGetVerCode.onClick.AddListener(OnClickGetVerCode);
            btnLogin.onClick.AddListener(OnClickLogin);
            btnProtocol.onClick.AddListener(OnClickProtocol);
        }

        #region  普通账号

        void OnClickGetVerCode()
        {
            // Disabled first, so repeated clicks cannot send several requests while this one runs.
            btnGetVerCode.interactable = false;
            bool correct = CheckCorrectAccount();
            if (correct)
            {
                string json = LoginAPI.GetVerCode(inputAccount.text);
                if (string.IsNullOrEmpty(json))
                {
                    textError.text = "出错了,请检查网络环境";
                }
                else
                {
                    JObject jo = JsonConvert.DeserializeObject(json) as JObject;
                    string result = jo["result"].ToString();
                    UnityEngine.Debug.Log(json);
                    if (result != "0")
                    {
                        textError.text = jo["error_msg"].ToString();
                    }
                }
                // Once the number passes the check, the countdown runs even if the request failed
                // or the server refused it.
                StartCoroutine(CountDown());
            }
            else
            {
                textError.text = "请输入正确的手机号";
                btnGetVerCode.interactable = true;
            }
        }

        private bool CheckCorrectAccount()
        {
            // Only the length is checked: exactly 11 characters, digits or not.
            if (string.IsNullOrEmpty(inputAccount.text) || inputAccount.text.Length != 11)
            {
                return false;
            }
            return true;
        }

        IEnumerator CountDown()
        {
            // Sixty one-second waits reuse the shared forSeconds object, then the label and the
            // button are restored.
            for (int i = 60; i > 0; i--)
            {
                btnGetVerCode.GetComponentInChildren<Text>().text = string.Format("已发送 ({0}s)", i);
                yield return forSeconds;
            }
            btnGetVerCode.GetComponentInChildren<Text>().text = "获取验证码";
            btnGetVerCode.interactable = true;
        }

        void OnClickLogin()
        {
            if (!CheckCorrectAccount())
            {
                textError.text = "请正确输入手机号";
                return;
            }
            // The code must be exactly six characters.
            if (string.IsNullOrEmpty(inputVer1.text) || inputVer1.text.Length != 6)
            {
                textError.text = "请正确输入验证码";
                return;
            }

            string json = LoginAPI.LoginWithVerCode(inputAccount.text, inputVer1.text);
            if (string.IsNullOrEmpty(json))
            {
                textError.text = "出错了,请检查网络环境";
                return;
            }
            JObject jo = JsonConvert.DeserializeObject(json) as JObject;
            string result = jo["result"].ToString();
            UnityEngine.Debug.Log("Login result:" + result);
            if (result != "0")
            {
                textError.text = jo["error_msg"].ToString();
                return;
            }

            if (UserData.data.user == null)
            {
                UserData.data.user = new User();
            }
            UserData.data.user.account = jo["mobile"].ToString();
            // This response uses the keys mobile, userid, username and avatar, which differ from
            // those read by the QR login.
            UserData.data.user.id = jo["userid"].ToString();
            UserData.data.user.name = jo["username"].ToString();
            UserData.data.user.token = jo["acPasstoken"].ToString();
            UserData.data.user.avatar = jo["avatar"].ToString();
            UserData.data.user.auto = tgAutoLogin.isOn;

            UserData.Instance2Json();


            this.gameObject.SetActive(false);
            objStartUp.SetActive(true);

        }

        /// <summary>
        /// One WaitForSeconds instance shared by every countdown step instead of a new one each
        /// second.
        /// </summary>
        WaitForSeconds forSeconds = new WaitForSeconds(1f);
        #endregion

        private void OnClickProtocol()
        {
            LoginAPI.OpenProtocol();
        }


    }
}
