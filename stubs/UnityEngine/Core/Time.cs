// Stand-in for the Unity engine: Time. Each frame is a fixed step of 1/Application.targetFrameRate seconds
// (60 when unset), scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            // realtimeSinceStartup advances by the same fixed step rather than by wall-clock time
            // as in Unity, and maximumDeltaTime is never applied to cap the step here.
            realtimeSinceStartup += unscaledDeltaTime;
        }
    }
}
