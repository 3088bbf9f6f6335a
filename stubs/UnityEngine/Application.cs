// Part of the stand-in for the Unity engine: Application, Screen, QualitySettings, SystemInfo, Input.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }

        /// <summary>
        /// Always Android in this stub, whatever the host runs on; Unity reports the platform the
        /// player is actually running on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        // UNITY_PERSISTENT_DATA_PATH when set, else <LocalApplicationData>/unity-player; created when missing.
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-player");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// The URL is only logged; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1080 by 1920 at 420 dpi in this stub; Unity reports the real
        /// display's size and density.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
    }

    public static class QualitySettings
    {
        static int s_Level = 2;

        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string deviceName { get { return Environment.MachineName; } }
    }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
    }

    // Android's back key arrives as Escape.
    public enum KeyCode
    {
        None = 0, Escape = 27
    }

    public static class Input
    {
        static readonly Gyroscope s_Gyro = new Gyroscope();

        // The key the host pressed for the frame being run (EngineLoop.PressKey).
        internal static KeyCode s_KeyDown;

        // No pointer here: it stays at the origin.
        public static Vector3 mousePosition { get; }
        public static Gyroscope gyro { get { return s_Gyro; } }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == s_KeyDown; }
    }
}
