// Part of the stand-in for the Unity engine: scene loading, Android interop (no-ops) and the
// namespaces that src/ only imports.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Asks the host to build the scene again (EngineLoop.PendingSceneLoad).
        public static void LoadScene(int sceneBuildIndex)
        {
            Debug.Log("LoadScene " + sceneBuildIndex);
            EngineLoop.PendingSceneLoad = sceneBuildIndex;
        }
    }
}

namespace UnityEngine
{
    // No Java here: calls do nothing and object results are further placeholders, except that a
    // parsed Uri and an intent's data (setData) are kept, and startActivity logs the intent's data.
    public class AndroidJavaObject
    {
        internal readonly string m_ClassName;
        internal object m_Data;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "startActivity" && args.Length > 0)
                Debug.Log("startActivity: " + args[0]);
        }
        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "setData" && args.Length > 0)
                m_Data = args[0];
            return Placeholder<T>();
        }
        public T GetStatic<T>(string fieldName) { return Placeholder<T>(); }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            T result = Placeholder<T>();
            var obj = result as AndroidJavaObject;
            if (obj != null && methodName == "parse" && args.Length > 0)
                obj.m_Data = args[0];
            return result;
        }

        public override string ToString() { return m_Data != null ? m_Data.ToString() : m_ClassName; }

        static T Placeholder<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(typeof(T).Name);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Assertions { internal class AssertionsNamespace { } }
namespace UnityEngine.Events { internal class EventsNamespace { } }
namespace UnityEngine.Rendering { internal class RenderingNamespace { } }
namespace UnityEngine.Serialization { internal class SerializationNamespace { } }
