/*
 * Drives an avatar's skeleton, blend shapes, face material and arm bones each frame from
 * face-tracking values held in AIHandler. Start builds a base pose and six key poses, either from
 * inspector angles on named bones or by sampling named clips of an attached Animation. It also
 * samples each configured custom clip into per-frame bone and blend shape tables wrapped in
 * AnimController objects. LateUpdate mixes the key poses by AIHandler misc coefficients, layers
 * playing custom animations on top, writes the bones and runs the spring helpers, then (on Windows
 * platforms) maps expression coefficients to blend shape weights and pupil offsets. Rotations are
 * blended in quaternion log space, and bone arrays line up by position in GetComponentsInChildren
 * lists, so hierarchy order must stay fixed between Start and LateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using VRM;
using System;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class VirtualArchorHandler : MonoBehaviour
{
    #region 类型定义
    /// <summary>
    /// One entry per blend shape found on the avatar, describing how one AIHandler expression
    /// coefficient drives it. The weight is (expression[idx_bs_use] + bias) * gain clamped to
    /// [min_v, max_v], and it is written to the renderer as 100 times that value.
    /// </summary>
    [System.Serializable]
    public class BsQudongElement
    {
        /// <summary>
        /// Position in the list returned by GetComponentsInChildren&lt;Transform&gt;() on the
        /// handler's GameObject, not in a renderer list. LateUpdate indexes that same list with it,
        /// so adding or reordering children changes which object an entry points to.
        /// </summary>
        public int idx_mesh;
        public int idx_bs_in_mesh;
        public string mesh_name;
        public string bs_name;
        /// <summary>
        /// Index into ai_info.expressions. io_initRuntimeInfo starts it at 52 and lowers it only
        /// when the shape name parses to a smaller code. LateUpdate writes weight 0 for any value
        /// outside the expressions array.
        /// </summary>
        public int idx_bs_use;
        public float bias;
        public float gain;
        public float min_v;
        public float max_v;
    };
    /// <summary>
    /// Settings for one custom clip triggered at runtime. The integer flags are compared against 1,
    /// so any other value counts as off.
    /// </summary>
    [System.Serializable]
    public class AnimElement
    {
        /// <summary>
        /// Display name only. Start finds the clip by list position through get_manual_anim_name.
        /// </summary>
        public string name_ani;
        public int frame_idx_start;
        /// <summary>
        /// Number of samples Start takes from the clip, spread evenly over its full length. It is
        /// also the divisor that turns the loop frame indices into seconds in getPlayRatio.
        /// </summary>
        public int n_frames;

        public int hotkey_index;
        public string hotkeyDisplayLabel;
        public string hotkeyPriveniaLive;
        public int modifier_index;
        public string modifierDisplayLabel;
        public string modifierPriveniaLive;

        /// <summary>
        /// When either occupy flag is 1, getOccupyRatio ramps the animation in and out.
        /// is_occupy_pose alone selects the overriding blend in LateUpdate.
        /// </summary>
        public int is_occupy_pose;
        public int is_occupy_blendshape;

        /// <summary>
        /// With is_loop 1, playback repeats the section between frame_idx_start_loop and
        /// frame_idx_end_loop until a second signal arrives.
        /// </summary>
        public int is_loop;
        public int frame_idx_start_loop;
        public int frame_idx_end_loop;
        public bool loop_stop_signal;
    };

    /// <summary>
    /// Maps one AIHandler misc coefficient to the weight of one key pose as clamp((misc + bias) *
    /// gain, min_v, max_v). The list position matches the key pose index in the handler's
    /// transforms list.
    /// </summary>
    [System.Serializable]
    public class KeyPoseAnimElement
    {
        /// <summary>
        /// Numbered consecutively from 1 by addAnimKeyposeEle.
        /// </summary>
        public int frame_idx_start;
        public int aiCoeff_misc_id;
        public float bias;
        public float gain;
        public float min_v;
        public float max_v;
    };
    [System.Serializable]
    public class AnimElements
    {
        public KeyPoseAnimElement baseInfo;
        public List<KeyPoseAnimElement> keypose_animInfo;
        public List<AnimElement> animInfo;
        /// <summary>
        /// Six key pose entries are created because Start builds exactly six key poses and
        /// LateUpdate reads keypose_animInfo[k] for every key pose k. Entry k uses misc coefficient
        /// k with gain 2, clamped to [0, 1]. A coefficient of 0.3 therefore gives weight 0.6, and
        /// anything from 0.5 up gives full weight.
        /// </summary>
        public AnimElements()
        {
            baseInfo = new KeyPoseAnimElement();
            baseInfo.frame_idx_start = 0;
            keypose_animInfo = new List<KeyPoseAnimElement>();
            addAnimKeyposeEle(0, 0, 2, 0, 1);
            addAnimKeyposeEle(1, 0, 2, 0, 1);
            addAnimKeyposeEle(2, 0, 2, 0, 1);
            addAnimKeyposeEle(3, 0, 2, 0, 1);
            addAnimKeyposeEle(4, 0, 2, 0, 1);
            addAnimKeyposeEle(5, 0, 2, 0, 1);
            animInfo = new List<AnimElement>();
        }
        /// <summary>
        /// Out-of-range indices are ignored. Later elements shift down one place, and Start pairs
        /// each position with the clip named for that position.
        /// </summary>
        public void removeAnimEle(int idx)
        {
            if ((idx >= 0) && idx < animInfo.Count)
            {
                animInfo.Remove(animInfo[idx]);
            }
        }
        /// <summary>
        /// Appends a 90-frame custom animation that starts right after the frames of the last one.
        /// The first starts at frame 21, so a second would start at 21 + 90 = 111. The hotkey index
        /// equals the new element's position, so the n-th element takes the n-th entry of
        /// AIHandler.keys and keys_kwailive, and those arrays need that many entries. The loop
        /// section defaults to the whole clip.
        /// </summary>
        public void addAnimEle()
        {
            var ase = new AnimElement();
            ase.name_ani = "动画" + (animInfo.Count + 1);
            if (animInfo.Count > 0)
            {
                ase.frame_idx_start = animInfo[animInfo.Count - 1].frame_idx_start + animInfo[animInfo.Count - 1].n_frames;
            }
            else
            {
                ase.frame_idx_start = 21;
            }
            ase.n_frames = 90;

            ase.hotkey_index = animInfo.Count;
            ase.hotkeyDisplayLabel = AIHandler.keys[ase.hotkey_index];
            ase.hotkeyPriveniaLive = AIHandler.keys_kwailive[ase.hotkey_index];
            ase.modifier_index = 0;
            ase.modifierDisplayLabel = AIHandler.modifiers[ase.modifier_index];
            ase.modifierPriveniaLive = AIHandler.modifiers_kwailive[ase.modifier_index];
            ase.is_occupy_pose = 0;
            ase.is_loop = 0;
            ase.frame_idx_start_loop = 0;
            ase.frame_idx_end_loop = ase.n_frames;
            animInfo.Add(ase);
        }

        public void removeKeyPoseAnimEle(int idx)
        {
            if ((idx >= 0) && idx < keypose_animInfo.Count)
            {
                keypose_animInfo.Remove(keypose_animInfo[idx]);
            }
        }
        /// <summary>
        /// frame_idx_start follows the last entry by one, or is 1 for the first entry. The defaults
        /// here (gain 1, max 5) differ from the values the constructor passes.
        /// </summary>
        public void addAnimKeyposeEle(int ai_misc_idx = 0, float bias = 0, float gain = 1, float min_v = 0, float max_v = 5)
        {
            var ase = new KeyPoseAnimElement();
            ase.aiCoeff_misc_id = ai_misc_idx;
            if (keypose_animInfo.Count > 0)
            {
                ase.frame_idx_start = keypose_animInfo[keypose_animInfo.Count - 1].frame_idx_start + 1;
            }
            else
            {
                ase.frame_idx_start = 1;
            }
            ase.gain = gain;
            ase.bias = bias;
            ase.max_v = max_v;
            ase.min_v = min_v;
            keypose_animInfo.Add(ase);
        }

        /// <summary>
        /// These three names are the clip names Start looks up on the Animation component. Index i
        /// maps to a 1-based suffix, so key pose 0 is "姿态1" and custom animation 0 is "自定义动画1".
        /// </summary>
        public static string get_manual_base_anim_name(int i)
        {
            return "姿态" + (i + 1);
        }
        public static string get_manual_anim_name(int i)
        {
            return "自定义动画" + (i + 1);
        }
        public static string get_base_anim_name()
        {
            return "基础姿势";
        }
    };
    /// <summary>
    /// ai_face_type selects which AIHandler.cur_info entry LateUpdate reads.
    /// </summary>
    [System.Serializable]
    public class RuntimeConfig
    {
        public List<BsQudongElement> bsInfo;
        public AnimElements animInfo;

        public int ai_face_type;
    };
    /// <summary>
    /// Local rotation, position and scale of one bone, in a form that can be blended linearly. rot
    /// holds a plain quaternion until logQ turns it into its log: the vector part becomes axis
    /// times half angle and w becomes 0. Start stores every pose table after calling logQ. In sub
    /// and add, scale is handled as a ratio rather than a difference.
    /// </summary>
    public class BoneTransform
    {
        public Quaternion rot;
        public Vector3 trans;
        public float lentrans;
        public Vector3 scale;
        public BoneTransform()
        {
        }
        public BoneTransform(Quaternion r, Vector3 t, Vector3 s)
        {
            rot = new Quaternion(r.x, r.y, r.z, r.w);
            lentrans = t.magnitude;
            trans = t;
            scale = new Vector3(s.x, s.y, s.z);
        }
        public BoneTransform(BoneTransform s)
        {
            rot = new Quaternion(s.rot.x, s.rot.y, s.rot.z, s.rot.w);
            lentrans = s.lentrans;
            trans = new Vector3(s.trans.x, s.trans.y, s.trans.z);
            scale = new Vector3(s.scale.x, s.scale.y, s.scale.z);
        }
        /// <summary>
        /// r_ref is a rotation already in log form and is used to pick between q and -q. Both signs
        /// describe the same rotation, but their logs differ, and blending needs the one nearest
        /// the reference.
        /// </summary>
        public BoneTransform(Quaternion r, Vector3 t, Vector3 s, Quaternion r_ref)
        {
            rot = qua_chooseSimilar(new Quaternion(r.x, r.y, r.z, r.w), r_ref);
            lentrans = t.magnitude;
            trans = t;
            scale = new Vector3(s.x, s.y, s.z);
        }

        public void logQ()
        {
            rot = qua_log(rot);
        }
        public void expQ()
        {
            rot = qua_exp(rot);
        }
        /// <summary>
        /// Produces the difference used as a blend offset. The components of rot, trans and
        /// lentrans are subtracted, while scale becomes a/b - 1, the relative change. For example,
        /// scales 2 and 1 give 1.
        /// </summary>
        public static BoneTransform sub(BoneTransform a, BoneTransform b)
        {
            var c = new BoneTransform(a);
            c.rot.x = a.rot.x - b.rot.x;
            c.rot.y = a.rot.y - b.rot.y;
            c.rot.z = a.rot.z - b.rot.z;
            c.rot.w = a.rot.w - b.rot.w;
            c.trans = a.trans - b.trans;
            c.lentrans = a.lentrans - b.lentrans;
            c.scale.x = a.scale.x / b.scale.x - 1;
            c.scale.y = a.scale.y / b.scale.y - 1;
            c.scale.z = a.scale.z / b.scale.z - 1;
            return c;
        }
        /// <summary>
        /// Scales every component, including the relative scale produced by sub.
        /// </summary>
        public static BoneTransform mul(BoneTransform a, float v)
        {
            var c = new BoneTransform(a);
            c.rot.x = a.rot.x * v;
            c.rot.y = a.rot.y * v;
            c.rot.z = a.rot.z * v;
            c.rot.w = a.rot.w * v;
            c.trans = c.trans * v;
            c.lentrans = a.lentrans * v;
            c.scale = a.scale * v;
            return c;
        }
        /// <summary>
        /// Reverses sub for scale: (a + 1) * b applies a relative change a to a base scale b.
        /// Tracing add(mul(sub(t1, t0), 0.5), t0) with scales 2 and 1: sub gives 1, mul gives 0.5,
        /// and add gives (0.5 + 1) * 1 = 1.5.
        /// </summary>
        public static BoneTransform add(BoneTransform a, BoneTransform b)
        {
            var c = new BoneTransform(a);
            c.rot.x = a.rot.x + b.rot.x;
            c.rot.y = a.rot.y + b.rot.y;
            c.rot.z = a.rot.z + b.rot.z;
            c.rot.w = a.rot.w + b.rot.w;
            c.trans = a.trans + b.trans;
            c.lentrans = a.lentrans + b.lentrans;
            c.scale.x = (a.scale.x + 1) * b.scale.x;
            c.scale.y = (a.scale.y + 1) * b.scale.y;
            c.scale.z = (a.scale.z + 1) * b.scale.z;
            return c;
        }
        /// <summary>
        /// Normalizes, takes theta = acos(w) (half the rotation angle), scales the vector part by
        /// theta / sin(theta) and sets w to 0. Below 1e-3 that ratio is near 1, so the vector part
        /// is copied as is, which avoids dividing by a sine near zero.
        /// </summary>
        Quaternion qua_log(Quaternion q)
        {
            q.Normalize();
            var res = new Quaternion();
            res.w = 0.0f;
            double theta = Math.Acos(q.w);
            if (theta < 1e-3f)
            {
                res.x = q.x;
                res.y = q.y;
                res.z = q.z;
            }
            else
            {
                res.x = (float)(q.x / Math.Sin((theta)) * theta);
                res.y = (float)(q.y / Math.Sin((theta)) * theta);
                res.z = (float)(q.z / Math.Sin((theta)) * theta);
            }
            return res;
        }
        /// <summary>
        /// Reverses qua_log. theta is the vector length, w becomes cos(theta), and the vector part
        /// is scaled by sin(theta) / theta, with the same small-angle shortcut. Normalizing at the
        /// end lets blended, non-unit inputs still yield a unit rotation.
        /// </summary>
        Quaternion qua_exp(Quaternion q)
        {
            var res = new Quaternion();
            res.w = 0.0f;
            float theta = (float)Math.Pow(q.x * q.x + q.y * q.y + q.z * q.z, 0.5f);
            res.w = (float)Math.Cos(theta);
            if (Math.Abs(theta) < 1e-3)
            {
                res.x = q.x;
                res.y = q.y;
                res.z = q.z;
            }
            else
            {
                res.x = (float)(q.x * Math.Sin(theta) / theta);
                res.y = (float)(q.y * Math.Sin(theta) / theta);
                res.z = (float)(q.z * Math.Sin(theta) / theta);
            }
            res.Normalize();
            return res;
        }
        /// <summary>
        /// Compares the logs of q and -q with tar by squared x, y, z distance and returns whichever
        /// sign is nearer; ties keep q. Example: q with w = -0.9 has a log of length about 2.69,
        /// while -q has about 0.45, so against a near-identity reference -q is returned.
        /// </summary>
        Quaternion qua_chooseSimilar(Quaternion q, Quaternion tar)
        {
            var a = qua_log(q);
            var b = qua_log(new Quaternion(-q.x, -q.y, -q.z, -q.w));

            var c = tar;

            double diff_a = Math.Pow(a.x - c.x, 2) + Math.Pow(a.y - c.y, 2) + Math.Pow(a.z - c.z, 2);
            double diff_b = Math.Pow(b.x - c.x, 2) + Math.Pow(b.y - c.y, 2) + Math.Pow(b.z - c.z, 2);

            if (diff_b < diff_a)
            {
                return new Quaternion(-q.x, -q.y, -q.z, -q.w);
            }
            return new Quaternion(q.x, q.y, q.z, q.w);
        }
    }
    /// <summary>
    /// Playback state and pre-sampled frames for one custom clip. Everything is driven by the clock
    /// value the caller passes in rather than by the clip itself.
    /// </summary>
    public class AnimController
    {
        /// <summary>
        /// Clip length in seconds.
        /// </summary>
        public double length;
        public int n_frames;
        public AnimElement config;
        /// <summary>
        /// time is the start of the current play and time2 the moment of the stop signal. Both
        /// start far in the past, so getPlayRatio returns 1 and nothing plays until signal is
        /// called.
        /// </summary>
        public double time = -1000000;
        public double time2 = -100000;
        /// <summary>
        /// Returns how far through the clip playback is, as a fraction of length, for clock value
        /// _time; results at or beyond 0 and 1 mean not playing. st and ed convert the loop frame
        /// indices to seconds. With no pending stop (time2 not after time), a looping clip runs
        /// straight to st and then wraps back by whole loop sections. Example: length 3, 90 frames
        /// and loop 30 to 60 give st 1 and ed 2; 2.5 s after start n = 1, so the ratio is (2.5 - 1)
        /// / 3 = 0.5.
        /// </summary>
        public double getPlayRatio(float _time)
        {
            double st = ((float)config.frame_idx_start_loop / n_frames) * length;
            double ed = ((float)config.frame_idx_end_loop / n_frames) * length;
            if (config.is_loop == 1)
            {
                // A stop was signalled after the start. If it came before the loop section was
                // reached, the clip just plays out. Otherwise n counts the whole loops completed
                // by the stop, and playback finishes that many sections later. Example with st 1,
                // ed 2 and length 3: a stop 2.5 s in gives n = 1, so the clip ends 4 s after
                // start.
                if (time < time2)
                {
                    if (time2 < time + st)
                    {
                        if (_time > time + length)
                        {
                            return 1;
                        }
                        else
                        {
                            return (_time - time) / length;
                        }
                    }
                    else
                    {
                        double n = Math.Floor((time2 - time - st) / (ed - st));
                        if (_time > time + length + n * (ed - st))
                        {
                            return 1;
                        }
                        else
                        {
                            return (_time - time - n * (ed - st)) / length;
                        }
                    }
                }
                else
                {
                    if (_time < time + st)
                    {
                        return (_time - time) / length;
                    }
                    else
                    {
                        double n = Math.Floor((_time - time - st) / (ed - st));
                        return (_time - time - n * (ed - st)) / length;
                    }
                }
            }
            else
            {
                if (_time > time + length)
                {
                    return 1;
                }
                else
                {
                    return (_time - time) / length;
                }
            }
        }
        /// <summary>
        /// The ratio must be strictly between 0 and 1, so the exact start instant and any time past
        /// the end count as stopped.
        /// </summary>
        public bool isPlaying(float _time)
        {
            double r = getPlayRatio(_time);
            return (r > 0 && r < 1);
        }
        /// <summary>
        /// For looping clips, a signal while stopped restarts playback at _time, and the first
        /// signal during playback records the stop time. Further signals before the clip ends are
        /// ignored, because time2 is then after time. Non-looping clips restart only once the
        /// previous play has finished.
        /// </summary>
        public void signal(float _time)
        {
            if (config.is_loop == 1)
            {
                if (!isPlaying(_time))
                {
                    time = _time;
                }
                else
                {
                    if (time2 < time)
                    {
                        time2 = _time;
                    }
                }
            }
            else
            {
                if (!isPlaying(_time))
                {
                    time = _time;
                }
            }
        }
        /// <summary>
        /// One entry per sampled frame, each indexed like the Transform list used while sampling,
        /// with rotations in log form.
        /// </summary>
        public List<BoneTransform[]> transforms = new List<BoneTransform[]>();
        public List<float[]> bsCoeffs = new List<float[]>();
        /// <summary>
        /// Interpolates between the two sampled frames around the play position, or returns null
        /// when not playing. Example: 90 frames at ratio 0.5 give idx 44.5, so frames 44 and 45 are
        /// mixed half and half. The last frame is paired with itself.
        /// </summary>
        public BoneTransform[] getTransform(float _time)
        {
            double r = getPlayRatio(_time);
            if (r <= 0 || r >= 1)
            {
                return null;
            }
            double idx = (n_frames - 1) * r;
            double i0 = Math.Floor(idx);
            double i1 = (i0 + 1 >= n_frames) ? i0 : i0 + 1;
            double lc = idx - i0;
            var t0 = transforms[(int)i0];
            var t1 = transforms[(int)i1];
            BoneTransform[] t = new BoneTransform[t0.Length];
            for (int i = 0; i < t.Length; ++i)
            {
                t[i] = BoneTransform.add(BoneTransform.mul(BoneTransform.sub(t1[i], t0[i]), (float)lc), t0[i]);
            }
            return t;
        }
        /// <summary>
        /// Uses the same frame lookup as getTransform and mixes the blend shape coefficients
        /// linearly.
        /// </summary>
        public float[] getBsCoeffs(float _time)
        {
            double r = getPlayRatio(_time);
            if (r <= 0 || r >= 1)
            {
                return null;
            }
            double idx = (n_frames - 1) * r;
            double i0 = Math.Floor(idx);
            double i1 = (i0 + 1 >= n_frames) ? i0 : i0 + 1;
            double lc = idx - i0;
            var t0 = bsCoeffs[(int)i0];
            var t1 = bsCoeffs[(int)i1];
            float[] t = new float[t0.Length];
            for (int i = 0; i < t.Length; ++i)
            {
                t[i] = (float)(t0[i] * (1 - lc) + t1[i] * (lc));
            }
            return t;
        }
        /// <summary>
        /// Weight for an overriding animation. It ramps from 0 to 1 over the first 0.5 s of the
        /// play position and back down over the last 0.5 s. Example with length 3: 0.25 s in gives
        /// 0.5, and 2.9 s in gives 0.2. Returns 0 when neither occupy flag is 1. For looped clips
        /// the position is the mapped play position, so the ramp follows the clip rather than
        /// elapsed time.
        /// </summary>
        public float getOccupyRatio(float _time)
        {
            if ((config.is_occupy_pose == 1) || (config.is_occupy_blendshape == 1))
            {
                double r = getPlayRatio(_time) * length;
                float d = 0.5f;
                if (r > 0 && r < d)
                {
                    return ((float)r / d);
                }
                else if (r < length && r > length - d)
                {
                    return (float)(length - r) / d;
                }
                else
                {
                    return 1;
                }

            }
            return 0;
        }
    };
    #endregion
    /// <summary>
    /// The avatar name is appended directly to FilePath.AssetsPath with no separator added.
    /// </summary>
    public static string get_runtime_config_fd(string avatar_name)
    {
        return FilePath.AssetsPath + avatar_name + ".config";
    }
    /// <summary>
    /// Builds a default config only when none exists or it lists no blend shapes, so a serialized
    /// config with entries is kept untouched. Every blend shape on every SkinnedMeshRenderer under
    /// this object becomes one entry, in hierarchy order, with gain 1 clamped to [0, 1]. Name rules
    /// then adjust gain, max_v and the expression index. The same pass records the eye UV bounds
    /// used for pupil limits, so when the config is kept those bounds keep their initial values.
    /// </summary>
    public void io_initRuntimeInfo()
    {
        if ((runtimeConfigInfo == null) || (runtimeConfigInfo.bsInfo == null) || (runtimeConfigInfo.bsInfo.Count == 0))
        {
            runtimeConfigInfo = new RuntimeConfig();
            runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
            // Walks Transforms rather than renderers so that i matches the list LateUpdate indexes
            // with idx_mesh.
            var skinned_meshes = gameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < skinned_meshes.Length; i++)
            {
                SkinnedMeshRenderer skinned = skinned_meshes[i].GetComponent<SkinnedMeshRenderer>();
                if (skinned && skinned.sharedMesh && skinned.sharedMesh.blendShapeCount > 0)
                {
                    for (int j = 0; j < skinned.sharedMesh.blendShapeCount; j++)
                    {
                        var _bsInfo = new BsQudongElement();
                        _bsInfo.idx_mesh = i;
                        _bsInfo.idx_bs_in_mesh = j;
                        _bsInfo.mesh_name = skinned.name;
                        _bsInfo.bs_name = skinned.sharedMesh.GetBlendShapeName(j);
                        // Fallback kept when the name yields no lower code.
                        _bsInfo.idx_bs_use = 52;

                        _bsInfo.bias = 0;
                        _bsInfo.gain = 1;
                        _bsInfo.min_v = 0;
                        _bsInfo.max_v = 1;
                        // A failure in the rules below, such as a non-number between A and _, is
                        // logged. The entry is still added, with whatever was set before the
                        // failure.
                        try
                        {
                            // For the mesh named lian, every UV inside a fixed window widens a
                            // min/max box, split at u = 0.5 into the right_eye and left_eye
                            // fields. This runs once per blend shape of that mesh and gives the
                            // same box each time, because repeating min and max changes nothing.
                            if (skinned.name == "lian")
                            {
                                foreach (var uv in skinned.sharedMesh.uv)
                                {
                                    if (uv.x > 217.5f / 1024.0f && uv.x < 775.0f / 1024.0f && uv.y < 249.0f / 1024.0f)
                                    {
                                        if (uv.x < 0.5f)
                                        {
                                            right_eye_uv_x_min = Mathf.Min(uv.x, right_eye_uv_x_min);
                                            right_eye_uv_x_max = Mathf.Max(uv.x, right_eye_uv_x_max);
                                            right_eye_uv_y_min = Mathf.Min(uv.y, right_eye_uv_y_min);
                                            right_eye_uv_y_max = Mathf.Max(uv.y, right_eye_uv_y_max);
                                        }
                                        else
                                        {
                                            left_eye_uv_x_min = Mathf.Min(uv.x, left_eye_uv_x_min);
                                            left_eye_uv_x_max = Mathf.Max(uv.x, left_eye_uv_x_max);
                                            left_eye_uv_y_min = Mathf.Min(uv.y, left_eye_uv_y_min);
                                            left_eye_uv_y_max = Mathf.Max(uv.y, left_eye_uv_y_max);
                                        }
                                    }
                                }
                            }

                            // Rules apply in order, and later ones override earlier ones for the
                            // same shape. Matching is by substring, so a name only has to contain
                            // the code.
                            foreach (var name in new string[] { "dazui", "A33", "A50", "A34", "A24", "A27", "A35", "A51", "A26", "A39" })
                            {
                                if ((_bsInfo.mesh_name == "lian") && _bsInfo.bs_name.Contains(name))
                                {
                                    _bsInfo.gain = 0;
                                }
                            }
                            foreach (var name in new string[] { "A36", "A37", "A44", "A45", "A46", "A47", "A48", "A49" })
                            {
                                if ((_bsInfo.mesh_name == "lian") && _bsInfo.bs_name.Contains(name))
                                {
                                    _bsInfo.gain = 0;
                                    _bsInfo.max_v = 1;
                                }
                            }
                            foreach (var name in new string[] { "A28", "A29" })
                            {
                                if ((_bsInfo.mesh_name == "lian") && _bsInfo.bs_name.Contains(name))
                                {
                                    _bsInfo.max_v = 0;
                                }
                            }
                            foreach (var name in new string[] { "A30", "A31" })
                            {
                                if ((_bsInfo.mesh_name == "lian") && _bsInfo.bs_name.Contains(name))
                                {
                                    _bsInfo.max_v = 0;
                                }
                            }
                            if ((_bsInfo.mesh_name == "jiemao") && _bsInfo.bs_name.Contains("eyeBlink"))
                            {
                                _bsInfo.gain = 1;
                            }
                            if ((_bsInfo.mesh_name == "lian") && _bsInfo.bs_name.Contains("jawOpen"))
                            {
                                _bsInfo.max_v = 0.4f;
                            }
                            // Derives the expression index from the text between the first A and
                            // the next underscore, minus one; for example, "A28_x" gives 27. Codes
                            // from 53 up keep the fallback, and a name with no underscore after
                            // the A is left alone.
                            if (_bsInfo.bs_name.Contains("A"))
                            {
                                int idx_A_s = _bsInfo.bs_name.IndexOf("A", 0);
                                int idx_A_e = _bsInfo.bs_name.IndexOf("_", idx_A_s);
                                if (idx_A_e > 0)
                                {
                                    int idx_A_code = int.Parse(_bsInfo.bs_name.Substring(idx_A_s + 1, idx_A_e - idx_A_s - 1)) - 1;
                                    if (idx_A_code < 52)
                                    {
                                        _bsInfo.idx_bs_use = idx_A_code;
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Debug.Log(exc);
                        }

                        runtimeConfigInfo.bsInfo.Add(_bsInfo);
                    }
                }
                // Custom animation and key pose settings are reset to defaults together with the
                // blend shape list.
                runtimeConfigInfo.animInfo = new AnimElements();
            }
        }
    }
    public void io_dumpRuntimeInfo()
    {
    }
    /// <summary>
    /// shape and velocity are copied into springManager.alpha and beta on each LateUpdate.
    /// </summary>
    [Range(0.5f, 1f)]
    public float shape = 0.9f;
    [Range(0f, 1f)]
    public float velocity = 0.5f;
    [Range(0f, 1f)]
    public float outlineWidth = 0.1f;
    public Color outlineColor = Color.red;
    /// <summary>
    /// Angles in degrees for the six inspector-driven key poses. Start and LateUpdate map them onto
    /// named bones.
    /// </summary>
    public float pitch_ditou = 5;
    public float picch_yangtou = 5;
    public float yaw_zuocelian = 5;
    public float yaw_youcelian = 5;
    public float roll_zuowaitou = 10;
    public float roll_youwaitou = 10;
    public Color mouthColor = new Color(1.0f, 0.4745098f, 0.47058824f);
    /// <summary>
    /// Eye UV bounds filled by io_initRuntimeInfo. Minimums start at 1 and maximums at 0, so the
    /// first UV inside the window sets both. If no UV is found, they stay 1 and 0.
    /// </summary>
    float right_eye_uv_x_min = 1;
    float right_eye_uv_y_min = 1;
    float left_eye_uv_x_min = 1;
    float left_eye_uv_y_min = 1;
    float right_eye_uv_x_max;
    float right_eye_uv_y_max;
    float left_eye_uv_x_max;
    float left_eye_uv_y_max;
    /// <summary>
    /// Must run before LateUpdate uses transforms, base_transform and animController. It calls
    /// io_initRuntimeInfo first because the custom animation list and the blend shape entries come
    /// from runtimeConfigInfo. The key pose source is chosen here: an Animation component with
    /// clips switches option to sampled key poses; otherwise poses are built from the inspector
    /// angles.
    /// </summary>
    void Start()
    {
        io_initRuntimeInfo();
        var objs = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
        anim = GetComponent<Animation>();
        if (anim && (anim.GetClipCount() > 0))
        {
            option = "anim keypose calc";
        }
        // Roll angle applied in key poses 4 and 5 to bones whose names contain houchangfa or
        // lianfa. It is 20 when defaultRole is set and -10 otherwise, which reverses the
        // direction.
        float shoulderV = -10;
        if (defaultRole)
        {
            shoulderV = 20;
        }
        // The base pose is the current local state of every bone under skeleton_root, stored in
        // log form. Every later table uses the same index order.
        if (option == "anim direct calc")
        {
            var ts = GameObject.Find("skeleton_root").GetComponentsInChildren<Transform>();
            BoneTransform[] base_trans = new BoneTransform[ts.Length];
            for (int i = 0; i < ts.Length; ++i)
            {
                base_trans[i] = new BoneTransform(ts[i].localRotation, ts[i].localPosition, ts[i].localScale);
                base_trans[i].logQ();

                if (ts[i].name.Contains("chest_1"))
                {
                    chestBone = ts[i];
                }
            }
            this.base_transform = base_trans;
            // Six key poses rotate skeleton_body_0 by the inspector angles: about x for poses 0
            // and 1, y for 2 and 3, and z (divided by 3) for 4 and 5. Poses 4 and 5 also rotate
            // skeleton_body_1, skeleton_body_2, skeleton_body_5, and bones containing houchangfa
            // or lianfa that end in _2, _3 or _4. A named bone with no case for the current pose
            // gets identity rotation. All other bones keep their base rotation, so their offset
            // from the base is zero.
            for (int animIdx = 0; animIdx < 6; ++animIdx)
            {
                base_trans = new BoneTransform[ts.Length];
                for (int i = 0; i < ts.Length; ++i)
                {
                    Quaternion rot = Quaternion.identity;
                    if (ts[i].name == "skeleton_body_0")
                    {
                        switch (animIdx)
                        {
                            case 0:
                                rot.eulerAngles = new Vector3(-pitch_ditou, 0, 0);
                                break;
                            case 1:
                                rot.eulerAngles = new Vector3(picch_yangtou, 0, 0);
                                break;
                            case 2:
                                rot.eulerAngles = new Vector3(0, -yaw_youcelian, 0);
                                break;
                            case 3:
                                rot.eulerAngles = new Vector3(0, yaw_zuocelian, 0);
                                break;
                            case 4:
                                rot.eulerAngles = new Vector3(0, 0, -roll_youwaitou / 3);
                                break;
                            case 5:
                                rot.eulerAngles = new Vector3(0, 0, roll_zuowaitou / 3);
                                break;
                        }
                    }
                    else if (ts[i].name == "skeleton_body_1" || ts[i].name == "skeleton_body_2")
                    {
                        switch (animIdx)
                        {
                            case 4:
                                rot.eulerAngles = new Vector3(0, 0, roll_youwaitou / 1);
                                break;
                            case 5:
                                rot.eulerAngles = new Vector3(0, 0, -roll_zuowaitou / 1);
                                break;
                        }
                    }
                    else if (ts[i].name == "skeleton_body_5")
                    {
                        switch (animIdx)
                        {
                            case 4:
                                rot.eulerAngles = new Vector3(0, 0, roll_youwaitou * 1.5f);
                                break;
                            case 5:
                                rot.eulerAngles = new Vector3(0, 0, -roll_zuowaitou * 1.5f);
                                break;
                        }
                    }
                    else if (ts[i].name.Contains("houchangfa") && (ts[i].name.EndsWith("_2") || ts[i].name.EndsWith("_3") || ts[i].name.EndsWith("_4")))
                    {
                        switch (animIdx)
                        {
                            case 4:
                                rot.eulerAngles = new Vector3(0, 0, -shoulderV);
                                break;
                            case 5:
                                rot.eulerAngles = new Vector3(0, 0, shoulderV);
                                break;
                        }
                    }
                    else if (ts[i].name.Contains("lianfa") && (ts[i].name.EndsWith("_2") || ts[i].name.EndsWith("_3") || ts[i].name.EndsWith("_4")))
                    {
                        switch (animIdx)
                        {
                            case 4:
                                rot.eulerAngles = new Vector3(0, 0, -shoulderV);
                                break;
                            case 5:
                                rot.eulerAngles = new Vector3(0, 0, shoulderV);
                                break;
                        }
                    }
                    else
                    {
                        rot = ts[i].localRotation;
                    }
                    // The base rotation, already in log form, picks the quaternion sign so the key
                    // pose blends the short way from the base.
                    base_trans[i] = new BoneTransform(rot, ts[i].localPosition, ts[i].localScale, this.base_transform[i].rot);
                    // Keeps a reference to this bone's entry so LateUpdate can overwrite its
                    // rotation when the inspector angles change; logQ below then converts this
                    // same object.
                    if (ts[i].name == "skeleton_body_0")
                    {
                        skeleton_body_0[animIdx] = base_trans[i];
                    }
                    else if (ts[i].name == "skeleton_body_1")
                    {
                        skeleton_body_1[animIdx] = base_trans[i];
                    }
                    else if (ts[i].name == "skeleton_body_2")
                    {
                        skeleton_body_2[animIdx] = base_trans[i];
                    }
                    else if (ts[i].name == "skeleton_body_5")
                    {
                        skeleton_body_5[animIdx] = base_trans[i];
                    }
                    base_trans[i].logQ();
                }
                transforms.Add(base_trans);
            }
        }
        else
        {
            // Sampled path: the base clip and the six key pose clips are each evaluated at time 0
            // with Sample, and all Transforms under the Animation's object are captured. Each
            // state is disabled after use so it does not feed into the next sample.
            anim.Play(AnimElements.get_base_anim_name());
            var st = anim[AnimElements.get_base_anim_name()];
            st.enabled = true;
            st.normalizedTime = 0;
            anim.Sample();
            var ts = anim.gameObject.GetComponentsInChildren<Transform>();
            BoneTransform[] base_trans = new BoneTransform[ts.Length];
            for (int i = 0; i < ts.Length; ++i)
            {
                base_trans[i] = new BoneTransform(ts[i].localRotation, ts[i].localPosition, ts[i].localScale);
                base_trans[i].logQ();
            }
            this.base_transform = base_trans;
            st.enabled = false;

            for (int animIdx = 0; animIdx < 6; ++animIdx)
            {
                anim.Play(AnimElements.get_manual_base_anim_name(animIdx));
                st = anim[AnimElements.get_manual_base_anim_name(animIdx)];
                st.enabled = true;
                st.normalizedTime = 0;
                anim.Sample();
                ts = anim.gameObject.GetComponentsInChildren<Transform>();
                base_trans = new BoneTransform[ts.Length];
                for (int i = 0; i < ts.Length; ++i)
                {
                    base_trans[i] = new BoneTransform(ts[i].localRotation, ts[i].localPosition, ts[i].localScale, this.base_transform[i].rot);
                    base_trans[i].logQ();
                }
                transforms.Add(base_trans);
                st.enabled = false;
            }
        }
        // Creates one AnimController per custom animation entry, in list order, with each clip
        // looked up by its position-based name. Each clip is sampled at n_frames evenly spaced
        // times from 0 to its length, recording bone states and blend shape weights. For example,
        // frame 45 of 90 on a 3 s clip is sampled at 45 / 89 * 3 ≈ 1.52 s.
        animController = new List<AnimController>();
        for (int animIdx = 0; animIdx < runtimeConfigInfo.animInfo.animInfo.Count; ++animIdx)
        {
            string animName = AnimElements.get_manual_anim_name(animIdx);
            anim.Play(animName);
            var st = anim[animName];
            st.enabled = true;
            AnimController ac = new AnimController();
            ac.length = anim[animName].length;
            ac.n_frames = runtimeConfigInfo.animInfo.animInfo[animIdx].n_frames;
            ac.config = runtimeConfigInfo.animInfo.animInfo[animIdx];
            for (int idx = 0; idx < ac.n_frames; ++idx)
            {
                // Dividing by n_frames - 1 makes the last sample land exactly on length, matching
                // the (n_frames - 1) * r lookup in getTransform.
                st.time = (float)(1.0f / (ac.n_frames - 1) * idx * ac.length);
                anim.Sample();
                var ts = anim.gameObject.GetComponentsInChildren<Transform>();
                BoneTransform[] t = new BoneTransform[ts.Length];
                for (int i = 0; i < ts.Length; ++i)
                {
                    t[i] = new BoneTransform(ts[i].localRotation, ts[i].localPosition, ts[i].localScale, this.base_transform[i].rot);
                    t[i].logQ();
                }
                ac.transforms.Add(t);

                // Blend shape weights are read back as 0-1 coefficients by dividing the renderer's
                // weight by 100. idx_mesh indexes the same Transform list that was used at init.
                float[] b = new float[runtimeConfigInfo.bsInfo.Count];
                var meshes = gameObject.GetComponentsInChildren<Transform>();
                if (meshes != null)
                {
                    for (int i = 0; i < runtimeConfigInfo.bsInfo.Count; ++i)
                    {
                        b[i] = meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh) / 100;
                    }
                }
                ac.bsCoeffs.Add(b);
            }
            animController.Add(ac);
            st.enabled = false;
        }
    }
    /// <summary>
    /// Key pose tables, one per pose, each indexed like base_transform.
    /// </summary>
    List<BoneTransform[]> transforms = new List<BoneTransform[]>();
    /// <summary>
    /// References to the key pose entries of these four bones, one per pose, whose rotations
    /// LateUpdate rewrites. They are only filled on the inspector-angle path.
    /// </summary>
    BoneTransform[] skeleton_body_0 = new BoneTransform[6];
    BoneTransform[] skeleton_body_1 = new BoneTransform[6];
    BoneTransform[] skeleton_body_2 = new BoneTransform[6];
    BoneTransform[] skeleton_body_5 = new BoneTransform[6];
    /// <summary>
    /// Maps v linearly so that v0 gives 0 and v1 gives 1, returning 0 beyond v0 and 1 beyond v1 for
    /// either ordering. Example: with v0 2 and v1 4, 3 gives 0.5, and 5 gives 1 because (5 - 4) *
    /// (2 - 4) &lt; 0.
    /// </summary>
    float remap(float v, float v0, float v1)
    {
        if ((v - v0) * (v1 - v0) < 0)
        {
            return 0;
        }
        if ((v - v1) * (v0 - v1) < 0)
        {
            return 1;
        }
        return (v - v0) / (v1 - v0);
    }
    /// <summary>
    /// Bounds v to [v0, v1]; used for the key pose weights.
    /// </summary>
    float clamp(float v, float v0, float v1)
    {
        if (v < v0)
        {
            return v0;
        }
        if (v > v1)
        {
            return v1;
        }
        return v;
    }
    /// <summary>
    /// Key pose source: "anim direct calc" builds poses from the inspector angles and
    /// skeleton_root, and any other value means poses sampled from clips. Start may switch it, and
    /// LateUpdate reads it.
    /// </summary>
    private string option = "anim direct calc";
    // Update is called once per frame
    void Update()
    {
    }
    /// <summary>
    /// Inspector overrides written straight to shapes named exactly dazui, xiaozui, wanzui and
    /// jawopen, and chestDown to shapes containing __0. They are applied after the
    /// expression-driven weights in the same frame.
    /// </summary>
    public float jawopen;
    [Range(0f, 1f)]
    public float dazui;
    [Range(0f, 1f)]
    public float xiaozui;
    [Range(0f, 1f)]
    public float wanzui;
    [Range(0f, 1f)]
    public float chestDown;
    /// <summary>
    /// chestHigh, chestWiden and chestMoveY are added to chestBone's local scale (z and x) and
    /// position (y) each frame.
    /// </summary>
    [Range(-0.5f, 0.5f)]
    public float chestHigh;
    [Range(-0.5f, 0.5f)]
    public float chestWiden;
    [Range(-0.1f, 0.1f)]
    public float chestMoveY;
    public int cur_animated_seq_idx = -1;
    /// <summary>
    /// Signed value split between two shape pairs: a positive value sets max_v of A28/A29, and the
    /// magnitude of a negative one sets max_v of A30/A31.
    /// </summary>
    public float degree;
    /// <summary>
    /// tgmoxingzhi and moxingzhi become the gain and max_v of the mouth shapes listed in
    /// LateUpdate. These edits feed the next frame's weights.
    /// </summary>
    public int tgmoxingzhi;
    [Range(0f, 1f)]
    public float moxingzhi;
    /// <summary>
    /// When false, the pupil offsets computed each frame are replaced by 0.
    /// </summary>
    public bool pupil_could_move;

    /// <summary>
    /// Runs after animation has been evaluated, so its writes are the last to touch the bones this
    /// frame. Order: refresh the inspector key poses, blend the skeleton and run the springs,
    /// compute blend shape weights and eye offsets, apply chest offsets, update the face material,
    /// then copy tracked arm rotations.
    /// </summary>
    void LateUpdate()
    {
        float _time = Time.time;
        // Rebuilds the key pose rotations on the shared skeleton_body entries from the current
        // inspector angles, using the same layout as in Start. Key poses taken from clips leave
        // these entries unset and are kept as sampled.
        for (int animIdx = 0; option == "anim direct calc" && animIdx < 6; ++animIdx)
        {
            Quaternion rot = Quaternion.identity;
            switch (animIdx)
            {
                case 0:
                    rot.eulerAngles = new Vector3(-pitch_ditou, 0, 0);
                    break;
                case 1:
                    rot.eulerAngles = new Vector3(picch_yangtou, 0, 0);
                    break;
                case 2:
                    rot.eulerAngles = new Vector3(0, -yaw_youcelian, 0);
                    break;
                case 3:
                    rot.eulerAngles = new Vector3(0, yaw_zuocelian, 0);
                    break;
                case 4:
                    rot.eulerAngles = new Vector3(0, 0, -roll_youwaitou / 3);
                    break;
                case 5:
                    rot.eulerAngles = new Vector3(0, 0, roll_zuowaitou / 3);
                    break;
            }
            // Assigning rot mutates the object also held in transforms[animIdx], so the change
            // reaches the blending below in this same frame.
            skeleton_body_0[animIdx].rot = rot;

            rot = Quaternion.identity;
            switch (animIdx)
            {
                case 4:
                    rot.eulerAngles = new Vector3(0, 0, roll_youwaitou / 1);
                    break;
                case 5:
                    rot.eulerAngles = new Vector3(0, 0, -roll_zuowaitou / 1);
                    break;
            }
            skeleton_body_1[animIdx].rot = rot;
            skeleton_body_2[animIdx].rot = rot;

            rot = Quaternion.identity;
            switch (animIdx)
            {
                case 4:
                    rot.eulerAngles = new Vector3(0, 0, roll_youwaitou * 1.5f);
                    break;
                case 5:
                    rot.eulerAngles = new Vector3(0, 0, -roll_zuowaitou * 1.5f);
                    break;
            }
            skeleton_body_5[animIdx].rot = rot;

        }
        // The face tracking record chosen by ai_face_type supplies the misc coefficients for key
        // poses and the expression coefficients for blend shapes.
        var ai_info = AIHandler.cur_info[runtimeConfigInfo.ai_face_type];
        // Bones are written from the skeleton_root list only on the inspector path. Otherwise ts
        // stays empty, the per-bone loops do no work, and only the spring and chest updates run.
        if (anim || (option == "anim direct calc"))
        {
            Transform[] ts = new Transform[0];
            if (option == "anim direct calc")
            {
                ts = GameObject.Find("skeleton_root").GetComponentsInChildren<Transform>();
            }
            // t_base is a copy of the base pose, and t_mid starts at the base and collects every
            // offset.
            BoneTransform[] t_base = new BoneTransform[ts.Length];
            BoneTransform[] t_mid = new BoneTransform[ts.Length];
            BoneTransform[] t_fin = new BoneTransform[ts.Length];
            for (int i = 0; i < ts.Length; ++i)
            {
                t_base[i] = new BoneTransform(base_transform[i]);
                t_mid[i] = new BoneTransform(base_transform[i]);
                t_fin[i] = new BoneTransform(t_mid[i]);
            }
            // Each key pose adds weight * (pose - base) in log space, with weight = clamp((misc +
            // bias) * gain, min_v, max_v). With the default settings, a misc value of 0.7 gives
            // 1.4, clamped to 1, so the full key pose offset is added. Offsets from several key
            // poses stack.
            for (int animIdx = 0; animIdx < transforms.Count; ++animIdx)
            {
                int id = runtimeConfigInfo.animInfo.keypose_animInfo[animIdx].aiCoeff_misc_id;
                float ratio = clamp((ai_info.miscs[id] + runtimeConfigInfo.animInfo.keypose_animInfo[animIdx].bias) * runtimeConfigInfo.animInfo.keypose_animInfo[animIdx].gain, runtimeConfigInfo.animInfo.keypose_animInfo[animIdx].min_v, runtimeConfigInfo.animInfo.keypose_animInfo[animIdx].max_v);
                for (int i = 0; i < ts.Length; ++i)
                {
                    var bt = transforms[animIdx][i];

                    t_mid[i] = BoneTransform.add(BoneTransform.mul(BoneTransform.sub(bt, t_base[i]), ratio), t_mid[i]);
                }
            }

            //1.occupy_pose == 0
            for (int idxAnim = 0; idxAnim < animController.Count; idxAnim++)
            {
                if ((animController[idxAnim].config.is_occupy_pose == 0) && animController[idxAnim].isPlaying(_time))
                {
                    var trans = animController[idxAnim].getTransform(_time);
                    if (trans != null)
                    {
                        for (int i = 0; i < ts.Length; ++i)
                        {
                            t_mid[i] = BoneTransform.add(BoneTransform.sub(trans[i], t_base[i]), t_mid[i]);
                        }
                    }
                }
            }
            //2.occupy_pose == 1
            for (int idxAnim = 0; idxAnim < animController.Count; idxAnim++)
            {
                if ((animController[idxAnim].config.is_occupy_pose == 1) && animController[idxAnim].isPlaying(_time))
                {
                    var trans = animController[idxAnim].getTransform(_time);
                    var ratio = animController[idxAnim].getOccupyRatio(_time);
                    if (trans == null)
                    {
                        break;
                    }
                    for (int i = 0; i < ts.Length; ++i)
                    {

                        t_mid[i] = BoneTransform.add(BoneTransform.sub(trans[i], t_base[i]), BoneTransform.add(BoneTransform.mul(BoneTransform.sub(t_mid[i], t_base[i]), 1 - ratio), t_base[i]));
                    }
                    break;
                }
            }

            // Converts back from log form and writes the final local pose. t_fin[i] is the same
            // object as t_mid[i], and t_mid is rebuilt from base_transform on the next frame.
            for (int i = 0; i < ts.Length; ++i)
            {
                t_fin[i] = t_mid[i];
                t_fin[i].expQ();
                ts[i].localRotation = new Quaternion(t_fin[i].rot.x, t_fin[i].rot.y, t_fin[i].rot.z, t_fin[i].rot.w);
                ts[i].localPosition = t_fin[i].trans;
                ts[i].localScale = new Vector3(t_fin[i].scale.x, t_fin[i].scale.y, t_fin[i].scale.z);
            }
            // The spring and chest helpers run after the bones are posed, so they start from this
            // frame's pose.
            if (springManager != null)
            {
                springManager.alpha = shape;
                springManager.beta = velocity;
                springManager.CallLateUpate();
            }
            if (chestVibrate != null)
            {
                chestVibrate.CallUpdate();
            }
            if (bufferChestSpringBones != null)
            {
                foreach (var cb in bufferChestSpringBones)
                {
                    cb.CallUpdate();
                }
            }
        }

        // cx collects eight pupil offsets, one per shape A11 to A18 in that order. cxm caps each
        // one by a distance derived from the eye UV box measured at init and fixed bounds.
        float[] cx = new float[8];
        float[] cxm = new float[] {
            249.0f/1024.0f - left_eye_uv_y_max,
            249.0f/1024.0f - right_eye_uv_y_max,
            775.0f/1024.0f-left_eye_uv_x_max,
            right_eye_uv_x_min - 217.5f/1024.0f,
            left_eye_uv_x_min - 496.0f/1024.0f,
            494.0f/1024.0f - right_eye_uv_x_max,
            left_eye_uv_y_min,
            right_eye_uv_y_min,
        };

        if (runtimeConfigInfo != null)
        {
            // Blend shape weights are driven only on the Windows player and editor.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                float[] coef = new float[runtimeConfigInfo.bsInfo.Count];
                for (int i = 0; i < runtimeConfigInfo.bsInfo.Count; ++i)
                {
                    // An idx_bs_use with no matching entry in expressions, such as the 52 fallback
                    // when the array is shorter, gives weight 0.
                    if (runtimeConfigInfo.bsInfo[i].idx_bs_use >= 0 && runtimeConfigInfo.bsInfo[i].idx_bs_use < ai_info.expressions.Length)
                    {
                        string[] eyes_v = { "A11", "A12", "A13", "A14", "A15", "A16", "A17", "A18" };
                        // For A11 to A18 on a lian mesh, the pupil offset is the expression
                        // divided by 20, capped by cxm. For example, 0.6 gives 0.03 unless the cap
                        // is smaller.
                        if (runtimeConfigInfo.bsInfo[i].mesh_name.Contains("lian")&& CheckContains(eyes_v, runtimeConfigInfo.bsInfo[i].bs_name)) {
                            int ef_idx = GetIdxCheckContains(eyes_v, runtimeConfigInfo.bsInfo[i].bs_name);
                            cx[ef_idx] = Mathf.Min(ai_info.expressions[runtimeConfigInfo.bsInfo[i].idx_bs_use] / 20, cxm[ef_idx]);
                        }
                        // Weight = clamp((expression + bias) * gain, min_v, max_v). For example,
                        // expression 0.8 with gain 1 and max_v 0.4 (the jawOpen rule) gives 0.4.
                        float val1 = (ai_info.expressions[runtimeConfigInfo.bsInfo[i].idx_bs_use] + runtimeConfigInfo.bsInfo[i].bias) * runtimeConfigInfo.bsInfo[i].gain;

                        if (val1 < runtimeConfigInfo.bsInfo[i].min_v)
                        {
                            val1 = runtimeConfigInfo.bsInfo[i].min_v;
                        }
                        if (val1 > runtimeConfigInfo.bsInfo[i].max_v)
                        {
                            val1 = runtimeConfigInfo.bsInfo[i].max_v;
                        }
                        coef[i] = val1;
                    }
                    else
                    {
                        coef[i] = 0;
                    }
                }
                var meshes = GetComponentsInChildren<Transform>();
                for (int i = 0; i < runtimeConfigInfo.bsInfo.Count; ++i)
                {
                    // Only shapes with A in their name get the computed weight. Other shapes are
                    // left as they are unless a name override below matches them.
                    if (runtimeConfigInfo.bsInfo[i].bs_name.Contains("A"))
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * coef[i]);

                        string[] mouth_v = { "A28", "A29", "A30", "A31", "A36", "A37", "A44", "A45", "A46",  "A47", "A48", "A49" };
                        // These assignments change the config for the next frame, since this
                        // frame's coef is already computed. For A28 to A31, the degree rules below
                        // then override the max_v set here.
                        if (runtimeConfigInfo.bsInfo[i].mesh_name.Contains("lian") && CheckContains(mouth_v, runtimeConfigInfo.bsInfo[i].bs_name))
                        {
                            runtimeConfigInfo.bsInfo[i].gain = tgmoxingzhi;
                            runtimeConfigInfo.bsInfo[i].max_v = moxingzhi;
                        }
                     
                        string[] ev = { "A28", "A29" };
                        if (runtimeConfigInfo.bsInfo[i].mesh_name.Contains("lian") && CheckContains(ev, runtimeConfigInfo.bsInfo[i].bs_name))
                        {
                            runtimeConfigInfo.bsInfo[i].max_v = degree > 0 ? degree : 0;
                          
                        }
                        string[] ev2 = { "A30", "A31" };
                        if (runtimeConfigInfo.bsInfo[i].mesh_name.Contains("lian") && CheckContains(ev2, runtimeConfigInfo.bsInfo[i].bs_name))
                        {
                            runtimeConfigInfo.bsInfo[i].max_v = degree < 0 ? -degree : 0;
                        }
                    }

                    // The exact-name overrides run after the computed weights, so they win for
                    // their shapes.
                    if (runtimeConfigInfo.bsInfo[i].bs_name == "dazui")
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * dazui);
                    }
                    if (runtimeConfigInfo.bsInfo[i].bs_name == "xiaozui")
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * xiaozui);
                    }
                    if (runtimeConfigInfo.bsInfo[i].bs_name == "wanzui")
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * wanzui);
                    }
                    if (runtimeConfigInfo.bsInfo[i].bs_name == "jawopen")
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * jawopen);
                    }
                    if (runtimeConfigInfo.bsInfo[i].bs_name.Contains("__0"))
                    {
                        meshes[runtimeConfigInfo.bsInfo[i].idx_mesh].GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100 * chestDown);
                    }
                   
                }
            }
        }

        // The offsets are added to the bone's current values. When chestBone came from
        // skeleton_root in Start, the bone was just rewritten from the blended pose, so the offset
        // lands on a fresh value each frame.
        if (chestBone != null)
        {
            chestBone.localPosition = chestBone.localPosition + new Vector3(0, chestMoveY, 0);
            chestBone.localScale = chestBone.localScale + new Vector3(chestWiden, 0, chestHigh);
        }

        // The face material is searched for each frame until a renderer named lian with that
        // shader is found, and is cached from then on. sharedMaterial is edited, so every renderer
        // using it changes.
        if (!lian_mat)
        {
            SkinnedMeshRenderer[] skinned_renders = GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < skinned_renders.Length; i++)
            {
                SkinnedMeshRenderer skinned = skinned_renders[i];
                if (skinned.name == "lian")
                {
                    if (skinned.sharedMaterial.shader.name == "Characters_AB_Face_Pupil")
                    {
                        lian_mat = skinned.sharedMaterial;
                    }
                }
            }
        }
        if (lian_mat)
        {
            lian_mat.SetFloat("_Outline", outlineWidth);
            lian_mat.SetColor("_Outline_color", outlineColor);
            lian_mat.SetColor("_Mouth_Color", mouthColor);
            // Each pupil offset is the difference of two opposing cx entries, so opposite shapes
            // cancel.
            float x_1 = cx[4] - cx[2];
            lian_mat.SetFloat("_EyeLeftX", x_1);
            float y_1 = cx[6] - cx[0];
            lian_mat.SetFloat("_EyeLeftY", y_1);
            float x_2 = cx[3] - cx[5];
            lian_mat.SetFloat("_EyeRightX", x_2);
            float y_2 = cx[7] - cx[1];
            lian_mat.SetFloat("_EyeRightY", y_2);


            // The offsets were already set above and are overwritten with 0 here.
            if (!pupil_could_move)
            {
                x_1 = 0;
                lian_mat.SetFloat("_EyeLeftX", x_1);
                y_1 = 0;
                lian_mat.SetFloat("_EyeLeftY", y_1);
                x_2 = 0;
                lian_mat.SetFloat("_EyeRightX", x_2);
                y_2 = 0;
                lian_mat.SetFloat("_EyeRightY", y_2);
            }
        }
        // Right arm bones take entries 16, 18 and 20 of the tracked body rotations, and left arm
        // bones take 17, 19 and 21. Every Transform under this object is checked by name.
        if (AIHandler.body)
        {
            var ts = GetComponentsInChildren<Transform>();
            var body_info = AIHandler.cur_body_info[0];
            for (int i = 0; i < ts.Length; ++i)
            {
                if (ts[i].name == "R_Arm1")
                {
                    ts[i].localRotation = body_info.rot[16];
                }
                if (ts[i].name == "R_Arm2")
                {
                    ts[i].localRotation = body_info.rot[18];
                }
                if (ts[i].name == "R_Hand")
                {
                    ts[i].localRotation = body_info.rot[20];
                }
                if (ts[i].name == "L_Arm1")
                {
                    ts[i].localRotation = body_info.rot[17];
                }
                if (ts[i].name == "L_Arm2")
                {
                    ts[i].localRotation = body_info.rot[19];
                }
                if (ts[i].name == "L_Hand")
                {
                    ts[i].localRotation = body_info.rot[21];
                }
            }

        }
    }
    /// <summary>
    /// Substring test that returns true when str contains any item.
    /// </summary>
    bool CheckContains(string[] array, string str)
    {
        foreach (string item in array)
        {
            if (str.Contains(item))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns the index of the first item contained in str, or -1. LateUpdate only calls it after
    /// CheckContains succeeds, so it gets a valid index there.
    /// </summary>
    int GetIdxCheckContains(string[] array, string str)
    {
        for (int i = 0; i < array.Length; i++)
        {
            string item = array[i];

            // 检查字符串是否包含数组中的某一项
            if (str.Contains(item))
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Face material cached by LateUpdate.
    /// </summary>
    Material lian_mat;
    public static string[] anim_pose_occupation_options = new string[] { "与肢体动作融合", "覆盖肢体动作" };
    public static string[] anim_blendshape_occupation_options = new string[] { "与面部表情融合", "覆盖面部表情" };
    /// <summary>
    /// Serialized config; io_initRuntimeInfo keeps it when it already lists blend shapes.
    /// </summary>
    public RuntimeConfig runtimeConfigInfo;
    Animation anim;
    /// <summary>
    /// Base pose in log form, indexed like the Transform list it was captured from.
    /// </summary>
    BoneTransform[] base_transform;
    /// <summary>
    /// One controller per custom animation entry, in the same order as
    /// runtimeConfigInfo.animInfo.animInfo.
    /// </summary>
    List<AnimController> animController;
    public float cur_animated_ratio;

    public bool defaultRole;

    public SpringManager springManager;
    public ChestVibrate chestVibrate;
    public List<VRM.ChestSpringBone> bufferChestSpringBones;
    public Transform chestBone;
}
