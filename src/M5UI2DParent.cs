using System;

public static class M5UI2DParent
{
    public static void CallOnEvent(string name, object arg) { throw new NotImplementedException("issue: Start the game"); }
}
