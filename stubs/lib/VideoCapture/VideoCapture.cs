// Stand-in for the video capture library (namespaces Evereal.VideoCapture and, from its older RockVR release,
// RockVR.Video): only the members the scripts call. A capture hands the frames that the engine renders (the
// screen) to ffmpeg at FFmpeg.path, as the library runs it, which writes the video into saveFolder; when the file is
// finished, the capture reports its path.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Evereal.VideoCapture
{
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
        /// <summary>The path of the finished video, reported on the main thread.</summary>
        public event Action<string> OnComplete;
        private Process encoder;
        private string filePath;
        private bool capturing;

        /// <summary>Starts a capture into saveFolder; false while the last capture's file is not finished, or when
        /// ffmpeg cannot be started.</summary>
        public bool StartCapture()
        {
            if (encoder != null) return false;
            Directory.CreateDirectory(saveFolder);
            filePath = Path.Combine(saveFolder, "capture_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".mp4");
            // the frames as the engine keeps them (RGBA, bottom row first), at the frame rate
            string args = string.Format(CultureInfo.InvariantCulture, "-y -loglevel error -f rawvideo -pix_fmt rgba -s {0}x{1} -r {2} -i - " +
                "-vf vflip -pix_fmt yuv420p \"{3}\"", Screen.width, Screen.height, Mathf.RoundToInt(1 / Time.unscaledDeltaTime), filePath);
            try
            {
                encoder = Process.Start(new ProcessStartInfo(FFmpeg.path.Replace('\\', '/'), args) { UseShellExecute = false, RedirectStandardInput = true });
            }
            catch (Exception e)
            {
                Debug.LogError("VideoCapture: cannot start " + FFmpeg.path + ": " + e.Message);
                return false;
            }
            capturing = true;
            return true;
        }

        /// <summary>Stops the running capture (its file is finished later); false when none runs.</summary>
        public bool StopCapture()
        {
            if (!capturing) return false;
            capturing = false;
            encoder.StandardInput.Close();
            return true;
        }

        private void LateUpdate()
        {
            if (capturing)
            {
                byte[] frame = ScreenCapture.CaptureScreenshotAsTexture().GetRawTextureData();
                encoder.StandardInput.BaseStream.Write(frame, 0, frame.Length);
            }
            else if (encoder != null && encoder.HasExited)
            {
                bool finished = encoder.ExitCode == 0;
                encoder.Dispose();
                encoder = null;
                if (finished) OnComplete?.Invoke(filePath);
                else Debug.LogError("VideoCapture: ffmpeg could not write " + filePath);
            }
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
