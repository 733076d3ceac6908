using System;

public static class GameGlobal
{
    public static bool IsGmGlobalFlag(string name) { throw new NotImplementedException("issue: Scene loading"); }
    public static void OnBeginScene() { throw new NotImplementedException("issue: Scene loading"); }
}
