/*
 * Holds a list of bundled roles and finds one by id, returning it as a CustomRole; a null or empty
 * id, or a null list, finds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace AppMain
{
    [Serializable]
    public class BundleCustomRoleSet
    {
        public int version;
        //角色集
        public List<BundleCustomRole> roles;

        public bool FindRole(string id, out CustomRole role)
        {
            role = null;
            if (!string.IsNullOrEmpty(id) && roles != null)
            {
                role = roles.Find((BundleCustomRole f) => f.id == id);
                return role != null;
            }
            return false;
        }

    }
}
