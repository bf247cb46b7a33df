/*
 * Drives a humanoid Unity avatar from the shared AIHandler tracking data. Each LateUpdate turns
 * the face's head angles into neck and chest rotations and its expression coefficients into blend
 * shape weights; when body tracking is on, it also poses the arms on the mapped bones. InitBody
 * runs lazily on first use from LateUpdate, PlayExpBlendShape or GetRoleHeight: it caches the
 * avatar, bones and skinned meshes, builds a default blend shape table through io_initRuntimeInfo
 * when none was supplied, and fills the human-bone lookup. The isMapping flag stops all per-frame
 * driving, so a single shape chosen through PlayExpBlendShape stays visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefaultRoleDrive : MonoBehaviour
{
    /// <summary>
    /// Also acts as the initialized flag: every entry point calls InitBody while it is still null.
    /// </summary>
    private Avatar av;
    private Transform[] trans;
    /// <summary>
    /// Table entries point into this array by idx_mesh, so the renderer order found by InitBody
    /// must match the order used when the table was built.
    /// </summary>
    private SkinnedMeshRenderer[] skins;
    /// <summary>
    /// World-space height of the Head bone, captured once during InitBody.
    /// </summary>
    private float tall;
    public AppMain.RuntimeConfig runtimeConfigInfo;//驱动配置
    public bool isMapping;//是否映射中

    /// <summary>
    /// Builds a default table only when no populated one was assigned. It reads skins, so InitBody
    /// must fill that array first. Entries are appended mesh by mesh, then shape by shape within a
    /// mesh, which fixes the flat bsInfo indices that PlayExpBlendShape expects.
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
                        // Bias 0, gain 1 and a 0..1 clamp pass a tracked coefficient through
                        // unchanged until the table is tuned.
                        elemt.gain = 1;
                        elemt.min_v = 0f;
                        elemt.max_v = 1.0f;
                        try
                        {
                            // A name like "A12_Smile" selects a coefficient. The digits between
                            // the first "A" and the next "_" are one-based: IndexOf gives 0 and 3,
                            // Substring(1, 2) yields "12", and the entry uses coefficient 11.
                            if (elemt.bs_name.Contains("A"))
                            {
                                int idx_B = elemt.bs_name.IndexOf("A", 0);
                                int idx_E = elemt.bs_name.IndexOf("_", idx_B);
                                // With no "_" after the "A", IndexOf returns -1 and the entry
                                // keeps 52.
                                if (idx_E > 0)
                                {
                                    int index_Use = int.Parse(elemt.bs_name.Substring(idx_B + 1, idx_E - idx_B - 1)) - 1;
                                    // Parsed values of 53 or more keep the default. "A0_" gives
                                    // -1, which LateUpdate later treats as out of range and writes
                                    // as weight 0.
                                    if (index_Use < 52)
                                    {
                                        elemt.idx_bs_use = index_Use;
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A non-numeric segment makes int.Parse throw; the exception is only
                            // logged, and the entry is still added with its default index.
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
    /// Must finish before LateUpdate reads human2skeleton or skins. The av null checks at each
    /// entry point keep it to one run, which matters because Dictionary.Add throws on a human bone
    /// name already present.
    /// </summary>
    public void InitBody() {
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
            // Linear search per human bone: the first transform whose name equals the rig's bone
            // name is taken. Human bones with no match get no entry, and a later lookup by that
            // name would throw.
            foreach (Transform tran in trans)
            {
                if (tran.name == item.boneName)
                {
                    human2skeleton.Add(item.humanName, tran);
                    if (item.humanName == "Head")
                    {
                        // Read in world space at init time, so moving the role afterwards does not
                        // change what GetRoleHeight returns.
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
            // The chest follows the same angles more weakly: x and y at 0.6 × 0.7 = 0.42, z at 0.2
            // × 0.7 = 0.14. The same 0.2 rad gives about -4.81 degrees on y.
            human2skeleton["Chest"].localEulerAngles = new Vector3(-extend_exps[1] * Mathf.Rad2Deg * 0.6f, -extend_exps[0] * Mathf.Rad2Deg * 0.6f, extend_exps[2] * Mathf.Rad2Deg * 0.2f) * factor2;
            // 动态表情设置
            float[] v_bs = new float[runtimeConfigInfo.bsInfo.Count];
            for (int bi = 0; bi < runtimeConfigInfo.bsInfo.Count; bi++)
            {
                // Entries whose index falls outside the current coefficient array are driven to 0
                // rather than skipped. This includes the default 52 whenever the array holds 52 or
                // fewer values, and it clears any weight left by PlayExpBlendShape.
                if (runtimeConfigInfo.bsInfo[bi].idx_bs_use >= 0 && runtimeConfigInfo.bsInfo[bi].idx_bs_use < curInfo_face.expressions.Length)
                {
                    // Example: a coefficient of 0.8 with bias 0 and gain 1.5 gives 1.2, which the
                    // default max_v of 1 cuts back to 1.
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
                // All weights are computed first and written afterwards; the factor 100 turns the
                // stored 0..1 values into the 0..100 scale passed to SetBlendShapeWeight.
                skins[runtimeConfigInfo.bsInfo[bi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[bi].idx_bs_in_mesh, 100 * v_bs[bi]);
            }

            //肢体动作执行
            if (AIHandler.body)
            {
                // Only body slot 0 is used. Hands are reset to identity each frame, then
                // shoulders, upper arms and lower arms take rotations from fixed slots of cur.rot.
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
        // Every other entry stays 0, so only the chosen shape shows, at its max_v. The index is a
        // flat bsInfo position and must be within the table. The weights last only while isMapping
        // is true, since otherwise the next LateUpdate rewrites all of them.
        v_bs[index] = runtimeConfigInfo.bsInfo[index].max_v;//执行线性变换
        // 批量执行blendshape
        for (int bi = 0; bi < runtimeConfigInfo.bsInfo.Count; bi++)
        {
            skins[runtimeConfigInfo.bsInfo[bi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[bi].idx_bs_in_mesh, 100 * v_bs[bi]);
        }
    }
    /// <summary>
    /// Initializes if needed, then returns the Head height recorded by InitBody; it stays 0 when no
    /// Head bone was matched.
    /// </summary>
    public float GetRoleHeight() {
        if (av == null) { InitBody(); }
        return tall;
    }

    // private
    private Dictionary<string, Transform> human2skeleton = new Dictionary<string, Transform>();
}
