/*
 * Watches global keyboard events and turns main-key-plus-letter presses into role actions or
 * expressions. Start installs a keyboard hook whose callback, OnKeyPress, acts only while the
 * configured main key is held. It builds the watched key list from HotKeyData on first use and
 * fires once per press of a watched key. The hot key at that list position selects the model entry
 * with the same index, and its type decides whether RoleManager or ExpressionManager is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using UnityEngine.Video;
using System.Collections.Concurrent;
using VRM;

namespace AppMain
{
    public class HotKeyManager : MonoBehaviour
    {
        private static HotKeyManager instance;

        /// <summary>
        /// Maps the MainKeyType names stored in HotKeyData to virtual keys; None maps to Escape,
        /// the same key MainKey falls back to.
        /// </summary>
        Dictionary<string, VirtualKey> mainKeys = new Dictionary<string, VirtualKey>()
        {
            { MainKeyType.Alt.ToString(), VirtualKey.VK_MENU },
            { MainKeyType.Ctrl.ToString(), VirtualKey.VK_CONTROL },
            { MainKeyType.Shift.ToString(), VirtualKey.VK_SHIFT },
            { MainKeyType.Enter.ToString(), VirtualKey.VK_RETURN },
            { MainKeyType.Space.ToString(), VirtualKey.VK_SPACE },
            {MainKeyType.None.ToString() , VirtualKey.VK_ESCAPE },
        };

        public static HotKeyManager GetInstance()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<HotKeyManager>();
            }
            return instance;
        }
        KeyboardHook _keyboardHook; //只接收键盘钩子对象
        /// <summary>
        /// Resolved on every read, so a changed HotKeyData.data.mainKey applies at once; missing
        /// data, an empty name or an unknown name all yield Escape.
        /// </summary>
        VirtualKey MainKey
        {
            get
            {
                if (HotKeyData.data == null || string.IsNullOrEmpty(HotKeyData.data.mainKey) || !mainKeys.TryGetValue(HotKeyData.data.mainKey, out VirtualKey result))
                {
                    return VirtualKey.VK_ESCAPE;
                }
                return result;
            }
        }

        List<int> keys;
        /// <summary>
        /// Per watched key, the number of hook events seen while it was down; zero means released.
        /// </summary>
        Dictionary<int, int> keyState;
        void Start()
        {
            _keyboardHook = new KeyboardHook();
            _keyboardHook.InstallHook(this.OnKeyPress);
        }

        void InitKeys()
        {
            if (HotKeyData.data != null)
            {
                // Takes the first character of each entry and subtracts 32, so 'a' (97) becomes
                // 65, the virtual-key code for A; entries need distinct first characters or
                // ToDictionary throws.
                keys = HotKeyData.data.keysListener.Select(f => Convert.ToInt32(f.First()) - 32).ToList();
                keyState = keys.ToDictionary(f => f, f => 0);
            }
        }

        public void OnKeyPress(KeyboardHook.HookStruct hookStruct, out bool handle)
        {

            handle = false;
            if (KeyboardHook.IsKeyDown(MainKey))
            {
                // The list is built on the first event with the main key held, and that event
                // fires no hot key.
                if (keys == null || keys.Count == 0)
                {
                    InitKeys();
                    return;
                }
                for (var i = 0; i < keys.Count; i++)
                {
                    if (KeyboardHook.IsKeyDown(keys[i]))
                    {
                        // The post-increment tests the old count: 0 marks a fresh press and fires
                        // hot key i, while repeat events for a held key only raise the count.
                        if (keyState[keys[i]]++ == 0)
                        {
                            ActiveHotKey(i);
                        }
                    }
                    else
                    {
                        keyState[keys[i]] = 0;
                    }
                }
            }
        }

        public void ActiveHotKey(int index)
        {
            // The listener list may hold more keys than models.
            if (index >= HotKeyData.data.models.Count)
            {
                return;
            }
            ModelHotKey hotKey = HotKeyData.data.models[index];
            // An entry with an empty mapId does nothing.
            if (string.IsNullOrEmpty(hotKey.mapId))
            {
                return;
            }
            ActiveHotKey(hotKey);
        }


        void ActiveHotKey(ModelHotKey hotKey)
        {
            if (hotKey.type == HotKeyType.Action.ToString())
            {
                // mapId holds the 3D action index; index 0 also calls PlayAction2D with -1.
                int index = int.Parse(hotKey.mapId);
                RoleManager.PlayAction3D(index);
                if (index == 0)
                {
                    RoleManager.PlayAction2D(-1);
                }
            }
            else if (hotKey.type == HotKeyType.L2dAction.ToString())
            {
                // For L2dAction, mapId has the form "roleId:actionIndex". The action only plays
                // when that id equals the current role's id.
                string[] maps = hotKey.mapId.Split(new char[] { ':' });
                string curRoleId = RoleManager.GetRoleInfo(out int roleType);
                if (!string.IsNullOrEmpty(curRoleId) && curRoleId == maps[0])
                {
                    RoleManager.PlayAction2D(int.Parse(maps[1]));
                }

            }
            else if (hotKey.type == HotKeyType.Expression.ToString())
            {
                ExpressionManager.playExpAll(hotKey.mapId);
            }
        }


        /// <summary>
        /// Needs _keyboardHook from Start; calling this earlier throws a null reference.
        /// </summary>
        public void UninstallHook() {
            _keyboardHook.UninstallHook();
        }

    }
}
