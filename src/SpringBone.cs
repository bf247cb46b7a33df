using UnityEngine;

/// <summary>
/// Swings a bone like a spring. The bone's tip (child) keeps part of its speed, is pulled back
/// towards where the unswung bone points and pushed by springForce, and the bone turns to point
/// at it. SpringManager sets alpha and beta and steps it once a frame.
/// </summary>
public class SpringBone : MonoBehaviour
{
    public Transform child;
    public float stiffnessForce = 0.01f;
    public float dragForce = 0.4f;
    public Vector3 springForce = new Vector3(0, -0.0001f, 0);
    /// <summary>
    /// Weight of the swung pose over the unswung one.
    /// </summary>
    public float alpha = 1f;
    /// <summary>
    /// Share of the tip's speed carried into the next step, before drag.
    /// </summary>
    public float beta = 1f;

    private SpringTip spring;

    public void UpdateSpring()
    {
        if (child == null)
        {
            return;
        }
        if (spring == null)
        {
            spring = new SpringTip(transform, child);
        }
        spring.Step(beta * (1 - dragForce), stiffnessForce, springForce, alpha);
    }
}

/// <summary>
/// One swinging bone (SpringBone, VRM.ChestSpringBone): its unswung pose, taken at the first step,
/// and the moving tip at the bone's length.
/// </summary>
public class SpringTip
{
    private readonly Transform bone;
    private readonly Quaternion restRotation;
    private readonly Vector3 boneAxis;
    private readonly float length;
    private Vector3 tip;
    private Vector3 prevTip;

    public SpringTip(Transform bone, Transform child)
    {
        this.bone = bone;
        restRotation = bone.localRotation;
        boneAxis = child.localPosition.normalized;
        length = Vector3.Distance(bone.position, child.position);
        tip = prevTip = child.position;
    }

    /// <summary>
    /// The tip keeps keep of its speed, is pulled by pull towards where the unswung bone points and
    /// pushed by force; the bone turns by alpha towards it.
    /// </summary>
    public void Step(float keep, float pull, Vector3 force, float alpha)
    {
        if (bone == null)
        {
            return;
        }
        bone.localRotation = restRotation;
        Vector3 rest = bone.position + bone.rotation * boneAxis * length;
        Vector3 speed = (tip - prevTip) * keep;
        prevTip = tip;
        tip += speed + (rest - tip) * pull + force;
        Vector3 dir = tip - bone.position;
        if (dir.magnitude < 1e-6f)
        {
            return;
        }
        tip = bone.position + dir.normalized * length;
        Quaternion swung = Quaternion.FromToRotation(bone.rotation * boneAxis, dir) * bone.rotation;
        bone.rotation = Quaternion.Slerp(bone.rotation, swung, alpha);
    }
}
