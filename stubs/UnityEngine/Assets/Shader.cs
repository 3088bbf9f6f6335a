// Part of the stand-in for the Unity engine (assets): shaders; nothing is drawn, so global keywords change nothing.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static void EnableKeyword(string keyword) { }

        public static void DisableKeyword(string keyword) { }
    }
}
