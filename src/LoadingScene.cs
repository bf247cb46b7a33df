using System;
using UnityEngine;
using PureMVC.Interfaces;
public class LoadingScene :MonoBehaviour
{
    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Image image;



    void Start()
    {
        bool valid = CheckCmdArgs();
        image.gameObject.SetActive(valid);
        text.gameObject.SetActive(!valid);

        if (valid)
        {
            // Loads build index 1 asynchronously without waiting on the result.
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(1);
        }
        else
        {
            text.text = "请登录后使用此软件!";
        }
    }

    /// <summary>
    /// Passes only when the first argument after the executable parses as bool true. A missing or
    /// other value logs an error and returns false.
    /// </summary>
    private bool CheckCmdArgs()
    {
        string cmdline = Environment.CommandLine;
        string[] args = Environment.GetCommandLineArgs();

        bool res;
        if (args.Length >= 2 && bool.TryParse(args[1], out res) && res)
        {
            return true;
        }

        Debug.LogError("Command line args error.");
        return false;
    }

}
