using System.IO;
using UnityEngine;
using Waste;

// The host's part, which Unity's player does: the asset folder, the objects of the game's scenes,
// the frames until the first scene is loaded, then the quit.
// Usage: Example <asset folder> [first scene, default "start"]
static class Program
{
    static void Main(string[] args)
    {
        AssetBundleUri.m_asset_path = args[0];
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "example-data");
        Directory.CreateDirectory(Application.persistentDataPath);

        var app = new GameObject("GameApp");
        app.SetActive(false);
        app.AddComponent<GameApp>().firstScene = args.Length > 1 ? args[1] : "start";
        app.SetActive(true);

        var draw = new GameObject("BlockDrawControl");
        draw.AddComponent<BlockDrawControl>();
        var creator = new GameObject("BlockCreatorScene");
        creator.SetActive(false);
        creator.AddComponent<BlockCreatorScene>().drawControl = draw;
        creator.SetActive(true);

        bool started = false;
        for (int frame = 0; frame < 1000 && (!started || SceneLoad.IsLoading); frame++)
        {
            Host.Step();
            started |= SceneLoad.IsLoading;
        }
        Application.Quit();
    }
}
