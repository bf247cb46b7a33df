using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// The program's main window through user32: its handle, show state, placement and the borderless
/// title bar with dragging.
/// </summary>
public static class WindowsTools
{
    public enum SW
    {
        SW_HIDE = 0,
        SW_SHOWNOMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_RESTORE = 9,
    }

    public const int SW_NORMAL = 1;
    public const int SW_MAXIMIZE = 3;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    private const int GWL_STYLE = -16;
    private const long WS_CAPTION = 0x00C00000;
    private const uint SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_NOZORDER = 0x4, SWP_FRAMECHANGED = 0x20;
    private const uint WM_SYSCOMMAND = 0x0112;
    private const int SC_MOVE_HTCAPTION = 0xF012;

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    [DllImport("user32.dll")]
    private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr value);
    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);
    [DllImport("user32.dll")]
    private static extern bool ReleaseCapture();
    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam);

    private static IntPtr thisWnd;

    /// <summary>
    /// The first top-level window of this process, found once (the engine's main window).
    /// </summary>
    public static IntPtr ThisWnd
    {
        get
        {
            if (thisWnd == IntPtr.Zero)
            {
                uint pid = (uint)Process.GetCurrentProcess().Id;
                EnumWindows((hWnd, lParam) =>
                {
                    GetWindowThreadProcessId(hWnd, out uint owner);
                    if (owner != pid)
                    {
                        return true;
                    }
                    thisWnd = hWnd;
                    return false;
                }, IntPtr.Zero);
            }
            return thisWnd;
        }
    }

    /// <summary>
    /// Restores the window if it is minimised and brings it to the front.
    /// </summary>
    public static void SetWindowForeground(IntPtr hWnd)
    {
        if (hWnd == IntPtr.Zero)
        {
            return;
        }
        if (IsIconic(hWnd))
        {
            ShowWindow(hWnd, (int)SW.SW_RESTORE);
        }
        SetForegroundWindow(hWnd);
    }

    public static void SetWndSizeWithCurPos(int width, int height)
    {
        SetWindowPos(ThisWnd, IntPtr.Zero, 0, 0, width, height, SWP_NOMOVE | SWP_NOZORDER);
    }

    public static void SetWndPosWithDefaultSize(int x, int y)
    {
        SetWindowPos(ThisWnd, IntPtr.Zero, x, y, 0, 0, SWP_NOSIZE | SWP_NOZORDER);
    }

    /// <summary>
    /// Grows (or with negative values shrinks) the window by dw, dh; its position stays.
    /// </summary>
    public static void SetWndSizeWithDefaultPos(int dw, int dh)
    {
        RECT rc;
        GetWindowRect(ThisWnd, out rc);
        SetWindowPos(ThisWnd, IntPtr.Zero, 0, 0, rc.Right - rc.Left + dw, rc.Bottom - rc.Top + dh, SWP_NOMOVE | SWP_NOZORDER);
    }

    /// <summary>
    /// Places the window at x, y with size w, h, kept inside the screen that the system metrics report.
    /// </summary>
    public static void SetWndWithSystemMetrics(int x, int y, int w, int h)
    {
        int cx = GetSystemMetrics(0), cy = GetSystemMetrics(1);
        w = Math.Min(w, cx);
        h = Math.Min(h, cy);
        x = Math.Max(0, Math.Min(x, cx - w));
        y = Math.Max(0, Math.Min(y, cy - h));
        SetWindowPos(ThisWnd, IntPtr.Zero, x, y, w, h, SWP_NOZORDER);
    }

    /// <summary>
    /// Removes the caption from the main window's style, so the program draws its own title bar.
    /// </summary>
    public static void HideTitleBar()
    {
        IntPtr hWnd = ThisWnd;
        long style = GetWindowLongPtr(hWnd, GWL_STYLE).ToInt64() & ~WS_CAPTION;
        SetWindowLongPtr(hWnd, GWL_STYLE, new IntPtr(style));
        SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
    }

    /// <summary>
    /// Lets the system move the window with the mouse, as a drag on a caption does.
    /// </summary>
    public static void DragWindow(IntPtr hWnd)
    {
        ReleaseCapture();
        SendMessage(hWnd, WM_SYSCOMMAND, SC_MOVE_HTCAPTION, IntPtr.Zero);
    }
}
