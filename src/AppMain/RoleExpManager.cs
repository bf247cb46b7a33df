/*
 * Switches the app into and out of expression-mapping mode for a VRM or Live2D role and sends
 * expression playback to the right model. Static state links the calls: ActiveExpMapping records
 * the role type in curType and, for VRM, keeps a clone of the first default role in dfuRole.
 * ExitExpMapping and the Play methods branch on that recorded type and use those objects.
 * ActiveExpMapping therefore has to run before any of them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using UnityEngine.Video;
using System.IO;
using System.Collections.Concurrent;
using VRM;

namespace AppMain
{
    public class RoleExpManager : RoleManager
    {
        static GameObject dfuRole = null;
        static GameObject expRole = null;

        /// <summary>
        /// Empty until ActiveExpMapping runs, so every type check below falls through before that.
        /// </summary>
        static String curType = string.Empty;

        /// <summary>
        /// 激活表情映射
        /// </summary>
        public static void ActiveExpMapping(int index, string type)
        {
            curType = type;
            if (type == RoleType.VRM.ToString())
            {
                // VRM mapping uses two models: the default clone made here and the selected role
                // that ActiveVRM loads.
                ActiveExpDefault();
                ActiveVRM(index);

                ViewInteractive.GetInstance().EenterMappingMode();
                // The clone may carry any of three drive components; they are checked in this
                // order and only the first found gets isMapping set.
                if (dfuRole.GetComponent<DefaultRoleDrive>() != null)
                {
                    dfuRole.GetComponent<DefaultRoleDrive>().isMapping = true;
                }
                else if (dfuRole.GetComponent<DefaultRoleDriveCustomBs>() != null)
                {
                    dfuRole.GetComponent<DefaultRoleDriveCustomBs>().isMapping = true;
                }
                else if (dfuRole.GetComponent<vrmDrive>() != null)
                {
                    dfuRole.GetComponent<vrmDrive>().isMapping = true;
                }
                roleCurrent.GetComponent<vrmDrive>().isMapping = true;
            }
            else if (type == RoleType.Live2D.ToString())
            {
                ActiveLive2D(index);
                // The Live2D drive sits on a child object, hence GetComponentInChildren.
                roleCurrent.GetComponentInChildren<live2Ddrive>().isMapping = true;
            }
        }

        /// <summary>
        /// 退出表情映射
        /// </summary>
        public static void ExitExpMapping()
        {
            if (curType == RoleType.VRM.ToString())
            {
                // Undoes the VRM setup: removes the default clone, clears the role's mapping flag
                // and leaves mapping mode.
                GameObject.Destroy(dfuRole);
                roleCurrent.GetComponent<vrmDrive>().isMapping = false;
                ViewInteractive.GetInstance().ExitMappingMode();
            }
            else if (curType == RoleType.Live2D.ToString())
            {
                roleCurrent.GetComponentInChildren<live2Ddrive>().isMapping = false;
            }
        }

        /// <summary>
        /// 添加默认vrm表
        /// </summary>
        public static void ActiveExpDefault()
        {
            // Default roles are loaded on demand; defaultRoles[0] below requires InitRoles to add
            // at least one.
            if (RoleManager.defaultRoles.Count == 0)
            {
                RoleManager.InitRoles();
            }
            dfuRole = GameObject.Instantiate(RoleManager.defaultRoles[0]) as GameObject;
            if (dfuRole != null)
            {
                // Puts the clone 0.7 units along x at 90% scale, beside a role placed at the
                // origin as ActiveExpRole does.
                dfuRole.transform.localPosition = new Vector3(0.7f, 0, 0);
                dfuRole.transform.localScale = Vector3.one * 0.9f;
                dfuRole.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
        }

        /// <summary>
        /// 激活表情映射角色
        /// </summary>
        /// <param name="index"></param>
        public static void ActiveExpRole(int index)
        {
            if (defaultRoles.Count == 0)
            {
                InitRoles();
            }
            // An index past the configured roles loads nothing and leaves roleCurrent unchanged.
            if (index < VRMRoleData.data.roles.Count)
            {
                var context = new VRMImporterContext();
                // Builds the model from the raw GLB bytes of the role's .vrm file, then shows its
                // meshes and keeps them updating while offscreen.
                byte[] bytes = File.ReadAllBytes(VRMRoleData.data.roles[index].vrm);
                context.ParseGlb(bytes);
                context.Load();
                context.ShowMeshes(); // 确保模型显示
                context.EnableUpdateWhenOffscreen(); // 启用离屏更新
                context.ShowMeshes(); // 确保模型显示
                roleCurrent = context.Root;
                roleCurrent.transform.localPosition = new Vector3(0, 0, 0);
                roleCurrent.transform.localScale = Vector3.one;
                roleCurrent.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                // The role's data record is handed to the new vrmDrive, the component PlayExpRole
                // later calls for VRM.
                var drive = roleCurrent.AddComponent<vrmDrive>();
                drive.vrmRole = VRMRoleData.data.roles[index];
            }
        }

        /// <summary>
        /// 调用默认模型
        /// </summary>
        /// <param name="index"></param>
        public static void PlayExpDefault(int index)
        {
            if (curType == RoleType.VRM.ToString())
            {
                // Only DefaultRoleDrive and vrmDrive are checked here, and dfuRole must already
                // exist from a VRM ActiveExpMapping.
                if (dfuRole.GetComponent<DefaultRoleDrive>() != null)
                {
                    dfuRole.GetComponent<DefaultRoleDrive>().PlayExpBlendShape(index);
                }
                else if (dfuRole.GetComponent<vrmDrive>() != null)
                {
                    dfuRole.GetComponent<vrmDrive>().PlayExpBlendShape(index);
                }
            }
            else if (curType == RoleType.Live2D.ToString())
            {
            }
        }

        /// <summary>
        /// 调用默认模型表情扩展映射
        /// </summary>
        /// <param name="index"></param>
        public static void PlayExpExpandDefault(int index)
        {
            if (curType == RoleType.VRM.ToString())
            {
            }
            else if (curType == RoleType.Live2D.ToString())
            {
            }
        }

        /// <summary>
        /// 角色表情扩展映射
        /// </summary>
        /// <param name="index"></param>
        public static void PlayExpExpandRole(int index)
        {
        }

        /// <summary>
        /// 调用角色
        /// </summary>
        /// <param name="index"></param>
        public static void PlayExpRole(int index)
        {
            // Plays expression index on the current role through the same drive component that
            // ActiveExpMapping flagged.
            if (curType == RoleType.VRM.ToString())
            {
                roleCurrent.GetComponent<vrmDrive>().PlayExpBlendShape(index);
            }
            else if (curType == RoleType.Live2D.ToString())
            {
                roleCurrent.GetComponentInChildren<live2Ddrive>().PlayExpBlendShape(index);
            }
        }

    }
}
