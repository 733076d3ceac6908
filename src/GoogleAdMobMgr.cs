/*
 * Creates the single GoogleAdMobMgr object on demand, parented under GameApp's object when one
 * exists. Init does nothing once an instance exists, and GetGameObject returns null before Init.
 */
using UnityEngine;
public class GoogleAdMobMgr : MonoBehaviour
{
    public static GoogleAdMobMgr mInstance { get; private set; }

    internal static GameObject GetGameObject()
    {
        if (mInstance == null) return null;
        return mInstance.gameObject;
    }

    static public void Init()
    {
        if (mInstance != null) return;
        var go = new GameObject("GoogleAdMobMgr");
        if (GameApp.mInstance != null) go.transform.parent = GameApp.mInstance.transform;
        mInstance = go.AddComponent<GoogleAdMobMgr>();
    }
}
