/*
 * Describes one custom character role: its id, names, skin and mouth settings, pose list, and the
 * modelAddress that names its folder. The fbx, facetex, bodytex and icon paths are all built from
 * the virtual dir, so a subclass that overrides dir moves every file at once. LoadTexture and
 * LoadGameObject read those paths back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace AppMain
{
    [Serializable]
    public class CustomRole
    {
        public int version;
        /// <summary>
        /// 角色id
        /// </summary>
        public string id;
        /// <summary>
        /// 角色和姿态选中后的保存
        /// </summary>
        public string curParam;
        /// <summary>
        /// 角色名称
        /// </summary>
        public string name = "默认";
        public string paramName = "推荐";//姿态名称
        public string modelAddress = "";//模型地址
        /// <summary>
        /// 肤色
        /// </summary>
        public Color skinColor = new Color(0.36862746f, 0.22352941f, 0.22352941f, 1f);
        /// <summary>
        /// 磨皮
        /// </summary>
        public float skinWidth = 0.1f;
        /// <summary>
        /// 嘴部颜色
        /// </summary>
        public Color mouthColor = new Color(1f, 0.49019608f, 0.49411765f, 1f);
        //姿态集合
        public List<ModelParam> modelParams = new List<ModelParam>();

        /// <summary>
        /// Only name and modelAddress are set here; id stays null until assigned or read from JSON,
        /// and FindRole never matches a null id.
        /// </summary>
        public CustomRole(string name, string caseid)
        {
            this.name = name;
            this.modelAddress = caseid;
        }
        public virtual string fbx
        {
            get
            {
                return dir + "/model.fbx";
            }
        }
        public virtual string facetex
        {
            get
            {
                return dir + "/face.png";
            }
        }
        public virtual string bodytex
        {
            get
            {
                return dir + "/body.png";
            }
        }
        public virtual string icon
        {
            get
            {
                return dir + "/icon.png";
            }
        }
        public virtual string dir
        {
            get
            {
                return FilePath.DataPath + "/CustomRole/" + modelAddress;
            }
        }
        #region 方法
        /// <summary>
        /// Round-trips through JsonUtility, so public fields are copied deeply, but the result is
        /// always a plain CustomRole; cloning a BundleCustomRole gives a role whose dir is under
        /// DataPath.
        /// </summary>
        public CustomRole Clone()
        {
            return JsonUtility.FromJson <CustomRole>(JsonUtility.ToJson(this, true));
        }

        public virtual Texture2D LoadTexture(string tex)
        {
            return LoadUtils.loadTexture(tex, true);
        }
        public virtual byte[] LoadGameObject(string file)
        {
            string path = file;
            // On Windows players and the editor, forward slashes become backslashes before
            // reading; a missing file throws, and loadmodel turns that into a failure result.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                path = path.Replace("/", "\\");
            }
            return System.IO.File.ReadAllBytes(path);
        }


        #endregion
    }
}
