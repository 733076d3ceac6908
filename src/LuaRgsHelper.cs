using System;
using LuaInterface;

public static class LuaRgsHelper
{
    const string TODO = "issue: Start the game";
    public class RgsModule : IDisposable
    {
        public void Dispose() { throw new NotImplementedException(TODO); }
    }
    public static RgsModule RgsM(string name) { throw new NotImplementedException(TODO); }
    public static void FunctionX(string name, LuaCSFunction fn) { throw new NotImplementedException(TODO); }
    public static T Get<T>(int index) { throw new NotImplementedException(TODO); }
}
