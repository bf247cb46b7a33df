/*
 * Drives a humanoid Unity avatar from AIHandler tracking data in the same way as DefaultRoleDrive.
 * LateUpdate rotates the neck and chest from head angles, writes clamped expression coefficients
 * to blend shapes and, with body tracking on, poses the arms. The difference is how the default
 * blend shape table is built: each shape name is matched against a fixed list of substrings that
 * give a one-based coefficient number, then shifted to zero-based. InitBody runs lazily from any
 * entry point, and isMapping stops per-frame driving so PlayExpBlendShape can hold one shape on
 * screen.
 */
using System.Collections.Generic;
using UnityEngine;
public class DefaultRoleDriveCustomBs : MonoBehaviour
{
    /// <summary>
    /// Null until InitBody runs, which makes it the flag every entry point checks before
    /// initializing.
    /// </summary>
    private Avatar av;
    private Transform[] trans;
    /// <summary>
    /// Table entries point into this array by idx_mesh, so renderer order must match the order at
    /// build time.
    /// </summary>
    private SkinnedMeshRenderer[] skins;
    /// <summary>
    /// Head bone's world y, recorded during InitBody and returned by GetRoleHeight.
    /// </summary>
    private float tall;
    public AppMain.RuntimeConfig runtimeConfigInfo;//驱动配置
    public bool isMapping;//是否映射中

    /// <summary>
    /// Leaves an assigned, non-empty table untouched; otherwise builds one entry per blend shape,
    /// mesh by mesh and shape by shape, which fixes the flat indices PlayExpBlendShape uses. It
    /// reads skins, so InitBody has to fill that array first.
    /// </summary>
    public void io_initRuntimeInfo()
    {
        // 优先从本地获取数据
        if (runtimeConfigInfo == null || runtimeConfigInfo.bsInfo == null || runtimeConfigInfo.bsInfo.Count == 0)
        {
            // 格式化数据
            runtimeConfigInfo = new AppMain.RuntimeConfig();
            runtimeConfigInfo.bsInfo = new List<AppMain.BsQudongElement>();
            for (int mi = 0; mi < skins.Length; mi++)
            {
                SkinnedMeshRenderer smr = skins[mi];
                if (smr && smr.sharedMesh && smr.sharedMesh.blendShapeCount > 0)
                {
                    for (int bi = 0; bi < smr.sharedMesh.blendShapeCount; bi++)
                    {
                        AppMain.BsQudongElement elemt = new AppMain.BsQudongElement();
                        elemt.idx_mesh = mi;
                        elemt.idx_bs_in_mesh = bi;
                        elemt.mesh_name = smr.name;
                        elemt.bs_name = smr.sharedMesh.GetBlendShapeName(bi);
                        // 默认值设置
                        elemt.idx_bs_use = 52;// 表情索引默认52【不启用】
                        elemt.bias = 0;
                        // Neutral mapping: with bias 0, gain 1 and a clamp of 0..1, a tracked
                        // coefficient passes through unchanged.
                        elemt.gain = 1;
                        elemt.min_v = 0f;
                        elemt.max_v = 1.0f;
                        try
                        {
                            // The five brow checks are separate ifs, so each one is tested. A
                            // later match overwrites an earlier one, and the else-if chain that
                            // follows can overwrite them again.
                            if (elemt.bs_name.Contains("BrowsD_L"))
                            {
                                elemt.idx_bs_use = 1;
                            }
                            if (elemt.bs_name.Contains("BrowsD_R"))
                            {
                                elemt.idx_bs_use = 2;
                            }
                            if (elemt.bs_name.Contains("BrowsU_C"))
                            {
                                elemt.idx_bs_use = 3;
                            }
                            if (elemt.bs_name.Contains("BrowsU_L"))
                            {
                                elemt.idx_bs_use = 4;
                            }
                            if (elemt.bs_name.Contains("BrowsU_R"))
                            {
                                elemt.idx_bs_use = 5;
                            }
                            // From here only the first matching substring in the chain counts, so
                            // order decides the result for names that contain more than one listed
                            // substring.
                            if (elemt.bs_name.Contains("EyeBlink_L"))
                            {
                                elemt.idx_bs_use = 9;
                            }
                            else if (elemt.bs_name.Contains("EyeBlink_R"))
                            {
                                elemt.idx_bs_use = 10;
                            }
                            else if (elemt.bs_name.Contains("JawOpen"))
                            {
                                // JawOpen, coefficient 25, becomes index 24 after the shift below.
                                elemt.idx_bs_use = 25;
                            }
                            else if (elemt.bs_name.Contains("MouthSmile_L"))
                            {
                                // The left and right smiles become 43 and 44 after the shift.
                                elemt.idx_bs_use = 44;
                            }
                            else if (elemt.bs_name.Contains("MouthSmile_R"))
                            {
                                elemt.idx_bs_use = 45;
                            }
                            else if (elemt.bs_name.Contains("MouthLeft"))
                            {
                                elemt.idx_bs_use = 33;
                            }
                            else if (elemt.bs_name.Contains("MouthRight"))
                            {
                                elemt.idx_bs_use = 39;
                            }
                            else if (elemt.bs_name.Contains("LipsFunnel"))
                            {
                                elemt.idx_bs_use = 32;
                            }
                            else if (elemt.bs_name.Contains("LipsPucker"))
                            {
                                elemt.idx_bs_use = 38;
                            }
                            else if (elemt.bs_name.Contains("JawOpen"))
                            {
                                elemt.idx_bs_use = 25;
                            }
                            else if (elemt.bs_name.Contains("eyeLookDown_L"))
                            {
                                // The eye-look checks use a lowercase "eye" prefix. Contains is
                                // case-sensitive, so a name spelled "EyeLookDown_L" falls through
                                // and keeps 52.
                                elemt.idx_bs_use = 11;
                            }
                            else if (elemt.bs_name.Contains("eyeLookDown_R"))
                            {
                                elemt.idx_bs_use = 12;
                            }
                            else if (elemt.bs_name.Contains("eyeLookIn_L"))
                            {
                                elemt.idx_bs_use = 13;
                            }
                            else if (elemt.bs_name.Contains("eyeLookIn_R"))
                            {
                                elemt.idx_bs_use = 14;
                            }
                            else if (elemt.bs_name.Contains("eyeLookOut_L"))
                            {
                                elemt.idx_bs_use = 15;
                            }
                            else if (elemt.bs_name.Contains("eyeLookOut_R"))
                            {
                                elemt.idx_bs_use = 16;
                            }
                            else if (elemt.bs_name.Contains("eyeLookUp_L"))
                            {
                                elemt.idx_bs_use = 17;
                            }
                            else if (elemt.bs_name.Contains("eyeLookUp_R"))
                            {
                                elemt.idx_bs_use = 18;
                            }
                            else if (elemt.bs_name.Contains("EyeOpen_L"))
                            {
                                // The EyeOpen entries use 21 and 22, which become 20 and 21.
                                elemt.idx_bs_use = 21;
                            }
                            else if (elemt.bs_name.Contains("EyeOpen_R"))
                            {
                                elemt.idx_bs_use = 22;
                            }
                            else if (elemt.bs_name.Contains("MouthDimple_L"))
                            {
                                // The dimple and frown entries, 28 to 31, become 27 to 30; for
                                // example, "MouthFrown_L" ends at 29.
                                elemt.idx_bs_use = 28;
                            }
                            else if (elemt.bs_name.Contains("MouthDimple_R"))
                            {
                                elemt.idx_bs_use = 29;
                            }
                            else if (elemt.bs_name.Contains("MouthFrown_L"))
                            {
                                elemt.idx_bs_use = 30;
                            }
                            else if (elemt.bs_name.Contains("MouthFrown_R"))
                            {
                                elemt.idx_bs_use = 31;
                            }

                            // The table's numbers are one-based; this converts any match to a
                            // zero-based coefficient index, so "EyeBlink_L" goes from 9 to 8,
                            // while unmatched entries keep 52.
                            if (elemt.idx_bs_use != 52)
                            {
                                elemt.idx_bs_use = elemt.idx_bs_use - 1;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The exception is only logged; the entry is still added with whatever
                            // index was set before it.
                            Debug.Log(ex);
                        }
                        // 添加
                        runtimeConfigInfo.bsInfo.Add(elemt);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills av, trans and skins, builds the table, then links each rig human bone name to its
    /// transform. The av checks keep it to a single run, which matters because Dictionary.Add
    /// throws on a repeated key.
    /// </summary>
    public void InitBody()
    {
        // 初始化avatar
        av = this.GetComponent<Animator>().avatar;
        // 获取全部骨骼信息
        trans = this.GetComponentsInChildren<Transform>();
        // 获取转换器配置信息
        HumanBone[] huBones = av.humanDescription.human;
        // 获取身体面部蒙皮信息
        skins = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        // 导入运行时配置
        io_initRuntimeInfo();
        // 匹配获取待转动骨骼
        foreach (HumanBone item in huBones)
        {
            // The first transform whose name equals the bone name wins. Bones with no match are
            // left out of the dictionary, and a later lookup by that name would throw.
            foreach (Transform tran in trans)
            {
                if (tran.name == item.boneName)
                {
                    human2skeleton.Add(item.humanName, tran);
                    if (item.humanName == "Head")
                    {
                        // Taken in world space at init time, so later moves of the role do not
                        // update it.
                        tall = tran.position.y;
                    }
                    break;
                }
            }
        }
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    void LateUpdate()
    {
        if (!isMapping)
        {
            if (av == null)
            {
                InitBody();
            }
            // 当前情绪状态
            AIHandler.KsFaceInfo curInfo_face = AIHandler.cur_info[runtimeConfigInfo.ai_face_type];
            float[] extend_exps = AIHandler.cur_info[0].extend_exps;
            float factor = 0.5f;//头部转动的幅值系数
            float factor2 = 0.7f;//chest部转动幅值系数
            //头部动作执行
            human2skeleton["Neck"].localEulerAngles = new Vector3(-extend_exps[1] * Mathf.Rad2Deg, -extend_exps[0] * Mathf.Rad2Deg, extend_exps[2] * Mathf.Rad2Deg) * factor;
            // The chest scale is 0.42 on x and y and 0.14 on z; the same 0.4 rad gives about 3.21
            // degrees of chest z.
            human2skeleton["Chest"].localEulerAngles = new Vector3(-extend_exps[1] * Mathf.Rad2Deg * 0.6f, -extend_exps[0] * Mathf.Rad2Deg * 0.6f, extend_exps[2] * Mathf.Rad2Deg * 0.2f) * factor2;
            // 动态表情设置
            float[] v_bs = new float[runtimeConfigInfo.bsInfo.Count];
            for (int bi = 0; bi < runtimeConfigInfo.bsInfo.Count; bi++)
            {
                // Unmapped entries (52) and any index beyond the coefficient array are set to 0,
                // so every table entry gets a weight each frame.
                if (runtimeConfigInfo.bsInfo[bi].idx_bs_use >= 0 && runtimeConfigInfo.bsInfo[bi].idx_bs_use < curInfo_face.expressions.Length)
                {
                    // Bias is added before gain, then the result is clamped: 0.3 with bias 0.1 and
                    // gain 2 gives 0.8, inside the default 0..1 range.
                    float v_tmp = (curInfo_face.expressions[runtimeConfigInfo.bsInfo[bi].idx_bs_use] + runtimeConfigInfo.bsInfo[bi].bias) * runtimeConfigInfo.bsInfo[bi].gain;
                    if (v_tmp < runtimeConfigInfo.bsInfo[bi].min_v)
                    {
                        v_tmp = runtimeConfigInfo.bsInfo[bi].min_v;
                    }
                    if (v_tmp > runtimeConfigInfo.bsInfo[bi].max_v)
                    {
                        v_tmp = runtimeConfigInfo.bsInfo[bi].max_v;
                    }
                    v_bs[bi] = v_tmp;
                }
                else
                {
                    v_bs[bi] = 0;
                }
            }
            // 批量执行blendshape
            for (int bi = 0; bi < runtimeConfigInfo.bsInfo.Count; bi++)
            {
                // All weights are computed first and written afterwards; the factor 100 turns 0..1
                // values into the 0..100 scale passed to SetBlendShapeWeight.
                skins[runtimeConfigInfo.bsInfo[bi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[bi].idx_bs_in_mesh, 100 * v_bs[bi]);
            }

            //肢体动作执行
            if (AIHandler.body)
            {
                // Only body slot 0 is used. The hands are reset to identity, and the shoulder,
                // upper arm and lower arm take rotations from fixed slots of cur.rot.
                AIHandler.KsBodyInfo cur = AIHandler.cur_body_info[0];
                //右手
                human2skeleton["RightHand"].localRotation = Quaternion.identity;
                human2skeleton["RightShoulder"].localRotation = cur.rot[13];
                human2skeleton["RightUpperArm"].localRotation = cur.rot[16];
                human2skeleton["RightLowerArm"].localRotation = cur.rot[18];
                //左手
                human2skeleton["LeftHand"].localRotation = Quaternion.identity;
                human2skeleton["LeftShoulder"].localRotation = cur.rot[14];
                human2skeleton["LeftUpperArm"].localRotation = cur.rot[17];
                human2skeleton["LeftLowerArm"].localRotation = cur.rot[19];
            }

        }
    }
    // 外部接口
    public void PlayExpBlendShape(int index)
    {
        // 初始化
        if (av == null)
        {
            InitBody();
        }
        // 设置权重
        float[] v_bs = new float[runtimeConfigInfo.bsInfo.Count];
        // The index is a flat bsInfo position and must be in range; all other shapes are written
        // as 0. LateUpdate overwrites these weights on its next run unless isMapping is true.
        v_bs[index] = runtimeConfigInfo.bsInfo[index].max_v;//执行线性变换
        // 批量执行blendshape
        for (int bi = 0; bi < runtimeConfigInfo.bsInfo.Count; bi++)
        {
            skins[runtimeConfigInfo.bsInfo[bi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[bi].idx_bs_in_mesh, 100 * v_bs[bi]);
        }
    }
    /// <summary>
    /// Returns the recorded Head height after initializing if needed; it stays 0 when no Head bone
    /// was matched.
    /// </summary>
    public float GetRoleHeight()
    {
        if (av == null) { InitBody(); }
        return tall;
    }

    // private
    private Dictionary<string, Transform> human2skeleton = new Dictionary<string, Transform>();
    public List<string> map = new List<string>();
}
