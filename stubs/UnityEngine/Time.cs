// Part of the stand-in for the Unity engine: Time, driven by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_LevelLoadTime;

        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return time; } } // timeScale stays 1
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }

        // Nothing here slows or speeds up time.
        public static float timeScale { get { return 1f; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            s_Time += deltaTime;
            frameCount++;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            s_Time = 0; s_LevelLoadTime = 0;
            deltaTime = 0f; smoothDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
