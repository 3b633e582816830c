/*
 * Helpers that load from an AssetBundle and read or add dictionary entries without throwing on
 * missing or duplicate keys.
 */
using System.Collections.Generic;
using UnityEngine;
public static class Extensions
{
    public static T LoadAssetWithCheck<T>(this AssetBundle ab, string path) where T : Object
    {
        return string.IsNullOrEmpty(path) ? null : ab.LoadAsset<T>(path);
    }

    public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
    {
        TValue value;
        return dict.TryGetValue(key, out value) ? value : default(TValue);
    }

    public static void CheckAndAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
    {
        // On a duplicate key, the existing value is kept and the new one is dropped.
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, value);
        }
    }
}
