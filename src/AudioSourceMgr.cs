using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The objects that play the game's sounds.
/// </summary>
public static class AudioSourceMgr
{
    public static readonly List<GameObject> mSources = new List<GameObject>();

    public static void Clear()
    {
        foreach (var go in mSources)
            Object.Destroy(go);
        mSources.Clear();
    }
}
