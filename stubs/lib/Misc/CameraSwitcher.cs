// Stand-in for the stage package's CameraSwitcher (global namespace), placed on the stage's camera rig: every
// `interval` seconds it makes the next child camera the only active one and aims it at the object named targetName.
using UnityEngine;

public class CameraSwitcher : MonoBehaviour
{
    public string targetName;
    public float interval = 3f;
    public Transform target;
    private float timer;
    private int current = -1;

    private void Update()
    {
        if (!string.IsNullOrEmpty(targetName) && (target == null || target.name != targetName))
        {
            GameObject found = GameObject.Find(targetName);
            target = found != null ? found.transform : null;
        }
        timer -= Time.deltaTime;
        if (timer <= 0 && transform.childCount > 0)
        {
            timer = interval;
            current = (current + 1) % transform.childCount;
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(i == current);
        }
        if (target != null && current >= 0 && current < transform.childCount)
        {
            Transform cam = transform.GetChild(current);
            Vector3 forward = (target.position - cam.position).normalized;
            if (forward == Vector3.zero) return;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
            cam.rotation = UniGLTF.RotationMath.FromBasis(right, Vector3.Cross(forward, right), forward);
        }
    }
}
