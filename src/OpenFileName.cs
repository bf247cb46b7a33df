using System;
using System.Runtime.InteropServices;

/// <summary>
/// The Win32 OPENFILENAME structure for comdlg32's file dialogs (ANSI strings). The dialog writes
/// the chosen path into file and the name into fileTitle, within maxFile and maxFileTitle.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public class OpenFileName
{
    public delegate IntPtr HookProc(IntPtr hDlg, uint msg, IntPtr wParam, IntPtr lParam);

    public int structSize = 0;
    public IntPtr dlgOwner = IntPtr.Zero;
    public IntPtr instance = IntPtr.Zero;
    public string filter = null;
    public string customFilter = null;
    public int maxCustFilter = 0;
    public int filterIndex = 0;
    public string file = null;
    public int maxFile = 0;
    public string fileTitle = null;
    public int maxFileTitle = 0;
    public string initialDir = null;
    public string title = null;
    public int flags = 0;
    public short fileOffset = 0;
    public short fileExtension = 0;
    public string defExt = null;
    public IntPtr custData = IntPtr.Zero;
    public HookProc hook = null;
    public string templateName = null;
    public IntPtr reservedPtr = IntPtr.Zero;
    public int reservedInt = 0;
    public int flagsEx = 0;
}
