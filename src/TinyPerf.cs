using System;

/// <summary>
/// Times a block: using (new TinyPerf("name", note)) logs the milliseconds it took when disposed,
/// as a note when note is true.
/// </summary>
public struct TinyPerf : IDisposable
{
    readonly string mName;
    readonly bool mNote;
    readonly int mTick;

    public TinyPerf(string name, bool note)
    {
        mName = name;
        mNote = note;
        mTick = Environment.TickCount;
    }

    public void Dispose()
    {
        var ms = Environment.TickCount - mTick;
        if (mNote)
            FWDebugUtil.LogNote("[TinyPerf] {0} : {1}ms", mName, ms);
        else
            FWDebugUtil.Log("[TinyPerf] {0} : {1}ms", mName, ms);
    }
}
