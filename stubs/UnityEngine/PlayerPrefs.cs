// Part of the stand-in for the Unity engine: PlayerPrefs, kept in "playerprefs.txt" under
// Application.persistentDataPath (one "type<TAB>key<TAB>value" line each; key and value escaped).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_LoadedFrom;

        // Reloads from disk when the folder has changed since the last access.
        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, FileName);
                // Unity's PlayerPrefs does not live under persistentDataPath; here, changing that
                // folder drops unsaved values and loads the file found there.
                if (path != s_LoadedFrom)
                {
                    s_LoadedFrom = path;
                    Load(path);
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            var values = Values;
            var sb = new StringBuilder();
            foreach (var pair in values)
            {
                string type, text;
                if (pair.Value is int i) { type = "i"; text = i.ToString(CultureInfo.InvariantCulture); }
                else if (pair.Value is float f) { type = "f"; text = f.ToString("R", CultureInfo.InvariantCulture); }
                else { type = "s"; text = Escape((string)pair.Value); }
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(text).Append('\n');
            }
            string tmp = s_LoadedFrom + ".tmp";
            File.WriteAllText(tmp, sb.ToString());
            File.Move(tmp, s_LoadedFrom, true);
        }

        static void Load(string path)
        {
            s_Values.Clear();
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]);
                switch (parts[0])
                {
                    case "i": s_Values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
                    case "f": s_Values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture); break;
                    case "s": s_Values[key] = Unescape(parts[2]); break;
                }
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
