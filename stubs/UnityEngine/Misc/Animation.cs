// Stand-in for the engine's animation classes: AnimationClip, legacy Animation/AnimationState (clips
// by name, play state and times; the frame loop advances the playing states and applies their curves), Animator, Avatar/HumanDescription,
// Playables (graph bookkeeping), and the empty Audio/Video module types the scripts import.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        [JsonProperty("length")] float len;
        public AnimationClip() { }
        /// <summary>Seconds (set from the bundle data or by the code that builds the clip).</summary>
        [JsonIgnore] public float length => len;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        internal readonly List<(string path, Type type, string prop, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();
        [JsonIgnore] public bool empty => curves.Count == 0;
        /// <summary>Binds a curve to a property ("localPosition.x", "m_LocalScale.y", or a float field/property
        /// of a component); the clip's length grows to the last key. A null curve removes the binding.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.prop == propertyName);
            if (curve == null) return;
            curves.Add((relativePath, type, propertyName, curve));
            if (curve.length > 0) len = Mathf.Max(len, curve[curve.length - 1].time);
        }
        public void ClearCurves() { curves.Clear(); len = 0; }

        /// <summary>Writes the curves' values at time t into the objects under root.</summary>
        public void SampleAnimation(GameObject root, float t)
        {
            foreach (var (path, type, prop, curve) in curves)
            {
                var tr = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
                if (tr == null) continue;
                float v = curve.Evaluate(t);
                string p = prop.StartsWith("m_") ? char.ToLowerInvariant(prop[2]) + prop.Substring(3) : prop;
                int dot = p.LastIndexOf('.');
                int axis = dot < 0 ? -1 : "xyzw".IndexOf(p[dot + 1]);
                string baseName = dot < 0 ? p : p.Substring(0, dot);
                if (type == typeof(Transform) && axis >= 0)
                {
                    if (baseName == "localPosition") { var x = tr.localPosition; x[axis] = v; tr.localPosition = x; }
                    else if (baseName == "localScale") { var x = tr.localScale; x[axis] = v; tr.localScale = x; }
                    else if (baseName == "localEulerAngles" || baseName == "localEulerAnglesRaw") { var x = tr.localEulerAngles; x[axis] = v; tr.localEulerAngles = x; }
                    else if (baseName == "localRotation") { var q = tr.localRotation; if (axis == 0) q.x = v; else if (axis == 1) q.y = v; else if (axis == 2) q.z = v; else q.w = v; tr.localRotation = q; }
                    continue;
                }
                var target = type == typeof(GameObject) ? (object)tr.gameObject : tr.GetComponent(type);
                if (target == null) continue;
                var f = target.GetType().GetField(p, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null && f.FieldType == typeof(float)) { f.SetValue(target, v); continue; }
                var pi = target.GetType().GetProperty(p);
                if (pi != null && pi.CanWrite && pi.PropertyType == typeof(float)) pi.SetValue(target, v);
                else if (pi != null && pi.CanWrite && pi.PropertyType == typeof(bool)) pi.SetValue(target, v > 0.5f);
            }
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length => keys.Length;
        public Keyframe this[int i] => keys[i];
        /// <summary>Linear interpolation between keys, clamped at the ends.</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / Mathf.Max(1e-6f, keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; wrapMode = clip != null ? clip.wrapMode : WrapMode.Default; }
        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
    }

    /// <summary>Legacy animation: the clips it holds by name and which is playing.</summary>
    public class Animation : Behaviour, IEnumerable<AnimationState>
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] List<AnimationClip> m_Animations = new List<AnimationClip>();
        [NonSerialized] List<AnimationState> states;

        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get => m_Animation; set => m_Animation = value; }

        List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    foreach (var c in m_Animations.Concat(new[] { m_Animation }))
                        if (c != null && !states.Any(s => s.name == c.name))
                            states.Add(new AnimationState(c, c.name));
                }
                return states;
            }
        }

        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);
        public int GetClipCount() => States.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public bool isPlaying => States.Any(s => s.enabled);
        public bool IsPlaying(string name) => this[name]?.enabled == true;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            var old = this[newName];
            if (old != null) States.Remove(old);
            if (!m_Animations.Contains(clip)) m_Animations.Add(clip);
            States.Add(new AnimationState(clip, newName));
        }
        public void RemoveClip(string clipName) { var s = this[clipName]; if (s != null) States.Remove(s); }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(States.FirstOrDefault(s => s.clip == clip)?.name ?? clip.name, mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        /// <summary>Rewinds and plays the named state, stopping the others; false when there is no such clip.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            var st = this[animation];
            if (st == null) return false;
            foreach (var s in States) { s.enabled = false; s.weight = 0; }
            st.enabled = true;
            st.weight = 1f;
            st.time = 0f;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);
        public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        /// <summary>Applies the enabled states' clips at their current times to this object's hierarchy.</summary>
        public void Sample()
        {
            foreach (var s in States)
                if (s.enabled && s.clip != null)
                    s.clip.SampleAnimation(gameObject, s.time);
        }
        /// <summary>The engine's animation step (after Update): advances the playing states by dt and applies them.
        /// Loop wraps, ClampForever holds the last frame, other modes apply the last frame and stop.</summary>
        internal void Tick(float dt)
        {
            foreach (var s in States.Where(s => s.enabled && s.clip != null))
            {
                s.time += dt * s.speed;
                var mode = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (s.time < s.length || mode == WrapMode.ClampForever) continue;
                if (mode == WrapMode.Loop) { s.time = s.length > 0 ? s.time % s.length : 0; continue; }
                s.clip.SampleAnimation(gameObject, s.length);
                s.enabled = false;
                s.time = 0;
            }
            Sample();
        }
        public IEnumerator<AnimationState> GetEnumerator() => States.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool isHuman => avatar != null && avatar.isHuman;
        /// <summary>The clip a playable graph output feeds this animator (set by AnimationPlayableOutput).</summary>
        internal AnimationClip playingClip;
    }

    public struct HumanLimit
    {
        public Vector3 min, max, center;
        public float axisLength;
        public bool useDefaultValues;
    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
        public HumanLimit limit;
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
    }

    public class Avatar : Object
    {
        [JsonProperty("humanDescription")] HumanDescription desc;
        public Avatar() { }
        internal Avatar(HumanDescription d) { desc = d; }
        [JsonIgnore] public HumanDescription humanDescription => new HumanDescription { human = (HumanBone[])(desc.human ?? new HumanBone[0]).Clone(), skeleton = (SkeletonBone[])(desc.skeleton ?? new SkeletonBone[0]).Clone() };
        [JsonIgnore] public bool isHuman => desc.human != null && desc.human.Length > 0;
        [JsonIgnore] public bool isValid => true;
    }

    public static class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) => new Avatar(humanDescription) { name = go != null ? go.name : "" };
        public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName) => new Avatar() { name = go != null ? go.name : "" };
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public interface IPlayable { PlayableGraph GetGraph(); }

    /// <summary>A graph of playables and outputs; Play/Stop/Destroy change its state (nothing is evaluated).</summary>
    public struct PlayableGraph
    {
        internal class Data { public bool valid = true, playing; public List<object> outputs = new List<object>(); public string name; }
        internal Data d;

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph { d = new Data { name = name } };
        public bool IsValid() => d != null && d.valid;
        public bool IsPlaying() => IsValid() && d.playing;
        void Check() { if (!IsValid()) throw new InvalidOperationException("This PlayableGraph is invalid (not created or destroyed)."); }
        public void Play() { Check(); d.playing = true; }
        public void Stop() { Check(); d.playing = false; }
        public void Destroy() { Check(); d.valid = false; d.playing = false; d.outputs.Clear(); }
        public int GetOutputCount() { Check(); return d.outputs.Count; }
        public void SetTimeUpdateMode(DirectorUpdateMode mode) { Check(); }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable : IPlayable
    {
        PlayableGraph graph;
        public AnimationClip clip { get; private set; }
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            if (!graph.IsValid()) throw new InvalidOperationException("This PlayableGraph is invalid.");
            return new AnimationClipPlayable { graph = graph, clip = clip };
        }
        public AnimationClip GetAnimationClip() => clip;
        public PlayableGraph GetGraph() => graph;
    }

    public struct AnimationPlayableOutput
    {
        internal class Data { public string name; public Animator target; public object source; }
        Data d;
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            if (!graph.IsValid()) throw new InvalidOperationException("This PlayableGraph is invalid.");
            var o = new AnimationPlayableOutput { d = new Data { name = name, target = target } };
            graph.d.outputs.Add(o.d);
            return o;
        }
        public Animator GetTarget() => d?.target;
        public void SetTarget(Animator a) => d.target = a;
        /// <summary>Feeds the playable into the output; a clip playable makes it the target animator's clip.</summary>
        public void SetSourcePlayable<U>(U playable) where U : struct, IPlayable
        {
            d.source = playable;
            if (d.target != null && playable is AnimationClipPlayable cp)
                d.target.playingClip = cp.clip;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>An audio mixer asset (the scripts only import the namespace).</summary>
    public class AudioMixer : Object { }
}

namespace UnityEngine.Video
{
    /// <summary>The video player component (the scripts only import the namespace).</summary>
    public class VideoPlayer : Behaviour { }
}
