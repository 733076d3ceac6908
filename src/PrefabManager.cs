using System;

public static class PrefabManager
{
    public static void Clear() { throw new NotImplementedException("issue: Scene loading"); }
}
