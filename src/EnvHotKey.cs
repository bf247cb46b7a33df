using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// System-wide hotkeys registered on a window through user32: Windows then posts WM_HOTKEY with
/// the registration's id to that window. Each registration gets its own id, kept with its callback
/// until UnRegistAll.
/// </summary>
public static class EnvHotKey
{
    public delegate void HotKeyCallBackHanlder();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    private static Dictionary<int, HotKeyCallBackHanlder> keymap = new Dictionary<int, HotKeyCallBackHanlder>();
    private static int nextId = 1;

    public static void Regist(IntPtr hWnd, int modifiers, int vk, HotKeyCallBackHanlder callBack)
    {
        int id = nextId++;
        if (!RegisterHotKey(hWnd, id, modifiers, vk))
        {
            Debug.LogError("RegisterHotKey failed: " + Marshal.GetLastWin32Error());
            return;
        }
        keymap[id] = callBack;
    }

    public static void UnRegistAll(IntPtr hWnd)
    {
        foreach (int id in keymap.Keys)
        {
            UnregisterHotKey(hWnd, id);
        }
        keymap.Clear();
    }
}
