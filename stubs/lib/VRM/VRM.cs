// Stand-in for UniVRM 0.x (namespace VRM): VRMImporterContext reads the VRM extension of the glTF JSON for real:
// humanoid bones (an Animator with a humanoid Avatar naming each bone's node) and blend-shape groups (a
// VRMBlendShapeProxy whose clips bind morph targets of the imported meshes). Spring bones, materials and the
// first-person settings are not built.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset
    {
        Unknown, Neutral, A, I, U, E, O, Blink, Joy, Angry, Sorrow, Fun, LookUp, LookDown, LookLeft, LookRight, Blink_L, Blink_R,
    }

    /// <summary>Names a blend-shape clip: by its preset, or by its upper-cased name when the preset is Unknown.</summary>
    public struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        public readonly string Name;
        public readonly BlendShapePreset Preset;

        public BlendShapeKey(BlendShapePreset preset) : this(preset.ToString(), preset) { }

        public BlendShapeKey(string name, BlendShapePreset preset = BlendShapePreset.Unknown)
        {
            Name = (preset == BlendShapePreset.Unknown ? name ?? "" : preset.ToString()).ToUpperInvariant();
            Preset = preset;
        }

        public bool Equals(BlendShapeKey other) { return Name == other.Name; }
        public override bool Equals(object obj) { return obj is BlendShapeKey k && Equals(k); }
        public override int GetHashCode() { return (Name ?? "").GetHashCode(); }
        public override string ToString() { return Name; }
    }

    public class BlendShapeBinding
    {
        public string RelativePath;
        public int Index;
        public float Weight;
    }

    public class BlendShapeClip
    {
        public string BlendShapeName;
        public BlendShapePreset Preset;
        public bool IsBinary;
        public BlendShapeBinding[] Values = new BlendShapeBinding[0];

        public BlendShapeKey Key { get { return new BlendShapeKey(BlendShapeName, Preset); } }
    }

    public class BlendShapeAvatar
    {
        public List<BlendShapeClip> Clips = new List<BlendShapeClip>();
    }

    /// <summary>Holds a value (0..1) per clip; SetValues writes the morph targets bound to the clips it is given, each the
    /// sum of value x binding weight over those clips, and leaves the others as they are.</summary>
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;
        private readonly Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();

        private IEnumerable<BlendShapeClip> Clips { get { return BlendShapeAvatar?.Clips ?? Enumerable.Empty<BlendShapeClip>(); } }

        public IEnumerable<KeyValuePair<BlendShapeKey, float>> GetValues()
        {
            return Clips.Select(c => new KeyValuePair<BlendShapeKey, float>(c.Key, GetValue(c.Key))).ToList();
        }

        public float GetValue(BlendShapeKey key)
        {
            return values.TryGetValue(key, out float v) ? v : 0;
        }

        public void SetValues(IEnumerable<KeyValuePair<BlendShapeKey, float>> newValues)
        {
            var given = new HashSet<BlendShapeKey>();
            foreach (var kv in newValues) { values[kv.Key] = kv.Value; given.Add(kv.Key); }
            var weights = new Dictionary<(string, int), float>();
            foreach (BlendShapeClip clip in Clips.Where(c => given.Contains(c.Key)))
            {
                float v = GetValue(clip.Key);
                if (clip.IsBinary) v = v > 0.5f ? 1 : 0;
                // Only morph-target bindings are applied. UniVRM clips also carry material value
                // bindings, and this stub neither holds nor applies them.
                foreach (BlendShapeBinding b in clip.Values)
                    weights[(b.RelativePath, b.Index)] = (weights.TryGetValue((b.RelativePath, b.Index), out float w) ? w : 0) + v * b.Weight;
            }
            foreach (var kv in weights)
            {
                Transform t = transform.Find(kv.Key.Item1);
                SkinnedMeshRenderer skinned = t == null ? null : t.GetComponent<SkinnedMeshRenderer>();
                if (skinned != null) skinned.SetBlendShapeWeight(kv.Key.Item2, kv.Value);
            }
        }
    }

    public class VRMImporterContext : UniGLTF.ImporterContext
    {
        public override void Load()
        {
            base.Load();
            JToken vrm = GLTF["extensions"]?["VRM"];
            if (vrm == null) return;
            // Only the title is read from meta. UniVRM also adds a VRMMeta component that holds
            // the whole meta block.
            Root.name = (string)vrm["meta"]?["title"] is string title && title.Length > 0 ? title : "VRM";

            var human = new List<HumanBone>();
            foreach (JToken bone in vrm["humanoid"]?["humanBones"] ?? new JArray())
            {
                int node = (int?)bone["node"] ?? -1;
                string name = (string)bone["bone"];
                if (node < 0 || node >= Nodes.Count || string.IsNullOrEmpty(name)) continue;
                human.Add(new HumanBone { humanName = HumanName(name), boneName = Nodes[node].name });
            }
            var description = new HumanDescription { human = human.ToArray() };
            Root.AddComponent<Animator>().avatar = AvatarBuilder.BuildHumanAvatar(Root, description);

            var avatar = new BlendShapeAvatar();
            foreach (JToken group in vrm["blendShapeMaster"]?["blendShapeGroups"] ?? new JArray())
            {
                var clip = new BlendShapeClip
                {
                    BlendShapeName = (string)group["name"],
                    Preset = Enum.TryParse((string)group["presetName"], true, out BlendShapePreset preset) ? preset : BlendShapePreset.Unknown,
                    IsBinary = (bool?)group["isBinary"] ?? false,
                };
                var bindings = new List<BlendShapeBinding>();
                foreach (JToken bind in group["binds"] ?? new JArray())
                {
                    if (!MeshRenderers.TryGetValue((int?)bind["mesh"] ?? -1, out var renderers)) continue;
                    foreach (Renderer renderer in renderers)
                        bindings.Add(new BlendShapeBinding { RelativePath = PathFromRoot(renderer.transform), Index = (int?)bind["index"] ?? 0, Weight = (float?)bind["weight"] ?? 100 });
                }
                clip.Values = bindings.ToArray();
                avatar.Clips.Add(clip);
            }
            Root.AddComponent<VRMBlendShapeProxy>().BlendShapeAvatar = avatar;
        }

        private string PathFromRoot(Transform t)
        {
            var names = new List<string>();
            for (; t != null && t != Root.transform; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        /// <summary>"leftUpperArm" -> "LeftUpperArm"; finger bones as the engine spells them: "Left Thumb Proximal".</summary>
        private static string HumanName(string vrmBone)
        {
            string name = char.ToUpperInvariant(vrmBone[0]) + vrmBone.Substring(1);
            string[] fingers = { "Thumb", "Index", "Middle", "Ring", "Little" };
            if (!fingers.Any(name.Contains)) return name;
            return string.Concat(name.Select((ch, i) => i > 0 && char.IsUpper(ch) ? " " + ch : ch.ToString()));
        }
    }
}
