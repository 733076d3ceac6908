using System;

public static class AudioSourceMgr
{
    public static void Clear() { throw new NotImplementedException("issue: Scene loading"); }
}
