/*
 * Wraps instantiation of prefabs, either loaded by Resources path or passed directly, and child
 * lookup, with each result's active state set from the show flag, which defaults to hidden. One
 * lazily created shared instance is reached through Instance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏对象工具类，包裹游戏对象的创建和销毁的方法
/// </summary>
public class GameObjectUtility
{
    private static GameObjectUtility _instance;

    /// <summary>
    /// 返回游戏对象工具类的实例对象
    /// </summary>
    public static GameObjectUtility Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObjectUtility();
            }

            return _instance;
        }
    }

    /// <summary>
    /// 创建游戏对象，实质性还是通过Resources.Load资源
    /// </summary>
    /// <param name="name">预设体名称</param>
    /// <param name="parent">父节点，为空时则无父节点</param>
    /// <param name="show">true：显示当前创建的游戏对象;flase:不显示当前创建的游戏对象</param>
    /// <returns>游戏对象</returns>
    public GameObject CreateGameObject(string name, Transform parent = null, bool show = false)
    {
        // The as cast yields null when the loaded asset is not a GameObject, hence the null
        // checks; SetParent with false keeps the prefab's local position, rotation and scale under
        // the new parent.
        GameObject target = Object.Instantiate(Resources.Load(name)) as GameObject;
        if (parent != null && target != null)
        {
            target.transform.SetParent(parent, false);
        }

        if (target != null)
        {
            target.SetActive(show);
        }

        return target;
    }

    /// <summary>
    /// 克隆一个预设体
    /// </summary>
    /// <param name="target">目标预设体</param>
    /// <param name="parent">父节点，为空时则无父节点</param>
    /// <param name="show">true：显示当前创建的游戏对象;flase:不显示当前创建的游戏对象</param>
    /// <returns>游戏对象</returns>
    public GameObject CreateGameObject(GameObject target, Transform parent = null, bool show = false)
    {
        GameObject obj = Object.Instantiate<GameObject>(target);
        if (parent != null)
        {
            // Parented keeping its world position, then local position and scale are reset below
            // so the clone sits at the parent's origin at unit scale.
            obj.transform.SetParent(parent);
        }

        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.SetActive(show);

        return obj;
    }

    /// <summary>
    /// 获取目标对象中指定名称的对象
    /// </summary>
    /// <param name="target">父节点</param>
    /// <param name="name">子节点</param>
    /// <param name="show">改变子节点中指定名称对象的显示状态</param>
    /// <returns>子节点中指定名称的对象</returns>
    public GameObject FindGameObjectInChildren(GameObject target, string name, bool show = false)
    {
        // Transform.Find matches a direct child name or a slash-separated path, not any
        // descendant.
        GameObject childGameObject = target.transform.Find(name).gameObject;
        childGameObject.SetActive(show);

        return childGameObject;
    }
}
