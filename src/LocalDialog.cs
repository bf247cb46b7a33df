using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The system's file and folder dialogs. While a file dialog is open, dialogWind is its window, so
/// the main window can hand the focus back to it.
/// </summary>
public static class LocalDialog
{
    public static IntPtr dialogWind = IntPtr.Zero;

    private const int OFN_ENABLEHOOK = 0x20;
    private const uint WM_INITDIALOG = 0x0110;
    private const uint BIF_RETURNONLYFSDIRS = 0x1;
    private const uint BIF_NEWDIALOGSTYLE = 0x40;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class BrowseInfo
    {
        public IntPtr hwndOwner;
        public IntPtr pidlRoot;
        public string displayName;
        public string title;
        public uint flags;
        public IntPtr callback;
        public IntPtr lParam;
        public int image;
    }

    [DllImport("comdlg32.dll")]
    private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);
    [DllImport("comdlg32.dll")]
    private static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
    [DllImport("shell32.dll")]
    private static extern IntPtr SHBrowseForFolder([In, Out] BrowseInfo bi);
    [DllImport("shell32.dll")]
    private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);
    [DllImport("user32.dll")]
    private static extern IntPtr GetParent(IntPtr hWnd);

    private static readonly OpenFileName.HookProc hook = OnDialogHook;

    /// <summary>
    /// Opens the dialog owned by the main window; true when the user chose a file (then in ofn.file).
    /// </summary>
    public static bool ShowDialog(OpenFileName ofn, DialogType type)
    {
        ofn.dlgOwner = WindowsTools.ThisWnd;
        ofn.hook = hook;
        ofn.flags |= OFN_ENABLEHOOK;
        try
        {
            return type == DialogType.Open ? GetOpenFileName(ofn) : GetSaveFileName(ofn);
        }
        finally
        {
            dialogWind = IntPtr.Zero;
        }
    }

    private static IntPtr OnDialogHook(IntPtr hDlg, uint msg, IntPtr wParam, IntPtr lParam)
    {
        if (msg == WM_INITDIALOG)
        {
            dialogWind = GetParent(hDlg);
        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Asks for a folder; returns it with a trailing separator, or "" when cancelled. The dialog
    /// starts at the root, so startPath is not preselected.
    /// </summary>
    public static string SelectFolder1(string title, string startPath)
    {
        BrowseInfo bi = new BrowseInfo();
        bi.hwndOwner = WindowsTools.ThisWnd;
        bi.displayName = new string(new char[260]);
        bi.title = title;
        bi.flags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE;
        IntPtr pidl = SHBrowseForFolder(bi);
        if (pidl == IntPtr.Zero)
        {
            return "";
        }
        StringBuilder path = new StringBuilder(260);
        bool ok = SHGetPathFromIDList(pidl, path);
        Marshal.FreeCoTaskMem(pidl);
        return ok ? path.ToString() + "\\" : "";
    }
}
