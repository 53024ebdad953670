// Stand-in for the Unity engine: Time, simulated; it advances only when the host runs a frame.
namespace UnityEngine
{
    /// <summary>
    /// Values change only through Advance, one frame per call, unlike Unity, which advances them
    /// itself each frame.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
