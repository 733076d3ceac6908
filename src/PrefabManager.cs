using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled prefab instances, kept by their asset's name for reuse.
/// </summary>
public static class PrefabManager
{
    public static readonly Dictionary<string, List<GameObject>> mPool = new Dictionary<string, List<GameObject>>();

    public static void Clear()
    {
        foreach (var list in mPool.Values)
            foreach (var go in list)
                Object.Destroy(go);
        mPool.Clear();
    }
}
