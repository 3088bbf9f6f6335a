// Part of the stand-in for the Unity engine (assets): shaders; only the global keywords are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }

        public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
    }
}
