// The console's way into the operating system's stand-ins (stubs/native): key events for the
// keyboard hooks and key state of user32 (and the engine's Input), the left button's drags for the
// window moving of user32, the answers of the file and folder dialogs, the messages that other
// processes send to this one's windows, and what the user sees of the program's windows.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

static class NativeConsole
{
    [DllImport("user32.dll")]
    static extern int stub_key(int vk, int down);
    [DllImport("user32.dll")]
    static extern void stub_mouse(int dx, int dy, int down);
    [DllImport("user32.dll")]
    static extern void stub_pick(string path);
    [DllImport("user32.dll")]
    static extern void stub_pump();
    [DllImport("user32.dll")]
    static extern int stub_drag_pending();
    [DllImport("user32.dll")]
    static extern void stub_size(IntPtr hWnd, int w, int h);
    [DllImport("user32.dll")]
    static extern void stub_dpi(int dpi);
    [DllImport("user32.dll")]
    static extern int GetWindowTextA(IntPtr hWnd, System.Text.StringBuilder text, int max);
    [DllImport("user32.dll")]
    static extern bool GetWindowRect(IntPtr hWnd, out WindowsTools.RECT rect);
    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern bool IsZoomed(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    /// <summary>KEY with MODIFIERS held: modifiers go down, the key goes down and up, modifiers go up.
    /// Names are the engine's KeyCode names or "Ctrl", "Shift", "Alt", "Enter", "Esc", "0".."9", "Up"...</summary>
    public static void Key(string key, string[] modifiers)
    {
        foreach (string m in modifiers)
            Send(m, true);
        Send(key, true);
        Send(key, false);
        for (int i = modifiers.Length - 1; i >= 0; i--)
            Send(modifiers[i], false);
    }

    /// <summary>The OS side of the console's "mouse" command: with BUTTON 0 the left button goes down,
    /// the cursor moves by (dx, dy) (engine pixels, y up) and the button goes up; otherwise it only moves.
    /// With holding (the button was pressed on an object that may start the window's move loop), the button
    /// stays down until that loop has taken the move, or half a second.</summary>
    public static void Mouse(int button, float dx, float dy, bool holding = false)
    {
        if (button == 0)
            stub_mouse(0, 0, 1);
        stub_mouse((int)dx, -(int)dy, button == 0 ? 1 : 0);
        for (int i = 0; holding && i < 50 && stub_drag_pending() != 0; i++)
            System.Threading.Thread.Sleep(10);
        if (button == 0)
            stub_mouse(0, 0, 0);
    }

    /// <summary>Hands the messages that wait for this process's windows to their window procedures.</summary>
    public static void Pump() => stub_pump();

    /// <summary>The program's window as the user sees it: title, position and size, show state, whether it is in front;
    /// first, with "size W H", the user drags its corner to that size, with "dpi N", the display's scaling becomes N DPI.</summary>
    public static string Window(string[] words)
    {
        IntPtr h = WindowsTools.ThisWnd;
        if (words.Length == 4 && words[1] == "size")
            stub_size(h, int.Parse(words[2]), int.Parse(words[3]));
        else if (words.Length == 3 && words[1] == "dpi")
            stub_dpi(int.Parse(words[2]));
        var title = new System.Text.StringBuilder(256);
        GetWindowTextA(h, title, title.Capacity);
        GetWindowRect(h, out WindowsTools.RECT r);
        string state = IsIconic(h) ? "minimized" : IsZoomed(h) ? "maximized" : "normal";
        return "\"" + title + "\" " + r.Left + "," + r.Top + " " + (r.Right - r.Left) + "x" + (r.Bottom - r.Top) + " " + state
            + (GetForegroundWindow() == h ? " foreground" : "");
    }

    /// <summary>Queues the answer of the next file or folder dialog.</summary>
    public static void Pick(string path) => stub_pick(path);

    delegate int EnumProc(IntPtr h, IntPtr lp);
    [DllImport("user32.dll")]
    static extern int EnumWindows(EnumProc proc, IntPtr lp);
    [DllImport("user32.dll")]
    static extern int GetClassNameA(IntPtr h, System.Text.StringBuilder buf, int max);
    [DllImport("user32.dll")]
    static extern int IsWindowVisible(IntPtr h);

    /// <summary>The visible top-level windows, one a line: class, title, and "front" for the one in front.</summary>
    public static string Windows()
    {
        var lines = new System.Collections.Generic.List<string>();
        IntPtr front = GetForegroundWindow();
        EnumWindows((h, lp) =>
        {
            var title = new System.Text.StringBuilder(256);
            var cls = new System.Text.StringBuilder(64);
            GetWindowTextA(h, title, title.Capacity);
            GetClassNameA(h, cls, cls.Capacity);
            if (IsWindowVisible(h) != 0)
                lines.Add(cls + " \"" + title + "\"" + (h == front ? " front" : ""));
            return 1;
        }, IntPtr.Zero);
        return string.Join("\n", lines);
    }

    static void Send(string name, bool down)
    {
        KeyCode code = ToKeyCode(name);
        int vk = ToVk(code);
        if (vk == 0)
            throw new ArgumentException("unknown key: " + name);
        Input.SetKey(code, down);
        stub_key(vk, down ? 1 : 0);
    }

    static KeyCode ToKeyCode(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "ctrl": case "control": return KeyCode.LeftControl;
            case "shift": return KeyCode.LeftShift;
            case "alt": return KeyCode.LeftAlt;
            case "enter": return KeyCode.Return;
            case "esc": return KeyCode.Escape;
            case "up": return KeyCode.UpArrow;
            case "down": return KeyCode.DownArrow;
            case "left": return KeyCode.LeftArrow;
            case "right": return KeyCode.RightArrow;
        }
        if (name.Length == 1 && char.IsDigit(name[0]))
            return KeyCode.Alpha0 + (name[0] - '0');
        return Enum.TryParse(name, true, out KeyCode code) && Enum.IsDefined(typeof(KeyCode), code) ? code : KeyCode.None;
    }

    /// <summary>The Windows virtual-key code of a key (left-hand modifiers, as a low-level hook reports them).</summary>
    static int ToVk(KeyCode c)
    {
        int k = (int)c;
        if (c >= KeyCode.A && c <= KeyCode.Z) return 0x41 + k - (int)KeyCode.A;
        if (c >= KeyCode.Alpha0 && c <= KeyCode.Alpha9) return 0x30 + k - (int)KeyCode.Alpha0;
        if (c >= KeyCode.F1 && c <= KeyCode.F12) return 0x70 + k - (int)KeyCode.F1;
        if (c >= KeyCode.Keypad0 && c <= KeyCode.Keypad9) return 0x60 + k - (int)KeyCode.Keypad0;
        switch (c)
        {
            case KeyCode.Backspace: return 0x08;
            case KeyCode.Tab: return 0x09;
            case KeyCode.Return: return 0x0D;
            case KeyCode.Escape: return 0x1B;
            case KeyCode.Space: return 0x20;
            case KeyCode.PageUp: return 0x21;
            case KeyCode.PageDown: return 0x22;
            case KeyCode.End: return 0x23;
            case KeyCode.Home: return 0x24;
            case KeyCode.LeftArrow: return 0x25;
            case KeyCode.UpArrow: return 0x26;
            case KeyCode.RightArrow: return 0x27;
            case KeyCode.DownArrow: return 0x28;
            case KeyCode.Insert: return 0x2D;
            case KeyCode.Delete: return 0x2E;
            case KeyCode.LeftShift: return 0xA0;
            case KeyCode.RightShift: return 0xA1;
            case KeyCode.LeftControl: return 0xA2;
            case KeyCode.RightControl: return 0xA3;
            case KeyCode.LeftAlt: return 0xA4;
            case KeyCode.RightAlt: return 0xA5;
        }
        return 0;
    }
}
