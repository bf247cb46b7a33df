/*
 * Static helpers for network reachability and for blocking application quit.
 */
using UnityEngine;

/// <summary>
/// 游戏通用工具类
/// </summary>
public class GameUtils
{
    /// <summary>
    /// 检测网络状态
    /// </summary>
    public static bool NetReachable()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static void SetWantToQuit(bool want)
    {
        if (want)
        {
            // A wantsToQuit handler returning false cancels the quit; each true call adds one
            // subscription, so repeated calls need as many false calls to undo.
            Application.wantsToQuit += WantsToQuit;
        }
        else
        {
            Application.wantsToQuit -= WantsToQuit;
        }
    }

    private static bool WantsToQuit()
    {
        return false;
    }
}
