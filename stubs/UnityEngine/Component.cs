// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awake;        // Awake has been called
        internal bool m_Started;      // Start has been called
        internal bool m_EnabledCalled; // OnEnable called, OnDisable not yet

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }

        internal override string NameGet() { return m_GameObject != null ? m_GameObject.name : base.NameGet(); }
        internal override void NameSet(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.NameSet(value);
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }

        // Awake once, then OnEnable if enabled and active.
        internal void Wake()
        {
            if (m_Destroyed) return;
            if (!m_Awake)
            {
                m_Awake = true;
                EngineLoop.CallMagic(this, Magic.Awake);
            }
            if (this is Behaviour b && b.m_Enabled && !m_EnabledCalled && !m_Destroyed && m_GameObject.activeInHierarchy)
            {
                m_EnabledCalled = true;
                EngineLoop.CallMagic(this, Magic.OnEnable);
            }
        }

        // On deactivation or destruction: OnDisable and stop its coroutines.
        internal void Sleep()
        {
            if (m_EnabledCalled)
            {
                m_EnabledCalled = false;
                EngineLoop.CallMagic(this, Magic.OnDisable);
            }
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null) return;
                if (value)
                {
                    if (m_Awake && !m_EnabledCalled && m_GameObject.activeInHierarchy)
                    {
                        m_EnabledCalled = true;
                        EngineLoop.CallMagic(this, Magic.OnEnable);
                    }
                }
                else if (m_EnabledCalled)
                {
                    m_EnabledCalled = false;
                    EngineLoop.CallMagic(this, Magic.OnDisable);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.m_Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.CoroutinesOf(this)) co.m_Done = true;
        }

        // SendMessage: a public or private instance method of that name taking the value or nothing.
        internal bool InvokeByName(string methodName, object value)
        {
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName) continue;
                    var ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) args = new[] { value };
                    else continue;
                    try { m.Invoke(this, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    return true;
                }
            }
            return false;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal int m_SteppedFrame = -1;
        internal double m_ResumeAt = double.NegativeInfinity;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        // Runs the routine to its next yield.
        internal void Step()
        {
            m_SteppedFrame = Time.frameCount;
            try
            {
                if (!m_Routine.MoveNext()) { m_Done = true; return; }
            }
            catch (Exception e)
            {
                m_Done = true;
                Debug.LogException(e);
                return;
            }
            m_ResumeAt = m_Routine.Current is WaitForSeconds w ? Time.s_Time + w.m_Seconds : double.NegativeInfinity;
        }

        internal bool Ready
        {
            get { return !m_Done && m_SteppedFrame != Time.frameCount && Time.s_Time >= m_ResumeAt; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
}
