/*
 * Covers startup and the C#–Lua bridge: GameApp building Lua and its managers, events and button
 * clicks reaching Lua with their argument types, functions registered into a Lua module table,
 * faults logged instead of thrown, analytics events built from JSON, the Android consent call, and
 * sticker sizing on resize.
 */
using System.IO;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using Waste;
using Xunit;

public class StartTests : EngineTest
{
    /// <summary>
    /// DoString returns false on success, so a failing chunk fails the test.
    /// </summary>
    static void Lua(string chunk) { Assert.False(LuaToAddonMgr.mLua.DoString(chunk)); }

    [Fact]
    public void GameAppMakesLuaAndManagersAndEventsReachLua()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "lua"));
        File.WriteAllText(Path.Combine(dir, "lua/main.lua"),
            "ev = '' function OnEvent(n, a) ev = ev .. n .. ':' .. type(a) .. ':' .. a .. ';' end function Ok() ev = ev .. 'ok;' end");
        AssetBundleUri.m_asset_path = dir;
        var app = new GameObject("GameApp").AddComponent<GameApp>();
        GoogleAdMobMgr.Init();
        // GameApp keeps the managers as its three children.
        Assert.Equal(3, app.transform.childCount);
        Assert.Same(app.transform, GoogleAdMobMgr.GetGameObject().transform.parent);

        M5UI2DParent.CallOnEvent("BLOCKFUN_CREATELEVEL_TEST", 3);
        M5UI2DParent.CallOnEvent("SCENE_LOAD_FINISHED", "start");
        var button = new GameObject("button").AddComponent<ButtonCallLua>();
        button.luaFunction = "Ok";
        button.onClick();
        LuaToAddonMgr.mLua.GetGlobal("ev");
        // A number argument arrives as a Lua number and a string as a string, and the button calls
        // the global function named in luaFunction.
        Assert.Equal("BLOCKFUN_CREATELEVEL_TEST:number:3;SCENE_LOAD_FINISHED:string:start;ok;", LuaToAddonMgr.mLua.ToString(-1));
    }

    [Fact]
    public void ModuleFunctionsReadArgumentsAndFaultsAreLoggedNotThrown()
    {
        LuaToAddonMgr.Init();
        int got = 0;
        // Inside the using scope FunctionX registers Put into module T, and Put reads its first
        // Lua argument as an int.
        using (LuaRgsHelper.RgsM("T")) LuaRgsHelper.FunctionX("Put", L => { got = LuaRgsHelper.Get<int>(1); return 0; });
        Lua("T.Put(7)");
        Assert.Equal(7, got);
        using (var log = new ErrorLog())
        {
            GameUpdater.DialogButtonClick("Missing");
            Lua("function OnEvent() error('bad') end");
            M5UI2DParent.CallOnEvent("E", 1);
            Lua("BlockCreator.PlayGame(1)"); // no level creator scene: main is null
            // The three faults give three errors in order; none escapes, since the Lua chunk still
            // reports success.
            Assert.Equal(3, log.errors.Count);
            Assert.Contains("Missing", log.errors[0]);
            Assert.Contains("bad", log.errors[1]);
            Assert.Contains("NullReferenceException", log.errors[2]);
        }
    }

    [Fact]
    public void LogEventSendsObjectMembersAsStringsAndDropsTheRest()
    {
        GoogleFirebaseMgr.Init();
        lock (FirebaseAnalytics.calls) FirebaseAnalytics.calls.Clear();
        using (var log = new ErrorLog())
        {
            GoogleFirebaseMgr.LogEvent("lv", "{\"lv\":3,\"mode\":\"hexa\"}");
            // Malformed JSON logs "Bad json str"; an array is dropped without an error, leaving
            // one error in all.
            GoogleFirebaseMgr.LogEvent("bad", "{\"lv\":");
            GoogleFirebaseMgr.LogEvent("arr", "[1]");
            Assert.Single(log.errors, e => e.StartsWith("Bad json str"));
        }
        lock (FirebaseAnalytics.calls)
            Assert.Equal(new[] { "LogEvent(lv, lv=3, mode=hexa)" }, FirebaseAnalytics.calls.Where(c => c.StartsWith("LogEvent")));
    }

    [Fact]
    public void GdprStartAsksTheActivityForConsent()
    {
        AndroidJavaObject.calls.Clear();
        GoogleGDPRMgr.Init();
        Steps(1);
        // After one step, consent is requested through the current Android activity.
        Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.CheckForConsent()", AndroidJavaObject.calls);
    }

    [Fact]
    public void StretchedStickerSizesFromCameraAndRootRunsCallbacksAndDisables()
    {
        new GameObject("camera").AddComponent<Camera>();
        var root = new GameObject("root").AddComponent<UIRoot>();
        var go = new GameObject("sticker");
        go.transform.parent = root.transform;
        var s = go.AddComponent<StretchedSticker>();
        s.borderPadding = new Vector2(10, 20);
        int calls = 0, once = 0, after = 0;
        s.AddOnStretched(() => calls++, false);
        s.AddOnStretched(() => once++, true);
        s.SetOnAfterStretched(() => after++, false);
        Steps(1);
        // The raw size reflects the camera, the root and the (10, 20) padding.
        Assert.Equal((1270, 700), (s.rawWidth, s.rawHeight));
        // The sticker disables itself after stretching.
        Assert.False(s.enabled);
        UICamera.onScreenResize();
        // After the resize, the repeating callbacks have run twice and the once callback only
        // once.
        Assert.Equal((2, 1, 2), (calls, once, after));
    }
}
