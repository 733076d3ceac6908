public static class GameUpdater
{
    /// <summary>A dialog button's click: calls the Lua global function fn().</summary>
    public static void DialogButtonClick(string fn) { LuaToAddonMgr.Call(fn); }
}
