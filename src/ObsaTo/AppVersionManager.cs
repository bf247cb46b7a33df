/*
 * Holds the running app's version and resource version, starting from Application.version and
 * resource version 1 in Awake. CheckAppVersion stores the caller's callback and reads the bundled
 * version file; when the file supplies both values they replace the current ones, then the
 * callback is invoked.
 */
using LitJson;
using System;
using UnityEngine;


namespace ObsaTo
{
    public class AppVersionManager : MonoBehaviour
    {
        public AppVersion CurrentAppVersion
        {
            get;
            private set;
        }

        public ResVersion CurrentResVersion
        {
            get;
            set;
        }

        private AppVersion PersistentAppVersion
        {
            get;
            set;
        }

        private ResVersion PersistentAssetsResVersion
        {
            get;
            set;
        }


        public AppVersion StreamingAppVersion
        {
            get;
            private set;
        }
        public ResVersion StreamingAssetsResVersion
        {
            get;
            private set;
        }
        private void Awake()
        {
            // Application.version must pass AppVersion's parsing (one to four parts, each 0–99) or
            // Awake throws.
            CurrentAppVersion = new AppVersion(Application.version);
            CurrentResVersion = new ResVersion(1);
        }

        private Action<bool> checkCallBack;
        private Action updateCallBack;

        /// <summary>
        /// The reader invokes the handler synchronously, so the stored callback runs before this
        /// method returns unless reading throws.
        /// </summary>
        public void CheckAppVersion(Action<bool> checkCallBack)
        {
            this.checkCallBack = checkCallBack;
            ResVersionFileReaderAndWriter.ReadResVerisonAssetFile(
                InitAppInternalResVersionCallBack);

        }

        private void InitAppInternalResVersionCallBack(AppVersion appVersion, ResVersion resVersion)
        {
            if (resVersion != null && appVersion != null)
            {
                this.CurrentAppVersion = appVersion;
                this.CurrentResVersion = resVersion;
            }
            // Reports false whether or not the file supplied values.
            checkCallBack?.Invoke(false);
        }
    }
}
