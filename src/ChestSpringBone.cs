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

        private List<SpringTip> bones;

        public void CallUpdate()
        {
            if (bones == null)
            {
                bones = new List<SpringTip>();
                foreach (Transform root in RootBones)
                {
                    if (root != null && root.childCount > 0)
                    {
                        bones.Add(new SpringTip(root, root.GetChild(0)));
                    }
                }
            }
            foreach (SpringTip b in bones)
            {
                b.Step(1 - m_dragForce, Mathf.Clamp01(m_stiffnessForce * Time.deltaTime), Vector3.zero, 1);
            }
        }
    }
}
