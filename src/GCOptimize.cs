using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers that spare allocations on hot paths.
/// </summary>
public static class GCOptimize
{
    static readonly Dictionary<int, string> sIntStrings = new Dictionary<int, string>();

    public static T X_GetComponent<T>(GameObject go) where T : Component
    {
        return go.GetComponent<T>();
    }

    /// <summary>Each number's text is made once and then reused.</summary>
    public static string X_IntToString(int value)
    {
        string s;
        if (!sIntStrings.TryGetValue(value, out s))
        {
            s = value.ToString();
            sIntStrings[value] = s;
        }
        return s;
    }

    /// <summary>The value under key, or the default when there is none.</summary>
    public static V TryGetValue<K, V>(this Dictionary<K, V> dict, K key)
    {
        V value;
        dict.TryGetValue(key, out value);
        return value;
    }
}
