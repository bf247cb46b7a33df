// Stand-in for the engine's input and display classes (KeyCode, Input, Cursor, Screen, Resolution,
// QualitySettings, SystemInfo, Microphone). Input is fed by the player (Input.SetKey/SetMouseMove/...);
// each fed state is applied at the start of a frame, so Down/Up states last exactly one frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        class State
        {
            public HashSet<KeyCode> keys = new HashSet<KeyCode>();
            public int buttons;
            public Vector3 pos;
            public Vector2 scroll;
            public State Copy() => new State { keys = new HashSet<KeyCode>(keys), buttons = buttons, pos = pos, scroll = scroll };
        }

        static readonly object gate = new object();
        static State cur = new State { pos = new Vector3(Screen.width / 2, Screen.height / 2, 0) };
        static State prev = cur.Copy();
        static readonly Queue<State> pending = new Queue<State>();
        static int seenFrame = -1;

        // Moves to the next fed state once per frame (the first query in a new frame does it).
        static State Now
        {
            get
            {
                lock (gate)
                {
                    if (Time.frameCount != seenFrame)
                    {
                        seenFrame = Time.frameCount;
                        prev = cur;
                        if (pending.Count > 0)
                            cur = pending.Dequeue();
                        else if (cur.scroll != Vector2.zero)
                        {
                            cur = cur.Copy();
                            cur.scroll = Vector2.zero;
                        }
                    }
                    return cur;
                }
            }
        }

        static State Tail() => pending.Count > 0 ? pending.Last() : cur;

        static void Feed(Action<State> change)
        {
            lock (gate)
            {
                var s = Tail().Copy();
                s.scroll = Vector2.zero;
                change(s);
                pending.Enqueue(s);
            }
        }

        /// <summary>Presses or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down) => Feed(s => { if (down) s.keys.Add(key); else s.keys.Remove(key); });

        /// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle) from the next frame on.</summary>
        public static void SetMouseButton(int button, bool down) => Feed(s => s.buttons = down ? s.buttons | (1 << button) : s.buttons & ~(1 << button));

        /// <summary>Moves the pointer to a screen position (pixels, origin bottom-left) from the next frame on.</summary>
        public static void SetMousePosition(Vector2 position) => Feed(s => s.pos = position);

        /// <summary>A drag: BUTTON goes down at the current position, the pointer moves by (dx, dy) on the
        /// following frame, and the button is released on the frame after. A button outside 0..2 only moves.</summary>
        public static void SetMouseMove(int button, float dx, float dy)
        {
            bool press = button >= 0 && button <= 2;
            if (press)
                SetMouseButton(button, true);
            Feed(s => s.pos += new Vector3(dx, dy, 0));
            if (press)
                SetMouseButton(button, false);
        }

        /// <summary>Turns the wheel by N notches (positive: away from the user) for one frame.</summary>
        public static void SetScroll(float notches) => Feed(s => s.scroll = new Vector2(0, notches));

        public static bool GetKey(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButton(key - KeyCode.Mouse0) : Now.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButtonDown(key - KeyCode.Mouse0) : Now.keys.Contains(key) && !prev.keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? GetMouseButtonUp(key - KeyCode.Mouse0) : !Now.keys.Contains(key) && prev.keys.Contains(key);
        public static bool GetMouseButton(int button) => (Now.buttons & (1 << button)) != 0;
        public static bool GetMouseButtonDown(int button) => (Now.buttons & (1 << button)) != 0 && (prev.buttons & (1 << button)) == 0;
        public static bool GetMouseButtonUp(int button) => (Now.buttons & (1 << button)) == 0 && (prev.buttons & (1 << button)) != 0;
        public static Vector3 mousePosition => Now.pos;
        public static Vector2 mouseScrollDelta => Now.scroll;
        public static bool anyKey => Now.keys.Count > 0 || cur.buttons != 0;
        public static bool anyKeyDown => Now.keys.Any(k => !prev.keys.Contains(k)) || (cur.buttons & ~prev.buttons) != 0;
        public static bool mousePresent => true;

        /// <summary>"Mouse X"/"Mouse Y": pointer movement this frame (scaled by 0.1 as the default input axes);
        /// "Mouse ScrollWheel": wheel notches * 0.1. Other axes: 0.</summary>
        public static float GetAxis(string axisName)
        {
            var s = Now;
            switch (axisName)
            {
                case "Mouse X": return (s.pos.x - prev.pos.x) * 0.1f;
                case "Mouse Y": return (s.pos.y - prev.pos.y) * 0.1f;
                case "Mouse ScrollWheel": return s.scroll.y * 0.1f;
                default: return 0f;
            }
        }
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = texture == null ? Vector2.zero : hotspot;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>The desktop's resolution (the monitor), not the window's.</summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public static class QualitySettings
    {
        static int aa;
        static int level = 5;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        /// <summary>0, 2, 4 or 8 samples; other values go to the nearest lower valid count.</summary>
        public static int antiAliasing
        {
            get => aa;
            set => aa = value >= 8 ? 8 : value >= 4 ? 4 : value >= 2 ? 2 : 0;
        }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public static class SystemInfo
    {
        static string id;
        /// <summary>A hex hash of this machine's identity, the same on every run.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    using (var sha = System.Security.Cryptography.SHA1.Create())
                        id = string.Concat(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed)).Select(b => b.ToString("x2")));
                }
                return id;
            }
        }
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class Microphone
    {
        /// <summary>The machine's sound capture devices (ALSA's list); with none, ALSA's "null" device, which captures silence.</summary>
        public static string[] devices
        {
            get
            {
                try
                {
                    // Lines look like "00-00: ALC892 Analog : ALC892 Analog : playback 1 : capture 1".
                    var cards = File.ReadAllLines("/proc/asound/pcm").Where(l => l.Contains("capture"))
                        .Select(l => l.Split(':')[1].Trim()).ToArray();
                    return cards.Length > 0 ? cards : new[] { "null" };
                }
                catch (IOException) { return new[] { "null" }; }
                catch (UnauthorizedAccessException) { return new[] { "null" }; }
            }
        }
    }
}
