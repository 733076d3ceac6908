/*
 * Exercises the asset manager against a temporary folder of small text files. The constructor
 * writes the files, points the asset path at the folder and starts the worker. Each test then
 * requests assets asynchronously, steps the engine, and checks that later synchronous loads hand
 * back the same cached objects. Because requests finish only as the engine steps, the order of
 * request, step and assertion in each test is what the checks measure.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Waste;
using Waste.PkgTools;
using Xunit;
using ABM = Waste.AssetBundleManager;

public class AssetLoadingTests : EngineTest
{
    /// <summary>
    /// A GUID in "N" form is 32 hex digits with no dashes, so each test instance gets its own
    /// folder and runs cannot share files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N"));

    // Each test uses its own names: the manager caches assets per name for the whole run.
    public AssetLoadingTests()
    {
        // The material sits in a nested folder because Commit looks up a bare material name such
        // as "m.mat" under that path.
        foreach (var f in new[] { "a.json", "a.prefab", "b.txt", "b.prefab", "c.json", "c.prefab", "d.prefab",
            "e.json", "e.prefab", "f.json", "t.png", "Assets/Artists/Scene/_Material/m.mat" })
        {
            var path = Path.Combine(dir, f);
            // Needed for the nested material path; for the flat names it is a no-op on the
            // existing folder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each file holds "text of " plus its own name, so a text load can be checked against
            // an exact string.
            File.WriteAllText(path, "text of " + f);
        }
        // The asset path must be set before the worker starts.
        AssetBundleUri.m_asset_path = dir;
        AssetBundleWorker.Init();
    }

    /// <summary>
    /// The base Dispose quits the engine first, so the worker stops before the folder is deleted
    /// recursively.
    /// </summary>
    public override void Dispose() { base.Dispose(); Directory.Delete(dir, true); }

    static void StepUntilDone(params Request[] reqs)
    {
        // Gives up after 200 rounds of at least 5 ms each without failing; the assertions that
        // follow report any request still pending. The sleep leaves the worker thread time to read
        // files.
        for (int i = 0; i < 200 && !Array.TrueForAll(reqs, r => r.isDone); i++, Thread.Sleep(5))
            Steps(1);
    }

    [Fact]
    public void TextAndPrefabLoadByNameAsyncAndSync()
    {
        var text = ABM.LoadAsyncBoost("a.json");
        var prefab = ABM.LoadAsyncBoost("a.prefab");
        // A prefab request is not complete straight after it is made; it needs engine steps.
        Assert.False(prefab.isDone);
        StepUntilDone(text, prefab);
        Assert.Equal("text of a.json", ABM.ABLoadText("a", ".json"));
        // The text was read on the worker thread, not the test thread.
        Assert.NotEqual(Environment.CurrentManagedThreadId, ((AssetBundleWorker.DataRequest)text).threadId);
        Assert.Same(((ABM.RawAsset_Text)text.data).asset, ABM.Load<TextAsset>("a.json"));
        Assert.Equal("a", prefab.asset.name);
        Assert.Same(prefab.asset, ABM.Load<GameObject>("a.prefab"));
        text.Release();
        prefab.Release();

        Assert.Equal("text of b.txt", ABM.ABLoadText("b", ".txt"));
        var b = ABM.Load<GameObject>("b.prefab");
        Assert.Same(b, ABM.LoadAsyncBoost("b.prefab").asset);
        // No package file remains open after these loads.
        Assert.Equal(0, PkgFunctions.countOfFileOpened());
        UnityEngine.Object.Destroy(b);
        // After the Destroy, this drops the dead entry, so the next Load builds a new object
        // instead of returning the destroyed one.
        ABM.ValidateAssetInfos();
        Assert.NotSame(b, ABM.Load<GameObject>("b.prefab"));
        using (var log = new ErrorLog())
        {
            Assert.Null(ABM.ABLoadText("none", ".json"));
            Assert.Null(ABM.Load<GameObject>("none.prefab"));
            // Two missing names log only one error between them.
            Assert.Single(log.errors);
        }
    }

    [Fact]
    public void LoadFinishesPendingRequestsAndForceSyncCounts()
    {
        var text = ABM.LoadAsyncBoost("c.json");
        var prefab = ABM.LoadAsyncBoost("c.prefab");
        // Asking again for a name that is already pending returns the same request object.
        Assert.Same(text, ABM.LoadAsyncBoost("c.json"));
        // A synchronous load finishes the matching pending request, as the next line checks.
        Assert.Equal("text of c.json", ABM.ABLoadText("c", ".json"));
        Assert.True(text.isDone);
        Assert.Same(ABM.Load<GameObject>("c.prefab"), prefab.asset);
        Steps(3);
        Assert.Empty(AssetBundleWorker.mInstance.activeRequests);

        // With forceSync on, async requests complete at once. The count ends at 1 because the
        // second call is served from the cache. The flag is cleared before the assertions so later
        // tests are not affected.
        ABM.forceSync = true;
        ABM.forceSyncCount = 0;
        var d = ABM.LoadAsyncBoost("d.prefab");
        var d2 = ABM.LoadAsyncBoost("d.prefab");
        ABM.forceSync = false;
        Assert.True(d.isDone);
        Assert.Same(d.asset, d2.asset);
        Assert.Equal(1, ABM.forceSyncCount);
    }

    [Fact]
    public void CommitResolvesPrefabMaterialAndMeshRefs()
    {
        var go = new GameObject("p");
        var renderer = go.AddComponent<Renderer>();
        go.AddComponent<PrefabRef>().objData = new[] {
            new PrefabRef.ObjData { obj = renderer, fileUrl = "gone.mat", type = (byte)PrefabRef.ObjType.Material },
            new PrefabRef.ObjData { obj = renderer, fileUrl = "m.mat", type = (byte)PrefabRef.ObjType.Material } };
        using (var log = new ErrorLog())
        {
            Assert.Same(go, new ABM.Xpq3AssetInfo { name = "p.prefab" }.Commit(go));
            // A bare material name is resolved under the Scene/_Material folder, and a missing
            // file logs this error without stopping the other reference.
            Assert.Contains("PrefabRef p: bad asset Assets/Artists/Scene/_Material/gone.mat", log.errors);
        }
        Assert.Same(ABM.Load<Material>("Assets/Artists/Scene/_Material/m.mat"), renderer.sharedMaterial);
        // Commit removes the PrefabRef once its references are applied.
        Assert.Null(go.GetComponent<PrefabRef>());

        var matRef = ScriptableObject.CreateInstance<MaterialRef>();
        matRef.mMaterial = new Material();
        matRef.mTextures = new[] { new MaterialRef.TextureData { mKey = "_MainTex", mValue = "t.png" } };
        // Committing a MaterialRef returns its material, with each texture set under its key.
        Assert.Same(matRef.mMaterial, new ABM.Xpq3AssetInfo { name = "r.asset" }.Commit(matRef));
        Assert.Same(ABM.Load<Texture>("t.png"), matRef.mMaterial.GetTexture("_MainTex"));
        var meshRef = ScriptableObject.CreateInstance<MeshRef>();
        meshRef.mMesh = new Mesh();
        Assert.Same(meshRef.mMesh, new ABM.Xpq3AssetInfo { name = "s.asset" }.Commit(meshRef));
    }

    [Fact]
    public void ResetDropsPendingRequestsAndTheWorkerLoadsAgain()
    {
        ABM.LoadAsyncBoost("e.prefab");
        ABM.LoadAsyncBoost("e.json");
        Steps(1);
        // Reset runs after one step, while both requests are still pending. Requesting "e.prefab"
        // again afterwards shows that the dropped request does not block a new one.
        AssetBundleWorker.Reset();
        Assert.Empty(AssetBundleWorker.mInstance.activeRequests);
        var text = ABM.LoadAsyncBoost("f.json");
        var again = ABM.LoadAsyncBoost("e.prefab");
        StepUntilDone(text, again);
        Assert.Equal("text of f.json", ((ABM.RawAsset_Text)text.data).asset.text);
        Assert.Equal("e", again.asset.name);
    }
}
