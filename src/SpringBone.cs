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

    private bool started;
    private Quaternion restRotation;
    private Vector3 boneAxis;
    private float length;
    private Vector3 tip;
    private Vector3 prevTip;

    public void UpdateSpring()
    {
        if (child == null)
        {
            return;
        }
        if (!started)
        {
            started = true;
            restRotation = transform.localRotation;
            boneAxis = child.localPosition.normalized;
            length = Vector3.Distance(transform.position, child.position);
            tip = prevTip = child.position;
        }
        transform.localRotation = restRotation;
        Vector3 rest = transform.position + transform.rotation * boneAxis * length;
        Vector3 speed = (tip - prevTip) * beta * (1 - dragForce);
        prevTip = tip;
        tip += speed + (rest - tip) * stiffnessForce + springForce;
        Vector3 dir = tip - transform.position;
        if (dir.magnitude < 1e-6f)
        {
            return;
        }
        tip = transform.position + dir.normalized * length;
        Quaternion swung = Quaternion.FromToRotation(transform.rotation * boneAxis, dir) * transform.rotation;
        transform.rotation = Quaternion.Slerp(transform.rotation, swung, alpha);
    }
}
