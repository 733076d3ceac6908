using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game is full of static singletons: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Collects the error messages logged while it is open.</summary>
sealed class ErrorLog : IDisposable
{
    public readonly List<string> errors = new List<string>();
    public ErrorLog() { Application.logMessageReceived += OnLog; }
    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
    }
    public void Dispose() { Application.logMessageReceived -= OnLog; }
}

/// <summary>A test that runs the engine stand-in ends with its quit, so worker threads stop, and the
/// assets it destroyed are dropped from the loader's table.</summary>
public abstract class EngineTest : IDisposable
{
    public virtual void Dispose()
    {
        Application.Quit();
        Waste.AssetBundleManager.ValidateAssetInfos();
    }

    protected static void Steps(int count)
    {
        for (int i = 0; i < count; i++) Host.Step();
    }
}
