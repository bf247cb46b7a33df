/*
 * Chooses the first login panel at startup. It loads the saved user data, then shows the
 * verification-code panel when no user is stored or auto-login is off, and the startup panel
 * otherwise. If both companion processes are already running it asks the application to quit.
 */
using Login;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace Login
{
    public class LoginPanel : MonoBehaviour
    {

        public GameObject objVerCode;
        public GameObject objStartUp;

        private void Awake()
        {
            if (CheckProcess("FentaRoVirtualView") && CheckProcess("FentaRoVirtualMenu"))
            {
                Application.Quit();
            }
            UserData.Json2Instance();
            if (UserData.data.user == null || !UserData.data.user.auto)
            {
                objVerCode.SetActive(true);
            }
            else
            {
                objStartUp.SetActive(true);
            }
        }
        private bool CheckProcess(string processName)
        {
            Process[] processlist = Process.GetProcessesByName(processName);
            // True when at least one running process has that name.
            return processlist.Length > 0;
        }
    }
}
