using UnityEngine;
using Waste;

/// <summary>
/// The start, created by Unity from the first scene: the asset loader, the Lua state and the
/// managers on Awake, then the first scene's load.
/// </summary>
public class GameApp : MonoBehaviour
{
    public static GameApp mInstance;
    public static int mSaveFPS = 30;
    public string firstScene;

    void Awake()
    {
        mInstance = this;
        AssetBundleWorker.Init();
        LuaToAddonMgr.Init();
        GoogleFirebaseMgr.Init();
        GoogleAdMobMgr.Init();
        GoogleGDPRMgr.Init();
    }

    void Start()
    {
        SceneLoad.Load(firstScene, true);
    }
}
