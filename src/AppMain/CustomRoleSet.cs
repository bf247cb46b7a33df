/*
 * Holds the user's roles in a list kept newest first and removes roles together with their folders
 * on disk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
namespace AppMain
{
    [Serializable]
    public class CustomRoleSet
    {
        public int version;
        //角色集
        public List<CustomRole> roles = new List<CustomRole>();

        /// <summary>
        /// Inserting at index 0 puts the newest role first, so the indexes of existing roles shift
        /// by one.
        /// </summary>
        public void AddItem(string name, string caseid)
        {
            roles.Insert(0, new CustomRole(name, caseid));
        }
        public void AddItem(CustomRole item)
        {
            roles.Insert(0, item);
        }
        /// <summary>
        /// Deletes the role's dir recursively before dropping it from the list; an index out of
        /// range throws.
        /// </summary>
        public void RemoveItem(int index)
        {
            CustomRole role = roles[index];
            if (Directory.Exists(role.dir))
            {
                Directory.Delete(role.dir, true);
            }
            roles.RemoveAt(index);
        }
        public void RemoveItem(string id)
        {
            // The id must match a role; otherwise FindRole returns null and reading r.dir throws.
            CustomRole r = FindRole(id);
            if (Directory.Exists(r.dir))
            {
                Directory.Delete(r.dir, true);
            }
            roles.Remove(r);
        }
        public CustomRole FindRole(string id)
        {
            if (!string.IsNullOrEmpty(id) && roles != null)
            {
                return roles.Find((CustomRole f) => f.id == id);
            }
            return null;
        }
        /// <summary>
        /// Same search as FindRole(string), with success reported separately; the first role with a
        /// matching id wins.
        /// </summary>
        public bool FindRole(string id,out CustomRole role)
        {
            role = null;
            if (!string.IsNullOrEmpty(id) && roles != null)
            {
                role = roles.Find((CustomRole f) => f.id == id);
                return role!=null;
            }
            return false;
        }
    }
}
