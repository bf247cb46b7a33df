/*/
 * 功能：进程间发送消息
/*/
using AppMain;
using CommonReceive;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace CdMsg
{
    public class ProcessSender : MonoBehaviour
    {
        #region Singleton

        private static ProcessSender instance = null;

        public static ProcessSender Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ProcessSender>();
                }

                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Window title of the receiving process; RcvWnd looks it up by title on every send, so the
        /// target is found again whenever that window is recreated.
        /// </summary>
        public string receiver = null;

        public MsgOperatorEvent OnSendMsg;

        private const ushort IPC_VER = 0x0001;  //版本

        private const int IDT_ASYNCHRONISM = 513;
        private const uint WM_COPYDATA = 74;      //拷贝数据
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_RESTORE = 0xf120;

        private const ushort IPC_CMD_GF_SOCKET = 1;
        private const ushort IPC_SUB_GF_SOCKET_SEND = 1;
        private const int IPC_SUB_GF_CLIENT_READY = 1;
        private const int IPC_CMD_GF_CONTROL = 2;
        private const int IPC_BUFFER = 10240;

        #region Post消息方式函数

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, ref COPYDATASTRUCT lParam);

        #endregion

        #region 接口调用

        private IntPtr RcvWnd => WindowsTools.FindWindow(null, receiver);

        /// <summary>
        /// Returns without sending when className or MethodName is empty. For Namespace "A", class
        /// "B", method "C" and no parameters the text is "CallA\nB\nC\n", with no separator after
        /// the type prefix. In split mode it goes to the other process; otherwise OnSendMsg
        /// receives it in-process.
        /// </summary>
        public void DoProcessCall(FunCall call)
        {
            if (string.IsNullOrEmpty(call.className) || string.IsNullOrEmpty(call.MethodName))
            {
                return;
            }
            string type = MsgType.Call.ToString();
            string param = "";
            if (call.parameters != null)
            {
                // Parameters travel as one JSON string after the last newline; with null
                // parameters that part stays empty.
                param = JsonConvert.SerializeObject(call.parameters);
            }

            string msg = type + call.Namespace + "\n" + call.className + "\n" + call.MethodName + "\n" + param;

            if (AppMain.AppMain.GetInstance().IsSplit)
            {
                SendData(msg);
                return;
            }
            OnSendMsg?.Invoke(msg);
        }

        /// <summary>
        /// Prefixes the Call type name to the raw string and sends it to the other process.
        /// </summary>
        public void DoProcessCall(string call, Action<object> OnCallBack)
        {
            string type = MsgType.Call.ToString();

            SendData(type + call);
        }

        #endregion

        #region 消息发送

        public void DoProcessMsg(string msg)
        {
            // Messages carry the Msge type name as a prefix, so the receiving side can tell them
            // from calls.
            string type = MsgType.Msge.ToString();

            SendData(type + msg);
        }

        #endregion

        #region Post消息发送数据到另一个进程
        //向主进程发数据
        private void SendData(string str)
        {
            Debug.Log(str);
            // UTF-8 bytes plus a trailing zero, so the receiver's string read ends at the right
            // place.
            byte[] bytes = Encoding.UTF8.GetBytes(str + "\0");

            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length * 2);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);

            // The byte count is cast to ushort before it becomes cbData.
            SendData(ptr, (ushort)bytes.Length);
            // Freeing right after the send relies on SendMessage returning only after the receiver
            // has handled WM_COPYDATA.
            Marshal.FreeHGlobal(ptr);
        }

        private void SendData(byte[] bytes)
        {
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length * 2);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);

            SendData(ptr, (ushort)bytes.Length);
            Marshal.FreeHGlobal(ptr);
        }

        private object SendData(IntPtr pData, ushort wDataSize)
        {
            COPYDATASTRUCT cds;
            cds.lpData = pData;
            // dwData carries the fixed tag 513 and cbData the byte count.
            cds.dwData = (IntPtr)(IDT_ASYNCHRONISM);
            cds.cbData = wDataSize;

            // wParam carries this window's handle, which WM_COPYDATA passes as the sender; the
            // result is ignored and the method always returns true.
            SendMessage(RcvWnd, WM_COPYDATA, (int)WindowsTools.ThisWnd, ref cds);

            return true;
        }

        #endregion
    }
}
