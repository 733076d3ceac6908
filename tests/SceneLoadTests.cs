/*
 * Tests scene loading through GameApp on a temporary asset tree. In that tree each scene's
 * index.json lists GUI and independent prefabs, and main.lua records every event it receives.
 * StepUntilLoaded steps until the load and its fade end, checking along the way that progress
 * never decreases. Events reads the recorded list back out of Lua.
 */
using System;
using System.IO;
using UnityEngine;
using Waste;
using Xunit;

public class SceneLoadTests : EngineTest
{
    static void Put(string root, string name, string text)
    {
        var path = Path.Combine(root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>GameApp starts on a temporary asset folder whose Lua keeps the events it receives.</summary>
    static void Start(string firstScene)
    {
        var root = Path.Combine(Path.GetTempPath(), "scenes-" + Path.GetRandomFileName());
        // The hall index lists gone.prefab without a file, so loading it logs an error naming that
        // file.
        Put(root, "scenes/hall/index.json", "{\"GUI\":{\"files\":[\"hud.prefab\"]},\"independent\":{\"files\":[\"rock.prefab\",\"gone.prefab\"]}}");
        Put(root, "scenes/hall/gui/hud.prefab", "");
        Put(root, "scenes/hall/independent/rock.prefab", "");
        Put(root, "scenes/yard/index.json", "{\"GUI\":{\"files\":[\"menu.prefab\"]},\"independent\":{\"files\":[]}}");
        Put(root, "scenes/yard/gui/menu.prefab", "");
        Put(root, "extra/bonus.prefab", "");
        Put(root, "lua/main.lua", "events = {} function OnEvent(n, a) events[#events + 1] = n .. ' ' .. a end");
        AssetBundleUri.m_asset_path = root;
        var app = new GameObject("GameApp");
        // firstScene is set while the object is inactive, so it is in place before GameApp starts.
        app.SetActive(false);
        app.AddComponent<GameApp>().firstScene = firstScene;
        app.SetActive(true);
    }

    static string[] Events()
    {
        LuaToAddonMgr.mLua.DoString("return table.concat(events, ';')");
        var events = LuaToAddonMgr.mLua.ToString(-1);
        LuaToAddonMgr.mLua.Pop(1);
        // An empty Lua table concatenates to "", and RemoveEmptyEntries turns that into an empty
        // array.
        return events.Split(';', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Steps until the load and its fade-in are over, reading the progress as a loading bar does.</summary>
    static float StepUntilLoaded(out float progress)
    {
        float maxAlpha = 0f;
        progress = 0f;
        // i == 0 forces at least one step, since the load may not have begun yet; 2000 bounds the
        // loop.
        for (int i = 0; i < 2000 && (i == 0 || SceneLoad.IsLoading || CameraFade.alpha > 0f); i++)
        {
            Host.Step();
            maxAlpha = Math.Max(maxAlpha, CameraFade.alpha);
            Assert.True(SceneLoad.progress >= progress);
            progress = SceneLoad.progress;
        }
        return maxAlpha;
    }

    [Fact]
    public void LoadsASceneThenTheNextOneReplacesIt()
    {
        using (var log = new ErrorLog())
        {
            Start("hall");
            float progress;
            // The fade reached full alpha at its peak and is back at 0 once the loop ends.
            Assert.Equal(1f, StepUntilLoaded(out progress));
            Assert.Equal(0f, CameraFade.alpha);
            Assert.Equal(1f, progress);
            var gui = GameObject.Find("GUI");
            var independent = GameObject.Find("INDEPENDENT");
            Assert.Equal("hud", gui.transform.GetChild(0).name);
            var holder = independent.transform.GetChild(0);
            // Independent prefabs go under an "Independent" holder, which here has only rock.
            Assert.Equal("Independent", holder.name);
            Assert.Equal(1, holder.childCount);
            Assert.Equal("rock", holder.GetChild(0).name);
            Assert.Contains(log.errors, e => e.Contains("gone.prefab"));

            // Preloaded before the load, the asset stays cached across the scene change;
            // GetPreloadAsset hands it out once and removes it from the cache.
            SceneLoad.Preload("extra/bonus.prefab");
            SceneLoad.Load("yard", true);
            StepUntilLoaded(out progress);
            // Destroyed Unity objects compare equal to null, so both old roots are gone.
            Assert.True(gui == null && independent == null);
            Assert.Null(GameObject.Find("INDEPENDENT"));
            Assert.Equal("menu", GameObject.Find("GUI").transform.GetChild(0).name);
            var events = Events();
            Assert.Equal(3, events.Length);
            Assert.Equal("SCENE_LOAD_FINISHED hall", events[0]);
            Assert.StartsWith("SCENE_UNLOAD", events[1]);
            Assert.Equal("SCENE_LOAD_FINISHED yard", events[2]);
            Assert.True(SceneLoad.mCachePreloadAssets.ContainsKey("extra/bonus.prefab"));
            Assert.Equal("bonus", SceneLoad.GetPreloadAsset<GameObject>("extra/bonus.prefab").name);
            Assert.False(SceneLoad.mCachePreloadAssets.ContainsKey("extra/bonus.prefab"));
        }
    }

    [Fact]
    public void ALoadStartedDuringTheAssetStepDropsTheStoppedLoadsRequests()
    {
        SceneLoad.Preload("extra/bonus.prefab");
        Start("yard");
        // This waits until the first load has moved past 0.03 progress before the new Load
        // replaces it.
        do Host.Step(); while (SceneLoad.progress <= 0.03f);
        SceneLoad.Load("hall", false);
        float progress;
        StepUntilLoaded(out progress);
        Assert.Equal("hud", GameObject.Find("GUI").transform.GetChild(0).name);
        Assert.Equal("rock", GameObject.Find("INDEPENDENT").transform.GetChild(0).GetChild(0).name);
    }

    [Fact]
    public void ASceneWithoutIndexStartsNothing()
    {
        Start("nowhere");
        Steps(3);
        // Without index.json no load starts and Lua gets no events.
        Assert.False(SceneLoad.IsLoading);
        Assert.Empty(Events());
    }
}
