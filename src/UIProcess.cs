/*
 * Puts a confirmation dialog in front of quitting the UI application. Once the app has started,
 * each quit request is cancelled until confirmed, and AppQuitConfirmation brings the window
 * forward and opens a yes/no box. Choosing yes sets quitConfirmation, logs the quit, sends a
 * FunCall naming AppMain.AppMain.AppQuit through ProcessSender, and quits again. MainProcess asks
 * for AppQuitConfirmation by name through the same FunCall mechanism.
 */
using System.Diagnostics;
using UnityEngine;

public class UIProcess: MonoBehaviour
{
    private static UIProcess instance;
    public static UIProcess GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<UIProcess>();
        }
        return instance;
    }
    bool unique = true;
    [HideInInspector]
    public bool quitConfirmation = false;
    public static string exeName;//外部显示/启动
    private void Awake()
    {
    }

    private void Start()
    {
        if (AppMain.AppMain.GetInstance().isStart == true)
        {
            Application.wantsToQuit += QuitCancelAsk;
            GameUtils.SetWantToQuit(false);
        }
    }

    private bool QuitCancelAsk()
    {
        // The yes button sets quitConfirmation before calling Application.Quit, so that second
        // quit passes here instead of reopening the dialog.
        if (quitConfirmation == true)
        {
            return true;
        }
        else
        {
            AppQuitConfirmation();
            return false;
        }
    }

    public void AppQuitConfirmation()
    {
        // The window is shown normally and set to the foreground before the dialog opens.
        WindowsTools.ShowWindow(WindowsTools.ThisWnd, WindowsTools.SW_NORMAL);
        WindowsTools.SetWindowForeground(WindowsTools.ThisWnd);
        messageBox_manager.getDoubleButton("退出确认", "确认要退出程序？", "是", "否", new UnityEngine.Events.UnityAction(() => {
            quitConfirmation = true;
            AppManager.BI.LogQuitGame();
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "AppMain",
                MethodName = "AppQuit"
            });
            Application.Quit();
        }), new UnityEngine.Events.UnityAction(() => {
            // Choosing no only closes the box; quitConfirmation stays false, so the next quit
            // request shows the dialog again.
            messageBox_manager.Close();
        }));
    }

    public void StartProcess()
    {
    }

    public void EndProcess()
    {
        Process[] processes = Process.GetProcessesByName("FentaRoVirtualView");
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
        Process[] processes = Process.GetProcessesByName(current.ProcessName);

        //遍历与当前进程名称相同的进程列表  
        foreach (Process process in processes)
        {
            //如果实例已经存在则忽略当前进程  
            if (process.Id != current.Id && current.MainModule != null && process.MainModule != null && process.MainModule.FileName == current.MainModule.FileName)
            {
                return process;
            }
        }
        return null;
    }

    static void HandleRunningInstance(Process instance)
    {
       // Shows the other instance's main window normally and then brings it to the front.
       WindowsTools.ShowWindowAsync(instance.MainWindowHandle, WindowsTools.SW_NORMAL);
       WindowsTools.SetForegroundWindow(instance.MainWindowHandle);
    }
}
