/*
 * SceneData tracks the root objects created for a scene, so EndScene can destroy them together
 * after ReSet clears the audio sources. SceneDataTool holds the current scene's path, id and
 * config. Its LoadCFG reads a JSON asset and fills the GUI and independent file lists that the
 * loader turns into asset paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SceneData
{
    List<GameObject> mObjs = new List<GameObject>();
    public void Add(GameObject go)
    {
        // Duplicates are ignored, so each object is destroyed once.
        if (mObjs.Contains(go)) return;
        mObjs.Add(go);
    }

    /// <summary>
    /// The list is copied and cleared before destroying, so the SceneData is empty afterwards even if
    /// a destroy fails. Entries already destroyed elsewhere compare equal to null and are skipped.
    /// </summary>
    public void EndScene()
    {
        // Audio is cleared first. ReSet logs and swallows an exception, so the objects are still
        // destroyed.
        ReSet();
        GameObject[] objs = mObjs.ToArray();
        mObjs.Clear();
        int count = objs.Length;
        for (int i = 0; i < count; i++)
        {
            var item = objs[i];
            if (item != null)
            {
                GameObject.Destroy(item);
            }
        }
    }
    public static void ReSet()
    {
        try
        {
            AudioSourceMgr.Clear();
        }
        catch (Exception ex)
        {
            FWDebugUtil.Exception(ex);
        }
    }
}


public static class SceneDataTool
{
    public static CFGINFO_T mInfo = new CFGINFO_T();
    public static string mScenePath = string.Empty;
    public static string mNameId = string.Empty;
    public class CFGINFO_T 
    {
        public string[] GUI;
        public string[] independent;
    }
    /// <summary>
    /// Returns false on missing text, bad JSON or a non-object root. Otherwise it returns true even
    /// if neither key appears; in that case mInfo keeps the arrays from an earlier load.
    /// </summary>
    public static bool LoadCFG(string file)
    {
        var json = Waste.AssetBundleManager.ABLoadText(file, ".json");
        if (string.IsNullOrEmpty(json))
        {
            return false;
        }
        SimpleJSON.JSONNode obj = null;
        try
        {
            obj = SimpleJSON.JSON.Parse(json);
        }
        catch (Exception ex)
        {
            FWDebugUtil.LogError("Bad scene json file {0} : {1}", file, ex.ToString());
        }
        if(obj == null || obj.AsObject==null)
        {
            return false;
        }
        foreach (var pair in obj.AsObject) {
            var entry = pair.Value;
            // Each top-level entry's files array is copied in order as strings. Entries under keys
            // other than GUI and independent are read but dropped.
            var uni_files = entry["files"];
            var size = uni_files.Count;
            var files_out = new string[size];  
            for (int j = 0; j < size; j++)
                files_out[j] = uni_files[j].Value;

            if (string.Compare(pair.Key, "GUI") == 0) {
                mInfo.GUI = files_out;
            }else if (string.Compare(pair.Key, "independent") == 0) {
                mInfo.independent = files_out;
            }
        }
        return true;
    }
}
