/*/
 * 功能：进程间接收消息
/*/
using Live.Core;
using MultiroomLiveSystem;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace CdMsg
{
    /// <summary>
    /// Replaces the native window procedure of this process's main window so that Win32 messages
    /// reach wndProc before the original procedure. WM_COPYDATA text from another process is raised
    /// through OnReceiveMsg; other cases shape window sizing, DPI scaling and focus. Init in Awake
    /// installs the hook, and Term (from OnDestroy or WM_NCDESTROY) puts the previous procedure
    /// back.
    /// </summary>
    public class ProcessReceiver : MonoBehaviour
    {

        #region Singleton

        /// <summary>
        /// Cached by the Instance getter; stays null until a getter call finds a live
        /// ProcessReceiver in the scene.
        /// </summary>
        private static ProcessReceiver instance = null;
        /// <summary>
        /// Receives the decoded text of each WM_COPYDATA message; no subscriber means the text is
        /// dropped.
        /// </summary>
        public MsgOperatorEvent OnReceiveMsg;

        /// <summary>
        /// When true, WM_SIZING keeps the window at AppVar.MainDefAspect. When false, border
        /// hit-tests report client area and some system commands are blanked.
        /// </summary>
        public bool resizeable = true;

        public static ProcessReceiver Instance
        {
            get
            {
                // FindObjectOfType runs only while nothing is cached, and the getter returns null
                // if the scene holds no ProcessReceiver.
                if (instance == null)
                {
                    instance = FindObjectOfType<ProcessReceiver>();
                }

                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Wraps WindowsTools.ThisWnd, the window whose procedure is replaced; Term resets it to a
        /// zero handle.
        /// </summary>
        private HandleRef hMainWindow;
        private IntPtr oldWndProcPtr;   //老窗体的回调函数接口
        private IntPtr newWndProcPtr;   //新窗体的回调函数接口

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds newWndProcPtr; a
        /// collected delegate would leave Windows calling a dead function pointer.
        /// </summary>
        private WndProcDelegate newWndProc;

        #region 消息定义

        /// <summary>
        /// Win32 message numbers from the Windows API; a few are written in decimal (WM_NCDESTROY
        /// 130, WM_COPYDATA 74).
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_NCLBUTTONUP = 0x00A2;
        private const int WM_CAPTURECHANGED = 0x0215;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_MOUSEHWHEEL = 0x020E;
        private const int WM_NCDESTROY = 130;
        private const int WM_HOTKEY = 0x0312;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_WINDOWPOSCHANGING = 70;
        private const int WM_COPYDATA = 74;      //拷贝数据
        private const int WM_DISPLAYCHANGE = 126;
        private const int WM_DPICHANGED = 0x02E0;
        private const int WM_GETDPISCALEDSIZE = 0x02E4;
        private const int WM_NCPAINT = 0x85;
        private const int WM_NCHITTEST = 0x84;
        private const int WM_SIZE = 0x0005;
        private const int WM_SIZING = 0x0214;   //窗口大小改变
        private const int WM_SETCURSOR = 0x0020; // 设置光标形状

        private const Int32 WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Hit-test results from WM_NCHITTEST; the border codes HTLEFT through HTBOTTOMRIGHT form
        /// the contiguous range 10–17 tested in wndProc.
        /// </summary>
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;
        private const int HTCLIENT = 1; //客户区
        /// <summary>
        /// Edge codes that WM_SIZING passes in wParam to say which border or corner is being
        /// dragged.
        /// </summary>
        private const int WMSZ_LEFT = 1;
        private const int WMSZ_RIGHT = 2;
        private const int WMSZ_TOP = 3;
        private const int WMSZ_TOPLEFT = 4;
        private const int WMSZ_TOPRIGHT = 5;
        private const int WMSZ_BOTTOM = 6;
        private const int WMSZ_BOTTOMLEFT = 7;
        private const int WMSZ_BOTTOMRIGHT = 8;
        private const int SC_MAXIMIZE = 0xf030;
        private const int SC_MINIMIZE = 0xf020;
        private const int SC_SIZE = 0xf000;
        private const int SC_CLOSE = 0xF060;
        private const int SC_RESTORE = 0xf120;

        private const int WM_SETFOCUS = 0x07;
        private const int WM_KILLFOCUS = 0x08;

        private const int WM_CLOSE = 0x10;

        #endregion

        #region Post消息方式函数
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(HandleRef hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "DefWindowProcA")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, uint wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "CallWindowProcA")]
        private static extern IntPtr CallWindowProcA(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Chooses the export by pointer size. On 64-bit (IntPtr.Size 8) it calls SetWindowLongPtr.
        /// On 32-bit it calls SetWindowLong, where the pointer fits in an int. The return value is
        /// the previous value at that index.
        /// </summary>
        public static IntPtr SetWindowLongPtr(HandleRef hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
            {
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }
            else
            {
                return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
            }
        }

        /// <summary>
        /// Handles the cases below and returns early where it consumes a message. Every case that
        /// ends with break goes on to the original procedure through the last line.
        /// </summary>
        private IntPtr wndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case WM_NCDESTROY:
                    {
                        // Term zeroes oldWndProcPtr, so the pointer is copied first, and the final
                        // WM_NCDESTROY is forwarded to the procedure that was restored.
                        IntPtr prevWndProcPtr = oldWndProcPtr;
                        Term();
                        return CallWindowProcA(prevWndProcPtr, hWnd, msg, wParam, lParam);
                    }
                case WM_NCHITTEST:
                    {
                        // Only a fixed-size window changes the hit test; a resizable one breaks
                        // out and keeps the normal result.
                        if (!resizeable)
                        {
                            IntPtr res = DefWindowProc(hWnd, msg, wParam, lParam);
                            int val = res.ToInt32();

                            // Any border or corner hit (10–17) is reported as HTCLIENT, so the
                            // edges neither show resize cursors nor start a drag; other results
                            // such as the caption pass through.
                            if (val >= HTLEFT && val <= HTBOTTOMRIGHT)
                            {
                                return (IntPtr)HTCLIENT;
                            }
                            else
                            {
                                return res;
                            }

                        }
                    }
                    break;
                case WM_SIZING:
                    {
                        if (resizeable)
                        {
                            // Without MainProcess the rectangle is left as Windows proposed it.
                            if (MainProcess.GetInstance() != null)
                            {
                                const float scale = AppVar.MainDefAspect;
                                // lParam points to the proposed window RECT. Each branch reads it,
                                // fixes one side from the other dimension, and writes it back so
                                // Windows uses the corrected size.
                                int fwSide = wParam.ToInt32();
                                switch (fwSide)
                                {
                                    case WMSZ_LEFT:
                                    case WMSZ_RIGHT:
                                        {
                                            WindowsTools.RECT rc = (WindowsTools.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsTools.RECT));
                                            // With an aspect of 1.5, dragging a side edge to width
                                            // 1200 gives height 1200 / 1.5 = 800, so Bottom
                                            // becomes Top + 800. The int cast drops any fraction.
                                            int height = (int)((rc.Right - rc.Left) / scale);

                                            rc.Bottom = rc.Top + height;

                                            Marshal.StructureToPtr(rc, lParam, true);
                                        }
                                        break;
                                    case WMSZ_TOP:
                                    case WMSZ_BOTTOM:
                                        {
                                            WindowsTools.RECT rc = (WindowsTools.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsTools.RECT));
                                            // Dragging the top or bottom edge keeps the height and
                                            // derives the width: height 800 × 1.5 gives Right =
                                            // Left + 1200.
                                            int width = (int)((rc.Bottom - rc.Top) * scale);
                                            rc.Right = rc.Left + width;
                                            Marshal.StructureToPtr(rc, lParam, true);
                                        }
                                        break;
                                    case WMSZ_TOPLEFT:
                                    case WMSZ_TOPRIGHT:
                                        {
                                            WindowsTools.RECT rc = (WindowsTools.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsTools.RECT));
                                            int height = (int)((rc.Right - rc.Left) / scale);
                                            // For top corners the height comes from the width, and
                                            // the top edge moves while the bottom stays anchored.
                                            rc.Top = rc.Bottom - height;
                                            Marshal.StructureToPtr(rc, lParam, true);
                                        }
                                        break;
                                    case WMSZ_BOTTOMLEFT:
                                    case WMSZ_BOTTOMRIGHT:
                                        {
                                            WindowsTools.RECT rc = (WindowsTools.RECT)Marshal.PtrToStructure(lParam, typeof(WindowsTools.RECT));
                                            int height = (int)((rc.Right - rc.Left) / scale);
                                            // For bottom corners the bottom edge moves while the
                                            // top stays anchored.
                                            rc.Bottom = rc.Top + height;
                                            Marshal.StructureToPtr(rc, lParam, true);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            UnityEngine.Debug.LogError(Screen.width + ":" + Screen.height);
                        }
                    }
                    break;
                case WM_DPICHANGED:
                    {

                        if (UIProcess.GetInstance() != null)
                        {
                            // The low word of wParam is the new horizontal DPI, and dividing by
                            // the 96 DPI baseline gives the scale; 144 DPI gives 1.5. Returning
                            // zero here skips the original procedure; without UIProcess the
                            // message goes on unchanged.
                            float tmpScale = (wParam.ToInt32() & 0xffffu) / 96f;
                            ScaleCanvasCal.SetScale(tmpScale);
                            return IntPtr.Zero;
                        }
                    }
                    break;
                case WM_SETFOCUS:
                    {
                        // The original procedure handles focus first; only then is the dialog
                        // window brought to the front, so it stays above this window.
                        IntPtr res = CallWindowProcA(oldWndProcPtr, hWnd, msg, wParam, lParam);

                        WindowsTools.SetWindowForeground(LocalDialog.dialogWind);
                        return res;
                    }
                case WM_CLOSE:
                    {
                        if (UIProcess.GetInstance() != null)
                        {
                            // Brings this window to the front before the close request goes on to
                            // the original procedure.
                            WindowsTools.SetWindowForeground(WindowsTools.ThisWnd);
                        }
                    }
                    break;
                case WM_SYSCOMMAND:
                    {
                        if (!resizeable)
                        {
                            // For a fixed-size window the listed system-command codes, including
                            // SC_MAXIMIZE, are swapped for zero before the message is forwarded.
                            // The original procedure then receives command 0 instead of the
                            // requested one.
                            int wParam_int = wParam.ToInt32();

                            switch (wParam_int)
                            {
                                case 0xF063:
                                case 0xF093:
                                    {
                                        wParam = IntPtr.Zero;
                                    }
                                    break;
                                case 0xF032:
                                case 0xF122:
                                    {
                                        wParam = IntPtr.Zero;
                                    }
                                    break;
                                case SC_MAXIMIZE:
                                    {
                                        wParam = IntPtr.Zero;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case WM_COPYDATA:
                    {
                        // lParam points to the sender's COPYDATASTRUCT. The payload is read as an
                        // ANSI string up to the first zero byte, and cbData is not consulted.
                        COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                        string msgStr = Marshal.PtrToStringAnsi(cds.lpData);
                        OnReceiveMsg?.Invoke(msgStr);
                        // The message is answered here with zero and is not passed to the original
                        // procedure.
                        return returnData;
                    }
            }

            return CallWindowProcA(oldWndProcPtr, hWnd, msg, wParam, lParam);
        }

        #endregion

        private void Awake()
        {
            Init();
        }
        private void OnDestroy()
        {
            Term();
        }

        /// <summary>
        /// Subclasses the main window by setting index -4 (the window procedure slot). The previous
        /// procedure is kept in oldWndProcPtr so wndProc can forward to it and Term can restore it.
        /// </summary>
        public void Init()
        {
            hMainWindow = new HandleRef(null, WindowsTools.ThisWnd);

            newWndProc = new WndProcDelegate(wndProc);
            newWndProcPtr = Marshal.GetFunctionPointerForDelegate(newWndProc);
            oldWndProcPtr = SetWindowLongPtr(hMainWindow, (-4), newWndProcPtr);

        }

        /// <summary>
        /// Result returned for every WM_COPYDATA message; it is never reassigned.
        /// </summary>
        private static IntPtr returnData = IntPtr.Zero;

        /// <summary>
        /// Puts back the saved procedure, then clears the handle, both pointers and the delegate
        /// reference.
        /// </summary>
        public void Term()
        {
            SetWindowLongPtr(hMainWindow, (-4), oldWndProcPtr);

            hMainWindow = new HandleRef(null, IntPtr.Zero);
            oldWndProcPtr = IntPtr.Zero;
            newWndProcPtr = IntPtr.Zero;
            newWndProc = null;
        }

    }
}
