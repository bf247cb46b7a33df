using System;
using System.Runtime.InteropServices;

/// <summary>
/// A system-wide low-level keyboard hook (WH_KEYBOARD_LL): every key event goes to the installed
/// callback, which can swallow it by setting handle; IsKeyDown reads the keyboard's state.
/// </summary>
public class KeyboardHook
{
    /// <summary>
    /// KBDLLHOOKSTRUCT: the key of the event; flags has 0x80 set when the key goes up.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HookStruct
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public IntPtr dwExtraInfo;
    }

    public delegate void ProcessKeyHandle(HookStruct hookStruct, out bool handle);

    private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    private const int WH_KEYBOARD_LL = 13;

    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);
    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);
    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);
    [DllImport("kernel32")]
    private static extern IntPtr GetModuleHandle(string moduleName);

    private IntPtr hookId = IntPtr.Zero;
    private HookProc hookProc;
    private ProcessKeyHandle callback;

    public void InstallHook(ProcessKeyHandle clientMethod)
    {
        callback = clientMethod;
        if (hookId == IntPtr.Zero)
        {
            hookProc = OnHook;
            hookId = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
        }
    }

    public void UninstallHook()
    {
        if (hookId != IntPtr.Zero)
        {
            UnhookWindowsHookEx(hookId);
            hookId = IntPtr.Zero;
        }
    }

    private IntPtr OnHook(int nCode, IntPtr wParam, IntPtr lParam)
    {
        bool handle = false;
        if (nCode >= 0 && callback != null)
        {
            HookStruct hookStruct = (HookStruct)Marshal.PtrToStructure(lParam, typeof(HookStruct));
            callback(hookStruct, out handle);
        }
        return handle ? new IntPtr(1) : CallNextHookEx(hookId, nCode, wParam, lParam);
    }

    public static bool IsKeyDown(VirtualKey key)
    {
        return IsKeyDown((int)key);
    }

    public static bool IsKeyDown(int key)
    {
        return (GetAsyncKeyState(key) & 0x8000) != 0;
    }
}
