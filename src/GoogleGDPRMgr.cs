/*
 * On start, calls the Java method CheckForConsent on the current Android activity, reached through
 * com.unity3d.player.UnityPlayer. Init creates the single manager object that triggers this,
 * parented under GameApp when present.
 */
using UnityEngine;

public class GoogleGDPRMgr :MonoBehaviour
{
    public static GoogleGDPRMgr mInstance { get; private set; }
    internal static GameObject GetGameObject()
    {
        if (mInstance == null) return null;
        return mInstance.gameObject;
    }

    static public void Init()
    {
        if (mInstance != null) return;
        var go = new GameObject("GoogleGDPRMgr");
        if (GameApp.mInstance != null) go.transform.parent = GameApp.mInstance.transform;
        mInstance = go.AddComponent<GoogleGDPRMgr>();
    }

    void Start()
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("CheckForConsent");
    }
}
