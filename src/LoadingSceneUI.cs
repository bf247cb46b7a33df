using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PureMVC.Interfaces;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class LoadingSceneUI : MonoBehaviour
{
    public Text text;
    public Image image;

    void Awake()
    {
        // Runs before Start, so the flag is set whether or not the argument check passes.
        GameUtils.SetWantToQuit(true);
    }

    void Start()
    {
        bool valid = CheckCmdArgs();
        image.gameObject.SetActive(valid);
        text.gameObject.SetActive(!valid);

        if (valid)
        {
            StartCoroutine(LoadScene());
        }
        else
        {
            text.text = "请登录后使用此软件!";
        }
    }

    /// <summary>
    /// Starts the async load and ends at once. The coroutine does not wait for the load to finish.
    /// </summary>
    private IEnumerator LoadScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(1);
        yield break;
    }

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

    /// <summary>
    /// Canvas scale and window size both come from AppVar.scaleRate. With 1.5, the last two
    /// arguments are 645 and 1050, and the third is one fifth of the screen height.
    /// </summary>
    public void ScaleCanvas(float scale = 0)
    {
        GetComponentInParent<CanvasScaler>().scaleFactor = AppVar.scaleRate;
        WindowsTools.SetWndWithSystemMetrics(100, Screen.currentResolution.height / 5, (int)(430 * AppVar.scaleRate), (int)(700 * AppVar.scaleRate));
    }



}
