// Part of the stand-in for the Unity engine: the host API (not Unity API) that loads, runs and resets
// the scene - object registry, magic-method calls, frame loop, coroutines and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal enum Magic { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnApplicationPause, OnApplicationFocus, OnApplicationQuit, Count }

    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static bool s_Loading;
        internal static int s_SuppressWake;
        static int s_DestroyedSinceCompact;

        // Raised each frame after LateUpdate, before pending Destroys (UI rebuilds dirty graphics).
        public static event Action LateFrame;

        // Set by SceneManager.LoadScene; the host reads and clears it, Reset()s and rebuilds.
        public static int? PendingSceneLoad { get; set; }

        internal static bool Suppressed { get { return s_Loading || s_SuppressWake > 0; } }

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterComponent(Component c) { s_Components.Add(c); }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (var c in s_Components.ToArray())
                if (!c.m_Destroyed) yield return c;
        }

        // ---- scene load ----

        public static void BeginSceneLoad() { s_Loading = true; }

        public static void EndSceneLoad()
        {
            s_Loading = false;
            Time.s_LevelLoadTime = Time.s_Time;
            foreach (var c in s_Components.ToArray())
                if (!c.m_Destroyed && !c.m_Awake && c.m_GameObject.activeInHierarchy) c.Wake();
        }

        public static GameObject[] GetRootObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in s_GameObjects)
                if (!go.m_Destroyed && go.transform.m_Parent == null) list.Add(go);
            return list.ToArray();
        }

        // ---- frame ----

        public static void RunFrame(float dt)
        {
            Time.Advance(dt);
            Compact();

            foreach (var c in s_Components.ToArray())
            {
                if (c.m_Started || !c.m_Awake || c.m_Destroyed || !(c is Behaviour b) || !b.isActiveAndEnabled) continue;
                c.m_Started = true;
                var r = CallMagic(c, Magic.Start);
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }

            foreach (var c in s_Components.ToArray())
                if (c.m_Started && !c.m_Destroyed && ((Behaviour)c).isActiveAndEnabled) CallMagic(c, Magic.Update);

            foreach (var co in s_Coroutines.ToArray())
                if (co.Ready && !co.m_Owner.m_Destroyed) co.Step();
            s_Coroutines.RemoveAll(co => co.m_Done);

            foreach (var c in s_Components.ToArray())
                if (c.m_Started && !c.m_Destroyed && ((Behaviour)c).isActiveAndEnabled) CallMagic(c, Magic.LateUpdate);

            var late = LateFrame;
            if (late != null)
            {
                try { late(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }

            CarryOutDestroys();
            Input.s_KeyDown = KeyCode.None;
        }

        // The key goes down in the next frame and up after it.
        public static void PressKey(KeyCode key) { Input.s_KeyDown = key; }

        // ---- application messages ----

        public static void SendApplicationPause(bool paused) { Broadcast(Magic.OnApplicationPause, paused); }
        public static void SendApplicationFocus(bool focused) { Broadcast(Magic.OnApplicationFocus, focused); }
        public static void SendApplicationQuit() { Broadcast(Magic.OnApplicationQuit, null); }

        static void Broadcast(Magic m, object arg)
        {
            foreach (var c in s_Components.ToArray())
                if (!c.m_Destroyed && c.m_Awake) CallMagic(c, m, arg);
        }

        // ---- reset ----

        // Destroys every object at once (no callbacks), drops coroutines and pending work, resets Time.
        public static void Reset()
        {
            foreach (var c in s_Components) c.m_Destroyed = true;
            foreach (var go in s_GameObjects) go.m_Destroyed = true;
            s_Components.Clear();
            s_GameObjects.Clear();
            foreach (var co in s_Coroutines) co.m_Done = true;
            s_Coroutines.Clear();
            foreach (var o in s_PendingDestroy) o.m_Destroyed = true;
            s_PendingDestroy.Clear();
            s_Loading = false;
            s_SuppressWake = 0;
            PendingSceneLoad = null;
            Input.s_KeyDown = KeyCode.None;
            Time.Reset();
        }

        // ---- coroutines ----

        internal static void AddCoroutine(Coroutine co) { s_Coroutines.Add(co); }

        internal static List<Coroutine> CoroutinesOf(MonoBehaviour mb)
        {
            var list = new List<Coroutine>();
            foreach (var co in s_Coroutines)
                if (co.m_Owner == (object)mb && !co.m_Done) list.Add(co);
            return list;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object o) { s_PendingDestroy.Add(o); }

        static void CarryOutDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) GameObject.SleepTree(go.transform);
                go.transform.Detach();
                MarkDestroyed(go);
            }
            else if (o is Transform)
            {
                o.m_DestroyRequested = false;
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                c.Sleep();
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
                s_DestroyedSinceCompact++;
            }
            else o.m_Destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var c in go.m_Components)
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                c.m_Destroyed = true;
            }
            foreach (var child in go.transform.m_Children) MarkDestroyed(child.gameObject);
            go.m_Destroyed = true;
            s_DestroyedSinceCompact++;
        }

        // Drops destroyed entries from the registries now and then.
        static void Compact()
        {
            if (s_DestroyedSinceCompact == 0) return;
            s_DestroyedSinceCompact = 0;
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }

        // ---- magic methods ----

        static readonly Dictionary<Type, MethodInfo[]> s_MagicCache = new Dictionary<Type, MethodInfo[]>();
        static readonly string[] s_MagicNames = Enum.GetNames(typeof(Magic));
        static readonly object[] s_NoArgs = new object[0];

        static MethodInfo[] MagicMethods(Type type)
        {
            if (s_MagicCache.TryGetValue(type, out var arr)) return arr;
            arr = new MethodInfo[(int)Magic.Count];
            for (int i = 0; i < arr.Length; i++)
            {
                var m = (Magic)i;
                var ps = m == Magic.OnApplicationPause || m == Magic.OnApplicationFocus ? new[] { typeof(bool) } : Type.EmptyTypes;
                // The most derived declaration, public or not.
                for (var k = type; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
                {
                    var mi = k.GetMethod(s_MagicNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, ps, null);
                    if (mi != null) { arr[i] = mi; break; }
                }
            }
            s_MagicCache[type] = arr;
            return arr;
        }

        internal static object CallMagic(Component c, Magic m, object arg = null)
        {
            var mi = MagicMethods(c.GetType())[(int)m];
            if (mi == null) return null;
            try
            {
                return mi.Invoke(c, mi.GetParameters().Length == 0 ? s_NoArgs : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }
    }
}
