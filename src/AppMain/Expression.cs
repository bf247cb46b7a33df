/*
 * Describes one expression as a list of ExpBss entries plus its type, owner role and transition
 * time, with its folder and icon under DataPath/Expression/type/id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace AppMain
{
    [Serializable]
    public class Expression
    {
        public int version;
        public string id;
        public string name;
        public string roleId;
        public string roleType;
        public bool isInner = true;

        public string type = ExpressionType.Default.ToString();
        public float transTime = 0.1f;
        public List<ExpBss> expbs = new List<ExpBss>();

        /// <summary>
        /// Each new expression gets a fresh GUID, so its resDir is unique.
        /// </summary>
        public Expression()
        {
            id = Guid.NewGuid().ToString();
        }
        public string resDir
        {
            get
            {
                return FilePath.DataPath + "/Expression/" + type + "/" + id;
            }
        }
        public string icon
        {
            get
            {
                return FilePath.DataPath + "/Expression/" + type + "/" + id + "/icon.png";
            }
        }
        public void Clear()
        {
            expbs.Clear();
        }
        /// <summary>
        /// The JSON copy keeps the same id, so the clone shares resDir and icon with the original.
        /// </summary>
        public Expression Clone()
        {
            return JsonUtility.FromJson<Expression>(JsonUtility.ToJson(this));
        }
    }
}
