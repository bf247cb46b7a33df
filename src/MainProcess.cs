/*
 * Keeps the main application to one running copy, places its window, and ties quitting to a
 * companion process. Once the app has started, quit requests are intercepted. If a process with
 * the companion name is running, a FunCall naming UIProcess.AppQuitConfirmation goes out through
 * ProcessSender and the quit is cancelled. MainAppQuit removes the interception and then really
 * quits.
 */
using System.Diagnostics;
using UnityEngine;

public class MainProcess: MonoBehaviour
{
    private static MainProcess instance;
    public static MainProcess GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<MainProcess>();
        }
        return instance;
    }
    private bool unique = true;
    private void Awake()
    {
        // The duplicate check runs before window placement; a second copy calls Application.Quit
        // here.
        UniqueProcess();
        WindowsTools.SetWndPosWithDefaultSize(600, Screen.currentResolution.height / 6);
    }
    private void Start()
    {
        if (AppMain.AppMain.GetInstance().isStart == true)
        {
            // Returning false from a wantsToQuit handler cancels the quit, which is how
            // QuitCancelAsk holds the app open.
            Application.wantsToQuit += QuitCancelAsk;
        }
    }

    private bool QuitCancelAsk()
    {
        if(Process.GetProcessesByName("FentaRoVirtualMenu").Length > 0)
        {
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall {
                Namespace = "",
                className = "UIProcess",
                MethodName = "AppQuitConfirmation",
            });

            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Unsubscribing must come first, or QuitCancelAsk would cancel this quit again while the
    /// companion process still runs.
    /// </summary>
    public void MainAppQuit()
    {
        Application.wantsToQuit -= QuitCancelAsk;
        Application.Quit();
    }

    void StartProcess()
    {
        Process process = new Process();
        process.StartInfo.FileName = Application.dataPath + "/FentaRoVirtualMenu.exe";
        process.Start();
    }

    void EndProcess()
    {
        Process[] processes = Process.GetProcessesByName("FentaRoVirtualMenu");
        if (processes.Length > 0)
        {
            for (int i = 0; i < processes.Length; i++)
            {
                processes[i].Kill();
            }
        }
    }

    void UniqueProcess()
    {
        //禁止重复启动exe
        #region
        if (RunningInstance() != null)
        {
            UnityEngine.Debug.LogError("Has Instance exist");
            unique = false;
            Application.Quit();
        }
        #endregion
    }


    private static Process RunningInstance()
    {
        Process current = Process.GetCurrentProcess();
        // Any other process with the same process name counts as a running copy, whatever folder
        // it was started from.
        Process[] processes = Process.GetProcessesByName(current.ProcessName);

        //遍历与当前进程名称相同的进程列表  
        foreach (Process process in processes)
        {
            //如果实例已经存在则忽略当前进程  
            if (process.Id != current.Id)
            {
                return process;
            }
        }
        return null;
    }
}
