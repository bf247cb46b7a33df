// Stand-in for the video capture library (namespaces Evereal.VideoCapture and, from its older RockVR release,
// RockVR.Video): only the members the scripts call. The encoder is not rebuilt: a capture records its state and
// target file path and writes no video.
using System;
using System.IO;
using UnityEngine;

namespace Evereal.VideoCapture
{
    public enum CaptureStatus { READY, STARTED, STOPPED }

    public static class FFmpeg
    {
        private static string m_folder;

        /// <summary>Folder holding the ffmpeg executable.</summary>
        public static string folder
        {
            get { return m_folder ?? Application.streamingAssetsPath + "/Evereal/VideoCapture/FFmpeg/Windows/"; }
            set { m_folder = value; }
        }

        public static string path { get { return folder + "ffmpeg.exe"; } }
    }

    public class FFmpegEncoder : MonoBehaviour
    {
        /// <summary>Whether the camera's frames are being handed to the encoder (the project's addition).</summary>
        public bool isCaptureing;
    }

    public class VideoCapture : MonoBehaviour
    {
        public string saveFolder = "";
        public CaptureStatus status { get; private set; } = CaptureStatus.READY;
        public string filePath { get; private set; }
        public float captureStartTime { get; private set; }
        public float captureDuration { get; private set; }

        /// <summary>Starts a capture into saveFolder; false when one is already running.</summary>
        public bool StartCapture()
        {
            if (status == CaptureStatus.STARTED) return false;
            if (!string.IsNullOrEmpty(saveFolder)) Directory.CreateDirectory(saveFolder);
            filePath = Path.Combine(saveFolder ?? "", "capture_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".mp4");
            captureStartTime = Time.time;
            captureDuration = 0;
            status = CaptureStatus.STARTED;
            return true;
        }

        /// <summary>Stops the running capture; false when none runs.</summary>
        public bool StopCapture()
        {
            if (status != CaptureStatus.STARTED) return false;
            captureDuration = Time.time - captureStartTime;
            status = CaptureStatus.STOPPED;
            return true;
        }
    }
}

namespace RockVR.Video
{
    public static class PathConfig
    {
        /// <summary>The ffmpeg executable shipped with the library.</summary>
        public static string ffmpegPath { get { return Application.streamingAssetsPath + "/RockVR/FFmpeg/Windows/ffmpeg.exe"; } }
    }
}
