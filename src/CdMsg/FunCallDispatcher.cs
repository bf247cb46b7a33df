using System.Globalization;
using System.Linq;
using CommonReceive;
using Newtonsoft.Json;
using UnityEngine;

namespace CdMsg
{
    /// <summary>
    /// Listener of ProcessSender.OnSendMsg and ProcessReceiver.OnReceiveMsg: runs the FunCall a
    /// message carries ("Call" + Namespace\nclassName\nMethodName\njson) before it returns.
    /// </summary>
    public static class FunCallDispatcher
    {
        public static void OnMsg(string msg)
        {
            string prefix = MsgType.Call.ToString();
            if (msg == null || !msg.StartsWith(prefix))
            {
                return;
            }
            string[] parts = msg.Substring(prefix.Length).Split(new[] { '\n' }, 4);
            if (parts.Length < 3)
            {
                return;
            }
            object[] args = new object[0];
            if (parts.Length == 4 && parts[3].Length > 0)
            {
                args = JsonConvert.DeserializeObject<FunParam[]>(parts[3]).Select(ToArg).ToArray();
            }
            EventInvokeHelper.Instance.Execute(parts[0], parts[1], parts[2], args);
        }

        /// <summary>
        /// The set value becomes the argument's type, which picks the overload.
        /// </summary>
        public static object ToArg(FunParam p)
        {
            if (p.IntValue != null) return int.Parse(p.IntValue, CultureInfo.InvariantCulture);
            if (p.FloatValue != null) return float.Parse(p.FloatValue, CultureInfo.InvariantCulture);
            if (p.BoolValue != null) return bool.Parse(p.BoolValue);
            if (p.Vector3Value != null) return JsonUtility.FromJson<Vector3>(p.Vector3Value);
            if (p.ColorValue != null) return JsonUtility.FromJson<Color>(p.ColorValue);
            if (p.objectValue != null) return p.objectValue.GetValue();
            return p.StringValue;
        }
    }
}
