/*
 * Caches yield instructions and wraps coroutines. BoostCoroutine flattens nested IEnumerator
 * yields onto an explicit stack, so one Unity coroutine drives a whole chain. SafeCoroutine stops
 * a coroutine at its first exception and logs it. WaitForUnloadUnusedAssets waits frame by frame
 * until a flag on AssetBundleManager clears. The shared WaitForSeconds objects, including the
 * per-duration map that GetWaitForSeconds fills on demand, let callers yield one instance
 * repeatedly instead of allocating one per wait. CoroutineToolX starts a boosted coroutine on any
 * MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Waste;
public class CoroutineTool
{
    /// <summary>
    /// Preallocated so repeated yields of the same wait reuse one object.
    /// </summary>
    public static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    public static WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    public static WaitForSeconds waitForSeconds_0_5 = new WaitForSeconds(0.5f);
    public static WaitForSeconds waitForSeconds_0_2 = new WaitForSeconds(0.2f);
    public static WaitForSeconds waitForSeconds_0_05 = new WaitForSeconds(0.05f);
    public static WaitForSeconds waitForSeconds_1 = new WaitForSeconds(1);
    public static WaitForSeconds waitForSeconds_5 = new WaitForSeconds(5);
    public static WaitForSeconds waitForSeconds_0_37 = new WaitForSeconds(0.37f);
    public static WaitForSeconds waitForSeconds_0_15 = new WaitForSeconds(0.15f);
    public static WaitForSeconds waitForSeconds_60 = new WaitForSeconds(60f);
    /// <summary>
    /// Keyed by the exact float passed in, so 0.5f and 0.50001f get separate entries. The map is
    /// independent of the named fields above, so GetWaitForSeconds(0.5f) creates its own object
    /// rather than returning waitForSeconds_0_5.
    /// </summary>
    public static Dictionary<float, WaitForSeconds> waitForSecondsMap = null;
    
    static CoroutineTool()
    {
        
        waitForSecondsMap = new Dictionary<float, WaitForSeconds>(10);
    }
    /// <summary>
    /// Returns the stored instance for secs, creating and storing one on the first request for that
    /// value. Nothing in this class removes entries.
    /// </summary>
    public static WaitForSeconds GetWaitForSeconds(float secs)
    {
        var map = waitForSecondsMap;
        if (map.ContainsKey(secs))
        {
            return map[secs];
        }
        var v = new WaitForSeconds(secs);
        waitForSecondsMap.Add(secs, v);
        return v;
    }

    /// <summary> 优化: 使用栈模拟协程嵌套递归 </summary>
    public static IEnumerator BoostCoroutine(string name, IEnumerator fn)
    {
        // Stack of suspended parent enumerators. It is allocated only when the first nested
        // IEnumerator is yielded.
        List<IEnumerator> p_list = null;
        IEnumerator p_routine = fn;
        while (true)
        {
            IEnumerator sub_routine;
            try
            {
                // When the current enumerator finishes, its parent is resumed from the top of the
                // stack. With no parent left, the whole chain is done.
                if (!p_routine.MoveNext())
                {
                    if (p_list == null || p_list.Count == 0)
                        break;
                    int index = p_list.Count - 1;
                    p_routine = p_list[index];
                    p_list.RemoveAt(index);
                    continue;
                }
                // A yielded IEnumerator is run inline rather than handed to Unity; anything else
                // (null, a WaitForSeconds, a Coroutine) is passed up. E.g. A yields B and B yields
                // null: A is pushed, B runs, null goes out to Unity, and when B ends A resumes
                // after its yield.
                sub_routine = p_routine.Current as IEnumerator;
            }
            catch (Exception ex)
            {
                // An exception at any level ends the whole chain; parents still on the stack are
                // dropped without another MoveNext.
                FWDebugUtil.LogError("BoostCoroutine {0} Error : {1}", name, ex.ToString());
                break;
            }
            if (sub_routine != null)
            {
                if (p_list == null)
                {
                    p_list = new List<IEnumerator>(10);
                }
                p_list.Add(p_routine);
                p_routine = sub_routine;
            }
            else
            {
                yield return p_routine.Current;
            }
        }
    }

    /// <summary> 捕获异常的协程调用 </summary>
    public static IEnumerator SafeCoroutine(string name, IEnumerator fn)
    {
        var p_routine = fn;
        while (true)
        {
            try
            {
                // Only MoveNext is guarded, because C# forbids yield return inside a try that has
                // a catch. The value is therefore passed on after the block.
                if (!p_routine.MoveNext())
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                FWDebugUtil.LogError("SafeCoroutine {0} Error : {1}", name, ex.ToString());
                break;
            }
            yield return p_routine.Current;
        }
    }

    /// <summary> 等待资源回收 </summary>
    public static IEnumerator WaitForUnloadUnusedAssets()
    {
        // Returns at once when no unload is posted.
        if (!AssetBundleManager.unloadUnusedAssetsPosted)
            yield break;

        FWDebugUtil.LogNote("[CoroutineTool]Waiting for UnloadUnusedAssets");
        var tick = Environment.TickCount;
        do
        {
            yield return waitForEndOfFrame;
            // After each 5000 ms of waiting, logs the number of active requests. tick is reset so
            // the note repeats every 5 s rather than every frame.
            if (Environment.TickCount - tick > 5000)
            {
                tick = Environment.TickCount;
                var activeRequestCount = AssetBundleWorker.mInstance.activeRequests.Count;
                var activeRequestCountStr = GCOptimize.X_IntToString(activeRequestCount);
                FWDebugUtil.LogNote("Waiting for UnloadUnusedAssets long time : activeRequests.Count={0}", activeRequestCountStr);
            }
        } while (AssetBundleManager.unloadUnusedAssetsPosted);
    }
    /// <summary>
    /// Steps fn once by hand and sets the caller's variable to null when it finishes, so later
    /// calls do nothing. Yielded IEnumerators are not followed.
    /// </summary>
    public void UpdateCoroutine(ref IEnumerator fn)
    {
        if (fn == null)
        {
            return;
        }
        if (fn.MoveNext())
        {
            return;
        }
        else
        {
            fn = null;
            return;
        }
    }
}

public static class CoroutineToolX
{
    public static void X_StartBoostCoroutine(this MonoBehaviour obj, string name, IEnumerator fn)
    {
        var routine = CoroutineTool.BoostCoroutine(name, fn);
        obj.StartCoroutine(routine);
    }
}
