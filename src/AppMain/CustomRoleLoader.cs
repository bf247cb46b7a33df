/*
 * Builds a character GameObject from a role's FBX file and texture files. loadmodel first makes
 * sure the role's face, body and chest textures sit in a small static cache keyed by modelAddress,
 * evicting the least recently used entry when six are held, then loads the FBX bytes through
 * TriLib's AssetLoader. It walks the bones under skeleton_root breadth first, attaching SpringBone
 * and ChestSpringBone components by bone name and depth, hands them to a VirtualArchorHandler, and
 * gives each renderer a new material bound to the cached textures. Static fields hold the cache,
 * the last load's meshes and materials, and two mask textures, so later calls destroy what earlier
 * loads made.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TriLib;
using System;

namespace AppMain
{
    public class CustomRoleLoader
    {
        /// <summary>
        /// Mask textures bound to every material made for a renderer named lian; checkInit loads
        /// them once.
        /// </summary>
        private static Texture2D maskTex = null;
        private static Texture2D maskMouth = null;
        /// <summary>
        /// Resources.Load yields null when an asset is missing, so a missing mask is looked up
        /// again on the next call.
        /// </summary>
        private static void checkInit()
        {
            if (maskTex == null)
            {
                maskTex = (Texture2D)Resources.Load("Texture/outline_mask");
            }
            if (maskMouth == null)
            {
                maskMouth = (Texture2D)Resources.Load("Texture/shetou_mask");
            }
        }

        /// <summary>
        /// Holds one role's face, body and chest textures; the instance owns them and release
        /// destroys them.
        /// </summary>
        private class RoleInfo
        {
            public Texture2D face;
            public Texture2D body;
            public Texture2D chest;
            /// <summary>
            /// -1 marks an entry never used; loadmodel stamps it right after caching, so eviction
            /// always compares real times.
            /// </summary>
            public float timestamp = -1;

            public bool load(CustomRole role)
            {
                face = role.LoadTexture(role.facetex);
                body = role.LoadTexture(role.bodytex);
                chest = body != null ? LoadUtils.getChestTexture(body) : null;
                // All three textures are required; a partial load is reported as failure, and the
                // caller then releases the textures that did load.
                return face != null && body != null && chest != null;
            }

            public void updateTimestamp()
            {
                timestamp = Time.realtimeSinceStartup;
            }

            public void release()
            {
                if (face != null)
                {
                    UnityEngine.Object.Destroy(face);
                    face = null;
                }
                if (body != null)
                {
                    UnityEngine.Object.Destroy(body);
                    body = null;
                }
                if (chest != null)
                {
                    UnityEngine.Object.Destroy(chest);
                    chest = null;
                }
            }
        }

        /// <summary>
        /// At most six roles' textures stay cached; loadmodel evicts the entry with the oldest
        /// timestamp before adding a seventh.
        /// </summary>
        private static readonly int CACHE_SIZE = 6;
        //角色贴图资源缓存池
        private static Dictionary<string, RoleInfo> textures = new Dictionary<string, RoleInfo>();

        /// <summary>
        /// Materials created by the most recent load; the next load that reaches the renderer pass
        /// destroys them.
        /// </summary>
        private static List<Material> materials = new List<Material>();

        /// <summary>
        /// MeshData of the most recent FBX load; its meshes are destroyed at the start of the next
        /// loadmodel call, so only the latest model keeps its meshes.
        /// </summary>
        private static MeshData[] meshs = null;

        /// <summary>
        /// Releases and forgets one role's cached textures; an address that is not cached is
        /// ignored.
        /// </summary>
        public static void RemoveCache(string modelAddress)
        {
            if (textures.ContainsKey(modelAddress))
            {
                textures[modelAddress].release();
                textures.Remove(modelAddress);
            }
        }

        /// <summary>
        /// Returns the new model with result set to "succeed", or null with an error text in
        /// result. Textures are loaded before the FBX is read: a texture failure returns without
        /// touching the FBX, and any exception after that is caught, logged and turned into a
        /// failure.
        /// </summary>
        public static GameObject loadmodel(CustomRole role, out string result)
        {
            checkInit();
            // Meshes from the previous load are destroyed even if this call fails later.
            if (meshs != null)
            {
                for (int i = 0; i < meshs.Length; i++)
                {
                    UnityEngine.Object.Destroy(meshs[i].Mesh);
                }
            }
            // Eviction runs only when this address is not cached and the cache is full. Example:
            // six entries stamped 2, 5, 9, 11, 14 and 20 seconds; loading a new address releases
            // the one stamped 2, leaving five, and the new entry makes six again. If the new load
            // then fails, the evicted entry stays gone.
            if (!textures.ContainsKey(role.modelAddress) && textures.Count >= CACHE_SIZE)
            {
                string key = null;
                float min = float.MaxValue;
                foreach (string v in textures.Keys)
                {
                    RoleInfo obj = textures[v];
                    if (obj.timestamp < min)
                    {
                        min = obj.timestamp;
                        key = v;
                    }
                }
                if (key != null)
                {
                    textures[key].release();
                    textures.Remove(key);
                }
            }
            if (!textures.ContainsKey(role.modelAddress))
            {
                RoleInfo info = new RoleInfo();
                // On failure the textures that did load are destroyed and nothing is cached for
                // this address.
                if (info.load(role))
                {
                    textures[role.modelAddress] = info;
                }
                else
                {
                    info.release();
                    result = "表情贴图错误";
                    return null;
                }
            }

            // Every successful lookup, cached or new, refreshes the stamp, so recently used roles
            // survive eviction.
            textures[role.modelAddress].updateTimestamp();

            // The loader is disposed when the block ends, on success and on failure.
            using (var assetLoader = new AssetLoader())
            {
                GameObject mGameObject = null;
                try
                {
                    AssetLoaderOptions assetLoaderOptions = AssetLoaderOptions.CreateInstance();
                    assetLoaderOptions.RotationAngles = new Vector3(0, 180, 0);
                    assetLoaderOptions.AutoPlayAnimations = true;
                    assetLoaderOptions.UseOriginalPositionRotationAndScale = true;
                    string fbx = role.fbx;
                    var bytes = role.LoadGameObject(fbx);
                    // The file name is passed with the bytes; a missing FBX makes LoadGameObject
                    // throw into the catch below.
                    mGameObject = assetLoader.LoadFromMemory(bytes, fbx, assetLoaderOptions);

                    meshs = assetLoader.MeshData;
                    // The root is renamed and given a fixed scale, identity rotation and local
                    // position, replacing what the loader set.
                    mGameObject.name = "newmodel";
                    mGameObject.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
                    mGameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0.0f, 0.0f));
                    mGameObject.transform.localPosition = new Vector3(0.0f, 1f, 0.0f);

                    Transform Skeleton = null;
                    SpringManager SpringManager = null;
                    ChestVibrate cv = null;
                    List<VRM.ChestSpringBone> bufferChestSpringBones = null;
                    List<SpringBone> bufferSpringBone = null;
                    //挂载顶级骨骼
                    foreach (Transform transform in mGameObject.GetComponentsInChildren<Transform>())
                    {
                        // No break follows a match, so if several transforms are named
                        // skeleton_root the last one found is used, and a SpringManager is added
                        // to it when missing.
                        if (transform.name == "skeleton_root")
                        {
                            Skeleton = transform;
                            SpringManager = transform.GetComponent<SpringManager>();
                            if (SpringManager == null)
                            {
                                SpringManager = transform.gameObject.AddComponent<SpringManager>();
                            }
                        }
                    }
                    //迭代骨骼挂重力脚本与预处理部分后续需要用到的参数
                    if (Skeleton != null)
                    {
                        // The walk is breadth first: numLayerMark is the level of the node being
                        // processed, starting at 1 for the first queued level,
                        // numLayerElemRemainder counts nodes left on that level, and numLayerElem
                        // counts nodes queued for the next.
                        Queue<Transform> queue = new Queue<Transform>();
                        int numLayer = 1;            //第几层
                        int numLayerElemRemainder = 0;   //当前层还有几个元素
                        int numLayerElem = 0;            //下一层有几个元素
                        int numLayerMark = 0;
                        // A direct child of skeleton_root that has children is not processed
                        // itself; its children form level 1 instead, while a childless direct
                        // child is queued at level 1 itself.
                        foreach (Transform transform in Skeleton.transform)
                        {

                            if (transform.childCount > 0)
                            {
                                foreach (Transform child in transform)
                                {
                                    queue.Enqueue(child);
                                    numLayerElem++;
                                }
                            }
                            else
                            {
                                queue.Enqueue(transform);
                                numLayerElem++;
                            }

                        }
                        // This always runs once, since the remainder starts at 0, and opens level
                        // 1 with every node just queued.
                        if (numLayerElemRemainder == 0)
                        {
                            numLayerMark++;
                            numLayerElemRemainder = numLayerElem;
                            numLayerElem = 0;
                        }
                        bufferChestSpringBones = new List<VRM.ChestSpringBone>();
                        bufferSpringBone = new List<SpringBone>();
                        while (queue.Count > 0)
                        {
                            // The name rules compute layer as numLayerMark minus one of these
                            // offsets, and only layers 0 to 4 have rules; a bone outside that
                            // range keeps whatever an earlier rule set, usually zero.
                            int bangs_range_start = 7;
                            int cut_range_start = 4;

                            Transform temp = queue.Dequeue();
                            numLayerElemRemainder--;
                            //目前只挂载重力脚本，编辑部分控制
                            if (numLayer == 1)
                            {
                                // numLayer never changes from 1, so this block runs for every
                                // dequeued bone; stiffness and drag start at zero with a small
                                // downward springForce.
                                float stiff_value = 0;
                                float drag_value = 0;
                                Vector3 springForce = new Vector3(0, -0.05f, 0);
                                // Name rules apply only to bones without a SpringBone; a bone that
                                // already has one skips them and gets zero stiffness and drag and
                                // the default force written below.
                                SpringBone spring = temp.GetComponent<SpringBone>();
                                if (spring == null)
                                {
                                    // The checks are separate ifs, so when a name matches several
                                    // patterns, the last matching rule that assigns values wins.
                                    if (temp.name.Contains("body") || temp.name.Contains("overhead") || temp.name.Contains("arms") || temp.name.Contains("suogu"))
                                    {
                                        stiff_value = 0;
                                        drag_value = 0;
                                    }
                                    if (temp.name.Contains("binjiao"))
                                    {
                                        stiff_value = 0;
                                        drag_value = 0;
                                    }
                                    if (temp.name.Contains("mawei"))
                                    {
                                        stiff_value = 0;
                                        drag_value = 0;
                                    }

                                    // Example: a liuhai bone on level 9 gives layer 9 - 7 = 2, so
                                    // stiffness 0.5 and drag 0.5; on level 12 the layer is 5, no
                                    // branch matches and the values stay as they were.
                                    if (temp.name.Contains("liuhai"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.5f;
                                            drag_value = 0.5f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.2f;
                                            drag_value = 0.3f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.3f;
                                        }
                                    }
                                    if (temp.name.Contains("houtoushi_deformable"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.5f;
                                            drag_value = 0.5f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.2f;
                                            drag_value = 0.3f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.3f;
                                        }
                                    }
                                    if (temp.name.Contains("qiantoushi_deformable"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.5f;
                                            drag_value = 0.5f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.2f;
                                            drag_value = 0.3f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.3f;
                                        }
                                    }

                                    // This group uses the smaller offset 4: a shenshi_deformable
                                    // bone on level 6 gives layer 2, stiffness 0.3 and drag 0.5.
                                    if (temp.name.Contains("shenshi_deformable") || temp.name.Contains("acc"))
                                    {
                                        int layer = numLayerMark - cut_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.3f;
                                            drag_value = 0.5f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.05f;
                                            drag_value = 0.05f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.01f;
                                            drag_value = 0.05f;
                                        }
                                    }
                                    // Here layers 0 to 2 all stay at zero, so springs start from
                                    // layer 3.
                                    if (temp.name.Contains("shuqianfa"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 1 || layer == 2)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.01f;
                                            drag_value = 0.01f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.3f;
                                        }
                                    }
                                    // daimao sets its own springForce for layers 2 to 4, replacing
                                    // the default.
                                    if (temp.name.Contains("daimao"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.04f;
                                            drag_value = 0.09f;
                                            springForce = new Vector3(0, 0, 0);
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.3f;
                                            drag_value = -0.3f;
                                            springForce = new Vector3(-0.7f, -1f, 0);
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 1f;
                                            drag_value = 0.5f;
                                            springForce = new Vector3(0, 0, 0);
                                        }
                                    }
                                    if (temp.name.Contains("lianfa"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.1f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.05f;
                                            drag_value = 0.1f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.03f;
                                            drag_value = 0.1f;
                                        }
                                    }
                                    if (temp.name.Contains("erhoufa"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.1f;
                                            drag_value = 0.1f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.05f;
                                            drag_value = 0.1f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.03f;
                                            drag_value = 0.1f;
                                        }
                                    }
                                    if (temp.name.Contains("houchangfa") || temp.name.Contains("shuangmawei"))
                                    {
                                        int layer = numLayerMark - bangs_range_start;
                                        if (layer == 0 || layer == 1)
                                        {
                                            stiff_value = 0;
                                            drag_value = 0;
                                        }
                                        else if (layer == 2)
                                        {
                                            stiff_value = 0.3f;
                                            drag_value = 0.5f;
                                        }
                                        else if (layer == 3)
                                        {
                                            stiff_value = 0.05f;
                                            drag_value = 0.05f;
                                        }
                                        else if (layer == 4)
                                        {
                                            stiff_value = 0.01f;
                                            drag_value = 0.05f;
                                        }
                                    }
                                    // A SpringBone is added only when a rule gave positive
                                    // stiffness or drag; bones left at zero get no component and
                                    // are not passed to the SpringManager.
                                    if (stiff_value > 0 || drag_value > 0)
                                    {
                                        spring = temp.gameObject.AddComponent<SpringBone>();
                                    }
                                }
                                if (spring != null)
                                {
                                    spring.stiffnessForce = stiff_value;
                                    spring.dragForce = drag_value;
                                    spring.springForce = springForce;
                                    bufferSpringBone.Add(spring);
                                    // The loop leaves child set to the last child transform; a
                                    // leaf bone keeps the component's existing child value.
                                    foreach (Transform tran in temp.transform)
                                    {
                                        spring.child = tran;
                                    }
                                }

                                // Bones whose names contain chest_2 or chest_3 get a
                                // ChestSpringBone rooted at themselves; an existing one keeps its
                                // settings, and either way it is collected for the anchor handler.
                                if (temp.name.Contains("chest_2") || temp.name.Contains("chest_3"))
                                {
                                    VRM.ChestSpringBone Chestspring = temp.gameObject.GetComponent<VRM.ChestSpringBone>();
                                    if (Chestspring == null)
                                    {
                                        Chestspring = temp.gameObject.AddComponent<VRM.ChestSpringBone>();
                                        Chestspring.m_stiffnessForce = 1.5f;
                                        Chestspring.m_dragForce = 0.05f;
                                        Chestspring.RootBones = new List<Transform>() { temp };
                                    }
                                    bufferChestSpringBones.Add(Chestspring);
                                }
                            }
                            // Both branches queue the child, so every child goes one level down
                            // and is counted for the next level.
                            foreach (Transform tran in temp.transform)
                            {
                                if (tran.childCount > 0)
                                {
                                    queue.Enqueue(tran);
                                    numLayerElem++;
                                }
                                else
                                {
                                    queue.Enqueue(tran);
                                    numLayerElem++;
                                }
                            }
                            // When the last node of a level is dequeued, the next level begins
                            // with the count gathered meanwhile. Example: level 1 holds 3 bones
                            // with 2, 0 and 1 children; after the third dequeue the mark becomes 2
                            // with 3 nodes remaining.
                            if (numLayerElemRemainder == 0)
                            {
                                numLayerMark++;
                                numLayerElemRemainder = numLayerElem;
                                numLayerElem = 0;
                            }
                        }
                    }
                    //挂载虚拟锚控制脚本
                    if (mGameObject)
                    {
                        // The handler is reused or added on the root; SpringManager is non-null
                        // whenever bufferSpringBone is set, since both are filled only in the
                        // skeleton_root branch.
                        VirtualArchorHandler virtual_Archor = mGameObject.GetComponent<VirtualArchorHandler>();
                        if (virtual_Archor == null)
                        {
                            virtual_Archor = mGameObject.AddComponent<VirtualArchorHandler>();
                        }
                        if (bufferSpringBone != null)
                        {
                            SpringManager.springBones = bufferSpringBone.ToArray();
                            virtual_Archor.springManager = SpringManager;
                        }
                        if (cv != null)
                        {
                            virtual_Archor.chestVibrate = cv;
                        }
                        if (bufferChestSpringBones != null)
                        {
                            virtual_Archor.bufferChestSpringBones = bufferChestSpringBones;
                        }
                        // Both calls run after the spring manager and the chest bone list have
                        // been assigned.
                        virtual_Archor.io_initRuntimeInfo();
                        virtual_Archor.io_dumpRuntimeInfo();
                    }

                    // Materials from the previous load are destroyed before new ones are made, so
                    // afterwards the list holds only this model's materials.
                    for (int i = 0; i < materials.Count; i++)
                    {
                        UnityEngine.Object.Destroy(materials[i]);
                    }
                    materials.Clear();
                    Transform[] transforms = mGameObject.GetComponentsInChildren<Transform>();
                    for (int i = 0; i < transforms.Length; i++)
                    {
                        // A SkinnedMeshRenderer is preferred; a transform with neither renderer is
                        // skipped.
                        Renderer renderer = transforms[i].GetComponent<SkinnedMeshRenderer>();
                        if (renderer == null)
                        {
                            renderer = transforms[i].GetComponent<MeshRenderer>();
                        }
                        if (renderer)
                        {
                            Texture texture = null;
                            string type = "body";
                            // The exact names lian, jiemao and meimao take the face texture, names
                            // containing chest take the chest texture, and every other renderer
                            // the body texture.
                            if (renderer.name == "lian" || renderer.name == "jiemao" || renderer.name=="meimao")
                            {
                                texture = textures[role.modelAddress].face;
                                type = "face";
                            }
                            else if (renderer.name.Contains("chest"))
                            {
                                texture = textures[role.modelAddress].chest;
                                type = "chest";
                            }
                            else
                            {
                                texture = textures[role.modelAddress].body;
                            }
                            Material material = null;
                            if (type == "body")
                            {
                                material = new Material(Shader.Find("Unlit/Transparent_AlphaAdd"));
                                // Body parts need a numeric suffix after the last underscore to
                                // order their drawing. Example: a renderer named hair_12 gets
                                // renderQueue 3012; a name with no underscore, or a non-numeric
                                // suffix, fails TryParse.
                                if (!int.TryParse(renderer.name.Split('_').Last(), out var order))
                                {
                                    // A bad name destroys the whole model and returns null; the
                                    // textures stay cached and materials already made stay in the
                                    // list for the next load to destroy.
                                    result = $"结果的蒙皮：{renderer.name} 名字有问题，无法加载";

                                    if (mGameObject != null)
                                    {
                                        UnityEngine.Object.Destroy(mGameObject);
                                    }
                                    return null;
                                }
                                material.renderQueue = 3000 + order;
                            }
                            else if (renderer.name == "lian")
                            {
                                // The face material gets both mask textures and a fixed mouth
                                // colour.
                                material = new Material(Shader.Find("Characters_AB_Face_Pupil"));
                                material.SetTexture("_Outline_Mask", maskTex);
                                material.SetTexture("_Mouth_Mask", maskMouth);
                                material.SetColor("_Mouth_Color", new Color(1f, 0.4745098f, 0.47058824f));
                            }
                            else if (renderer.name == "jiemao" || renderer.name == "meimao")
                            {
                                material = new Material(Shader.Find("Unlit/Transparent_AlphaAdd"));
                            }
                            else if (renderer.name.Contains("chest"))
                            {
                                material = new Material(Shader.Find("Unlit/Transparent_AlphaAdd"));
                                // Chest parts follow the same numeric suffix rule as body parts.
                                if (!int.TryParse(renderer.name.Split('_').Last(), out var index))
                                {
                                    result = $"结果的蒙皮：{renderer.name} 名字有问题，无法加载";
                                    if (mGameObject != null)
                                    {
                                        UnityEngine.Object.Destroy(mGameObject);
                                    }
                                    return null;
                                }
                                material.renderQueue = 3000 + index;
                            }
                            else
                            {
                                material = new Material(Shader.Find("Unlit/Transparent Cutout"));
                            }
                            // The new material is assigned as sharedMaterial, so the settings
                            // below change only this material, which is then recorded for
                            // destruction on the next load.
                            renderer.sharedMaterial = material;
                            renderer.sharedMaterial.SetTexture("_MainTex", texture);
                            renderer.sharedMaterial.SetFloat("_Glossiness", 0.2f);
                            renderer.sharedMaterial.EnableKeyword("_ALPHATEST_ON");
                            renderer.sharedMaterial.EnableKeyword("_ALPHABLEND_ON");
                            renderer.sharedMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            materials.Add(material);
                        }
                    }

                    result = "succeed";
                    return mGameObject;
                }
                catch (System.Exception ex)
                {
                    // The message reads "model load failed". The partly built model is
                    // destroyed here.
                    result = "模型加载失败：" + ex.Message;
                    Debug.LogError($"模型加载失败：{ex.ToString()}");
                    if (mGameObject != null)
                    {
                        UnityEngine.Object.Destroy(mGameObject);
                    }
                }
            }
            // Reached only after the catch, where result already holds the failure message.
            return null;
        }
    }
}
