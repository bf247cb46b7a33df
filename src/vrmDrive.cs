/*
 * Each LateUpdate, unless isMapping is set, drives a VRM avatar from AIHandler face and body
 * tracking data. Tracked expressions are remapped through the role's runtime config onto mesh
 * blend shapes, while VRM blink, mouth and gaze presets are fed through the blend shape proxy when
 * the config leaves their inputs unmapped. Head angles rotate Neck and Chest, and optional body
 * rotations pose shoulders and arms. The bone map and proxy keys are built lazily on first use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using VRM;
using AppMain;

public class vrmDrive : MonoBehaviour {
    /// <summary>
    /// Null until InitBody runs, and LateUpdate uses that null to decide whether to build the bone
    /// map.
    /// </summary>
    Avatar av = null;
    Transform[] trans;
    /// <summary>
    /// Maps humanoid bone names such as Neck to the model transforms named in the avatar's
    /// humanDescription.
    /// </summary>
    Dictionary<string, Transform> human2skeleton = new Dictionary<string, Transform>();
    [HideInInspector]
    public VRMRole vrmRole;
    /// <summary>
    /// When true, LateUpdate skips all driving of blend shapes and bones.
    /// </summary>
    [HideInInspector]
    public bool isMapping = false;
    /// <summary>
    /// Proxy keys gathered by Init, and an empty list makes LateUpdate call Init again.
    /// </summary>
    List<BlendShapeKey> bs = new List<BlendShapeKey>();
    List<KeyValuePair<BlendShapeKey, float>> bspair = new List<KeyValuePair<BlendShapeKey, float>>();

    SkinnedMeshRenderer[] skins;

    VRMBlendShapeProxy mergeBs = null;

    /// <summary>
    /// Needs a VRMBlendShapeProxy on this object and rebuilds the key list from its current values.
    /// </summary>
    void Init() {
        mergeBs = GetComponent<VRM.VRMBlendShapeProxy>();
        var kv = mergeBs.GetValues();
        bs.Clear();
        bspair.Clear();
        foreach (var kk in kv) {
            bs.Add(kk.Key);
            bspair.Add(new KeyValuePair<BlendShapeKey, float>(kk.Key, 0));
        }
    }

    /// <summary>
    /// Each humanoid bone is matched to the first transform in this hierarchy, this one included,
    /// with the same name, and bones with no match are skipped. Dictionary.Add throws on a repeated
    /// key, so a second call on the same object throws. The callers guard it with av or skins being
    /// null.
    /// </summary>
    public void InitBody() {
        av = GetComponent<Animator>().avatar;
        trans = GetComponentsInChildren<Transform>();
        var humanBones = av.humanDescription.human;
        skins = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var hb in humanBones) {
            foreach (var t in trans) {
                if (t.name == hb.boneName) {
                    human2skeleton.Add(hb.humanName, t);
                    break;
                }
            }
        }
    }

    void Start() {
    }

    void LateUpdate() {
        if (!isMapping) {
            if (av == null) {
                InitBody();
            }

            // Only the first face entry is used, and vrmRole must be assigned because it is read
            // here without a null check.
            var info = AIHandler.cur_info[0];
            // mapList gives, for each tracked expression index, the bsInfo entry it drives or -1
            // for none. It is read for every expression, so it must be at least as long as
            // info.expressions.
            if (vrmRole.runtimeConfigInfo != null && vrmRole.runtimeConfigInfo.mapList.Count > 0) {
                var bsArray = new List<float>[vrmRole.runtimeConfigInfo.bsInfo.Count];
                for (int i = 0; i < info.expressions.Length; ++i) {
                    int idx = vrmRole.runtimeConfigInfo.mapList[i];
                    if (idx != -1) {
                        // Each value is (expression + bias) * gain, then clamped. With expression
                        // 0.4, bias 0.1, gain 1.5 and a range of 0..0.6, the value is 0.75 and is
                        // clamped to 0.6.
                        var tempValue = (info.expressions[i] + vrmRole.runtimeConfigInfo.bsInfo[idx].bias) * vrmRole.runtimeConfigInfo.bsInfo[idx].gain;
                        tempValue = Mathf.Clamp(tempValue, vrmRole.runtimeConfigInfo.bsInfo[idx].min_v, vrmRole.runtimeConfigInfo.bsInfo[idx].max_v);
                        // Several expressions can map to one target, so their values are collected
                        // per target.
                        if(bsArray[idx] == null) {
                            bsArray[idx] = new List<float> { tempValue};
                        } else {
                            bsArray[idx].Add(tempValue);
                        }
                    }
                }

                // Each target takes the largest of its values, and targets no expression reached
                // get 0, which resets them every frame.
                var resultArray = bsArray.Select(f => { return f != null ? f.Max() : 0; }).ToArray();

                for (int i = 0; i < vrmRole.runtimeConfigInfo.bsInfo.Count; ++i) {
                    // Weights are written as 100 times the result, so 0.6 becomes 60 on the mesh
                    // given by idx_mesh.
                    skins[vrmRole.runtimeConfigInfo.bsInfo[i].idx_mesh].SetBlendShapeWeight(vrmRole.runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100f * resultArray[i]);
                }
            }

            // If the proxy has no keys, this runs again every frame.
            if (bs.Count == 0) {
                Init();                
            }
            //expression

            List<KeyValuePair<BlendShapeKey, float>> mergedValuePair = new List<KeyValuePair<BlendShapeKey, float>>();
            // Each preset is driven straight from tracking only when the config does not already
            // map its input. Blink_R reads index 9, Blink_L index 8, A index 24 and U index 37.
            if (bs.Count > 0) {
                for (int i = 0; i < bs.Count; ++i) {
                    if (bs[i].Preset == BlendShapePreset.Blink_R) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[9] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], info.expressions[9]));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.Blink_L) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[8] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], info.expressions[8]));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.A) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[24] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], info.expressions[24]));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.U) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[37] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], info.expressions[37]));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.LookUp) {
                        // Gaze presets take the mean of two expressions and fall back to tracking
                        // when either one is unmapped. LookUp with 0.4 and 0.6 gets 0.5.
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[16] == -1 || vrmRole.runtimeConfigInfo.mapList[17] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], (info.expressions[16] + info.expressions[17]) * 0.5f));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.LookDown) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[10] == -1 || vrmRole.runtimeConfigInfo.mapList[11] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], (info.expressions[10] + info.expressions[11]) * 0.5f));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.LookLeft) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[14] == -1 || vrmRole.runtimeConfigInfo.mapList[13] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], (info.expressions[14] + info.expressions[13]) * 0.5f));
                        }
                    }
                    else if (bs[i].Preset == BlendShapePreset.LookRight) {
                        if (vrmRole == null || vrmRole.runtimeConfigInfo == null || vrmRole.runtimeConfigInfo.mapList.Count == 0 || vrmRole.runtimeConfigInfo.mapList[15] == -1 || vrmRole.runtimeConfigInfo.mapList[12] == -1) {
                            mergedValuePair.Add(new KeyValuePair<BlendShapeKey, float>(bs[i], (info.expressions[15] + info.expressions[12]) * 0.5f));
                        }
                    }                    
                }
                // Only the presets added above are in this list.
                mergeBs.SetValues(mergedValuePair);
            }
            //angle

            var extendExps = AIHandler.cur_info[0].extend_exps;
            float headScale = 0.5f;
            float chestScale = 0.7f;
            // Angles arrive in radians and are turned into degrees. X and Y are negated, and the
            // result is halved for the neck. A yaw input of 0.2 gives about -11.46 degrees, so the
            // neck's Y is about -5.73.
            human2skeleton["Neck"].localEulerAngles = new Vector3(-extendExps[1] * Mathf.Rad2Deg, -extendExps[0] * Mathf.Rad2Deg, extendExps[2] * Mathf.Rad2Deg) * headScale;
            // Chest takes 0.6 of the first two angles and 0.2 of the third, then 0.7 of that, so
            // 0.42 and 0.14 overall. The same 0.2 input gives the chest a Y of about -4.81.
            human2skeleton["Chest"].localEulerAngles = new Vector3(-extendExps[1] * Mathf.Rad2Deg * 0.6f, -extendExps[0] * Mathf.Rad2Deg * 0.6f, extendExps[2] * Mathf.Rad2Deg * 0.2f)*chestScale;

            // Hands are reset to identity, and shoulders and arms take rotations from fixed
            // indexes of the first body entry. Each named bone must be in the map, or the lookup
            // throws KeyNotFoundException.
            if (AIHandler.body) {
                var bodyInfo = AIHandler.cur_body_info[0];
                human2skeleton["RightHand"].localRotation = Quaternion.identity;
                human2skeleton["RightShoulder"].localRotation = bodyInfo.rot[13];
                human2skeleton["RightUpperArm"].localRotation = bodyInfo.rot[16];
                human2skeleton["RightLowerArm"].localRotation = bodyInfo.rot[18];
                human2skeleton["LeftHand"].localRotation = Quaternion.identity;
                human2skeleton["LeftShoulder"].localRotation = bodyInfo.rot[14];
                human2skeleton["LeftUpperArm"].localRotation = bodyInfo.rot[17];
                human2skeleton["LeftLowerArm"].localRotation = bodyInfo.rot[19];
            }
        }
    }

    /// <summary>
    /// Shows one configured target at its max_v and zeroes every other bsInfo target, so max_v 0.8
    /// writes weight 80. A negative index zeroes them all, and the index must be below
    /// bsInfo.Count.
    /// </summary>
    public void PlayExpBlendShape(int index) {
        if (skins == null) {
            InitBody();
        }
        var bsArray = new float[vrmRole.runtimeConfigInfo.bsInfo.Count];
        if (index >= 0) {
            bsArray[index] = vrmRole.runtimeConfigInfo.bsInfo[index].max_v;
        }
        for (int i = 0; i < vrmRole.runtimeConfigInfo.bsInfo.Count; ++i) {
            skins[vrmRole.runtimeConfigInfo.bsInfo[i].idx_mesh].SetBlendShapeWeight(vrmRole.runtimeConfigInfo.bsInfo[i].idx_bs_in_mesh, 100f * bsArray[i]);
        }
    }

    /// <summary>
    /// Returns the world-space Y of the transform matched to Head, so it changes with where the
    /// model stands. It returns 0 when no Head was matched.
    /// </summary>
    public float GetRoleHeight() {
        if (av == null) {
            InitBody();
        }
        Transform head;
        if (human2skeleton.TryGetValue("Head", out head)) {
            return head.position.y;
        }
        return 0f;
    }
}
