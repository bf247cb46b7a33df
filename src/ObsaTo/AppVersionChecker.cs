/*
 * Coroutine wrapper that passes the callback to AppManager.AppVersion's check and then yields
 * once, without waiting for the callback.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObsaTo
{
    public class AppVersionChecker
    {
        public enum AppVersionCheckResult : int
        {
            GetRemoteVersionFiled,
            UserCancled,
        }

        public static IEnumerator CheckAppVersion(Action<bool> checkCallBack)
        {
            AppManager.AppVersion.CheckAppVersion(checkCallBack);
            yield return null;

        }
    }
}
