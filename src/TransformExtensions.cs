using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Destroys every child of the transform: at once, or (destroyImmediate false) at the end of
    /// the frame as Object.Destroy does, so the children are still there until then.
    /// </summary>
    public static void DestroyChildren(this Transform transform, bool destroyImmediate)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (destroyImmediate)
            {
                Object.DestroyImmediate(child);
            }
            else
            {
                Object.Destroy(child);
            }
        }
    }
}
