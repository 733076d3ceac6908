using System;

public static class LuaToAddonMgr
{
    public static IntPtr m_L;
}
