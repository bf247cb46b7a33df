using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    /// <summary>
    /// Lets chest bones bounce: each root bone's tip (its first child) keeps its speed less the
    /// drag, is pulled back towards where the unswung bone points by the stiffness, and the bone
    /// turns to point at it. VirtualArchorHandler steps it once a frame through CallUpdate.
    /// </summary>
    public class ChestSpringBone : MonoBehaviour
    {
        public float m_stiffnessForce = 1.0f;
        public float m_dragForce = 0.4f;
        public List<Transform> RootBones = new List<Transform>();

        private class Bone
        {
            public Transform bone;
            public Transform child;
            public Quaternion rest;
            public Vector3 axis;
            public float length;
            public Vector3 tip;
            public Vector3 prevTip;
        }

        private List<Bone> bones;

        public void CallUpdate()
        {
            if (bones == null)
            {
                bones = new List<Bone>();
                foreach (Transform root in RootBones)
                {
                    if (root != null && root.childCount > 0)
                    {
                        Transform child = root.GetChild(0);
                        bones.Add(new Bone
                        {
                            bone = root,
                            child = child,
                            rest = root.localRotation,
                            axis = child.localPosition.normalized,
                            length = Vector3.Distance(root.position, child.position),
                            tip = child.position,
                            prevTip = child.position
                        });
                    }
                }
            }
            foreach (Bone b in bones)
            {
                if (b.bone == null)
                {
                    continue;
                }
                b.bone.localRotation = b.rest;
                Vector3 rest = b.bone.position + b.bone.rotation * b.axis * b.length;
                Vector3 speed = (b.tip - b.prevTip) * (1 - m_dragForce);
                b.prevTip = b.tip;
                b.tip += speed + (rest - b.tip) * Mathf.Clamp01(m_stiffnessForce * Time.deltaTime);
                Vector3 dir = b.tip - b.bone.position;
                if (dir.magnitude < 1e-6f)
                {
                    continue;
                }
                b.tip = b.bone.position + dir.normalized * b.length;
                b.bone.rotation = Quaternion.FromToRotation(b.bone.rotation * b.axis, dir) * b.bone.rotation;
            }
        }
    }
}
