/*
 * Loads a scene from its JSON config in stages and reports progress. Load reads the config, then
 * starts LoadSafeWrap under BoostCoroutine on GameApp. LoadSafeWrap runs SceneLoadInfo.Load under
 * SafeCoroutine, then collects Lua and .NET garbage, unloads unused assets and for a while holds
 * AssetBundleManager in force-sync mode. SceneLoadInfo.Load is a chain of steps, each mapped to a
 * slice of overall progress: end the previous scene, list asset paths, load them asynchronously
 * into a cache, then instantiate GUI and independent prefabs. Preload queues extra assets that
 * load with the scene and are handed out once by GetPreloadAsset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Waste;
using DG.Tweening;

public class SceneLoad
{
    public static YieldInstruction waitForEndOfFrame = new WaitForEndOfFrame();
    public static YieldInstruction wait500ms = new WaitForSeconds(0.5f);
    public static YieldInstruction wait1s = new WaitForSeconds(1f);
    /// <summary>
    /// Handle of the running load, which Load uses to stop it. LoadSafeWrap clears it once
    /// SceneLoadInfo has finished.
    /// </summary>
    static Coroutine mCoroutine = null;
    /// <summary>
    /// Last reported progress. It lets the progress property still return a value after mLoadInfo
    /// is released.
    /// </summary>
    static float m_fLastProgress = 0f;
    static SceneLoadInfo mLoadInfo = null;

    public static SceneData mScene = null;
    public static bool mIsLoadScene = false;
    public static bool forceSync = true;
    /// <summary>
    /// Milliseconds of work allowed per frame in LoadAssetCallback before it yields.
    /// </summary>
    public static int tickLimit = 50;
    public static bool IsLoading { get { return mIsLoadScene; } set { mIsLoadScene = value; } }

    static IEnumerator LoadSafeWrap(string nameId, bool blackScreen)
    {
        mIsLoadScene = true;
        var tickStart = Environment.TickCount;
        // Removes the frame cap while loading (-1 is Unity's platform default). It is restored to
        // GameApp.mSaveFPS at the end, or when Load stops a running load.
        Application.targetFrameRate = -1;
        mLoadInfo = new SceneLoadInfo();
        Application.backgroundLoadingPriority = ThreadPriority.High;
        AssetBundleWorker.EnableWork2(true);
        // An exception thrown while stepping SceneLoadInfo.Load is logged by SafeCoroutine and
        // ends that load; the cleanup below still runs.
        yield return CoroutineTool.SafeCoroutine("SceneLoadInfo", mLoadInfo.Load(blackScreen));
        AssetBundleWorker.EnableWork2(false);

        // Clear drops the asset cache before UnloadUnusedAssets below, so assets held only by that
        // cache can be unloaded.
        mLoadInfo.Clear();
        mLoadInfo = null;
        // From here on, a new Load does not stop this coroutine. The rest of it keeps running
        // alongside the new load.
        mCoroutine = null;
        
        System.IntPtr L = LuaToAddonMgr.m_L;
        LuaInterface.LuaDLL.lua_gc(L, LuaInterface.LuaGCOptions.LUA_GCCOLLECT, 0);
        AssetBundleManager.UnloadUnusedAssets();
        yield return CoroutineTool.WaitForUnloadUnusedAssets();
        GC.Collect();
        AssetBundleManager.ValidateAssetInfos();

        var tickDelta = Environment.TickCount - tickStart;
        
        var pkgFileCount = Waste.PkgTools.PkgFunctions.countOfFileOpened();
      
        FWDebugUtil.LogNote("SceneLoad {0} done : time={1}ms, xpq3 handle={2}, dep ab={3}",
            nameId, tickDelta, pkgFileCount, AssetBundleManager.assetBundlesLoaded.Count);
        // The loading flag clears before the finish event and the force-sync phase, so both run
        // with mIsLoadScene false.
        mIsLoadScene = false;

        using (new TinyPerf("SceneLoadFinish", false))
        {
            M5UI2DParent.CallOnEvent("SCENE_LOAD_FINISHED", SceneDataTool.mNameId);
        }
        if (forceSync)
        {
            AssetBundleManager.forceSync = true;
            
            var tick = Environment.TickCount;
            // Keeps force-sync on in windows of 5 frames. A new window starts while the counter,
            // reset at each window start, ends the window above 5, for at most about 5000 ms. E.g.
            // a count of 7 repeats the window and a count of 3 ends it.
            do
            {
                AssetBundleManager.forceSyncCount = 0;
                for (int i = 0; i < 5; i++)
                {
                    yield return waitForEndOfFrame;
                }
            } while (AssetBundleManager.forceSyncCount > 5 && Environment.TickCount - tick < 5000);
            AssetBundleManager.forceSync = false;
            FWDebugUtil.LogNote("[SceneLoad] done force sync");
        }
        Application.targetFrameRate = GameApp.mSaveFPS;
    }
    /// <summary>
    /// Restarts cleanly: a load already in progress is stopped and cleaned up first. When the config cannot be
    /// read nothing starts, but mScenePath and mNameId are still updated. "town" reads
    /// scenes/town/index.json.
    /// </summary>
    public static void Load(string nameId, bool blackFill)
    {
        // Progress restarts from 0 for the new load.
        m_fLastProgress = 0;
        // Ends any force-sync phase left over from the previous load's tail.
        AssetBundleManager.forceSync = false;
        if (mCoroutine != null)
        {
            GameApp.mInstance.StopCoroutine(mCoroutine);
            mCoroutine = null;
            // The stopped load never reaches the cleanup in LoadSafeWrap: its queued requests are
            // released and the loading state it set is restored here.
            mLoadInfo.Clear();
            mLoadInfo = null;
            AssetBundleWorker.EnableWork2(false);
            mIsLoadScene = false;
            Application.targetFrameRate = GameApp.mSaveFPS;
        }

        var sceneName = "scenes/" + nameId;
        SceneDataTool.mScenePath = sceneName;
        SceneDataTool.mNameId = nameId;
        var file = sceneName + "/index";
        if (!SceneDataTool.LoadCFG(file))
        {
            return;
        }
        // BoostCoroutine runs each IEnumerator the load yields inline in the same frame, not as a
        // separate Unity coroutine.
        var r = CoroutineTool.BoostCoroutine("SceneLoadWrap", LoadSafeWrap(nameId, blackFill));
        mCoroutine = GameApp.mInstance.StartCoroutine(r);
    }
    public static float progress { get
        {
            if (mLoadInfo != null)
            {
                m_fLastProgress = mLoadInfo.progress;
            }
            return m_fLastProgress;
        } }

    public static bool IsAssetUnsafe
    {
        get
        {
            // True while a load runs or an asset unload is pending.
            return mIsLoadScene || AssetBundleManager.unloadUnusedAssetsPosted;
        }
    }

    #region preload
    public static List<string> mPreloadAssets = null;

    /// <summary>
    /// Duplicates are ignored. The next scene's LoadAssetCallback takes the list and sets it to
    /// null, so queued entries apply to one load only.
    /// </summary>
    public static void Preload(string file)
    {
        if (mPreloadAssets == null)
        {
            mPreloadAssets = new List<string>(50);
        }
        if (mPreloadAssets.IndexOf(file) >= 0)
        {
            return;
        }
        mPreloadAssets.Add(file);
    }

    public static Dictionary<string, UnityEngine.Object> mCachePreloadAssets = null;
    /// <summary>
    /// Logs each preloaded asset that GetPreloadAsset never took, then drops the cache.
    /// </summary>
    public static void PreloadClear()
    {
        if (mCachePreloadAssets == null) return;
        foreach (var entry in mCachePreloadAssets)
        {
            FWDebugUtil.LogNote("preload not hit : {0}", entry.Key);
        }
        mCachePreloadAssets = null;
    }

    /// <summary>
    /// A cached preload is handed out once and then removed. A second request, or a file never
    /// preloaded, falls back to a synchronous AssetBundleManager.Load.
    /// </summary>
    static UnityEngine.Object GetPreloadAsset(string file)
    {
        UnityEngine.Object obj = null;
        if (mCachePreloadAssets != null && mCachePreloadAssets.TryGetValue(file, out obj))
        {
            mCachePreloadAssets.Remove(file);
        }

        if (obj == null)
        {
            obj = AssetBundleManager.Load<UnityEngine.Object>(file);
        }

        return obj;
    }
    public static T GetPreloadAsset<T>(string file) where T : UnityEngine.Object
    {
        // Returns null when the asset is not of type T.
        return GetPreloadAsset(file) as T;
    }
    #endregion

    /// <summary>
    /// Throws if no scene is loaded, since mScene is dereferenced without a null check.
    /// </summary>
    public static IEnumerator UnloadRoutine()
    {
        mScene.EndScene();
        mScene = null;
        yield return waitForEndOfFrame;
    }

}

/// <summary>
/// State of one load: the current step, its progress slice and the scene roots. The asset name
/// lists, cache and request queue are static, and Clear empties them.
/// </summary>
class SceneLoadInfo
{
    public GameObject mGoGuiRoot;
    public GameObject mGoSceneRoot;
    public Transform mTransSceneRoot;

    /// <summary>
    /// Step being driven by StepLoop, and the last value it yielded, which Load passes outward.
    /// </summary>
    public IEnumerator mStepRoutine;
    public string mStepName;
    public object mStepWait;
    public int mStepTick;

    public bool mIsAbort;
    public bool mHasPreScene;
    /// <summary>
    /// Overall progress is mPrevProgress + (mNextProgress - mPrevProgress) * mStepProgress.
    /// </summary>
    public float mStepProgress;
    public float mPrevProgress;
    public float mNextProgress;

    static List<string> assetNames = new List<string>();
    static List<string> independentNames = new List<string>();
    static List<string> nGuiNames = new List<string>();

    static Dictionary<string, UnityEngine.Object> mCacheDict = null;


    /// <summary>
    /// The posting loop keeps at most 40 (50 - 10) requests outstanding.
    /// </summary>
    const int assetRequestQueueSize = 50;
    static Queue<Request> mRequestQueue = new Queue<Request>(assetRequestQueueSize);

    static SceneLoadInfo()
    {
        mCacheDict = new Dictionary<string, UnityEngine.Object>(20);
    }

    /// <summary>
    /// SetNextProgress moves the old target into mPrevProgress, so a step spans from the previous
    /// step's end to nextProgress. E.g. LoadAssetCallback spans 0.03 to 0.9.
    /// </summary>
    void StepStart(IEnumerator fn, string name, float nextProgress)
    {
        mStepRoutine = fn;
        mStepName = name;
        mStepTick = Environment.TickCount;
        SetNextProgress(nextProgress);
        SetStepProgress(0f);
    }
    /// <summary>
    /// Advances the step once. Returns false when the step ends or throws; the exception is logged,
    /// and Load moves on to the next step.
    /// </summary>
    bool StepLoop()
    {
        try
        {
            if (mStepRoutine.MoveNext())
            {
                mStepWait = mStepRoutine.Current;
                return true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        return false;
    }

    public IEnumerator Unload()
    {
        using (new TinyPerf("SceneUnload", false))
        {
            M5UI2DParent.CallOnEvent("SCENE_UNLOAD", SceneDataTool.mNameId);
        }
        if (SceneLoad.mScene != null)
        {
            SceneLoad.mScene.EndScene();
            SceneLoad.mScene = null;
        }
        yield return SceneLoad.waitForEndOfFrame;
    }

    /// <summary>
    /// Only each step's MoveNext is guarded by StepLoop. The yielded values, including
    /// IEnumerators, go out to the enclosing coroutines.
    /// </summary>
    public IEnumerator Load(bool blackScreen)
    {
        bool blackFinish = false;
        if (blackScreen)
        {
            // blackFinish is set by the fade-out callback, and the fade back in waits for it after
            // the scene is built.
            CameraFade.StartAlphaFade(0f, 1f, 0.3f, 0f, () =>
            {
                blackFinish = true;
            });
            yield return SceneLoad.wait500ms;
        }
        yield return SceneLoad.waitForEndOfFrame;
        // 等待前场景资源释放的操作
        yield return CoroutineTool.WaitForUnloadUnusedAssets();

        #region 前场景资源释放
        if (SceneLoad.mScene != null)
        {
            mHasPreScene = true;
            // 资源释放
            StepStart(Unload(), "UnloadCallback", 0.01f);
            while (StepLoop())
            {
                yield return mStepWait;
            }
            if (mIsAbort) yield break;

            
        }
        #endregion

        // Created after the previous scene has ended. It collects the root objects that
        // BuildSceneCallback creates.
        SceneLoad.mScene = new SceneData();

        #region 场景资源预加载及实例
        StepStart(LoadConfigCallback(), "LoadConfigCallback", 0.03f);
        while (StepLoop())
        {
            yield return mStepWait;
        }
        if (mIsAbort) yield break;

        StepStart(LoadAssetCallback(), "LoadAssetCallback", 0.9f);
        while (StepLoop())
        {
            yield return mStepWait;
        }
        if (mIsAbort) yield break;

        StepStart(BuildSceneCallback(), "BuildSceneCallback", 1f);
        while (StepLoop())
        {
            yield return mStepWait;
        }
        if (mIsAbort) yield break;
        #endregion
        
        if (blackScreen)
        {
            while (!blackFinish) yield return null;
            CameraFade.StartAlphaFade(1f, 0f, 1f, 0.2f, () =>
            {
            });
        }
        yield break;
    }

    /// <summary>
    /// Fraction of assets done, e.g. 30 of 120 gives 0.25. It is only called inside the load loop,
    /// so assetCount is at least 1.
    /// </summary>
    void SetAssetProgress(int loadedCount, int assetCount)
    {
        SetStepProgress((float)loadedCount / assetCount);
    }

    static T GetAsset<T>(string name) where T:UnityEngine.Object
    {
        // as T yields null when the cached object is not a T.
        return mCacheDict.TryGetValue(name) as T;
    }

    /// <summary>
    /// Instantiates a cached prefab. copyName gives the instance the template's name instead of
    /// Unity's "(Clone)" suffix.
    /// </summary>
    static GameObject GetInst(string name, bool copyName)
    {
        var template = GetAsset<GameObject>(name);
        if (template == null)
        {
            return null;
        }
        var gameObject = UnityEngine.Object.Instantiate<GameObject>(template);
        if(copyName) 
            gameObject.name = template.name;
        return gameObject;
    }

    /// <summary>
    /// Builds full paths, e.g. scene "town" with GUI entry "main" gives scenes/town/gui/main. All
    /// paths go into assetNames, which later also receives the preload list.
    /// </summary>
    IEnumerator LoadConfigCallback()
    {
        independentNames.Clear();
        assetNames.Clear();
        nGuiNames.Clear();

        var count = SceneDataTool.mInfo.GUI.Length;
        for (int i = 0; i < count; i++)
        {
            var file = SceneDataTool.mScenePath + "/gui/" + SceneDataTool.mInfo.GUI[i];
            assetNames.Add(file);
            nGuiNames.Add(file);
        }


        count = SceneDataTool.mInfo.independent.Length;
        for (int i = 0; i < count; i++)
        {
            var file = SceneDataTool.mScenePath + "/independent/" + SceneDataTool.mInfo.independent[i];
            assetNames.Add(file);
            independentNames.Add(file);
        }
        yield return SceneLoad.waitForEndOfFrame;
    }

    /// <summary>
    /// Synchronous pass before the async loading. Non-null results go into mCacheDict, and the
    /// async loop later overwrites those entries.
    /// </summary>
    static void CacheAssets()
    {
        var totalSize = assetNames.Count;
        for (int i = 0; i < totalSize; i++)
        {
            var fileName = assetNames[i];
            var asset = AssetBundleManager.Load<UnityEngine.Object>(fileName);
            if (asset != null)
                mCacheDict[fileName] = asset;
        }
    }


    IEnumerator LoadAssetCallback()
    {
        CacheAssets();
        
        var cacheCountStr = GCOptimize.X_IntToString(mCacheDict.Count);
        var allCountStr = GCOptimize.X_IntToString(assetNames.Count);
        FWDebugUtil.Log("[LoadAssetCallback] cached assets = {0}, all assets = {1}", cacheCountStr, allCountStr);
        // Prefab and pool caches from the previous scene are cleared and unused assets unloaded
        // only after CacheAssets has run. Assets the new scene shares are then referenced by
        // mCacheDict and stay loaded. The GM flag skips the unload.
        if (mHasPreScene) {
            PrefabManager.Clear();
            AssetPoolManager.Clear();
            
            yield return SceneLoad.waitForEndOfFrame;

            if (!GameGlobal.IsGmGlobalFlag("DisablePreUnloadAssets"))
            {
                AssetBundleManager.UnloadUnusedAssets();
                yield return CoroutineTool.WaitForUnloadUnusedAssets();
            }
            
        }

        // add PreloadAssets
        var preloadAssets = SceneLoad.mPreloadAssets;
        if (preloadAssets != null) {
            // 加载全部资源后，设置为null
            SceneLoad.mPreloadAssets = null;
            for (int i=0; i<preloadAssets.Count; i++)
            {
                assetNames.Add(preloadAssets[i]);
            }
        }

        var tickLimit = SceneLoad.tickLimit;
        var tick = Environment.TickCount;
        var assetCount = assetNames.Count;
        var loadIndex = 0;
        var postIndex = 0;
        // Pipelined loading: requests are posted up to 40 ahead of the oldest unfinished one and
        // consumed in posting order, so assetNames[loadIndex] always matches the queue head. Both
        // posting and consuming hand back the frame once more than tickLimit ms have passed.
        while (loadIndex < assetNames.Count)
        {
            while (postIndex - loadIndex < assetRequestQueueSize-10 && postIndex < assetNames.Count)
            {
                var name = assetNames[postIndex++];
                var req = AssetBundleManager.LoadAsyncBoost(name);
                mRequestQueue.Enqueue(req);
                if (Environment.TickCount - tick > tickLimit)
                {
                    break;
                }
            }

            // The queue is not empty here: when nothing is outstanding, the posting loop above has
            // enqueued at least one request.
            var headReq = mRequestQueue.Peek();
            if (!headReq.isDone)
            {
                SetAssetProgress(loadIndex, assetCount);
                yield return SceneLoad.waitForEndOfFrame;
                tick = Environment.TickCount;
            }
            else
            {
                mRequestQueue.Dequeue();
                var name = assetNames[loadIndex];
                var asset = headReq.asset;
                // The request is released once its asset is taken. An empty result is logged and
                // leaves no cache entry.
                headReq.Release();
                if (asset == null)
                {
                    FWDebugUtil.LogError("SceneLoad {0} : failed load async asset {1} ",
                        SceneDataTool.mScenePath, name);
                }
                else
                {
                    mCacheDict[name] = asset;
                }
                loadIndex++;
                if (Environment.TickCount - tick > tickLimit)
                {
                    SetAssetProgress(loadIndex, assetCount);
                    yield return SceneLoad.waitForEndOfFrame;
                    tick = Environment.TickCount;
                }
            }
        }
        using (new TinyPerf("GameGlobal", true))
        {
            // Runs once every asset, including preloads, has been requested and cached.
            GameGlobal.OnBeginScene();
        }
        CheckAssets(preloadAssets);
        SetStepProgress(1);
        yield return SceneLoad.waitForEndOfFrame;
    }

    /// <summary>
    /// Each root is added to mScene so EndScene destroys it with its children. Step progress moves
    /// 0.35, 0.74, 0.95, 1 within the 0.9 to 1 range, e.g. 0.35 shows as 0.935 overall.
    /// </summary>
    IEnumerator BuildSceneCallback()
    {
        var independentCount = independentNames.Count;

        if (independentCount > 0)
        {
            mGoSceneRoot = new GameObject("INDEPENDENT");
            mTransSceneRoot = mGoSceneRoot.transform;
            SceneLoad.mScene.Add(mGoSceneRoot);
        }
        SetStepProgress(0.35f);
        yield return SceneLoad.waitForEndOfFrame;

        var nGuiCount = nGuiNames.Count;
        if (nGuiCount > 0)
        {
            mGoGuiRoot = new GameObject("GUI");
            var transRoot = mGoGuiRoot.transform;
            SceneLoad.mScene.Add(mGoGuiRoot);
            // The GUI root sits at the origin with unit scale. Setting transform.parent keeps
            // world pose, so each instance keeps the placement it was instantiated with.
            transRoot.parent = null;
            transRoot.localScale = Vector3.one;
            transRoot.localRotation = Quaternion.identity;
            transRoot.localPosition = Vector3.zero;
            for (int i = 0; i < nGuiCount; i++)
            {
                var instance = GetInst(nGuiNames[i], true);
                if (instance != null)
                {
                    var trans = instance.transform;
                    trans.parent  = transRoot;
                }
            }
         }
        SetStepProgress(0.74f);
        yield return SceneLoad.waitForEndOfFrame;

        #region 独立资源挂节点
        if (independentCount > 0)
        {
            // Nested under the INDEPENDENT root; only that outer root is registered with mScene.
            GameObject independentRoot = new GameObject("Independent");
            var transRoot = independentRoot.transform;
            transRoot.parent = mTransSceneRoot;
            transRoot.localScale = Vector3.one;
            transRoot.localRotation = Quaternion.identity;
            transRoot.localPosition = Vector3.zero;
            
            for (int i = 0; i < independentCount; i++)
            {
                var instance = GetInst(independentNames[i], true);
                if (instance != null)
                {
                    var trans = instance.transform;
                    trans.parent = transRoot;
                }
            }
        }
        #endregion

        SetStepProgress(0.95f);
        yield return SceneLoad.waitForEndOfFrame;

        
        SetStepProgress(1);
        yield return SceneLoad.waitForEndOfFrame;
    }

    /// <summary>
    /// Empties the static lists and cache, and releases any requests still queued, such as those
    /// left by a step that threw or a stopped load.
    /// </summary>
    public void Clear()
    {
        mCacheDict.Clear();
        assetNames.Clear();
        nGuiNames.Clear();
        independentNames.Clear();
        var requests = mRequestQueue;
        if (requests != null)
        {
            while (requests.Count>0)
            {
                var r = requests.Dequeue();
                r.Release();
            }
        }
    }

    /// <summary>
    /// Hands preloads that loaded to SceneLoad.mCachePreloadAssets, replacing any previous cache.
    /// if (t) uses Unity's object test, so destroyed objects are skipped as well.
    /// </summary>
    void CheckAssets(List<string> preloadAssets)
    {
        if (preloadAssets != null)
        {
            var cache = new Dictionary<string, UnityEngine.Object>(preloadAssets.Count);
            for (var i = 0; i < preloadAssets.Count; i++)
            {
                var name = preloadAssets[i];
                var t = GetAsset<UnityEngine.Object>(name);
                if (t)
                {
                    cache[name] = t;
                }
            }
            SceneLoad.mCachePreloadAssets = cache;
        }
    }

    void SetStepProgress(float v) {
        if (v < 0f) v = 0f;
        else if (v > 1f) v = 1f;
        mStepProgress = v;
    }
    void SetNextProgress(float v)
    {
        mPrevProgress = mNextProgress;
        mNextProgress = v;
    }

    public float progress {get{
        // E.g. prev 0.03, next 0.9 and step 0.5 give 0.03 + 0.87 * 0.5 = 0.465.
        var p = mPrevProgress + (mNextProgress - mPrevProgress) * mStepProgress;
        if (p < 0f) p = 0f; else if (p > 1f) p = 1f;
        return p;
    } }
}
