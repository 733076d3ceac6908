// Stand-in for tolua's LuaInterface (not served by any registry): the names the game calls,
// handed on to KeraLua, which is the real Lua 5.4.
using System;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    public enum LuaGCOptions { LUA_GCSTOP = 0, LUA_GCRESTART = 1, LUA_GCCOLLECT = 2, LUA_GCCOUNT = 3 }

    public static class LuaDLL
    {
        public static int lua_gc(IntPtr L, LuaGCOptions what, int data)
        {
            return KeraLua.Lua.FromIntPtr(L).GarbageCollector((KeraLua.LuaGC)what, data);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
