using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static caches last for the whole process. Each bundle name maps to one loaded AssetBundle, and
/// nothing here unloads it.
/// </summary>
public class AssetsManager : MonoBehaviour
{

    private static Dictionary<string, AssetBundle> bundleDic = new Dictionary<string, AssetBundle>();
    private static Dictionary<string, Dictionary<string, Object>> assetDic = new Dictionary<string, Dictionary<string, Object>>();

    private static AssetBundle LoadBundle(string bundleName)
    {
        AssetBundle bundle;
        if (bundleDic.ContainsKey(bundleName) && bundleDic.TryGetValue(bundleName, out bundle))
        {
            return bundle;
        }

        // Plain string concatenation: bundleName is appended to bundlePath with no separator
        // added.
        bundle = AssetBundle.LoadFromFile(FilePath.bundlePath + bundleName);
        // A failed load is not cached, so the next call tries the file again.
        if (bundle != null)
        {
            bundleDic.Add(bundleName, bundle);
        }

        return bundle;
    }

    // LoadAsset
    public static T LoadAsset<T>(string bundleName, string assetName) where T : Object
    {
        Dictionary<string, Object> bundleAssets;
        if (assetDic.ContainsKey(bundleName) && assetDic.TryGetValue(bundleName, out bundleAssets))
        {
            Object asset;
            if (bundleAssets != null && bundleAssets.TryGetValue(assetName, out asset))
            {
                return asset as T;
            }
            else
            {
                AssetBundle bundle = LoadBundle(bundleName);
                if (bundle != null)
                {
                    // Loaded as Object so one cache entry serves any T. The cast happens on
                    // return.
                    Object loadedAsset = bundle.LoadAsset<Object>(assetName);
                    assetDic[bundleName].Add(assetName, loadedAsset);
                    return loadedAsset as T;
                }
            }
        }
        else
        {
            AssetBundle bundle = LoadBundle(bundleName);
            if (bundle != null)
            {
                // The per-bundle dictionary is created only after the bundle loads, so a failed
                // bundle leaves no entry.
                assetDic.Add(bundleName, new Dictionary<string, Object>());
                Object loadedAsset = bundle.LoadAsset<Object>(assetName);
                assetDic[bundleName].Add(assetName, loadedAsset);
                return loadedAsset as T;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the bundle is cached. Every call loads all assets of type T again. Returns null when
    /// the bundle is missing.
    /// </summary>
    public static T[] LoadAllAsset<T>(string bundleName) where T : Object
    {
        AssetBundle bundle = LoadBundle(bundleName);
        if (bundle != null)
        {
            return bundle.LoadAllAssets<T>();
        }
        return null;
    }
    
    // LoadAll in memory
    private void LoadAllAssetsToMemory()
    {

    }


}
