/*
 * Sets up Firebase Analytics and forwards game events to it. Init creates one manager object. Its
 * Start checks Firebase dependencies asynchronously and, only when they are available, enables
 * collection and sets the sign-up property, user ID and session durations. LogEvent parses a JSON
 * object string and sends each key, with its value as a string, as a parameter of the named event.
 * It checks only that the manager object exists, not that the Firebase setup has finished.
 */
using Firebase;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;
public class GoogleFirebaseMgr : MonoBehaviour
{
    public static GoogleFirebaseMgr mInstance { get; private set; }
    internal static GameObject GetGameObject()
    {
        if (mInstance == null) return null;
        return mInstance.gameObject;
    }

    static public void Init()
    {
        if (mInstance != null) return;
        var go = new GameObject("GoogleFirebaseMgr");
        if (GameApp.mInstance != null) go.transform.parent = GameApp.mInstance.transform;
        mInstance = go.AddComponent<GoogleFirebaseMgr>();
    }

    /// <summary>
    /// Stays UnavailableOther until the dependency check completes.
    /// </summary>
    private static Firebase.DependencyStatus mDependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    private static bool firebaseInitialized = false;
    /// <summary>
    /// Shared parameter buffer. It is cleared on each LogEvent call, and ToArray copies it before
    /// sending.
    /// </summary>
    static List<Firebase.Analytics.Parameter> pl = new List<Firebase.Analytics.Parameter>();
    void Start()
    {
        // InitializeFirebase runs from this continuation once the check completes, not directly
        // from Start.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            mDependencyStatus = task.Result;
            if (mDependencyStatus == Firebase.DependencyStatus.Available)
            {
                InitializeFirebase();
            }
            else
            {
                FWDebugUtil.LogError(
                  "Could not resolve all Firebase dependencies: " + mDependencyStatus);
            }
        });
    }

    void InitializeFirebase()
    {
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        FWDebugUtil.Log("Set user properties.");
        // Set the user's sign up method.
        Firebase.Analytics.FirebaseAnalytics.SetUserProperty(
          Firebase.Analytics.FirebaseAnalytics.UserPropertySignUpMethod,
          Waste.AssetBundleUri.m_app_platform);
        // Set the user ID.
        Firebase.Analytics.FirebaseAnalytics.SetUserId(xd_gameware.GetDeviceID());
        // Set default session duration values.
        Firebase.Analytics.FirebaseAnalytics.SetMinimumSessionDuration(new System.TimeSpan(0, 0, 10));
        Firebase.Analytics.FirebaseAnalytics.SetSessionTimeoutDuration(new System.TimeSpan(0, 30, 0));
        firebaseInitialized = true;
    }
    
    static public void LogEvent(string e ,string jsonDataString) {
        if (mInstance == null)
        {
            FWDebugUtil.LogWarning("GoogleFirebaseMgr not init .");
            return;
        }
        JSONNode jsonData = null;
        try
        {
            jsonData = SimpleJSON.JSON.Parse(jsonDataString);
        }
        catch(Exception ex)
        {
            FWDebugUtil.LogError("Bad json str: {0}", ex.ToString());
        }
        // A parse failure, a null result or a non-object root ends the call without logging any
        // event.
        if (jsonData == null || jsonData.AsObject == null)
        {
            return;
        }
        pl.Clear();
        foreach(var item in jsonData.AsObject)
        {
            // Each value is cast to string, so {"level":3} sends a parameter named level carrying
            // the text of 3.
            pl.Add(new Firebase.Analytics.Parameter(item.Key, (string)item.Value));
        }
        var objs = pl.ToArray();
        Firebase.Analytics.FirebaseAnalytics.LogEvent(e, objs);
    }
}
