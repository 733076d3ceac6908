// Stand-in for NGUI (a UI plug-in that no registry serves): only what StretchedSticker and PrefabRef
// call, doing the real work: walk the parents, match a camera's culling mask to a layer, run the
// callbacks and drop the one-shot ones.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int activeHeight = 720;
    /// <summary>The size of one screen pixel in the root's units.</summary>
    public float pixelSizeAdjustment { get { return (float)activeHeight / Screen.height; } }
}

public class UICamera : MonoBehaviour
{
    /// <summary>Invoked when the screen size changes.</summary>
    public static Action onScreenResize;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
    public Material material;
}

public static class NGUITools
{
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (var cam in Camera.allCameras)
            if ((cam.cullingMask & mask) != 0) return cam;
        return null;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }
}

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback mCallback;
    public bool oneShot;

    public EventDelegate(Callback callback) { mCallback = callback; }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        return Add(list, callback, false);
    }

    /// <summary>A callback already in the list is not added twice.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (var d in list)
            if (d.mCallback == callback) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        foreach (var d in list)
            if (d.mCallback != null) return true;
        return false;
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (var d in list.ToArray())
        {
            if (d.oneShot) list.Remove(d);
            d.mCallback?.Invoke();
        }
    }
}
