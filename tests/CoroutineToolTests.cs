/*
 * Checks the coroutine helpers on a bare MonoBehaviour. Inner and Outer append to a shared trace,
 * so the entries and the step on which they appear show how far each nested routine ran. Inner can
 * throw after its first yield, which lets the tests compare an unguarded chain with one wrapped in
 * SafeCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoroutineToolTests : EngineTest
{
    class Runner : MonoBehaviour { }

    readonly List<string> trace = new List<string>();

    IEnumerator Inner(bool fail)
    {
        trace.Add("inner");
        yield return null;
        if (fail) throw new InvalidOperationException("inner failed");
        trace.Add("inner done");
    }

    IEnumerator Outer(bool fail)
    {
        trace.Add("outer");
        yield return Inner(fail);
        trace.Add("after");
    }

    [Fact]
    public void BoostCoroutineRunsNestedRoutinesInline()
    {
        new GameObject("runner").AddComponent<Runner>().X_StartBoostCoroutine("boost", Outer(false));
        // Starting runs Outer and then Inner up to its first yield inline, before any engine step.
        Assert.Equal(new[] { "outer", "inner" }, trace);
        Steps(1);
        // One step finishes Inner and resumes Outer in the same step.
        Assert.Equal(new[] { "outer", "inner", "inner done", "after" }, trace);
    }

    [Fact]
    public void BoostCoroutineStopsTheWholeChainOnAnException()
    {
        using (var log = new ErrorLog())
        {
            new GameObject("runner").AddComponent<Runner>().X_StartBoostCoroutine("boost", Outer(true));
            Steps(3);
            // An exception in the nested routine ends the whole chain, and the error is logged
            // under the coroutine's name.
            Assert.DoesNotContain("after", trace);
            Assert.Contains(log.errors, e => e.StartsWith("BoostCoroutine boost Error") && e.Contains("inner failed"));
        }
    }

    IEnumerator Guarded()
    {
        // The wrapper absorbs Inner's exception, so Guarded goes on to add "cleanup".
        yield return CoroutineTool.SafeCoroutine("safe", Inner(true));
        trace.Add("cleanup");
    }

    [Fact]
    public void SafeCoroutineLogsAndStopsSoTheCallerGoesOn()
    {
        using (var log = new ErrorLog())
        {
            new GameObject("runner").AddComponent<Runner>().X_StartBoostCoroutine("boost", Guarded());
            Steps(3);
            Assert.Equal(new[] { "inner", "cleanup" }, trace);
            Assert.Contains(log.errors, e => e.StartsWith("SafeCoroutine safe Error"));
        }
    }
}
