/*
 * Bridges a native face, hand and body tracker into Unity through P/Invoke and publishes the
 * results as static state that other components read. On each Update it initializes the native
 * side once, runs the tracker every frameSkip+1 frames, and pulls the raw face, hand and body
 * structs. It converts them into the managed cur_info, cur_body_info and cur_hand_info arrays. It
 * then copies the current camera frame into an unmanaged buffer guarded by a lock on face_image,
 * shares that frame through MemoryMapper, and reports face presence to other processes through
 * CdMsg calls. Scripted expression playback, an auto-wink coroutine and injected key presses with
 * a short lifetime all write into the same static state. Because of that, the order of steps
 * inside Update decides which source wins on a given frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

public class AIHandler : MonoBehaviour
{
    private static AIHandler instance;
    /// <summary>
    /// Looks up the scene instance lazily on first use and caches it; this returns null while no
    /// AIHandler exists in the loaded scenes.
    /// </summary>
    public static AIHandler GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<AIHandler>();
        }

        return instance;
    }

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_init")]
    static extern void ksavatar_init(string s);

    /// <summary>
    /// Counts Update calls since the last tracker run and is compared against frameSkip; Update
    /// resets it to 0 after each run.
    /// </summary>
    private int frameCount;


    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_run_frame")]
    static extern void ksavatar_run_frame(bool useCrop);

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_set_camera_index")]
    public static extern void ksavatar_set_camera_index(int index);

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_set_camera_resolution")]
    public static extern void ksavatar_set_camera_resolution(int w, int h);


    /// <summary>
    /// Fills the caller's array with one native string pointer per camera and returns the count;
    /// init passes a 10-slot array.
    /// </summary>
    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_get_device_name", CharSet = CharSet.Ansi)]
    static extern int ksavatar_get_device_name(IntPtr[] c);

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_close")]
    static extern void ksavatar_close();


    /// <summary>
    /// Mirrors the native result layout field for field, so every ByValArray SizeConst must match
    /// the native side. The four nested structs are passed to ksavatar_getInfo separately rather
    /// than as one block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KsAvatarInfo_C
    {
        public struct KsFaceInfo
        {
            public int track_id;

            /// <summary>
            /// Holds 52 raw coefficients; the converters read indices 0 to 51 only.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 52)]
            public float[] expressions;

            // 面部姿态
            public float pitch;
            public float yaw;
            public float roll;
            // 面部位移
            public float xpos;
            public float ypos;
            public float zpos;
            // 面部尺寸
            public float scale;
            // 检测到的面部矩形 [0]x偏移 [1]y偏移 [2]宽度 [3]高度
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] rect;
        };

        public struct KsBodyInfo
        {
            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte integer, not a 1-byte C bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool valid;

            // pose blend shape coefficients.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public float[] betas;

            // 平移
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public float[] translation;
            // 关节角相对于 T-Pose 的旋转，轴角表示
            // Euler Angles ZXY
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 72)]
            public float[] pose_rotvec;
            /// <summary>
            /// Each of the 72-float arrays holds 24 joints times 3 components;
            /// KsAvatarInfo_C_to_KsBodyInfo reads pose_rotvec as those triples.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 72)]
            public float[] pose_euler_zxy;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public float[] kps2D;
        };

        public struct KsHandInfo
        {
            [MarshalAs(UnmanagedType.Bool)] public bool valid;

            /// <summary>
            /// KsAvatarInfo_C_to_KsHandInfo reads slots 0 to 3 as the root quaternion and 4 to 5 as
            /// the root x/y. It reads 15 joint quaternions starting at slot 7, so 7 + 15 * 4 = 67
            /// fills the array exactly.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 67)]
            public float[] param3d;
        };

        public KsFaceInfo face;
        public KsBodyInfo body;
        public KsHandInfo left_hand;
        public KsHandInfo right_hand;
    };

    /// <summary>
    /// Each argument is filled in place by the native code; callers must call ksavatar_run_frame
    /// first so the data is for the current frame.
    /// </summary>
    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_getInfo")]
    static extern void ksavatar_getInfo(
            ref KsAvatarInfo_C.KsFaceInfo face,
            ref KsAvatarInfo_C.KsHandInfo hand1,
            ref KsAvatarInfo_C.KsHandInfo hand2,
            ref KsAvatarInfo_C.KsBodyInfo body);


    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_get_camera_image_width")]
    public static extern int ksavatar_get_camera_image_width();

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_get_camera_image_height")]
    public static extern int ksavatar_get_camera_image_height();

    /// <summary>
    /// Copies len bytes of the current camera frame into caller-owned memory; Update sizes that
    /// memory as width * height * 3.
    /// </summary>
    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_get_camera_image_bytes", CharSet = CharSet.Ansi,
        CallingConvention = CallingConvention.Cdecl)]
    static extern void ksavatar_get_camera_image_bytes(IntPtr data, int len);

    /// <summary>
    /// A class rather than a struct so that one shared instance can serve as the lock object and
    /// keep its unmanaged buffer pointer across frames.
    /// </summary>
    public class KsFaceImage
    {
        public int width;
        public int height;
        public int length;
        public IntPtr data;
    };

    /// <summary>
    /// Starts with no buffer; Update allocates data on first use and reallocates it whenever the
    /// frame size changes.
    /// </summary>
    public static KsFaceImage face_image = new KsFaceImage { width = 0, height = 0, length = 0, data = IntPtr.Zero };


    /// <summary>
    /// keyboard_key is marshaled as an inline fixed buffer of 128 characters inside the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KsAvatarSceneConfig_C
    {
        public int window_width;
        public int window_height;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string keyboard_key;
    };

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_get_scene_config")]
    static extern void ksavatar_get_scene_config(ref KsAvatarSceneConfig_C data);


    public struct KsAvatarSceneConfig
    {
        public int window_width;
        public int window_height;
        public KeyCode keyboard_key;
        public KeyCode modifier_key;
    };

    public static KsAvatarSceneConfig cur_scene_config;


    /// <summary>
    /// Managed face result. The conversion sizes expressions to 53, miscs to 18 and extend_exps to
    /// 82 from the lengths of the matching option arrays.
    /// </summary>
    public struct KsFaceInfo
    {
        public int track_id;
        // 表情 
        public float[] expressions;
        // 视线方向、鼻子抬头低头程度等
        public float[] miscs;

        // -1 ～ 1 的扩展表情
        public float[] extend_exps;
    };

    public struct KsBodyInfo
    {
        public bool valid;
        public Quaternion[] rot;
    };

    public struct KsHandInfo
    {
        public bool valid;
        public Quaternion[] rot;
        public Quaternion rootrot;
        public Vector3 rootpos;
    };


    /// <summary>
    /// Set to 0 on every tracker run in Update.
    /// </summary>
    public static int cur_mode = -1;

    /// <summary>
    /// One-element arrays; Update loops over cur_info.Length, so one tracked face, body and hand
    /// set is kept.
    /// </summary>
    public static KsFaceInfo[] cur_info = new KsFaceInfo[1];
    public static KsBodyInfo[] cur_body_info = new KsBodyInfo[1];
    public static KsHandInfo[] cur_hand_info = new KsHandInfo[1];

    /// <summary>
    /// Maps display names to KeyCodes; the modifiers list below offers only the first two of these
    /// names.
    /// </summary>
    public static Dictionary<string, KeyCode> modifier_mapping = new Dictionary<string, KeyCode>
    {
        { "无", KeyCode.None },
        { "shift", KeyCode.LeftShift },
        { "右shift", KeyCode.RightShift }
    };
    public static string[] modifiers = new string[] {
        "无", "shift"
    };
    /// <summary>
    /// Same order and length as modifiers, so an index chosen in one list selects the matching
    /// entry in the other.
    /// </summary>
    public static string[] modifiers_kwailive = new string[] {
        "None", "shift"
    };

    /// <summary>
    /// Stays false until init finishes, so if init throws, the next Update tries again.
    /// </summary>
    private bool inited;
    private bool reCon;

    private bool isSendCheckFaceSuccess = false;
    private int sendCheckFaceTicks = 0;
    private bool lastCheckFace = false;

    private bool isSendFaceFullSuccess = false;
    private int sendFaceFullTicks = 0;

    /// <summary>
    /// Display order for key choices; keys_kwailive holds the same 36 keys at the same indices.
    /// Each entry is also a key of key_mapping.
    /// </summary>
    public static string[] keys = new string[] {
        "数字1",
        "数字2",
        "数字3",
        "数字4",
        "数字5",
        "数字6",
        "数字7",
        "数字8",
        "数字9",
        "数字0",
        "Q",
        "W",
        "E",
        "R",
        "T",
        "Y",
        "U",
        "I",
        "O",
        "P",
        "A",
        "S",
        "D",
        "F",
        "G",
        "H",
        "J",
        "K",
        "L",
        "Z",
        "X",
        "C",
        "V",
        "B",
        "N",
        "M",
    };

    public static string[] keys_kwailive = new string[] {
        "1",
        "2",
        "3",
        "4",
        "5",
        "6",
        "7",
        "8",
        "9",
        "0",
        "Q",
        "W",
        "E",
        "R",
        "T",
        "Y",
        "U",
        "I",
        "O",
        "P",
        "A",
        "S",
        "D",
        "F",
        "G",
        "H",
        "J",
        "K",
        "L",
        "Z",
        "X",
        "C",
        "V",
        "B",
        "N",
        "M",
    };


    /// <summary>
    /// Covers all 36 entries of keys plus ten keypad names, 46 in all.
    /// </summary>
    public static Dictionary<string, KeyCode> key_mapping = new Dictionary<string, KeyCode>
    {
        { "数字1", KeyCode.Alpha1 },
        { "数字2", KeyCode.Alpha2 },
        { "数字3", KeyCode.Alpha3 },
        { "数字4", KeyCode.Alpha4 },
        { "数字5", KeyCode.Alpha5 },
        { "数字6", KeyCode.Alpha6 },
        { "数字7", KeyCode.Alpha7 },
        { "数字8", KeyCode.Alpha8 },
        { "数字9", KeyCode.Alpha9 },
        { "数字0", KeyCode.Alpha0 },
        { "Q", KeyCode.Q },
        { "W", KeyCode.W },
        { "E", KeyCode.E },
        { "R", KeyCode.R },
        { "T", KeyCode.T },
        { "Y", KeyCode.Y },
        { "U", KeyCode.U },
        { "I", KeyCode.I },
        { "O", KeyCode.O },
        { "P", KeyCode.P },
        { "A", KeyCode.A },
        { "S", KeyCode.S },
        { "D", KeyCode.D },
        { "F", KeyCode.F },
        { "G", KeyCode.G },
        { "H", KeyCode.H },
        { "J", KeyCode.J },
        { "K", KeyCode.K },
        { "L", KeyCode.L },
        { "Z", KeyCode.Z },
        { "X", KeyCode.X },
        { "C", KeyCode.C },
        { "V", KeyCode.V },
        { "B", KeyCode.B },
        { "N", KeyCode.N },
        { "M", KeyCode.M },
        { "小键盘1", KeyCode.Keypad1 },
        { "小键盘2", KeyCode.Keypad2 },
        { "小键盘3", KeyCode.Keypad3 },
        { "小键盘4", KeyCode.Keypad4 },
        { "小键盘5", KeyCode.Keypad5 },
        { "小键盘6", KeyCode.Keypad6 },
        { "小键盘7", KeyCode.Keypad7 },
        { "小键盘8", KeyCode.Keypad8 },
        { "小键盘9", KeyCode.Keypad9 },
        { "小键盘0", KeyCode.Keypad0 }
    };

    /// <summary>
    /// Stored one way only; isKeyEqual checks both directions, so Alpha1 and Keypad1, and LeftShift
    /// and RightShift, count as the same key either way round.
    /// </summary>
    public static Dictionary<KeyCode, KeyCode> key_secondary_mapping = new Dictionary<KeyCode, KeyCode>
    {
        { KeyCode.Alpha1, KeyCode.Keypad1 },
        { KeyCode.Alpha2, KeyCode.Keypad2 },
        { KeyCode.Alpha3, KeyCode.Keypad3 },
        { KeyCode.Alpha4, KeyCode.Keypad4 },
        { KeyCode.Alpha5, KeyCode.Keypad5 },
        { KeyCode.Alpha6, KeyCode.Keypad6 },
        { KeyCode.Alpha7, KeyCode.Keypad7 },
        { KeyCode.Alpha8, KeyCode.Keypad8 },
        { KeyCode.Alpha9, KeyCode.Keypad9 },
        { KeyCode.Alpha0, KeyCode.Keypad0 },
        { KeyCode.LeftShift, KeyCode.RightShift },
    };

    /// <summary>
    /// One injected key press; lifecycles is how many ManualSetKeyCodes.frame calls it survives
    /// before removal.
    /// </summary>
    public class ManualSetKeyCode
    {
        public KeyCode code;
        public KeyCode modifier;
        public int lifecycles;

        public ManualSetKeyCode(KeyCode _code, KeyCode _modifier, int _lifecycles = 2)
        {
            code = _code;
            modifier = _modifier;
            lifecycles = _lifecycles;
        }
    }

    public class ManualSetKeyCodes
    {
        public List<ManualSetKeyCode> codes = new List<ManualSetKeyCode>();

        /// <summary>
        /// Appends without checking for duplicates; each added entry ages on its own.
        /// </summary>
        public void add(KeyCode code, KeyCode modifier = KeyCode.None)
        {
            codes.Add(new ManualSetKeyCode(code, modifier));
        }

        /// <summary>
        /// Decrements every entry and keeps those not yet at 0. With the default of 2, a press
        /// added before Update survives the first frame call and is dropped on the second one.
        /// </summary>
        public void frame()
        {
            List<ManualSetKeyCode> nextCodes = new List<ManualSetKeyCode>();

            for (int i = 0; i < codes.Count; i++)
            {
                codes[i].lifecycles--;
                if (codes[i].lifecycles != 0)
                {
                    nextCodes.Add(codes[i]);
                }
            }

            codes = nextCodes;
        }

        /// <summary>
        /// Both the key and the modifier must match through isKeyEqual. KeyCode.None has no
        /// secondary mapping, so a queued shift+Q does not answer a query for Q with no modifier.
        /// </summary>
        public bool getKeyDown(KeyCode code, KeyCode modifier = KeyCode.None)
        {
            for (int i = 0; i < codes.Count; i++)
            {
                if (isKeyEqual(codes[i].code, code) && isKeyEqual(codes[i].modifier, modifier))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static ManualSetKeyCodes manualCodes = new ManualSetKeyCodes();

    /// <summary>
    /// Returns true for identical keys or for a pair listed in key_secondary_mapping in either
    /// order; any other pair is false.
    /// </summary>
    public static bool isKeyEqual(KeyCode key1, KeyCode key2)
    {
        if (key1 == key2)
        {
            return true;
        }

        if (key_secondary_mapping.ContainsKey(key1))
        {
            if (key2 == key_secondary_mapping[key1])
            {
                return true;
            }
        }

        if (key_secondary_mapping.ContainsKey(key2))
        {
            if (key1 == key_secondary_mapping[key2])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Queues a press that manualCodes.getKeyDown reports until it ages out in Update.
    /// </summary>
    public static void setKeyDown(KeyCode code, KeyCode modifier = KeyCode.None)
    {
        manualCodes.add(code, modifier);
    }

    /// <summary>
    /// Re-encodes the UTF-8 bytes as UTF-16 and decodes those bytes, which gives the same text as
    /// decoding the UTF-8 directly.
    /// </summary>
    public static string GetDefaultString(Byte[] utf8String)
    {
        utf8String = Encoding.Convert(
          Encoding.GetEncoding("UTF-8"),
          Encoding.Unicode,
          utf8String);

        return Encoding.Unicode.GetString(utf8String);
    }

    /// <summary>
    /// Expects a zero-terminated byte buffer. It grows the array one byte at a time, recopying from
    /// the start each pass, until the last byte copied is 0, then drops that terminator. Example:
    /// bytes "ab\0" stop at len 3 and decode "ab", while a leading 0 returns "".
    /// </summary>
    private string StringFromNativeUtf8(IntPtr nativeUtf8)
    {
        int len = 0;

        byte[] ByteList = new byte[0];

        do
        {
            len += 1;
            Array.Resize(ref ByteList, len);
            System.Runtime.InteropServices.Marshal.Copy(nativeUtf8, ByteList, 0, len);
        } while (ByteList[len - 1] != 0);


        if (1 == len)
        {
            return "";
        }
        Array.Resize(ref ByteList, len - 1);
        return Encoding.UTF8.GetString(ByteList);
    }


    private void debug_log(string s)
    {
    }

    /// <summary>
    /// Splits at the first underscore only: "Q_shift" gives ["Q", "shift"], "Q_" gives ["Q", ""],
    /// and a string with no underscore gives [key, "None"].
    /// </summary>
    private static List<string> splitKeyAndModifier(string priveniaKey)
    {
        if (priveniaKey.Contains("_"))
        {
            int pos = priveniaKey.IndexOf("_");
            return new List<string> { priveniaKey.Substring(0, pos), priveniaKey.Substring(pos + 1, priveniaKey.Length - 1 - pos) };
        }
        return new List<string> { priveniaKey, "None" };
    }

    /// <summary>
    /// Filled by init in the order the native side reports devices, so a list index is the camera
    /// index passed to ksavatar_set_camera_index.
    /// </summary>
    public static List<string> camera_names = new List<string>();

    /// <summary>
    /// Must run before any tracker call; Update calls it until inited becomes true.
    /// </summary>
    void init()
    {
        string model_path = FilePath.AssetsPath + "model/";
        UILog.Instance.content = model_path;
        ksavatar_init(model_path);

        // The native call writes at most one pointer per slot, so this array's length caps how
        // many devices can be reported.
        IntPtr[] c = new IntPtr[10];
        int cam_count = ksavatar_get_device_name(c);
        camera_names.Clear();
        for (int i = 0; i < cam_count; i++)
        {
            Byte[] ByteList;
            ByteList = Encoding.Unicode.GetBytes(Marshal.PtrToStringUni(c[i]));
            var ret = System.Text.Encoding.UTF8.GetString(ByteList);
            camera_names.Add(ret);
            Debug.Log(ret);

        }

        // The index is pushed to the native side only when there is a choice of camera. An
        // out-of-range saved index is reset to 0 and written back into the settings.
        if (camera_names.Count > 1)
        {
            if (AppMain.SettingData.CameraIndex < 0 || AppMain.SettingData.CameraIndex >= camera_names.Count)
                AppMain.SettingData.CameraIndex = 0;
            ksavatar_set_camera_index(AppMain.SettingData.CameraIndex);
        }

        if (camera_names.Count > 0)
        {
            var cam_names_str = string.Join(",", camera_names);
            // Sends all names joined by commas in one call; a name that contains a comma would
            // split on the receiving side.
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "AppMain",
                MethodName = "SetCamNames",
                parameters = new FunParam[]{
                    new FunParam(){
                        StringValue = cam_names_str
                    }
                }
            });
        }
        UILog.Instance.content += " \ninit success";
        inited = true;


        // keys starts out non-null, so this rebuild from key_mapping runs only if something
        // elsewhere sets keys to null.
        if (keys == null)
        {
            keys = new string[key_mapping.Keys.Count];
            key_mapping.Keys.CopyTo(keys, 0);
        }
    }

    /// <summary>
    /// Makes the first Update run the tracker no matter what frameSkip is.
    /// </summary>
    bool start = true;

    /// <summary>
    /// A rect component counts as present in SetCheckFace only if its magnitude exceeds this value.
    /// </summary>
    float TOLERANCE = 0.0001f;
    /// <summary>
    /// Maps v linearly so that v0 gives 0 and v1 gives 1, clamping at both ends, and works for
    /// falling ranges too. Example: remap(-0.5, 0, -1) = 0.5, while remap(0.3, 0, -1) = 0 because
    /// 0.3 lies on the far side of v0.
    /// </summary>
    float remap(float v, float v0, float v1) {
        if ((v - v0) * (v1 - v0) < 0)
            return 0;
        if ((v - v1) * (v0 - v1) < 0)
            return 1;
        return (v - v0) / (v1 - v0);
    }

    /// <summary>
    /// Takes cur_info by ref so expressions can keep their earlier values when driveExp is off.
    /// </summary>
    void KsAvatarInfo_C_to_KsFaceInfo(KsAvatarInfo_C cur_info_C, ref KsFaceInfo cur_info) {
        cur_info.track_id = cur_info_C.face.track_id;
        // When driveExp is off, expressions is never written here, so the block below reads
        // whatever array the previous call or a script left; on the very first frame it starts
        // as a neutral face (all 0).
        if (driveExp) {
            // Allocates 53 slots while the native side supplies 52; slot 52 is set to 0 after the
            // loop.
            cur_info.expressions = new float[ksface_expressions_options.Length];
            for (int i = 0; i < 52; i++) {
                cur_info.expressions[i] = cur_info_C.face.expressions[i];
                // 眼部表情需要换算
                if (i == 8 || i == 9) {
                    if (autoWink) {
                        cur_info.expressions[i] = eyeWink;
                    } else {
                        // Rescales the eye-closed value so that eyeScale * 0.5 counts as open.
                        // With the default 0.33, the range starts at 0.165, and a raw 0.6 becomes
                        // (0.6 - 0.165) / 0.835 ≈ 0.52.
                        cur_info.expressions[i] = remap(cur_info_C.face.expressions[i], eyeScale * 0.5f, 1);
                    }
                } else if (i == 26) {
                    // Subtracts 0.2 before rescaling, so raw values up to 0.2 become 0 and a raw
                    // 0.5 becomes 0.3.
                    cur_info.expressions[i] = remap(cur_info_C.face.expressions[i] - 0.2f, 0, 1);
                }
            }
            // These overrides run after the loop, so they apply to the stored values. Slot 5 is
            // forced to 0, and the four eye-direction slots 10, 11, 16 and 17 are halved.
            cur_info.expressions[52] = 0;
            cur_info.expressions[5] = 0;
            cur_info.expressions[10] *= 0.5f;
            cur_info.expressions[11] *= 0.5f;
            cur_info.expressions[16] *= 0.5f;
            cur_info.expressions[17] *= 0.5f;
        } else if (cur_info.expressions == null) {
            cur_info.expressions = new float[ksface_expressions_options.Length];
        }

        // The miscs are rebuilt on every conversion, even when driveExp is off, because they come
        // from pose and raw native values.
        cur_info.miscs = new float[ksface_miscs_options.Length];
        int pt = 0;
        // Each signed angle is split into two one-sided channels. Pitch -0.4 gives 0.4 here and 0
        // in the next slot; slots 4 to 7 repeat roll and slots 8 to 9 repeat pitch.
        cur_info.miscs[pt] = remap(cur_info_C.face.pitch, 0, -1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.pitch, 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.yaw, 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.yaw, 0, -1);
        pt++;

        cur_info.miscs[pt] = remap(cur_info_C.face.roll, 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.roll, 0, -1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.roll, 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.roll, 0, -1);
        pt++;

        cur_info.miscs[pt] = remap(cur_info_C.face.pitch, 0, -1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.pitch, 0, 1);
        pt++;

        // Reads the raw native coefficients, not the halved values stored above, in the order 16,
        // 10, 12, 14, 17, 11, 13, 15.
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[16], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[10], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[12], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[14], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[17], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[11], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[13], 0, 1);
        pt++;
        cur_info.miscs[pt] = remap(cur_info_C.face.expressions[15], 0, 1);
        pt++;

        cur_info.extend_exps = new float[ksface_extend_options.Length];
        pt = 0;
        // Slots 0 to 2 take raw yaw, pitch and negated roll; slots 3 to 5 repeat the same three
        // values.
        cur_info.extend_exps[pt] = cur_info_C.face.yaw;
        pt++;
        cur_info.extend_exps[pt] = cur_info_C.face.pitch;
        pt++;
        cur_info.extend_exps[pt] = -cur_info_C.face.roll;
        pt++;

        cur_info.extend_exps[pt] = cur_info_C.face.yaw;
        pt++;
        cur_info.extend_exps[pt] = cur_info_C.face.pitch;
        pt++;
        cur_info.extend_exps[pt] = -cur_info_C.face.roll;
        pt++;

        // From here on the values come from cur_info.expressions, so they see the eye remap,
        // auto-wink and halving, or the frozen values when driveExp is off.
        cur_info.extend_exps[pt] = (cur_info.expressions[27] + cur_info.expressions[28]) * 0.5f;
        pt++;
        // Clamps (e27 + e28 - 1) * 2 to the range 0 to 1. With both at 0.8 it reaches 1 and forces
        // the next two slots to 0; with both at 0.6 it is 0.4, so the slots become (1 - e8) * 0.6
        // and (1 - e9) * 0.6.
        float bottom_close = Math.Min(Math.Max((cur_info.expressions[27] + cur_info.expressions[28] - 1) * 2, 0), 1);
        cur_info.extend_exps[pt] = (1 - cur_info.expressions[8]) * (1 - bottom_close);
        pt++;
        cur_info.extend_exps[pt] = (1 - cur_info.expressions[9]) * (1 - bottom_close);
        pt++;
        cur_info.extend_exps[pt] = 1 - cur_info.expressions[8];
        pt++;
        cur_info.extend_exps[pt] = 1 - cur_info.expressions[9];
        pt++;
        cur_info.extend_exps[pt] = (cur_info.expressions[14] + cur_info.expressions[13]) * 0.5f - (cur_info.expressions[12] + cur_info.expressions[15]) * 0.5f;
        pt++;
        cur_info.extend_exps[pt] = (cur_info.expressions[16] + cur_info.expressions[17]) * 0.5f - (cur_info.expressions[10] + cur_info.expressions[11]) * 0.5f;
        pt++;
        // Yields -1 to 0 when the two inputs stay within 0 to 1.
        cur_info.extend_exps[pt] = (cur_info.expressions[20] + cur_info.expressions[21]) * 0.5f - 1f;
        pt++;

        // Each difference is written twice, filling two pairs of consecutive slots.
        cur_info.extend_exps[pt] = cur_info.expressions[2] - cur_info.expressions[0];
        pt++;
        cur_info.extend_exps[pt] = cur_info.expressions[2] - cur_info.expressions[0];
        pt++;
        cur_info.extend_exps[pt] = cur_info.expressions[2] - cur_info.expressions[1];
        pt++;
        cur_info.extend_exps[pt] = cur_info.expressions[2] - cur_info.expressions[1];
        pt++;
        cur_info.extend_exps[pt] = (cur_info.expressions[43] + cur_info.expressions[44]) * 0.5f - (cur_info.expressions[29] + cur_info.expressions[30]) * 0.5f;
        pt++;
        cur_info.extend_exps[pt] = cur_info.expressions[24];
        pt++;
        cur_info.extend_exps[pt] = 1 - cur_info.expressions[37];
        pt++;
        // Triangle waves derived from Time.time: abs(t % 2 - 1) is 1 at t=0, 0 at t=1 and 1 again
        // at t=2. Dividing t by 3, 5 or 10 stretches the period to 6, 10 or 20 seconds.
        cur_info.extend_exps[pt] = Math.Abs(Time.time % 2f - 1);
        pt++;
        cur_info.extend_exps[pt] = Math.Abs((Time.time / 3f) % 2f - 1);
        pt++;
        cur_info.extend_exps[pt] = Math.Abs((Time.time / 5f) % 2f - 1);
        pt++;
        cur_info.extend_exps[pt] = Math.Abs((Time.time / 10f) % 2f - 1);
        pt++;
        // Sawtooth waves that rise from 0 to 1 over 1, 3, 5 and 10 seconds, then wrap to 0.
        cur_info.extend_exps[pt] = Time.time % 1f;
        pt++;
        cur_info.extend_exps[pt] = (Time.time / 3f) % 1f;
        pt++;
        cur_info.extend_exps[pt] = (Time.time / 5f) % 1f;
        pt++;
        cur_info.extend_exps[pt] = (Time.time / 10f) % 1f;
        pt++;
        // Copies the 52 processed expressions into slots 29 to 80, leaving slot 81 for the value
        // written below.
        for (int i = 0; i < 52; i++) {
            cur_info.extend_exps[pt] = cur_info.expressions[i];
            pt++;
        }
        // 保留表情参数扩展，后续控制
        cur_info.extend_exps[pt] = -100000f;
        pt++;
    }
    /// <summary>
    /// Turns each of the 24 axis-angle triples into a quaternion with w = cos(θ/2) and xyz = axis *
    /// sin(θ/2). Example: (0, 0, π) has θ = π, so w = 0 and z = 1, a half turn about z.
    /// </summary>
    KsBodyInfo KsAvatarInfo_C_to_KsBodyInfo(KsAvatarInfo_C cur_info_C) {
        KsBodyInfo ret = default(KsBodyInfo);
        // 姿态人物
        int bodyCount = 24;
        ret.rot = new Quaternion[bodyCount];
        for (int i = 0; i < bodyCount; i++) {
            // compute magnitude of axis-angle rotation
            double rotX = cur_info_C.body.pose_rotvec[(i * 3) + 0];
            double rotY = cur_info_C.body.pose_rotvec[(i * 3) + 1];
            double rotZ = cur_info_C.body.pose_rotvec[(i * 3) + 2];

            // A zero vector (no rotation) has no axis and is left as it is, which gives identity.
            double magnitude = Math.Sqrt((rotX * rotX) + (rotY * rotY) + (rotZ * rotZ));
            // compute axis and normalize
            if (magnitude > 0)
            {
                rotX = rotX / magnitude;
                rotY = rotY / magnitude;
                rotZ = rotZ / magnitude;
            }
            // construct new quaternion

            double w = Math.Cos(magnitude / 2.0);
            double s_axis = Math.Sin(magnitude / 2.0);
            ret.rot[i].w = (float)(w);
            ret.rot[i].x = (float)(s_axis * rotX);
            ret.rot[i].y = (float)(s_axis * rotY);
            ret.rot[i].z = (float)(s_axis * rotZ);
        }
        return ret;
    }
    /// <summary>
    /// Reads only left_hand, so the result stored in cur_hand_info describes the left hand alone.
    /// </summary>
    KsHandInfo KsAvatarInfo_C_to_KsHandInfo(KsAvatarInfo_C cur_info_C) {
        KsHandInfo ret = default(KsHandInfo);

        int jointRot = 15;
        ret.rot = new Quaternion[jointRot];

        ret.valid = cur_info_C.left_hand.valid;
        int pt = 7;
        // Slots 0 to 3 go in the order x, y, z, w.
        ret.rootrot.x = cur_info_C.left_hand.param3d[0];
        ret.rootrot.y = cur_info_C.left_hand.param3d[1];
        ret.rootrot.z = cur_info_C.left_hand.param3d[2];
        ret.rootrot.w = cur_info_C.left_hand.param3d[3];


        ret.rootpos.x = cur_info_C.left_hand.param3d[4];
        ret.rootpos.y = cur_info_C.left_hand.param3d[5];
        // Depth is fixed at -8 rather than read from the native data.
        ret.rootpos.z = -8f;


        for (int i = 0; i < jointRot; i++) {
            // Joint i reads slots 7 + 4i to 10 + 4i in the order x, y, z, w; joint 14 ends on slot
            // 66, the last one.
            ret.rot[i].x = cur_info_C.left_hand.param3d[i * 4 + pt];
            ret.rot[i].y = cur_info_C.left_hand.param3d[i * 4 + 1 + pt];
            ret.rot[i].z = cur_info_C.left_hand.param3d[i * 4 + 2 + pt];
            ret.rot[i].w = cur_info_C.left_hand.param3d[i * 4 + 3 + pt];
        }
        return ret;
    }
    /// <summary>
    /// Sets the lower bound of the eye remap at half this value; SetEyeLevel changes it.
    /// </summary>
    public static float eyeScale = 0.33f;
    /// <summary>
    /// The tracker runs once every frameSkip + 1 Updates. With 2, frameCount climbs 1, 2, 3 and the
    /// run happens on the third call.
    /// </summary>
    public static int frameSkip = 0;

    /// <summary>
    /// Its length, 53, sizes KsFaceInfo.expressions; the last entry matches the filler slot that
    /// the conversion keeps at 0.
    /// </summary>
    public static string[] ksface_expressions_options = new string[]{
        "A01_左眉毛下压",
        "A02_右眉毛下压",
        "A03_眉毛内侧抬眉",
        "A04_左眉毛外侧抬起",
        "A05_右眉毛外侧抬起",
        "A06_鼓腮帮",
        "A07_左腮帮向上皱",
        "A08_右腮帮向上皱",
        "A09_左眼闭",
        "A10_右眼闭",
        "A11_左眼向下看",
        "A12_右眼向下看",
        "A13_左眼向内侧看",
        "A14_右眼向内侧看",
        "A15_左眼向外侧看",
        "A16_右眼向外侧看",
        "A17_左眼向上看",
        "A18_右眼向上看",
        "A19_左眼眯眼",
        "A20_右眼眯眼",
        "A21_左眼瞪眼",
        "A22_右眼瞪眼",
        "A23_下颚向前伸",
        "A24_下颚向左",
        "A25_张嘴",
        "A26_下颚向右",
        "A27_嘴巴闭合",
        "A28_左嘴角翘起",
        "A29_右嘴角翘起",
        "A30_左嘴角下皱",
        "A31_右嘴角下皱",
        "A32_嘴唇O型",
        "A33_嘴巴向左撇",
        "A34_左下嘴唇下拉",
        "A35_右下嘴唇下拉",
        "A36_嘴巴向左拉",
        "A37_嘴巴向右拉",
        "A38_撅嘴",
        "A39_嘴巴向右撇",
        "A40_抿下嘴唇",
        "A41_抿上嘴唇",
        "A42_下嘴唇卷起",
        "A43_上嘴唇卷起",
        "A44_左嘴唇微笑",
        "A45_右嘴唇微笑",
        "A46_嘴巴水平向左拉",
        "A47_嘴巴水平向右拉",
        "A48_左上嘴唇向上",
        "A49_右上嘴唇向上",
        "A50_皱左鼻子",
        "A51_皱右鼻子",
        "A52_吐舌头",
        "无",
    };

    public static string[] ksface_miscs_options = new string[]{
        "低头程度",
        "抬头程度",
        "侧脸（右）程度",
        "侧脸（左）程度",
        "歪头（右）程度",
        "歪头（左）程度",
        "侧身（右）程度",
        "侧身（左）程度",
        "俯身程度",
        "仰身程度",
        "左眼向上看程度",
        "左眼向下看程度",
        "左眼向右看程度",
        "左眼向左看程度",
        "右眼向上看程度",
        "右眼向下看程度",
        "右眼向左看程度",
        "右眼向右看程度",
    };

    /// <summary>
    /// Its 82 entries must stay in the same order as the writes in KsAvatarInfo_C_to_KsFaceInfo,
    /// which fills every slot.
    /// </summary>
    public static string[] ksface_extend_options = new string[] {
        "Live2d头部旋转角度X(-1~1)",
        "Live2d头部旋转角度Y(-1~1)",
        "Live2d头部旋转角度Z(-1~1)",
        "Live2d身体旋转角度X(-1~1)",
        "Live2d身体旋转角度Y(-1~1)",
        "Live2d身体旋转角度Z(-1~1)",
        "Live2d微笑(0~1)",
        "Live2d左眼睛闭合&微笑时闭合(0~1)",
        "Live2d右眼睛闭合&微笑时闭合(0~1)",
        "Live2d左眼睛闭合(0~1)",
        "Live2d右眼睛闭合(0~1)",
        "Live2d眼珠位置X(-1~1)",
        "Live2d眼珠位置Y(-1~1)",
        "Live2d眼珠大小(-1~0)",
        "Live2d左眉毛Y(-1~1)",
        "Live2d左眉毛角度(-1~1)",
        "Live2d右眉毛Y(-1~1)",
        "Live2d右眉毛角度(-1~1)",
        "Live2d嘴部形状(-1~1)",
        "Live2d张嘴(0~1)",
        "Live2d嘴部大小(0~1)",
        "1秒镜像计时器(0~1)",
        "3秒镜像计时器(0~1)",
        "5秒镜像计时器(0~1)",
        "10秒镜像计时器(0~1)",
        "1秒计时器(0~1)",
        "3秒计时器(0~1)",
        "5秒计时器(0~1)",
        "10秒计时器(0~1)",
        "基本_A01_左眉毛下压(0~1)",
        "基本_A02_右眉毛下压(0~1)",
        "基本_A03_眉毛内侧抬眉(0~1)",
        "基本_A04_左眉毛外侧抬起(0~1)",
        "基本_A05_右眉毛外侧抬起(0~1)",
        "基本_A06_鼓腮帮(0~1)",
        "基本_A07_左腮帮向上皱(0~1)",
        "基本_A08_右腮帮向上皱(0~1)",
        "基本_A09_左眼闭(0~1)",
        "基本_A10_右眼闭(0~1)",
        "基本_A11_左眼向下看(0~1)",
        "基本_A12_右眼向下看(0~1)",
        "基本_A13_左眼向内侧看(0~1)",
        "基本_A14_右眼向内侧看(0~1)",
        "基本_A15_左眼向外侧看(0~1)",
        "基本_A16_右眼向外侧看(0~1)",
        "基本_A17_左眼向上看(0~1)",
        "基本_A18_右眼向上看(0~1)",
        "基本_A19_左眼眯眼(0~1)",
        "基本_A20_右眼眯眼(0~1)",
        "基本_A21_左眼瞪眼(0~1)",
        "基本_A22_右眼瞪眼(0~1)",
        "基本_A23_下颚向前伸(0~1)",
        "基本_A24_下颚向左(0~1)",
        "基本_A25_张嘴(0~1)",
        "基本_A26_下颚向右(0~1)",
        "基本_A27_嘴巴闭合(0~1)",
        "基本_A28_左嘴角翘起(0~1)",
        "基本_A29_右嘴角翘起(0~1)",
        "基本_A30_左嘴角下皱(0~1)",
        "基本_A31_右嘴角下皱(0~1)",
        "基本_A32_嘴唇O型(0~1)",
        "基本_A33_嘴巴向左撇(0~1)",
        "基本_A34_左下嘴唇下拉(0~1)",
        "基本_A35_右下嘴唇下拉(0~1)",
        "基本_A36_嘴巴向左拉(0~1)",
        "基本_A37_嘴巴向右拉(0~1)",
        "基本_A38_撅嘴(0~1)",
        "基本_A39_嘴巴向右撇(0~1)",
        "基本_A40_抿下嘴唇(0~1)",
        "基本_A41_抿上嘴唇(0~1)",
        "基本_A42_下嘴唇卷起(0~1)",
        "基本_A43_上嘴唇卷起(0~1)",
        "基本_A44_左嘴唇微笑(0~1)",
        "基本_A45_右嘴唇微笑(0~1)",
        "基本_A46_嘴巴水平向左拉(0~1)",
        "基本_A47_嘴巴水平向右拉(0~1)",
        "基本_A48_左上嘴唇向上(0~1)",
        "基本_A49_右上嘴唇向上(0~1)",
        "基本_A50_皱左鼻子(0~1)",
        "基本_A51_皱右鼻子(0~1)",
        "基本_A52_吐舌头(0~1)",
        "无",
    };
    public static string[] ksface_face_type_options = new string[]
    {
            "默认人脸",
            "左边人脸",
            "右边人脸"
    };


    /// <summary>
    /// Sent to the native side together with hand through setbody_hand.
    /// </summary>
    public static bool body = false;
    public static bool hand = false;
    /// <summary>
    /// Null until the first tracker run; later it holds the most recent rect.
    /// </summary>
    float[] detected_rect = null;
    void Update()
    {
        if (!inited) {
            init();
        }

        if (start || ++frameCount > frameSkip)
        {
            // Must come before ksavatar_getInfo so the structs describe this frame.
            ksavatar_run_frame(useCrop);

            cur_mode = 0;
            for (int i = 0; i < cur_info.Length; i++)
            {
                KsAvatarInfo_C cur_info_C = new KsAvatarInfo_C();
                ksavatar_getInfo(ref cur_info_C.face, ref cur_info_C.left_hand, ref cur_info_C.right_hand, ref cur_info_C.body);

                // While driveAll is false the face data is left as it was, for example zeroed by
                // SetAllDrive; body and hand are still converted.
                if (driveAll)
                {
                    KsAvatarInfo_C_to_KsFaceInfo(cur_info_C, ref cur_info[i]);
                }

                cur_body_info[i] = KsAvatarInfo_C_to_KsBodyInfo(cur_info_C);

                cur_hand_info[i] = KsAvatarInfo_C_to_KsHandInfo(cur_info_C);

                SetCheckFace(cur_info_C.face);
                // Only set on frames where the tracker ran; skipped frames keep the last rect, so
                // CheckFaceFull repeats the last result.
                detected_rect = cur_info_C.face.rect;
            }
            frameCount = 0;
            start = false;
        }
        // Holds the lock while the buffer may be freed, reallocated and filled, so any thread that
        // also locks face_image never sees a freed pointer.
        lock (face_image)
        {

            face_image.width = ksavatar_get_camera_image_width();
            face_image.height = ksavatar_get_camera_image_height();
            // cameraWidth and cameraHeight start at 1, so the first real frame always raises the
            // resize flag.
            if (cameraWidth != face_image.width || cameraHeight != face_image.height)
            {
                cameraWidth = face_image.width;
                cameraHeight = face_image.height;
                PanelCameraView.isSetCameraSize = true;
            }
            // Three bytes per pixel: 640 × 480 gives 921600, the largest frame SendCameraData will
            // forward.
            int face_image_new_length = face_image.width * face_image.height * 3;
            if (face_image.length != face_image_new_length)
            {
                if (face_image.data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(face_image.data);
                    face_image.data = IntPtr.Zero;
                }
            }
            face_image.length = face_image_new_length;
            if (face_image.data == IntPtr.Zero)
            {
                face_image.data = Marshal.AllocHGlobal(face_image_new_length);
            }
            ksavatar_get_camera_image_bytes(face_image.data, face_image_new_length);
        }

        // Runs every Update, including skipped frames, using the last tracked rect and the current
        // image size.
        bool faceFull = CheckFaceFull(detected_rect, face_image.width, face_image.height);
        SetFaceFullMessage(faceFull);
        // Ages injected key presses once per Update, after this frame's work.
        manualCodes.frame();

        SendCameraData();
        // Runs after the tracker conversion, so script values override tracked values for this
        // frame.
        PlayExpScript();

    }

    void OnDestroy()
    {
        UnityEngine.Debug.Log("OnDestroy1");
        // The native side is closed when this component is destroyed; tracker calls made after
        // that are not valid.
        ksavatar_close();
    }

    public void SetCheckFace(KsAvatarInfo_C.KsFaceInfo faceInfo) {
        bool checkFace;
        // A face counts as present only if all four rect values are nonzero beyond TOLERANCE; an
        // all-zero rect means no face.
        if (faceInfo.rect.Length == 4)
        {
            checkFace = true;
            for (int i = 0; i < faceInfo.rect.Length; i++)
                checkFace = checkFace && (Math.Abs(faceInfo.rect[i]) > TOLERANCE);
        }
        else
            checkFace = false;


        // Sends when the result changes. Until the receiver acknowledges through
        // GetCheckFaceFromMenu, it also resends on ticks 1, 31, 61 and so on. The tick only
        // advances while unacknowledged, because || stops evaluating once the flag is true.
        if ((isSendCheckFaceSuccess || (++sendCheckFaceTicks) % 30 != 1)
            && checkFace == lastCheckFace)
            return;
        lastCheckFace = checkFace;
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "BI",
            className = "BILog",
            MethodName = "SetCheckFace",
            parameters = new FunParam[]{
                    new FunParam(){
                        BoolValue = lastCheckFace.ToString()
                    }
                }
        });
    }

    /// <summary>
    /// Called back by the receiving side; after this, only changes in face presence are sent.
    /// </summary>
    public void GetCheckFaceFromMenu() {
        isSendCheckFaceSuccess = true;
    }

    /// <summary>
    /// Starts at true, so a first result of false is sent at once and a first result of true is
    /// sent through the tick-1 rule.
    /// </summary>
    bool lastFaceFull = true;
    float FaceFull_TOLERANCE = 0.1f;
    private void SetFaceFullMessage(bool faceFull){

        if ((isSendFaceFullSuccess || (++sendFaceFullTicks) % 30 != 1)
            && faceFull == lastFaceFull)
            return;
        lastFaceFull = faceFull;
        CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
        {
            Namespace = "AppMain",
            className = "AppMain",
            MethodName = "SetFaceFullMessage",
            parameters = new FunParam[]{
                    new FunParam(){
                        BoolValue = lastFaceFull.ToString()
                    }
                }
        });
    }

    public void GetFaceFullMessageFromMenu() {
        isSendFaceFullSuccess = true;
    }

    /// <summary>
    /// Measures how far the rect overhangs each image edge, in units of the rect's own width or
    /// height, and sums those overhangs. With w=640 and a 200-wide rect at x=-20, left is -0.1, so
    /// the sum 0.1 fails the check, while x=-10 gives 0.05 and passes. A null or all-zero rect
    /// returns false.
    /// </summary>
    public bool CheckFaceFull(float[] rect, float w, float h) {
        if (rect != null && rect.Length == 4)
            if (rect[0] != 0 || rect[1] != 0 || rect[2] != 0 || rect[3] != 0)
            {
                float tolerance = 0;
                float left = rect[0] / rect[2];
                float top = rect[1] / rect[3];
                float right = (w - rect[0] - rect[2]) / rect[2];
                float bottom = (h - rect[1] - rect[3]) / rect[3];
                if (left < 0)
                    tolerance -= left;
                if (top < 0)
                    tolerance -= top;
                if (right < 0)
                    tolerance -= right;
                if (bottom < 0)
                    tolerance -= bottom;
                return tolerance < FaceFull_TOLERANCE;
            }
        return false;

    }


    float[][] expScriptArray;
    /// <summary>
    /// Parses each line into floats split on single spaces; tokens that fail to parse, including
    /// empty ones from double spaces, become 0, so "1 2 x" gives [1, 2, 0]. index is not reset, so
    /// playback continues from where it was.
    /// </summary>
    public void PlayMcnData(string path) {
        string[] txts = TxtUtility.ReadTxtLine(path);
        expScriptArray = new float[txts.Length][];
        for (int i = 0; i < txts.Length; i++) {
            IEnumerable<float> values = txts[i].Split(' ').Select(f => float.TryParse(f, out float v) ? v : 0);
            expScriptArray[i] = values.ToArray();
        }
        playing = true;
    }

    /// <summary>
    /// Pauses playback without resetting index, so a later PlayMcnData resumes at that position.
    /// </summary>
    public void StopMcnData() {
        playing = false;
    }

    private bool playing = false;
    private int index = 0;
    /// <summary>
    /// Plays one line per Update. Values 0 to 2 are converted from degrees to radians into
    /// extend_exps slots 0 to 2. Value i from 3 on goes to expressions[i - 3], so a 56-value line
    /// fills all 53 slots.
    /// </summary>
    void PlayExpScript() {
        if (playing) {
            if (expScriptArray == null || expScriptArray.Length == 0)
                return;
            if (expScriptArray.Length > index) {
                float[] expScript = expScriptArray[index];
                for (int i = 0; i < expScript.Length; i++) {
                    if (i < 3) {
                        cur_info[0].extend_exps[i] = Mathf.Deg2Rad * expScript[i];
                    } else {
                        cur_info[0].expressions[i - 3] = expScript[i];
                    }
                }
                index++;
            } else
                index = 0;
        }
    }

    /// <summary>
    /// Copies the frame under the same lock Update uses and writes it at offset 0 through
    /// MemoryMapper. A frame larger than 921600 bytes is not sent, so the reader keeps the previous
    /// frame.
    /// </summary>
    public void SendCameraData() {
        lock (face_image)
        {
            if(face_image.data != IntPtr.Zero)
            {
                FaceImage temp = new FaceImage();
                temp.width = face_image.width;
                temp.height = face_image.height;
                temp.bytes = new byte[921600];
                if (face_image.length <= temp.bytes.Length)
                {
                    Marshal.Copy(face_image.data, temp.bytes, 0, face_image.length);
                    MemoryMapper.Write<FaceImage>(temp, 0);
                }
            }
        }
    }

    /// <summary>
    /// Resends the same comma-joined camera list that init sends, for a receiver that asks later.
    /// </summary>
    public void GetCameraData() {
        if (camera_names.Count > 0)
        {
            var cam_names_str = string.Join(",", camera_names);
            CdMsg.ProcessSender.Instance.DoProcessCall(new FunCall
            {
                Namespace = "AppMain",
                className = "AppMain",
                MethodName = "SetCamNames",
                parameters = new FunParam[]{
                    new FunParam(){
                        StringValue = cam_names_str
                    }
                }
            });
        }
    }

    /// <summary>
    /// Passed to every ksavatar_run_frame call.
    /// </summary>
    public static bool useCrop = true;
    /// <summary>
    /// When true, eye slots 8 and 9 take eyeWink instead of the tracked, remapped value.
    /// </summary>
    public static bool autoWink = false;
    public static float eyeWink = 0;
    public void SetUseCrop(bool value) {
        useCrop = value;
    }
    /// <summary>
    /// Turning it off calls StopAllCoroutines, which stops every coroutine started on this
    /// component, not only the wink.
    /// </summary>
    public void SetAutoWink(bool value, float rate, float winkSpeed) {
        autoWink = value;
        if (value) {
            StartCoroutine(GetAutoWinkValue(rate, winkSpeed));
        } else {
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Each cycle waits rate seconds, then ramps eyeWink from 0 up to 1 and back down over a number
    /// of frames set from the current frame time. Example: winkSpeed 0.2 at 0.02 s per frame gives
    /// winkCount 10 steps in each direction. autoWink is checked only between cycles, so clearing
    /// it lets the current cycle finish.
    /// </summary>
    IEnumerator GetAutoWinkValue(float rate, float winkSpeed) {
        while (autoWink) {
            int winkCount = (int)(winkSpeed / Time.deltaTime);
            int count = 0;
            yield return new WaitForSeconds(rate);
            while (count <= winkCount) {
                eyeWink = (float)(count++) / winkCount;
                yield return null;
            }

            while (count >= 0) {
                eyeWink = (float)(count--) / winkCount;
                yield return null;
            }
        }
    }

    public static bool driveAll = true;
    public static bool driveExp = true;
    /// <summary>
    /// Turning it off zeroes cur_info[0]'s three arrays, and they stay zero because Update then
    /// skips the face conversion. This expects a tracker run to have allocated those arrays
    /// already.
    /// </summary>
    public void SetAllDrive(bool value) {
        driveAll = value;
        if (!value) {
            for (int i = 0; i < cur_info[0].expressions.Length; i++) {
                cur_info[0].expressions[i] = 0;
            }
            for (int i = 0; i < cur_info[0].extend_exps.Length; i++) {
                cur_info[0].extend_exps[i] = 0;
            }
            for (int i = 0; i < cur_info[0].miscs.Length; i++) {
                cur_info[0].miscs[i] = 0;
            }
        }
    }

    /// <summary>
    /// Turning it off freezes expressions at their last values, while miscs and extend_exps keep
    /// updating.
    /// </summary>
    public void SetExpDrive(bool value) {
        driveExp = value;
    }

    /// <summary>
    /// index2 runs 0 to 52. With driveExp on, the next tracker conversion overwrites the value.
    /// </summary>
    public void SetFaceExpression(int index1, int index2, float value) {
        cur_info[index1].expressions[index2] = value;
    }

    /// <summary>
    /// Clears slots 0 to 51 and leaves the filler slot 52 as it is.
    /// </summary>
    public void ReSetFaceExpression(int index) {
        for (int i = 0; i < 52; i++) {
            cur_info[index].expressions[i] = 0;
        }
    }

    /// <summary>
    /// Serializes the whole struct, including all three arrays, as JSON for the reader on the other
    /// side of MemoryMapper.
    /// </summary>
    public void GetFaceInfo(int index) {
        MemoryMapper.WriteString(JsonConvert.SerializeObject(cur_info[index]));
    }

    /// <summary>
    /// Start at 1 so the first real frame size always counts as a change in Update.
    /// </summary>
    public static int cameraWidth = 1;
    public static int cameraHeight = 1;

    public void GetCameraStatus() {
        MemoryMapper.WriteString(ksavatar_camera_good().ToString());
    }

    /// <summary>
    /// Pushes both flags every time, since the native call takes body and hand together.
    /// </summary>
    public void SetBodyDetect(bool b) {
        body = b;
        setbody_hand();
    }

    public static void setbody_hand() {
        ksavatar_setbody_hand(body, hand);
    }

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_setbody_hand")]
    static extern void ksavatar_setbody_hand(bool body, bool hand);
    /// <summary>
    /// Changes the native camera only; AppMain.SettingData.CameraIndex is left as it was.
    /// </summary>
    public void SetCamera(int index) {
        ksavatar_set_camera_index(index);
    }

    /// <summary>
    /// Runs an extra tracker frame outside Update's frameSkip schedule. It applies only the
    /// slot-52, slot-5 and halving steps, not the eye and slot-26 remaps or auto-wink. The local
    /// cur_info hides the static field, which is why the last line names AIHandler.cur_info. That
    /// line hands over the same array that was serialized.
    /// </summary>
    public void GetExpPreFrameAndPlay() {
        ksavatar_run_frame(useCrop);
        KsFaceInfo cur_info = default(KsFaceInfo);
        KsAvatarInfo_C cur_info_C = new KsAvatarInfo_C();
        ksavatar_getInfo(ref cur_info_C.face, ref cur_info_C.left_hand, ref cur_info_C.right_hand, ref cur_info_C.body);
        cur_info.expressions = new float[ksface_expressions_options.Length];
        for (int i = 0; i < 52; i++) {
            cur_info.expressions[i] = cur_info_C.face.expressions[i];
        }
        cur_info.expressions[52] = 0;
        cur_info.expressions[5] = 0;
        cur_info.expressions[10] *= 0.5f;
        cur_info.expressions[11] *= 0.5f;
        cur_info.expressions[16] *= 0.5f;
        cur_info.expressions[17] *= 0.5f;
        MemoryMapper.WriteString(JsonConvert.SerializeObject(cur_info));
        AIHandler.cur_info[0].expressions = cur_info.expressions;

    }

    [DllImport("ksu_pubs_unity_dll", EntryPoint = "ksavatar_camera_good")]
    static extern int ksavatar_camera_good();

    /// <summary>
    /// Example: 0.5 moves the open-eye threshold of the eye remap to 0.25.
    /// </summary>
    public void SetEyeLevel(float value) {
        eyeScale = value;
    }

}
