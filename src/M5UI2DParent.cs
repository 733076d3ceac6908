public static class M5UI2DParent
{
    /// <summary>Calls the Lua global OnEvent(name, arg), arg an int or a string.</summary>
    public static void CallOnEvent(string name, object arg) { LuaToAddonMgr.Call("OnEvent", name, arg); }
}
