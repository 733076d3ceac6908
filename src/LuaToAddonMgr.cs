using System;
using System.IO;
using KeraLua;

/// <summary>The game's Lua state: standard libraries, the C# modules, then lua/main.lua from the asset folder.</summary>
public static class LuaToAddonMgr
{
    public static IntPtr m_L;
    // Held here: the Lua object closes its state when collected.
    internal static Lua mLua;

    /// <summary>Makes the state once.</summary>
    public static void Init()
    {
        if (mLua != null) return;
        mLua = new Lua();
        m_L = mLua.Handle;
        BlockCreatorScene.Register(m_L);
        var main = Path.Combine(Waste.AssetBundleUri.m_asset_path, "lua/main.lua");
        if (File.Exists(main) && mLua.DoFile(main))
        {
            FWDebugUtil.LogError("lua/main.lua : {0}", mLua.ToString(-1));
            mLua.Pop(1);
        }
    }

    /// <summary>Calls the Lua global function fn with int or string arguments; an error (a missing fn too) is logged.</summary>
    internal static void Call(string fn, params object[] args)
    {
        mLua.GetGlobal(fn);
        foreach (var a in args)
        {
            if (a is int) mLua.PushInteger((int)a); else mLua.PushString((string)a);
        }
        if (mLua.PCall(args.Length, 0, 0) != LuaStatus.OK)
        {
            FWDebugUtil.LogError("Lua {0} : {1}", fn, mLua.ToString(-1));
            mLua.Pop(1);
        }
    }
}
