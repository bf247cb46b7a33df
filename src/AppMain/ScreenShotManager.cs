/*
 * Takes screenshots and records the screen with Evereal's VideoCapture, which encodes through an
 * ffmpeg executable. Recording writes into Application.temporaryCachePath; when capture completes
 * the file is moved into destDir and a FunCall naming EnableScreenRecord is sent through
 * CdMsg.ProcessSender. Start clears the temp folder and hooks the completion event, and
 * ScreenRecordStart makes sure ffmpeg.exe is present under Program Files before capture begins.
 */
using Evereal.VideoCapture;
using System;
using System.IO;
using UnityEngine;

namespace AppMain
{
    /// <summary>
    /// 截图管理类
    /// </summary>
    public class ScreenShotManager : MonoBehaviour
    {
        private static ScreenShotManager instance;

        private static string exeFilePath;
        public VideoCapture videoCapture;
        [HideInInspector] public bool isRecording = false;
        /// <summary>
        /// Defaults to the user's Videos folder with a trailing backslash; ScreenRecordStart
        /// overwrites it with the caller's path, which then needs its own trailing separator for
        /// the move to land inside it.
        /// </summary>
        [HideInInspector] public static string destDir = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\";

        /// <summary>
        /// Looks the component up in the scene and caches it; if none exists this returns null and
        /// the lookup is tried again next time.
        /// </summary>
        public static ScreenShotManager GetInstance()
        {
            if (instance == null)
                instance = FindObjectOfType<ScreenShotManager>();
            return instance;
        }

        void Start()
        {
            // Deleting the whole temp folder removes any files left there before recording starts.
            string tempPath = Application.temporaryCachePath + "/";
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }
            FFmpeg.folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\ffmpeg\\";
            videoCapture.OnComplete += OnCaptureComplete;
        }

        /// <summary>
        /// The finished video goes into the user's record folder (destDir), and the menu lets the user
        /// record again.
        /// </summary>
        void OnCaptureComplete(string file)
        {
            // File.Move throws if destDir already holds a file of this name, and the FunCall is
            // then not sent.
            File.Move(file, destDir + Path.GetFileName(file));
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall { Namespace = "AppMain", className = "AppMain", MethodName = "EnableScreenRecord" });
        }

        public static void ScreenShot(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            // The name is DateTime.Now.ToString() with slashes, spaces and colons removed, so its
            // form depends on the current culture; path must already end with a separator.
            string fileName = DateTime.Now.ToString().Replace("/", "").Replace(" ", "").Replace(":", "") + ".png";
            string fileFullName = path + fileName;
            
            Debug.Log("CaptureScreenshot at:" + fileFullName);
            ScreenCapture.CaptureScreenshot(fileFullName);
            
            // exeFilePath is set only here, so CheckExe has no source to copy until a screenshot
            // has been taken, because File.Exists(null) returns false.
            exeFilePath = FilePath.AssetsPath + "RockVR/FFmpeg/Windows/ffmpeg.exe";
        }
        /// <summary>
        /// Video is written to the temporary cache folder first; destDir remembers the user's chosen
        /// target, where OnCaptureComplete moves the finished file.
        /// </summary>
        public void ScreenRecordStart(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            isRecording = true;
            videoCapture.saveFolder = Application.temporaryCachePath + "/";
            destDir = path;
            CheckExe();
            videoCapture.StartCapture();
        }

        void CheckExe()
        {
            FFmpeg.folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\ffmpeg\\";
            Debug.Log(FFmpeg.folder);
            // Copies ffmpeg.exe only when the target is missing and the source exists; otherwise
            // capture uses whatever is already at FFmpeg.path.
            if (!File.Exists(FFmpeg.path) && File.Exists(exeFilePath))
            {
                if (!Directory.Exists(FFmpeg.folder))
                {
                    Directory.CreateDirectory(FFmpeg.folder);
                }
                File.Copy(exeFilePath, FFmpeg.path);
            }
        }

        public void ScreenRecordEnd()
        {
            // Stopping only while recording makes repeated calls do nothing.
            if (isRecording)
            {
                isRecording = false;
                videoCapture.StopCapture();
            }
        }


        public void PreviewCamState(bool value)
        {

            // The capture flag on the main camera's FFmpegEncoder is changed only while no
            // recording runs.
            if (!isRecording)
            {
                FFmpegEncoder captureState = Camera.main.GetComponent<FFmpegEncoder>();
                captureState.isCaptureing = value;
            }
        }
    }
}
