/*
 * Loads 3D animation clips and their icon textures from one asset bundle per name in actionNames,
 * and plays actions in two ways. A 3D clip plays on an Animator through a PlayableGraph. A 2D clip
 * from the clips list plays through a legacy Animation component, with a live2Ddrive reset before
 * each play. init must run before any play call, and Release destroys the graph. A later init
 * recreates the graph but does not reload the clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using static AppManager;
using LitJson;
using UnityEngine.Audio;
using Newtonsoft.Json;

namespace AppMain
{
    public class ActionManager
    {
        /// <summary>
        /// Each name is also the file name of a bundle under defaultRes/action3D, and init loads
        /// the bundles in this order.
        /// </summary>
        public static string[] actionNames = new string[] { "Breath", "Angry", "Crying", "Disappointed", "Idle", "Laughing", "Standing Greeting", "Thinking", "Threatening", "Waving", "Yawn" };
        /// <summary>
        /// Filled by init in bundle load order, and playAction(Animator, index) indexes clips3d
        /// directly; icon textures go to their own list as they are met.
        /// </summary>
        public static List<AnimationClip> clips3d = new List<AnimationClip>();
        public static List<Texture2D> clips3dIcon = new List<Texture2D>();
        /// <summary>
        /// Maps a clip or icon name to its display label; any icon with no entry gets a placeholder
        /// label in init.
        /// </summary>
        public static Dictionary<string, string> clipTransName = new Dictionary<string, string>();

        /// <summary>
        /// 2D动作列表
        /// </summary>
        public static List<AnimationClip> clips = new List<AnimationClip>();

        // 3D-虚拟展播
        private static PlayableGraph m_graph;
        public static bool is3d = false;

        /// <summary>
        /// 获取长度
        /// </summary>
        public static void GetLive2DActionCount()
        {
            // The count goes out as JSON text through the shared memory map; for example, 4 clips
            // give the string "4".
            var jsonStr = JsonConvert.SerializeObject(clips.Count);
            MemoryMapper.WriteString(jsonStr);
        }
        public static void init()
        {
            //加载3D动作文件
            if (clips3d.Count == 0)
            {
                // Loading, and building the label table, run only while clips3d is empty, so
                // repeat calls to init reuse the clips already loaded.
                foreach (var item in actionNames)
                {
                    string path = FilePath.AssetsPath + "defaultRes/action3D/" + item + ".bundle";
                    var bundle = AssetBundle.LoadFromFile(path);
                    var objs = bundle.LoadAllAssets();

                    foreach (var asset in objs)
                    {
                        // The as-cast gives null for other asset types, and Unity's object-to-bool
                        // conversion treats null as false, so each asset lands in at most one
                        // list.
                        if (asset as AnimationClip)
                        {
                            clips3d.Add(asset as AnimationClip);
                        }
                        if (asset as Texture2D)
                        {
                            clips3dIcon.Add(asset as Texture2D);
                        }
                    }
                }
                // Clear comes first because Add throws on a key already present, which would
                // happen if init rebuilt the table while clips3d was still empty.
                clipTransName.Clear();
                clipTransName.Add("Idle", "慵懒");
                clipTransName.Add("Crying", "哭泣");
                clipTransName.Add("Waving", "挥手");
                clipTransName.Add("Standing Greeting", "打招呼");
                clipTransName.Add("Laughing", " 大笑");
                clipTransName.Add("Disappointed", "失落");
                clipTransName.Add("Angry", "生气");
                clipTransName.Add("Yawn", " 打哈欠");
                clipTransName.Add("Thinking", "思考");
                clipTransName.Add("Threatening", "威胁");
                clipTransName.Add("Praying", "祈祷");
                clipTransName.Add("Breath", "无");
                clipTransName.Add("Dance", "跳舞");

                foreach (var item in clips3dIcon)
                {
                    // Icon names missing from the table get the placeholder label, and ContainsKey
                    // keeps two icons with the same name from throwing on Add.
                    if (!clipTransName.ContainsKey(item.name))
                    {
                        clipTransName.Add(item.name, "未定义");
                    }
                }
            }
            // Made again after Release, while the clips stay loaded.
            if (!m_graph.IsValid())
            {
                m_graph = PlayableGraph.Create();
            }
        }

        /// <summary>
        /// 播放动作（虚拟展播）
        /// </summary> 
        public static void playAction(Animator anim, int index)
        {
            // Each call starts a new graph, so the last action's output and clip go with the old one.
            m_graph.Destroy();
            // A single output drives the given Animator from a single clip playable, so only one
            // 3D action plays at a time.
            m_graph = PlayableGraph.Create();
            AnimationPlayableOutput playableOutput = AnimationPlayableOutput.Create(m_graph, "AnimationOutput", anim);
            AnimationClipPlayable clipPlayable = AnimationClipPlayable.Create(m_graph, clips3d[index]);
            playableOutput.SetSourcePlayable(clipPlayable);
            m_graph.Play();
        }

        /// <summary>
        /// 播放动作（直播伴侣）
        /// </summary>
        /// <param name="animation"></param>
        /// <param name="drive"></param>
        /// <param name="index"></param>
        public static void playAction(Animation animation, live2Ddrive drive, int index)
        {
            if (animation != null && drive != null)
            {
                // Index -1 means stop: the animation halts and the drive's parameters are reset,
                // and nothing new starts.
                if (index == -1)
                {
                    animation.Stop();
                    if (drive)
                    {
                        drive.resetParam();
                    }
                    return;
                }
                // An empty list or an index at or past the end of clips is ignored, and the
                // current animation keeps running.
                if (clips.Count > 0 && index < clips.Count)
                {
                    animation.Stop();
                    if (drive)
                    {
                        drive.resetParam();
                    }
                    AnimationClip clip = clips[index];
                    // The clip's own wrap mode is copied so that looping follows the clip, and
                    // AddClip registers the clip under its name before it becomes the default clip
                    // and plays.
                    animation.wrapMode = clip.wrapMode;
                    animation.AddClip(clip, clip.name);
                    animation.clip = clip;
                    animation.Play();
                }
            }
        }

        /// <summary>
        /// 释放数据（虚拟展播）
        /// </summary>
        public static void Release()
        {
            // Runs again at a quit after AppQuit's call, when the graph is already gone.
            if (m_graph.IsValid())
            {
                m_graph.Destroy();
            }
        }
    }
}
