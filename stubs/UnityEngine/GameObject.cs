// Part of the stand-in for the Unity engine: GameObject, its components and activation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        readonly RectTransform m_Transform;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new RectTransform();
            AttachComponent(m_Transform);
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform { get { return m_Transform; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (var t = m_Transform; t != null; t = (RectTransform)t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool parentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (!parentActive) return;
            if (value) WakeTree(m_Transform);
            else SleepTree(m_Transform);
        }

        // Awake (once) and OnEnable for every component under t that is now active.
        internal static void WakeTree(Transform t)
        {
            if (EngineLoop.Suppressed) return;
            var go = t.gameObject;
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.m_ActiveSelf || !go.activeInHierarchy) return;
                c.Wake();
            }
            foreach (var child in t.m_Children.ToArray())
                if (child.m_Parent == t) WakeTree(child);
        }

        // OnDisable and coroutine stop for every component under t that was active.
        internal static void SleepTree(Transform t)
        {
            var go = t.gameObject;
            foreach (var c in go.m_Components.ToArray())
                c.Sleep();
            foreach (var child in t.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) SleepTree(child);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.RegisterComponent(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform; // every object has its RectTransform
            var c = (Component)Activator.CreateInstance(type);
            AttachComponent(c);
            if (activeInHierarchy && !EngineLoop.Suppressed) c.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return FindInChildren<T>(m_Transform, includeInactive);
        }

        static T FindInChildren<T>(Transform t, bool includeInactive)
        {
            var go = t.gameObject;
            if (!includeInactive && !go.activeInHierarchy) return default(T);
            var c = go.GetComponent<T>();
            if (c != null) return c;
            foreach (var child in t.m_Children)
            {
                var r = FindInChildren<T>(child, includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
        {
            var go = t.gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (!c.m_Destroyed && c is T tc) list.Add(tc);
            foreach (var child in t.m_Children)
                CollectInChildren(child, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            bool found = false;
            foreach (var c in m_Components.ToArray())
                if (!c.m_Destroyed && c is MonoBehaviour mb) found |= mb.InvokeByName(methodName, value);
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
