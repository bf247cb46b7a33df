/*
 * Records audio from the first microphone Unity lists by running ffmpeg with DirectShow input.
 * Pressing A starts a recording and pressing S stops it. CreateAudio configures and starts the one
 * shared Process field. StopRecord sends ffmpeg its quit key over redirected stdin, then puts a
 * fresh Process in its place for the next recording.
 */
using System.Diagnostics;
using UnityEngine;
using RockVR.Video;

namespace Assets.scripts.Debug
{
    public class AudioRecordTest : MonoBehaviour
    {
        Process AudioRecorderProcess = new Process();
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.A))//按A开始录音
            {
                StartRecord();
            }
            if (Input.GetKeyDown(KeyCode.S))//按S停止录音
            {
                StopRecord();
            }
        }


        public void CreateAudio(string audioName, string outFileName)
        {
            UnityEngine.Debug.Log(outFileName);
            AudioRecorderProcess.StartInfo.FileName = PathConfig.ffmpegPath;

            // With audioName Mic and outFileName out.wav this yields -f dshow -i audio="Mic"
            // "out.wav"; the quotes keep names with spaces as single arguments.
            string mCommand = string.Format(@"-f dshow -i audio=""{0}"" ""{1}""", audioName, outFileName);
            AudioRecorderProcess.StartInfo.Arguments = mCommand;
            AudioRecorderProcess.StartInfo.UseShellExecute = false;
            AudioRecorderProcess.StartInfo.RedirectStandardError = true;
            AudioRecorderProcess.StartInfo.CreateNoWindow = true;
            AudioRecorderProcess.StartInfo.RedirectStandardInput = true;

            AudioRecorderProcess.ErrorDataReceived += new DataReceivedEventHandler(Output);
            AudioRecorderProcess.Start();
            // Asynchronous stderr reading has to begin after Start; only then does
            // ErrorDataReceived call Output for each line.
            AudioRecorderProcess.BeginErrorReadLine();
        }

        public void StartRecord()//开始
        {
            string[] mycapdevices = Microphone.devices;
            if (mycapdevices.Length == 0)
            {
                return;
            }
            CreateAudio(mycapdevices[0], string.Format("E:\\中文路径测试\\{0}.wav", "temp1"));
        }

        public void StopRecord()//停止
        {
            // The flag is true only after CreateAudio has set up the current Process, so pressing
            // S with no recording started returns here.
            if (!AudioRecorderProcess.StartInfo.RedirectStandardInput)
            {
                return;
            }
            AudioRecorderProcess.StandardInput.WriteLine("q");
            AudioRecorderProcess.Close();
            AudioRecorderProcess.Dispose();
            AudioRecorderProcess = new Process();
        }

        /// <summary>
        /// 录制过程中的输出信息
        /// </summary>
        private void Output(object sender, DataReceivedEventArgs e)
        {
            UnityEngine.Debug.Log("Output");
        }
    }
}
