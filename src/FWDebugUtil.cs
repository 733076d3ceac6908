using System;
using UnityEngine;

/// <summary>
/// The game's log. A message with arguments is a format string; one without is written as it is,
/// so braces in exception text are safe.
/// </summary>
public static class FWDebugUtil
{
    static string Format(string format, object[] args)
    {
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }

    public static void Log(string format, params object[] args) { Debug.Log(Format(format, args)); }
    public static void LogNote(string format, params object[] args) { Debug.Log("[Note] " + Format(format, args)); }
    public static void LogWarning(string format, params object[] args) { Debug.LogWarning(Format(format, args)); }
    public static void LogError(string format, params object[] args) { Debug.LogError(Format(format, args)); }
    public static void Exception(Exception ex) { Debug.LogException(ex); }
}
