/*
 * Loads a prefab from Resources under uiprefab and returns a new active instance on each call.
 */
using PureMVC.Patterns;
using UnityEngine;

/// <summary>
/// 载入指定prefab
/// </summary>
public class UILoadManager {
    static GameObject obj;
    static string objName;
    /// <summary>
    /// 加载并实例化指定prefab
    /// </summary>
    /// <param name="prefabName">prefab名</param>
    public static GameObject get(string prefabName)
    {
        // Only the last prefab is cached, so alternating names causes reloads: requests for A, B,
        // A load three times.
        if (!obj || objName != prefabName)
        {
            obj = Resources.Load("uiprefab/" + prefabName) as GameObject;
            objName = prefabName;
        }
        GameObject newobj = GameObject.Instantiate(obj);
        newobj.SetActive(true);
        return newobj;
    }
}
