using System;
using System.Collections.Generic;
using KeraLua;
using LuaInterface;

/// <summary>Registers C# functions as Lua modules, and reads the arguments of the call in progress.</summary>
public static class LuaRgsHelper
{
    // Lua holds only native pointers to the functions, so the delegates are kept alive here.
    static readonly List<LuaFunction> sFunctions = new List<LuaFunction>();
    static Lua sCall;

    /// <summary>Publishes the module table (on top of the stack) as a Lua global when disposed.</summary>
    public class RgsModule : IDisposable
    {
        internal string mName;
        public void Dispose() { LuaToAddonMgr.mLua.SetGlobal(mName); }
    }

    public static RgsModule RgsM(string name)
    {
        LuaToAddonMgr.mLua.NewTable();
        return new RgsModule { mName = name };
    }

    public static void FunctionX(string name, LuaCSFunction fn)
    {
        LuaFunction f = L =>
        {
            var prev = sCall;
            sCall = Lua.FromIntPtr(L);
            // A C# exception must not cross Lua's native frames.
            try { return fn(L); }
            catch (Exception ex) { FWDebugUtil.Exception(ex); return 0; }
            finally { sCall = prev; }
        };
        sFunctions.Add(f);
        LuaToAddonMgr.mLua.PushCFunction(f);
        LuaToAddonMgr.mLua.SetField(-2, name);
    }

    /// <summary>Argument index (one-based) of the call in progress: a string, a bool, or a number converted to T.</summary>
    public static T Get<T>(int index)
    {
        object v = typeof(T) == typeof(string) ? sCall.ToString(index, false)
            : typeof(T) == typeof(bool) ? sCall.ToBoolean(index) : (object)sCall.ToNumber(index);
        return (T)Convert.ChangeType(v, typeof(T));
    }
}
