/*
 * Keeps the one live avatar as static state and switches it between the bundled prefab roles,
 * bundled and user custom roles, Live2D models and VRM files. Each Active* method follows the same
 * steps. It loads the role lists on first use, saves the camera pose for the outgoing role and
 * destroys that role. It then builds the new one under roleCurrent and sets curIndex and
 * roleTypeCurrent, whose setter raises OnRoleTypeChanged for listeners such as ScenesManager.
 * Custom roles get their tuning values pushed into a VirtualArchorHandler found under the role.
 * Expression queries go through a cached skinned mesh. ActiveEditRole and ActiveTemp form a pair
 * that swaps in the first prefab role and later restores the one it replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Live2D.Cubism.Framework.Json;
using UniGLTF;
using VRM;

namespace AppMain
{
    public class RoleManager
    {
        /// <summary>
        /// Prefabs loaded by InitRoles in rolePaths row order, so entry i is what ActiveDefault(i)
        /// instantiates; its Count also serves as the "already initialised" test in every Active*
        /// method.
        /// </summary>
        protected static List<UnityEngine.Object> defaultRoles = new List<UnityEngine.Object>();
        public static GameObject roleCurrent = null;
        public static Mesh roleMesh = null;
        private static int live2DIndex = -1;
        /// <summary>
        /// Each row is a folder and asset name pair handed to AssetsManager.LoadAsset; the row
        /// position is the default role index used by ActiveDefault.
        /// </summary>
        public static string[,] rolePaths = new string[5, 2]
        {
    { "roles", "nvhai.prefab"},
    { "roles", "nvpu2.prefab"},
            { "roles", "zhangyuniang2.prefab"},
    { "roles", "xionggui2.prefab"  },
    { "roles", "daxiaojie.prefab"  }
        };
        public static string[,] roleIconPaths = new string[5, 2]
        {
    { "roles", "预设角色头像1.png"},
    { "roles", "预设角色头像2.png"},
            { "roles", "预设角色头像5.png"},
    { "roles", "预设角色头像3.png"},
    { "roles", "预设角色头像4.png"}
        };

        public static string[] roleNames = { "波兔", "妹抖酱", "章鱼娘", "兄贵护士", "大小姐" };

        private static RoleType curType = RoleType.Null;
        public static RoleType[] roleTypes = new RoleType[5];
        /// <summary>
        /// The setter raises OnRoleTypeChanged on every assignment, even when the value is
        /// unchanged, so listeners also hear the Null that failed loads and Clear assign.
        /// </summary>
        public static RoleType roleTypeCurrent
        {
            get { return curType; }
            set
            {
                curType = value;
                OnRoleTypeChanged?.Invoke(value);
            }
        }

        private static TabIndex curTabIndex = TabIndex.Tab_Default;
        public static TabIndex CurTabIndex { get => curTabIndex; set => curTabIndex = value; }

        /// <summary>
        /// Together with tempIndex, this holds the role that ActiveEditRole replaced so that
        /// ActiveTemp can bring it back; Null means there is nothing to restore.
        /// </summary>
        private static RoleType tempType = RoleType.Null;
        //获取当前角色的信息方法
        public static void GetRoleInfo()
        {
            // Nothing is returned; the result leaves through MemoryMapper. With Newtonsoft's
            // default settings the enum is written as its numeric value.
            string jsontext = JsonConvert.SerializeObject(RoleManager.roleTypeCurrent);
            MemoryMapper.WriteString(jsontext);
        }
        public static void GetLive2DIndex()
        {
            // live2DIndex is -1 until a Live2D role loads and is only ever set by ActiveLive2D, so
            // after switching to another type it still holds the last Live2D index.
            string jsontext = JsonConvert.SerializeObject(RoleManager.live2DIndex);
            MemoryMapper.WriteString(jsontext);
        }
        //获取当前角色的信息方法
        public static string GetRoleInfo(out int type)
        {
            // The string's form depends on the type: the decimal prefab index for Default (for
            // example "3"), the role id for Custom, Live2D and VRM, "" after a failed or
            // out-of-range load, and null after Clear or before any load.
            type = (int)RoleManager.roleTypeCurrent;
            return curIndex;
        }
        private static string curIndex;
        private static string tempIndex;

        protected static string[,] dfuRolePath =
        {
            { "roles", "nvhai6.prefab"}
        };

        protected static UnityEngine.Object dfuObj = null;
        public static SkinnedMeshRenderer skin_ = null;
        /// <summary>
        /// The scan runs whenever the cached renderer is missing and a role exists. It keeps the
        /// last SkinnedMeshRenderer under the role whose mesh has more than ten blend shapes.
        /// Unity's overloaded bool makes a destroyed renderer count as missing, so a replaced role
        /// is rescanned, and a role with no such mesh is scanned again on every access.
        /// </summary>
        public static SkinnedMeshRenderer skin
        {
            get
            {
                if (!skin_ && roleCurrent)
                {
                    var skins = roleCurrent.GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (var s in skins)
                    {
                        if (s.sharedMesh.blendShapeCount > 10)
                        {
                            skin_ = s;
                        }
                    }
                }
                return skin_;
            }
        }

        /// <summary>
        /// Reads the bundled custom role set from the assets folder. A null parse result and any
        /// read or parse exception both leave an empty set, so defaultCustomRoles is not left null
        /// by this call.
        /// </summary>
        public static void InitCustomJson2Instance()
        {
            var defaultCustomRoleSetJson = FilePath.AssetsPath + "defaultRes/DefaultCustomRoleSet.json";
            try
            {
                defaultCustomRoles = JsonUtility.FromJson<BundleCustomRoleSet>(File.ReadAllText(defaultCustomRoleSetJson));
                if (defaultCustomRoles == null)
                    defaultCustomRoles = new BundleCustomRoleSet();
            }
            catch (Exception e)
            {
                defaultCustomRoles = new BundleCustomRoleSet();
                Debug.LogError(e.ToString());
            }
        }


        public static BundleCustomRoleSet defaultCustomRoles;
        /// <summary>
        /// Runs its body only while defaultRoles is empty. It adds one entry per row even when
        /// LoadAsset returns null, so Count reaches five on the first call and the guard stops it
        /// from running twice. The MToon shader load comes first and its result is not kept.
        /// </summary>
        public static void InitRoles()
        {
            if (defaultRoles.Count == 0)
            {
                AssetsManager.LoadAsset<Shader>("mtoon", "MToon.shader");

                // Length of a 2D array counts every element, so 5 rows × 2 columns = 10, and 10 /
                // 2 gives the five rows.
                for (int i = 0; i < rolePaths.Length / 2; i++)
                {
                    UnityEngine.Object obj = AssetsManager.LoadAsset<GameObject>(rolePaths[i, 0], rolePaths[i, 1]);
                    defaultRoles.Add(obj);
                }
                // The role data lists load only after the prefabs. ActiveDefault, ActiveCustom,
                // ActiveLive2D and ActiveVRM all read these lists right after calling InitRoles.
                InitCustomJson2Instance();
                CustomRoleData.Json2Instance();
                Live2DRoleData.Json2Instance();
                VRMRoleData.Json2Instance();
            }
        }
        //销毁角色
        private static void DestroyCurRole()
        {
            if (vrmContext != null)
            {
                vrmContext.DestroyRootAndResources();
                vrmContext = null;
            }
            if (roleCurrent != null)
            {
                UnityEngine.Object.DestroyImmediate(roleCurrent);
            }
        }

        /// <summary>
        /// Assigning Null raises OnRoleTypeChanged before ActiveTemp runs, and ActiveTemp may then
        /// load and announce the role saved by ActiveEditRole.
        /// </summary>
        public static void Clear()
        {
            UnityEngine.Object.DestroyImmediate(roleCurrent);
            curIndex = null;
            roleTypeCurrent = RoleType.Null;
            ActiveTemp();
        }

        public static void SetRoleVisible(bool visible)
        {
            if (roleCurrent != null)
            {
                roleCurrent.SetActive(visible);
            }
        }

        public static System.Action<RoleType> OnRoleTypeChanged;

        /// <summary>
        /// 获取载入模型的表情名称列表
        /// </summary>
        public static List<string> getExpNames()
        {
            // Names come back in blend shape index order; no skin gives an empty list.
            if (skin)
            {
                List<string> expNames = new List<string>();
                Mesh mesh = skin.sharedMesh;
                if (mesh != null)
                {
                    for (int i = 0; i < mesh.blendShapeCount; i++)
                    {
                        expNames.Add(mesh.GetBlendShapeName(i));
                    }
                }
                return expNames;
            }
            return new List<string>();
        }

        /// <summary>
        /// 获取当前载入模型的表情权重列表
        /// </summary>
        public static List<float> getExpValues()
        {
            // Weights are listed in the same order as getExpNames, so position i in both lists
            // refers to the same shape, and that position is the index setExp expects.
            if (skin)
            {
                List<float> weights = new List<float>();
                Mesh mesh = skin.sharedMesh;
                if (mesh != null)
                {
                    for (int i = 0; i < mesh.blendShapeCount; i++)
                    {
                        weights.Add(skin.GetBlendShapeWeight(i));
                    }
                }
                return weights;
            }
            return new List<float>();
        }

        public static void setExp(int index, float value)
        {
            if (skin)
            {
                skin.SetBlendShapeWeight(index, value);
            }
        }
        /// <summary>
        /// Index 0 to defaultRoles.Count - 1 picks a prefab. The next
        /// defaultCustomRoles.roles.Count values pick a bundled custom role. Any other index, -1
        /// included, leaves no role in place and leaves curIndex and roleTypeCurrent as they were.
        /// </summary>
        public static void ActiveDefault(int index)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            // SaveRolePlayerPos must run before DestroyCurRole, while roleCurrent, roleTypeCurrent
            // and curIndex still describe the outgoing role.
            SaveRolePlayerPos();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_Default;
            if (index != -1 && index < defaultRoles.Count)
            {
                roleCurrent = UnityEngine.Object.Instantiate(defaultRoles[index]) as UnityEngine.GameObject;
                curIndex = index.ToString();
                roleTypeCurrent = RoleType.Default;
                // Starts action 0 on the new prefab's Animator; PlayAction3D only acts once the
                // type is Default, so it must follow the assignment above.
                PlayAction3D(0);
            }
            else if (index >= defaultRoles.Count && index < (defaultRoles.Count + defaultCustomRoles.roles.Count))
            {
                // Example: with 5 prefabs and 3 bundled custom roles, index 6 gives idx 1 and
                // loads roles[1], while index 8 matches neither branch.
                int idx = index - defaultRoles.Count;
                BundleCustomRole role = defaultCustomRoles.roles[idx];
                string jsontext;
                GameObject model = CustomRoleLoader.loadmodel(role, out jsontext);
                // The loader's JSON is sent out even when the load fails. If model is null the
                // method returns with the old role already destroyed and no role set.
                MemoryMapper.WriteString(jsontext);
                if (model == null)
                {
                    curIndex = "";
                    roleTypeCurrent = RoleType.Null;
                    return;
                }
                // The loaded model is wrapped in a fresh root named by the role id, and
                // ParamApplyModel searches the children of that root. ParamApplyModel therefore
                // has to run after roleCurrent is assigned.
                roleCurrent = new GameObject(role.id);
                model.transform.SetParent(roleCurrent.transform);
                ParamApplyModel(role);
                curIndex = defaultCustomRoles.roles[idx].id;
                roleTypeCurrent = RoleType.Custom;
            }
        }

        /// <summary>
        /// True only for a non-empty id that is found in the bundled custom set.
        /// </summary>
        public static bool IsDefaultCustom(string id)
        {
            return !string.IsNullOrEmpty(id) && defaultCustomRoles.FindRole(id, out _);
        }

        /// <summary>
        /// Takes a bundled custom role by id. Unlike ActiveDefault, an empty or unknown id still
        /// sets curIndex to "" and the type to Null.
        /// </summary>
        public static void ActiveCustomDefault(string id)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            SaveRolePlayerPos();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_Default;
            if (!string.IsNullOrEmpty(id) && defaultCustomRoles.FindRole(id, out var role))
            {
                string jsontext;
                GameObject model = CustomRoleLoader.loadmodel(role, out jsontext);
                MemoryMapper.WriteString(jsontext);
                if (model == null)
                {
                    curIndex = "";
                    roleTypeCurrent = RoleType.Null;
                    return;
                }
                roleCurrent = new GameObject(role.id);
                model.transform.SetParent(roleCurrent.transform);
                ParamApplyModel(role);
                curIndex = id;
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                curIndex = "";
                roleTypeCurrent = RoleType.Null;
            }
        }

        /// <summary>
        /// Stashes the current type and index, then shows prefab 0 as Default "0". It neither saves
        /// the camera pose nor changes CurTabIndex. A second call before ActiveTemp overwrites the
        /// stash with Default and "0".
        /// </summary>
        public static void ActiveEditRole()
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            DestroyCurRole();
            roleCurrent = UnityEngine.Object.Instantiate(defaultRoles[0]) as UnityEngine.GameObject;
            tempType = roleTypeCurrent;
            tempIndex = curIndex;
            curIndex = "0";
            roleTypeCurrent = RoleType.Default;
        }

        /// <summary>
        /// Restores the stashed role through the matching Active* method, then clears the stash in
        /// every case, so a second call does nothing. A Default stash holds the prefab index as
        /// text, for example "2", and is parsed back before ActiveDefault is called.
        /// </summary>
        public static void ActiveTemp()
        {
            if (tempType != RoleType.Null && !string.IsNullOrEmpty(tempIndex))
            {
                int index;
                if (tempType == RoleType.Default && int.TryParse(tempIndex, out index))
                {
                    ActiveDefault(index);
                }
                else if (tempType == RoleType.Custom)
                {
                    // A bundled custom role is restored from the bundled set. Otherwise FindIndex
                    // returns -1 for an unknown id, and the Active* methods treat -1 as "no role"
                    // and end with type Null.
                    if (IsDefaultCustom(tempIndex))
                        ActiveCustomDefault(tempIndex);
                    else
                        ActiveCustom(CustomRoleData.data.roles.FindIndex((CustomRole f) => { return f.id == tempIndex; }));
                }
                else if (tempType == RoleType.Live2D)
                {
                    ActiveLive2D(Live2DRoleData.data.roles.FindIndex((Live2DRole f) => { return f.id == tempIndex; }));
                }
                else if (tempType == RoleType.VRM)
                {
                    ActiveVRM(VRMRoleData.data.roles.FindIndex((VRMRole f) => { return f.id == tempIndex; }));
                }
            }
            tempType = RoleType.Null;
            tempIndex = null;
        }

        /// <summary>
        /// The index is a position in the user custom list. curIndex becomes the role's id rather
        /// than the number, so ActiveTemp and the camera pose records later find the role by id.
        /// </summary>
        public static void ActiveCustom(int index)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            SaveRolePlayerPos();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_Custom;
            if (index != -1 && index < CustomRoleData.data.roles.Count)
            {
                var role = CustomRoleData.data.roles[index];
                string jsontext;
                GameObject model = CustomRoleLoader.loadmodel(role, out jsontext);
                MemoryMapper.WriteString(jsontext);
                if (model == null)
                {
                    curIndex = "";
                    roleTypeCurrent = RoleType.Null;
                    return;
                }
                roleCurrent = new GameObject(role.id);
                model.transform.SetParent(roleCurrent.transform);
                ParamApplyModel(role);
                curIndex = CustomRoleData.data.roles[index].id;
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                curIndex = "";
                roleTypeCurrent = RoleType.Null;
            }
        }

        /// <summary>
        /// Same load path as the index overload, with the user custom role looked up by id.
        /// </summary>
        public static void ActiveCustom(string id)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            SaveRolePlayerPos();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_Custom;
            if (!string.IsNullOrEmpty(id) && CustomRoleData.data.FindRole(id, out var role))
            {
                string jsontext;
                GameObject model = CustomRoleLoader.loadmodel(role, out jsontext);
                MemoryMapper.WriteString(jsontext);
                if (model == null)
                {
                    curIndex = "";
                    roleTypeCurrent = RoleType.Null;
                    return;
                }
                roleCurrent = new GameObject(role.id);
                model.transform.SetParent(roleCurrent.transform);
                ParamApplyModel(role);
                curIndex = id;
                roleTypeCurrent = RoleType.Custom;
            }
            else
            {
                curIndex = "";
                roleTypeCurrent = RoleType.Null;
            }
        }

        /// <summary>
        /// A role with no parameter sets asks ParamData for a default and makes it current. When
        /// modelParams is null, the ?. skips the add, curParam is still set, and the null test
        /// further down skips the tuning values. Colours and outline are pushed even when no
        /// parameter set matches curParam.
        /// </summary>
        public static void ParamApplyModel(CustomRole customRole)
        {
            if (customRole.modelParams == null || customRole.modelParams.Count == 0)
            {
                ModelParam param = ParamData.Json2Instance_default();
                if (param != null)
                {
                    customRole.curParam = param.name;
                    customRole.modelParams?.Add(param);
                }
            }
            if (roleCurrent != null)
            {
                VirtualArchorHandler virtualArchorHandler = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (virtualArchorHandler)
                {
                    //面捕
                    virtualArchorHandler.pupil_could_move = RoleManager.isPupilMove;

                    //阴影
                    virtualArchorHandler.outlineColor = customRole.skinColor;
                    virtualArchorHandler.outlineWidth = customRole.skinWidth;
                    virtualArchorHandler.mouthColor = customRole.mouthColor;
                    //参数化
                    if (customRole.modelParams != null)
                    {
                        // Picks the first set whose name equals curParam. No match leaves the
                        // handler's tuning fields as they were.
                        ModelParam param = customRole.modelParams.Find((ModelParam f) => { return f.name == customRole.curParam; });
                        if (param != null)
                        {
                            virtualArchorHandler.shape = param.hair_1;
                            virtualArchorHandler.velocity = param.hair_2;
                            // mouth_1 is split by sign. For example, -0.3 gives xiaozui 0.3 and
                            // dazui 0, 0.5 gives xiaozui 0 and dazui 0.5, and 0 gives 0 to both.
                            virtualArchorHandler.xiaozui = param.mouth_1 < 0 ? -param.mouth_1 : 0;
                            virtualArchorHandler.dazui = param.mouth_1 > 0 ? param.mouth_1 : 0;
                            virtualArchorHandler.jawopen = param.jawopen;
                            virtualArchorHandler.degree = param.mouth_2;
                            virtualArchorHandler.tgmoxingzhi = param.mouth_3;
                            virtualArchorHandler.moxingzhi = param.mouth_4;
                            // rotateLR drives both yaw fields and swingLR both roll fields, so
                            // each pair always receives the same value.
                            virtualArchorHandler.yaw_zuocelian = param.rotateLR;
                            virtualArchorHandler.yaw_youcelian = param.rotateLR;
                            virtualArchorHandler.roll_zuowaitou = param.swingLR;
                            virtualArchorHandler.roll_youwaitou = param.swingLR;
                            virtualArchorHandler.pitch_ditou = param.leanForward;
                            virtualArchorHandler.picch_yangtou = param.leanBack;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as the CustomRole overload but without the colours, so a single parameter
        /// set can be applied to the loaded role directly. It does nothing when there is no role,
        /// no param or no handler.
        /// </summary>
        public static void ParamApplyModel(ModelParam param)
        {
            if (roleCurrent != null && param != null)
            {
                VirtualArchorHandler virtualArchorHandler = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (virtualArchorHandler)
                {
                    //面捕
                    virtualArchorHandler.pupil_could_move = RoleManager.isPupilMove;

                    //参数化
                    virtualArchorHandler.shape = param.hair_1;
                    virtualArchorHandler.velocity = param.hair_2;
                    virtualArchorHandler.xiaozui = param.mouth_1 < 0 ? -param.mouth_1 : 0;
                    virtualArchorHandler.dazui = param.mouth_1 > 0 ? param.mouth_1 : 0;
                    virtualArchorHandler.jawopen = param.jawopen;
                    virtualArchorHandler.degree = param.mouth_2;
                    virtualArchorHandler.tgmoxingzhi = param.mouth_3;
                    virtualArchorHandler.moxingzhi = param.mouth_4;
                    virtualArchorHandler.yaw_zuocelian = param.rotateLR;
                    virtualArchorHandler.yaw_youcelian = param.rotateLR;
                    virtualArchorHandler.roll_zuowaitou = param.swingLR;
                    virtualArchorHandler.roll_youwaitou = param.swingLR;
                    virtualArchorHandler.pitch_ditou = param.leanForward;
                    virtualArchorHandler.picch_yangtou = param.leanBack;
                }
            }
        }

        public static bool isPupilMove = false;
        /// <summary>
        /// The flag is stored as well as applied because both ParamApplyModel overloads copy it, so
        /// a role loaded later picks up the current setting.
        /// </summary>
        public static void SetPupilMove(bool value)
        {
            isPupilMove = value;
            if (roleCurrent != null)
            {
                VirtualArchorHandler virtualArchorHandler = roleCurrent.GetComponentInChildren<VirtualArchorHandler>();
                if (virtualArchorHandler)
                {
                    //面捕
                    virtualArchorHandler.pupil_could_move = value;
                }
            }
        }

        /// <summary>
        /// The motion clips are cleared before anything else, so they are empty even when the index
        /// is out of range. Live2DRoleLoader.release runs before loadModel for each new model.
        /// </summary>
        public static void ActiveLive2D(int index)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            SaveRolePlayerPos();
            ActionManager.clips.Clear();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_Live2D;
            if (index != -1 && index < Live2DRoleData.data.roles.Count)
            {
                roleCurrent = new GameObject("Live2D");
                Live2DRoleLoader.release();
                Transform model = Live2DRoleLoader.loadModel(Live2DRoleData.data.roles[index].json);
                model.SetParent(roleCurrent.transform);
                // Every .json file under the motions folder, subfolders included, becomes one
                // legacy AnimationClip added to ActionManager.clips, all with the same name. The
                // Animation component is added only when that folder exists.
                if (Directory.Exists(Live2DRoleData.data.roles[index].motions))
                {
                    foreach (var x in Directory.GetFiles(Live2DRoleData.data.roles[index].motions, "*.json", SearchOption.AllDirectories))
                    {
                        AnimationClip ani = CubismMotion3Json.LoadFrom(File.ReadAllText(x)).ToAnimationClip(true, false, true, null);
                        ani.name = "lxq";
                        ActionManager.clips.Add(ani);
                    }
                    model.gameObject.AddComponent<Animation>();
                }
                model.GetComponent<live2Ddrive>().live2DRole = Live2DRoleData.data.roles[index];
                live2DIndex = index;
                curIndex = Live2DRoleData.data.roles[index].id;
                roleTypeCurrent = RoleType.Live2D;
            }
            else
            {
                curIndex = "";
                roleTypeCurrent = RoleType.Null;
            }

        }



        /// <summary>
        /// The Live2D model sits one level below the "Live2D" root, so both components are looked
        /// up among the children; the index selects a clip from ActionManager.clips.
        /// </summary>
        public static void PlayAction2D(int index)
        {
            var ani = roleCurrent.GetComponentInChildren<Animation>();
            var live2d = roleCurrent.GetComponentInChildren<live2Ddrive>();
            ActionManager.playAction(ani, live2d, index);
        }

        /// <summary>
        /// Reads the whole .vrm file into memory and builds it through VRMImporterContext. The
        /// context is kept in vrmContext so DestroyCurRole can free its resources. The root is
        /// reset to the origin with unit scale and no rotation, and a vrmDrive carrying the role
        /// data is added to it.
        /// </summary>
        public static void ActiveVRM(int index)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            SaveRolePlayerPos();
            DestroyCurRole();
            CurTabIndex = TabIndex.Tab_VRM;
            if (index != -1 && index < VRMRoleData.data.roles.Count)
            {
                vrmContext = new VRMImporterContext();
                byte[] VRMData = System.IO.File.ReadAllBytes(VRMRoleData.data.roles[index].vrm);
                vrmContext.ParseGlb(VRMData);
                vrmContext.Load();
                vrmContext.ShowMeshes();
                vrmContext.EnableUpdateWhenOffscreen();
                vrmContext.ShowMeshes();

                roleCurrent = vrmContext.Root;
                roleCurrent.transform.localPosition = new Vector3(0,0,0);
                roleCurrent.transform.localScale = Vector3.one;
                roleCurrent.transform.localRotation = Quaternion.Euler(0, 0, 0);
                roleCurrent.AddComponent<vrmDrive>().vrmRole = VRMRoleData.data.roles[index];
                curIndex = VRMRoleData.data.roles[index].id;
                roleTypeCurrent = RoleType.VRM;
            }
            else
            {
                curIndex = "";
                roleTypeCurrent = RoleType.Null;
            }
            // This runs on both branches. After a failed or out-of-range load roleCurrent is
            // destroyed, so PlayAction3D does nothing.
            PlayAction3D(0);
        }

        /// <summary>
        /// Acts only on Default and VRM roles, through the Animator on the role root. Turning root
        /// motion off keeps clips from moving that root.
        /// </summary>
        public static void PlayAction3D(int index)
        {
            if (roleCurrent)
            {
                if (roleTypeCurrent == RoleType.Default || roleTypeCurrent == RoleType.VRM)
                {
                    var ani = roleCurrent.GetComponent<Animator>();
                    ani.applyRootMotion = false;
                    ActionManager.playAction(ani, index);
                }
            }
        }

        /// <summary>
        /// A 3D role returns to action 0, and a Live2D role is handed -1 instead of a clip index.
        /// </summary>
        public static void StopAction()
        {
            if (roleCurrent)
            {
                if (roleTypeCurrent == RoleType.Default || roleTypeCurrent == RoleType.VRM)
                {
                    var ani = roleCurrent.GetComponent<Animator>();
                    ani.applyRootMotion = false;
                    ActionManager.playAction(ani, 0);
                }
                else if (roleTypeCurrent == RoleType.Live2D)
                {
                    var ani = roleCurrent.GetComponentInChildren<Animation>();
                    var live2d = roleCurrent.GetComponentInChildren<live2Ddrive>();
                    ActionManager.playAction(ani, live2d, -1);
                }
            }
        }

        /// <summary>
        /// Builds a throwaway camera at pos and rot, renders the scene into a temporary 512×512
        /// texture and writes it to path through LoadUtils.OutputRt. In orthographic mode the near
        /// plane is -2.7, so objects slightly behind the camera are still drawn; perspective mode
        /// uses 0.1. The view is rendered twice before it is read back.
        /// </summary>
        public static void genIcon(string path, Vector3 pos, Vector3 rot, bool ortho = true, float orthoSize = 5)
        {
            var cameraobj = new UnityEngine.GameObject("iconCamera");
            var target = cameraobj.AddComponent<UnityEngine.Camera>();
            target.transform.position = pos;
            target.transform.eulerAngles = rot;
            target.clearFlags = UnityEngine.CameraClearFlags.Color;

            target.orthographic = ortho;
            target.orthographicSize = orthoSize;
            target.nearClipPlane = ortho ? -2.7f : 0.1f;
            target.farClipPlane = 200f;
            target.rect = new UnityEngine.Rect(0, 0, 1, 1);

            // The texture is 512x512 with a default depth buffer. It is taken from Unity's
            // temporary pool and given back once the icon is written.
            var temprt = UnityEngine.RenderTexture.GetTemporary(512, 512);
            target.targetTexture = temprt;
            target.Render();
            target.Render();
            target.targetTexture = null;

            LoadUtils.OutputRt(temprt, path);
            UnityEngine.RenderTexture.ReleaseTemporary(temprt);
            UnityEngine.Object.DestroyImmediate(cameraobj);
        }

        /// <summary>
        /// Because Unity's == treats a destroyed object as null, a role destroyed by DestroyCurRole
        /// or Clear also comes back as null.
        /// </summary>
        public static GameObject GetCurRole()
        {
            if (roleCurrent == null)
                return null;
            else
                return roleCurrent;
        }

        /// <summary>
        /// Looks up the saved camera record by curIndex. Default roles, no role, and a null or
        /// empty id all return false, with trans left as a new, empty RoleTrans.
        /// </summary>
        public static bool GetCurRolePlayerTrans(out RoleTrans trans)
        {
            trans = new RoleTrans();
            if (roleCurrent != null && roleTypeCurrent != RoleType.Default && !string.IsNullOrEmpty(curIndex))
            {
                int index = RoleTransJson.data.roleTranss.FindIndex((RoleTrans f) => { return f.id == curIndex; });
                if (index != -1)
                {
                    trans = RoleTransJson.data.roleTranss[index];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Default roles try vrmDrive, DefaultRoleDrive and DefaultRoleDriveCustomBs on the root,
        /// in that order. VRM roles use vrmDrive. Custom and Live2D roles, a role with none of
        /// these drives, and no role all return 0.
        /// </summary>
        public static float GetCurRoleHeight()
        {
            if (roleCurrent != null)
            {
                if (roleTypeCurrent == RoleType.Default)
                {
                    var drive = roleCurrent.GetComponent<vrmDrive>();
                    if (drive != null)
                    {
                        return drive.GetRoleHeight();
                    }
                    var defaultDrive = roleCurrent.GetComponent<DefaultRoleDrive>();
                    if (defaultDrive != null)
                    {
                        return defaultDrive.GetRoleHeight();
                    }
                    var customBsDrive = roleCurrent.GetComponent<DefaultRoleDriveCustomBs>();
                    if (customBsDrive != null)
                    {
                        return customBsDrive.GetRoleHeight();
                    }
                }
                else if (roleTypeCurrent == RoleType.Custom)
                {

                }
                else if (roleTypeCurrent == RoleType.Live2D)
                {
                    var drive = roleCurrent.GetComponent<live2Ddrive>();
                    if (drive != null)
                    {
                    }
                }
                else if (roleTypeCurrent == RoleType.VRM)
                {
                    var drive = roleCurrent.GetComponent<vrmDrive>();
                    if (drive != null)
                    {
                        return drive.GetRoleHeight();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Non-null only while a VRM role is loaded; DestroyCurRole frees it and sets it back to
        /// null.
        /// </summary>
        static VRMImporterContext vrmContext;

        /// <summary>
        /// Keeps one camera record per role id, holding the main camera's position, euler angles
        /// and orthographic size. Default roles, no role, a null curIndex and a missing main camera
        /// are all skipped. An id that is already recorded is overwritten in place; a new id is
        /// added through AddItem.
        /// </summary>
        private static void SaveRolePlayerPos()
        {
            if (roleCurrent == null || roleTypeCurrent == RoleType.Default || curIndex == null)
                return;

            int index = RoleTransJson.data.roleTranss.FindIndex((RoleTrans f) => { return f.id == curIndex; });
            var camera = Camera.main;
            if (camera == null)
                return;
            if (index != -1)
            {
                RoleTransJson.data.roleTranss[index].playerPos = camera.transform.position;
                RoleTransJson.data.roleTranss[index].playerAng = camera.transform.eulerAngles;
                RoleTransJson.data.roleTranss[index].playerSize = camera.orthographicSize;
            }
            else
            {
                var cam = camera.transform;
                RoleTransJson.data.AddItem(curIndex, cam.position, cam.eulerAngles, camera.orthographicSize);
            }
        }
    }
}
