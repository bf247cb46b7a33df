// Stand-in for the Live2D Cubism SDK for the engine (namespaces Live2D.Cubism.Core, .Framework, .Framework.Json,
// .Rendering, .Rendering.Masking), as the project's modified copy is called. It reads model3.json and the JSON files
// it names (display info, expressions, physics, pose, motions) and motion3.json files for real. The moc3 core is a
// native renderer and is not read: the model's parameters and parts come from those JSON files, and parameter
// ranges follow the Cubism standard parameter list (other parameters -1..1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D.Cubism.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismParameter : MonoBehaviour
    {
        [SerializeField] private string id;
        [SerializeField] private float minimumValue, maximumValue, defaultValue;
        public float Value;

        public string Id { get { return id; } }
        public float MinimumValue { get { return minimumValue; } }
        public float MaximumValue { get { return maximumValue; } }
        public float DefaultValue { get { return defaultValue; } }

        internal void Init(string parameterId)
        {
            id = parameterId;
            // Standard parameter ranges; both the current ("ParamAngleX") and the old ("PARAM_ANGLE_X") ids.
            string key = parameterId.Replace("_", "").ToLowerInvariant();
            // Ranges and defaults here come from the id alone, so an unlisted id gets -1..1 with
            // default 0; in the Cubism SDK they are read from the model's moc3 data.
            minimumValue = -1;
            maximumValue = 1;
            if (key.StartsWith("paramangle")) { minimumValue = -30; maximumValue = 30; }
            else if (key.StartsWith("parambodyangle")) { minimumValue = -10; maximumValue = 10; }
            else if (key.EndsWith("open") || key.EndsWith("openy") || key.EndsWith("smile") || key == "paramcheek" || key == "parambreath") minimumValue = 0;
            defaultValue = key == "parameyelopen" || key == "parameyeropen" ? 1 : 0;
            Value = defaultValue;
        }
    }

    public class CubismPart : MonoBehaviour
    {
        [SerializeField] private string id;
        /// <summary>
        /// Opacity always starts at 1 here, while in the Cubism SDK the part's initial opacity
        /// comes from the moc3 data.
        /// </summary>
        public float Opacity = 1;

        public string Id { get { return id; } }

        internal void Init(string partId)
        {
            id = partId;
        }
    }

    public class CubismModel : MonoBehaviour
    {
        private Dictionary<string, float> savedValues = new Dictionary<string, float>();

        public CubismParameter[] Parameters { get { return Child<CubismParameter>("Parameters"); } }
        public CubismPart[] Parts { get { return Child<CubismPart>("Parts"); } }

        private T[] Child<T>(string name) where T : Component
        {
            Transform t = transform.Find(name);
            return t == null ? new T[0] : t.GetComponentsInChildren<T>();
        }

        /// <summary>Keeps the current parameter values as the model's saved state (the project's addition).</summary>
        public void Save()
        {
            savedValues = Parameters.ToDictionary(p => p.Id, p => p.Value);
        }
    }

    public static class CubismComponentExtensions
    {
        public static CubismModel FindCubismModel(this UnityEngine.Object self, bool includeParents = false)
        {
            GameObject go = self is GameObject g ? g : (self as Component)?.gameObject;
            if (go == null) return null;
            CubismModel model = go.GetComponent<CubismModel>();
            return model != null || !includeParents ? model : go.GetComponentInParent<CubismModel>();
        }
    }
}

namespace Live2D.Cubism.Framework { }
namespace Live2D.Cubism.Rendering { }
namespace Live2D.Cubism.Rendering.Masking { }

namespace Live2D.Cubism.Framework.Json
{
    public sealed class CubismModel3Json
    {
        public string AssetPath { get; private set; }
        public JObject Json { get; private set; }
        public Texture2D[] Textures { get; private set; }

        private string Dir { get { return Path.GetDirectoryName(AssetPath); } }

        /// <summary>Reads a model3.json; null when the file does not exist.</summary>
        public static CubismModel3Json LoadAtPath(string assetPath)
        {
            if (!File.Exists(assetPath)) return null;
            return new CubismModel3Json { AssetPath = assetPath, Json = JObject.Parse(File.ReadAllText(assetPath)) };
        }

        private JToken Refs { get { return Json["FileReferences"] ?? new JObject(); } }

        private JObject ReadReferenced(JToken file)
        {
            string path = file == null ? null : Path.Combine(Dir, (string)file);
            return path != null && File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }

        private static IEnumerable<string> Ids(IEnumerable<JToken> array, string idField = "Id")
        {
            return array == null ? Enumerable.Empty<string>() : array.Select(t => (string)t[idField]).Where(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>Parameter and part ids named by the model's JSON files, display-info order first.</summary>
        private void CollectIds(List<string> parameters, List<string> parts)
        {
            JObject cdi = ReadReferenced(Refs["DisplayInfo"]);
            parameters.AddRange(Ids(cdi?["Parameters"]));
            parts.AddRange(Ids(cdi?["Parts"]));
            foreach (JToken group in Json["Groups"] ?? new JArray())
            {
                if ((string)group["Target"] == "Parameter") parameters.AddRange(group["Ids"]?.Values<string>() ?? new string[0]);
            }
            foreach (JToken exp in Refs["Expressions"] ?? new JArray())
            {
                parameters.AddRange(Ids(ReadReferenced(exp["File"])?["Parameters"]));
            }
            JObject physics = ReadReferenced(Refs["Physics"]);
            foreach (JToken setting in physics?["PhysicsSettings"] ?? new JArray())
            {
                parameters.AddRange(Ids(setting["Input"]?.Select(i => i["Source"])));
                parameters.AddRange(Ids(setting["Output"]?.Select(o => o["Destination"])));
            }
            JObject pose = ReadReferenced(Refs["Pose"]);
            foreach (JToken group in pose?["Groups"] ?? new JArray())
            {
                parts.AddRange(Ids(group));
            }
            foreach (JProperty motionGroup in (Refs["Motions"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                foreach (JToken motion in motionGroup.Value)
                {
                    foreach (JToken curve in ReadReferenced(motion["File"])?["Curves"] ?? new JArray())
                    {
                        string target = (string)curve["Target"];
                        if (target == "Parameter") parameters.Add((string)curve["Id"]);
                        else if (target == "PartOpacity") parts.Add((string)curve["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the model object: a root with CubismModel and children "Parameters" and "Parts" holding one object
        /// per id. Textures the file names are loaded.
        /// </summary>
        public CubismModel ToModel(bool shouldImportAsOriginalWorkflow = false)
        {
            var parameterIds = new List<string>();
            var partIds = new List<string>();
            CollectIds(parameterIds, partIds);

            string name = Path.GetFileName(AssetPath);
            var root = new GameObject(name.EndsWith(".model3.json") ? name.Substring(0, name.Length - 12) : name);
            var parametersRoot = new GameObject("Parameters");
            parametersRoot.transform.SetParent(root.transform, false);
            foreach (string id in parameterIds.Distinct())
            {
                var go = new GameObject(id);
                go.transform.SetParent(parametersRoot.transform, false);
                go.AddComponent<CubismParameter>().Init(id);
            }
            var partsRoot = new GameObject("Parts");
            partsRoot.transform.SetParent(root.transform, false);
            foreach (string id in partIds.Distinct())
            {
                var go = new GameObject(id);
                go.transform.SetParent(partsRoot.transform, false);
                go.AddComponent<CubismPart>().Init(id);
            }

            clearTex();
            Textures = (Refs["Textures"]?.Values<string>() ?? new string[0]).Select(file =>
            {
                string path = Path.Combine(Dir, file);
                if (!File.Exists(path)) return null;
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(path));
                texture.name = Path.GetFileNameWithoutExtension(path);
                return texture;
            }).ToArray();

            // The Cubism SDK's ToModel also builds drawables and their renderers from the moc3;
            // this root gets only CubismModel plus the Parameters and Parts children.
            CubismModel model = root.AddComponent<CubismModel>();
            return model;
        }

        /// <summary>Destroys the textures this model file loaded (the project's addition).</summary>
        public void clearTex()
        {
            foreach (Texture2D texture in Textures ?? new Texture2D[0])
            {
                if (texture != null) UnityEngine.Object.Destroy(texture);
            }
            Textures = null;
        }
    }

    public sealed class CubismPose3Json
    {
        public JObject Json { get; private set; }

        public static CubismPose3Json LoadFrom(string json)
        {
            return string.IsNullOrEmpty(json) ? null : new CubismPose3Json { Json = JObject.Parse(json) };
        }
    }

    public sealed class CubismMotion3Json
    {
        public JObject Json { get; private set; }

        public static CubismMotion3Json LoadFrom(string motion3Json)
        {
            return string.IsNullOrEmpty(motion3Json) ? null : new CubismMotion3Json { Json = JObject.Parse(motion3Json) };
        }

        /// <summary>
        /// One curve per parameter ("Parameters/Id", CubismParameter.Value) and part ("Parts/Id", CubismPart.Opacity).
        /// Segments: 0 linear, 1 bezier (as tangents), 2 stepped, 3 inverse stepped.
        /// </summary>
        public AnimationClip ToAnimationClip(bool shouldImportAsOriginalWorkflow = false, bool shouldClearAnimationCurves = false,
            bool isCallFormModelJson = false, CubismPose3Json poseJson = null)
        {
            JToken meta = Json["Meta"] ?? new JObject();
            var clip = new AnimationClip();
            clip.legacy = shouldImportAsOriginalWorkflow;
            clip.frameRate = (float?)meta["Fps"] ?? 30f;
            clip.wrapMode = (bool?)meta["Loop"] == true ? WrapMode.Loop : WrapMode.Once;
            foreach (JToken curve in Json["Curves"] ?? new JArray())
            {
                string target = (string)curve["Target"];
                string id = (string)curve["Id"];
                float[] s = curve["Segments"].Values<float>().ToArray();
                var keys = new List<Keyframe> { new Keyframe(s[0], s[1]) };
                for (int i = 2; i < s.Length;)
                {
                    int type = (int)s[i];
                    Keyframe last = keys[keys.Count - 1];
                    if (type == 1)
                    {
                        last.outTangent = Slope(last.time, last.value, s[i + 1], s[i + 2]);
                        keys[keys.Count - 1] = last;
                        keys.Add(new Keyframe(s[i + 5], s[i + 6], Slope(s[i + 3], s[i + 4], s[i + 5], s[i + 6]), 0));
                        i += 7;
                        continue;
                    }
                    float t = s[i + 1], v = s[i + 2];
                    i += 3;
                    if (type == 0)
                    {
                        float slope = Slope(last.time, last.value, t, v);
                        last.outTangent = slope;
                        keys[keys.Count - 1] = last;
                        keys.Add(new Keyframe(t, v, slope, 0));
                        continue;
                    }
                    // Stepped (2) holds the old value until t; inverse stepped (3) jumps to the new value at once.
                    if (type == 2) keys.Add(new Keyframe(Math.Max(last.time, t - 0.0001f), last.value));
                    else keys.Add(new Keyframe(Math.Min(t, last.time + 0.0001f), v));
                    keys.Add(new Keyframe(t, v));
                }
                var animationCurve = new AnimationCurve(keys.ToArray());
                if (target == "Parameter") clip.SetCurve("Parameters/" + id, typeof(CubismParameter), "Value", animationCurve);
                else if (target == "PartOpacity") clip.SetCurve("Parts/" + id, typeof(CubismPart), "Opacity", animationCurve);
            }
            return clip;
        }

        private static float Slope(float t0, float v0, float t1, float v1)
        {
            return t1 > t0 ? (v1 - v0) / (t1 - t0) : 0;
        }
    }
}
