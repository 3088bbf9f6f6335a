// Part of the stand-in for the Unity engine: the base of every engine object, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;

        int m_InstanceID = ++s_NextInstanceID;
        string m_Name = "";
        internal bool m_Destroyed;        // carried out: compares equal to null from now on
        internal bool m_DestroyRequested; // queued for the end of the frame

        public string name
        {
            get { return NameGet(); }
            set { NameSet(value); }
        }

        internal virtual string NameGet() { return m_Name; }
        internal virtual void NameSet(string value) { m_Name = value ?? ""; }

        public int GetInstanceID() { return m_InstanceID; }

        public override string ToString()
        {
            return (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            if (other == null) return m_Destroyed;
            return false;
        }

        public override int GetHashCode() { return m_InstanceID; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Carried out at the end of the current (or next) frame by EngineLoop.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.m_DestroyRequested) return;
            obj.m_DestroyRequested = true;
            EngineLoop.QueueDestroy(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var c in EngineLoop.LiveComponents())
                if (c is T t && c.gameObject.activeInHierarchy) return t;
            return null;
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays);
        }

        // ---- cloning ----

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // This stub clones only a GameObject, or a Component through its GameObject, and
            // throws ArgumentException for any other Object, whereas Unity's Instantiate also
            // copies other objects such as ScriptableObjects.
            if (srcGo == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EngineLoop.s_SuppressWake++;
            try
            {
                clone = CloneHierarchy(srcGo, map);
                foreach (var pair in map)
                    if (pair.Key is Component src && !(src is Transform))
                        CopyFields(src, pair.Value, src.GetType(), map);
                clone.name = srcGo.name + "(Clone)";
                if (worldPositionStays || parent == null)
                {
                    // Start from the original's world placement.
                    var st = srcGo.transform;
                    clone.transform.rotation = st.rotation;
                    clone.transform.localScale = st.lossyScale;
                    clone.transform.position = st.position;
                }
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            }
            finally { EngineLoop.s_SuppressWake--; }

            if (clone.activeInHierarchy) GameObject.WakeTree(clone.transform);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            go.transform.CopyLocalFrom(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                var cg = CloneHierarchy(child.gameObject, map);
                cg.transform.AttachTo(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        // Serialized fields of a type and its bases: public or [SerializeField], not static, not
        // [NonSerialized]. In engine stand-in types (this assembly) every non-[NonSerialized] field
        // counts, as their state is what Unity serializes. The core object model's own fields are skipped.
        static FieldInfo[] SerializedFields(Type t)
        {
            lock (s_FieldCache)
            {
                if (s_FieldCache.TryGetValue(t, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour)
                     && k != typeof(Component) && k != typeof(Object) && k != typeof(object); k = k.BaseType)
                {
                    bool engine = k.Assembly == typeof(Object).Assembly;
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly && !engine) continue;
                        if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                    }
                }
                var arr = list.ToArray();
                s_FieldCache[t] = arr;
                return arr;
            }
        }

        static readonly object Skip = new object();

        static void CopyFields(object src, object dst, Type t, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(t))
            {
                var v = CopyValue(f.GetValue(src), map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        // A copy as Unity's serializer makes it; Skip for what it does not serialize
        // (the clone keeps its constructor's value there).
        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Delegate) return Skip;
            if (v is Array arr)
            {
                if (arr.Rank != 1) return Skip;
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    var e = CopyValue(arr.GetValue(i), map);
                    if (e != Skip) na.SetValue(e, i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                {
                    var c = CopyValue(e, map);
                    nl.Add(c == Skip ? null : c);
                }
                return nl;
            }
            bool engine = t.Assembly == typeof(Object).Assembly;
            if (t.IsValueType && (engine || t.IsDefined(typeof(SerializableAttribute), false)))
            {
                if (!HasReferenceFields(t)) return v;
            }
            else if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly)
                return Skip;
            object n = t.IsValueType ? Activator.CreateInstance(t)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (var k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object fv = f.GetValue(v);
                    object c = f.IsDefined(typeof(NonSerializedAttribute), false) ? fv : CopyValue(fv, map);
                    f.SetValue(n, c == Skip ? fv : c);
                }
            return n;
        }

        static bool HasReferenceFields(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsValueType || !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HasReferenceFields(f.FieldType)) return true;
            return false;
        }
    }
}
