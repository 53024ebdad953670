using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resources loaded once and kept, by path and type.
/// </summary>
public static class ResourceCache
{
    private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

    /// <summary>
    /// Null when Resources has nothing of that type at the path; a miss is not kept.
    /// </summary>
    public static T Get<T>(string path) where T : Object
    {
        string key = typeof(T).Name + ":" + path;
        Object asset;
        if (!loaded.TryGetValue(key, out asset) || asset == null)
        {
            asset = Resources.Load<T>(path);
            if (asset != null)
            {
                loaded[key] = asset;
            }
        }
        return (T)asset;
    }
}
