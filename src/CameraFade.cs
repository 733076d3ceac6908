using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The screen fade: alpha 0 shows the scene and 1 covers it; drawing it is the renderer's part.
/// </summary>
public static class CameraFade
{
    public static float alpha;

    /// <summary>Waits delay seconds, moves alpha from one value to the other over duration, then calls onFinish.</summary>
    public static void StartAlphaFade(float from, float to, float duration, float delay, Action onFinish)
    {
        GameApp.mInstance.StartCoroutine(Fade(from, to, duration, delay, onFinish));
    }

    static IEnumerator Fade(float from, float to, float duration, float delay, Action onFinish)
    {
        if (delay > 0f)
            yield return CoroutineTool.GetWaitForSeconds(delay);
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            alpha = from + (to - from) * t / duration;
            yield return null;
        }
        alpha = to;
        if (onFinish != null)
            onFinish();
    }
}
