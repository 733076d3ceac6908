using System;

public static class CameraFade
{
    public static void StartAlphaFade(float from, float to, float duration, float delay, Action onFinish) { throw new NotImplementedException("issue: Scene loading"); }
}
