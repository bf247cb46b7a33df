/*
 * Places the login window on wake and holds a lazily found scene singleton; CheckCmdArgs logs an
 * error unless the first argument after the executable parses as the boolean true.
 */
using System;
using UnityEngine;

public class LoginProcess: MonoBehaviour
{
    private static LoginProcess instance;
    public static LoginProcess GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<LoginProcess>();
        }
        return instance;
    }
    bool unique = true;
    private bool quitConfirmation = false;
    public static string exeName;//外部显示/启动

    private void Awake()
    {
        // The vertical argument scales with screen height: on a 1080-pixel-high display it is 216.
        WindowsTools.SetWndWithSystemMetrics(100, Screen.currentResolution.height / 5, 500, 320);
    }
    private void CheckCmdArgs()
    {
        string cmdText = Environment.CommandLine;
        string[] args = Environment.GetCommandLineArgs();
        // args[0] is the executable path, so at least two entries are needed before args[1] is
        // read.
        if (!(args.Length >= 2 && bool.TryParse(args[1], out bool exitAll) && exitAll))
        {
            Debug.LogError("Command line args error.");
        }
    }
}
