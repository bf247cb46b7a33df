using System;
using System.Runtime.InteropServices;
using UnityEngine.Events;

namespace CommonReceive
{
    /// <summary>
    /// The prefix of every message between the processes: a method call or a plain message.
    /// </summary>
    public enum MsgType
    {
        Call,
        Msge
    }
}

namespace CdMsg
{
    /// <summary>
    /// The event a message string is handed to (set in the Inspector).
    /// </summary>
    [Serializable]
    public class MsgOperatorEvent : UnityEvent<string>
    {
    }

    /// <summary>
    /// The WM_COPYDATA block: dwData tags the message, lpData points at cbData bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    public delegate IntPtr WndProcDelegate(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
}

namespace Live.Core
{
}

namespace MultiroomLiveSystem
{
}
