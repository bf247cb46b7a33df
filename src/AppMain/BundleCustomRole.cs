/*
 * Makes a bundled role resolve its model, textures and icon under AssetsPath's defaultRes/psdRoles
 * folder rather than under DataPath.
 */
using System;
using UnityEngine;
namespace AppMain
{
    [Serializable]
    public class BundleCustomRole : CustomRole
    {
        public BundleCustomRole(string name, string caseid) : base(name, caseid)
        {
        }

        public override string dir
        {
            get
            {
                return FilePath.AssetsPath + "defaultRes/psdRoles/" + modelAddress;
            }
        }
    }
}
