using System.Diagnostics;
using UnityEngine;

namespace Assets.Scripts{
	/// <summary>
	/// 进程开启和结束 必须挂在main scene上
	/// </summary>
    public class ProcessHandle : MonoBehaviour {	

		// 被锁定唯一运行的进程名
		public string lockedExe;
		/// <summary>
		/// Cleared on a duplicate instance so its quit does not kill the locked process used by the
		/// first instance.
		/// </summary>
		bool unique = true;

		void Awake(){
			UniqueProcess ();
			// 判断子进程是否开启
			if (Process.GetProcessesByName (lockedExe).Length == 0) {
				StartProcess ();
			}
		}
		// 程序退出的时候关闭被锁定的进程
		void OnApplicationQuit(){
			if (unique) {
				EndProcess ();
			}
        }

		void StartProcess(){	
			Process process = new Process ();
			process.StartInfo.FileName = this.lockedExe;
			process.Start ();
		}

		void EndProcess(){
			// Kills every process with this name, including ones this component did not start.
			Process[] process = Process.GetProcessesByName (lockedExe);
			if (process.Length != 0) {
				for(int i=0;i<process.Length;i++){
					process [i].Kill ();
				}
			}
		}

		void UniqueProcess(){
			Process instance = RunningInstance ();
			if (instance != null) {
				UnityEngine.Debug.LogError ("Has Instance exist");
				//强制退出程序
				unique = false;
				Application.Quit ();
			}

		}

		/// <summary>
		/// Another process counts only with the same name, a different Id and the same executable
		/// file path.
		/// </summary>
		static Process RunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            //Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != currentProcess.Id)
                {
                    //Make sure that the process is running from the exe file.
                    if (currentProcess.MainModule != null && process.MainModule != null && process.MainModule.FileName == currentProcess.MainModule.FileName)
                    {
                        //Return the other process instance.
                        return process;
                    }
                }
            }

            //No other instance was found, return null.
            return null;
        }
    }
}
