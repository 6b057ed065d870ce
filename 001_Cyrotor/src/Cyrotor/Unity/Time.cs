/*
 * Gives a per-frame time step: Unity's smoothed delta time, or, when a capture framerate is set,
 * its fixed step (30 gives 1/30 ≈ 0.0333 seconds).
 */
namespace Cyrotor.Unity
{
    using UnityEngine;

    public static class Time
    {
        public static float SmoothDeltaTimeOrFixedFramerate
        {
            get
            {
                float smoothDeltaTime = UnityEngine.Time.smoothDeltaTime;
                if (UnityEngine.Time.captureFramerate > 0)
                {
                    smoothDeltaTime = 1f / UnityEngine.Time.captureFramerate;
                }
                return smoothDeltaTime;
            }
        }
    }
}
