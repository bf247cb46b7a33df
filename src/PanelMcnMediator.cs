using System.Collections.Generic;
using System.Runtime.InteropServices;
using CdMsg;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The MCN page: plays an expression script (a text file, one frame a line: three head angles in
/// degrees, then the expressions) on the character, and stops it.
/// </summary>
public class PanelMcnMediator : Mediator
{
    public new const string NAME = "PanelMcnMediator";
    GameObject View;

    public PanelMcnMediator(object viewComponent) : base(NAME, viewComponent)
    {
        View = (GameObject)ViewComponent;
        View.transform.Find("btnPlay").GetComponent<Button>().onClick.AddListener(PlayScript);
        View.transform.Find("btnStop").GetComponent<Button>().onClick.AddListener(StopScript);
    }

    public override void HandleNotification(INotification notification)
    {
        if (notification.Name == "show_mcn")
        {
            View.SetActive((bool)notification.Body);
        }
    }

    /// <summary>
    /// Picks the script file in the file dialog and has the tracker play it.
    /// </summary>
    private void PlayScript()
    {
        OpenFileName openFileName = new OpenFileName();
        openFileName.structSize = Marshal.SizeOf(openFileName);
        openFileName.filter = "txt(*.txt)\0*.txt\0\0";
        openFileName.file = new string(new char[256]);
        openFileName.maxFile = openFileName.file.Length;
        openFileName.fileTitle = new string(new char[64]);
        openFileName.maxFileTitle = openFileName.fileTitle.Length;
        openFileName.initialDir = FilePath.AssetsPath.Replace('/', '\\');
        openFileName.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        if (LocalDialog.ShowDialog(openFileName, DialogType.Open))
        {
            ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "",
                className = "AIHandler",
                MethodName = "PlayMcnData",
                parameters = new FunParam[] { new FunParam() { StringValue = openFileName.file } }
            });
        }
    }

    private void StopScript()
    {
        ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "",
            className = "AIHandler",
            MethodName = "StopMcnData",
        });
    }

    public override IList<string> ListNotificationInterests()
    {
        return new List<string> { "show_mcn" };
    }
}
