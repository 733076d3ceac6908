using System.Collections.Generic;

/// <summary>
/// Assets kept by name so they outlive one use; dropping them lets the unused-asset unload free them.
/// </summary>
public static class AssetPoolManager
{
    public static readonly Dictionary<string, UnityEngine.Object> mAssets = new Dictionary<string, UnityEngine.Object>();

    public static void Clear()
    {
        mAssets.Clear();
    }
}
