using System;

public static class AssetPoolManager
{
    public static void Clear() { throw new NotImplementedException("issue: Scene loading"); }
}
