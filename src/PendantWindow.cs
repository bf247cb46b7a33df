using System;
using System.Runtime.InteropServices;

/// <summary>
/// The small always-on-top window of pendant mode, sized to PendantCam.bitmap and placed at the
/// bottom right of the screen, without taking the focus from the main window.
/// </summary>
public static class PendantWindow
{
    private const uint WS_POPUP = 0x80000000, WS_EX_TOPMOST = 0x8, WS_EX_TOOLWINDOW = 0x80, WS_EX_NOACTIVATE = 0x08000000;
    private const int SW_SHOWNOACTIVATE = 4;
    private const uint SWP_NOMOVE = 0x2, SWP_NOACTIVATE = 0x10, SWP_SHOWWINDOW = 0x40;
    private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

    private static IntPtr hWnd = IntPtr.Zero;

    [DllImport("user32.dll")]
    private static extern IntPtr CreateWindowEx(uint exStyle, string className, string windowName, uint style, int x, int y,
        int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    public static void PendantOn()
    {
        System.Drawing.Bitmap bitmap = PendantCam.bitmap;
        if (bitmap == null)
        {
            return;
        }
        if (hWnd == IntPtr.Zero)
        {
            int x = GetSystemMetrics(0) - bitmap.Width - 20, y = GetSystemMetrics(1) - bitmap.Height - 60;
            hWnd = CreateWindowEx(WS_EX_TOPMOST | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE, "Static", "Pendant", WS_POPUP, x, y,
                bitmap.Width, bitmap.Height, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            ShowWindow(hWnd, SW_SHOWNOACTIVATE);
        }
        PendantRefresh();
    }

    /// <summary>
    /// Keeps the window on top and at the size of the latest snapshot.
    /// </summary>
    public static void PendantRefresh()
    {
        if (hWnd == IntPtr.Zero || PendantCam.bitmap == null)
        {
            return;
        }
        SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, PendantCam.bitmap.Width, PendantCam.bitmap.Height, SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
    }

    public static void PendantOff()
    {
        if (hWnd != IntPtr.Zero)
        {
            DestroyWindow(hWnd);
            hWnd = IntPtr.Zero;
        }
    }
}
