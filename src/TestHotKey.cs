/*
 * Tries out two hotkey mechanisms. One is a low-level keyboard hook that logs the first event of
 * each of eight letter keys held together with Control. The other registers two hotkeys on this
 * window through EnvHotKey. The hook is installed in Start and removed on quit, and keyState
 * counts events per held key so a hold logs once.
 */
using AppMain;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TestHotKey : MonoBehaviour
{
    KeyboardHook _keyboardHook;

    List<int> keys;
    Dictionary<int, int> keyState;

    /// <summary>
    /// None maps to Control, the same key as Ctrl.
    /// </summary>
    Dictionary<string, VirtualKey> mainKeys = new Dictionary<string, VirtualKey>
    {
        { MainKeyType.Alt.ToString(), VirtualKey.VK_MENU },
        { MainKeyType.Ctrl.ToString(), VirtualKey.VK_CONTROL },
        { MainKeyType.Shift.ToString(), VirtualKey.VK_SHIFT },
        { MainKeyType.Enter.ToString(), VirtualKey.VK_RETURN },
        { MainKeyType.Space.ToString(), VirtualKey.VK_SPACE },
        { MainKeyType.None.ToString(), VirtualKey.VK_CONTROL },
    };

    // Start is called before the first frame update
    void Start()
    {
        string[] ks = { "q", "w", "e", "r", "a", "s", "d", "f" };
        // Subtracting 32 turns each lowercase letter into its uppercase character code: 'q' is 113
        // and becomes 81, the value passed to IsKeyDown.
        keys = ks.Select(f => Convert.ToInt32(f.First()) - 32).ToList();

        keyState = keys.ToDictionary(f => f, f => 0);
        _keyboardHook = new KeyboardHook();
        _keyboardHook.InstallHook(this.OnKeyPress);
    }

    public void OnKeyPress(KeyboardHook.HookStruct hookStruct, out bool handle)
    {
        // handle is set to false on every call, so no event is reported as handled.
        handle = false;
        if (KeyboardHook.IsKeyDown(VirtualKey.VK_CONTROL))
            for (int i = 0; i < keys.Count; i++)
            {
                if (KeyboardHook.IsKeyDown(keys[i]))
                {
                    // Post-increment compares the old count, so only the first event of a hold
                    // logs. Later events keep counting until the key is seen up and reset to 0.
                    if (keyState[keys[i]]++ == 0)
                    {
                        Debug.Log($"{i} pressing");
                    }
                }
                else
                {
                    keyState[keys[i]] = 0;
                }
            }
    }

    private void OnApplicationQuit()
    {
        _keyboardHook.UninstallHook();
    }

    private void btnRegist_Click()
    {
        Debug.Log(WindowsTools.ThisWnd);
        // Each registration's callback passes its own index, 0 or 1, to CallBack.
        EnvHotKey.Regist(WindowsTools.ThisWnd, 2, 0x41, new EnvHotKey.HotKeyCallBackHanlder(() => { CallBack(0); }));
        EnvHotKey.Regist(WindowsTools.ThisWnd, 2, 0x43, new EnvHotKey.HotKeyCallBackHanlder(() => { CallBack(1); }));
        Debug.Log("注册成功");
    }

    private void btnUnregist_Click()
    {
        EnvHotKey.UnRegistAll(WindowsTools.ThisWnd);
        Debug.Log("卸载成功");
    }

    public void CallBack(int index)
    {
        Debug.Log($"{index}:快捷键被调用！");
    }
}
