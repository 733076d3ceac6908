using System.Collections.Generic;

public static class GameGlobal
{
    /// <summary>The GM flags that are on, such as DisablePreUnloadAssets.</summary>
    public static readonly HashSet<string> mGmFlags = new HashSet<string>();

    public static bool IsGmGlobalFlag(string name)
    {
        return mGmFlags.Contains(name);
    }

    /// <summary>A new scene begins: the previous scene's preloads that were never fetched are logged and dropped.</summary>
    public static void OnBeginScene()
    {
        SceneLoad.PreloadClear();
    }
}
