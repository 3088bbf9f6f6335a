// Part of the stand-in for the Unity engine (assets): an animator without animation clips. It
// remembers each layer's current state (and the one a crossfade heads to) and the state's
// normalized time, which advances with Time.time times speed. Every state here lasts 1 second.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        readonly float m_NormalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            m_Name = name;
            m_NormalizedTime = normalizedTime;
        }

        public bool IsName(string name) { return m_Name != null && m_Name == name; }

        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public class Animator : Behaviour
    {
        const float k_StateLength = 1f;

        class Layer
        {
            public string current;
            public float currentTime;     // normalized
            public string next;           // target of a crossfade, or null
            public float nextTime;        // normalized
            public float transitionLeft;  // seconds
        }

        // Runtime state only: a clone starts afresh.
        [NonSerialized] readonly Dictionary<int, Layer> m_Layers = new Dictionary<int, Layer>();
        [NonSerialized] float m_Speed = 1f;
        [NonSerialized] float m_LastTime;

        public float speed
        {
            get { return m_Speed; }
            set { Advance(); m_Speed = value; }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = GetLayer(layer);
            // -Infinity: start from the beginning, unless this state is already playing.
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = l.current == stateName ? l.currentTime : 0f;
            l.current = stateName;
            l.currentTime = normalizedTime;
            l.next = null;
        }

        // The transition lasts normalizedTransitionDuration of the current state's length.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            var l = GetLayer(layer);
            float offset = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
            float duration = normalizedTransitionDuration * k_StateLength;
            if (l.current == null || duration <= 0f)
            {
                l.current = stateName;
                l.currentTime = offset;
                l.next = null;
                return;
            }
            l.next = stateName;
            l.nextTime = offset;
            l.transitionLeft = duration;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = GetLayer(layerIndex);
            return new AnimatorStateInfo(l.current, l.currentTime);
        }

        // During a crossfade the state it heads to, else an empty state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            var l = GetLayer(layerIndex);
            return l.next == null ? new AnimatorStateInfo(null, 0f) : new AnimatorStateInfo(l.next, l.nextTime);
        }

        // Whether a crossfade is under way on the layer.
        public bool IsInTransition(int layerIndex)
        {
            return GetLayer(layerIndex).next != null;
        }

        // No clips or blend trees: a parameter changes nothing.
        public void SetFloat(string name, float value) { }

        Layer GetLayer(int layer)
        {
            Advance();
            if (layer < 0) layer = 0;
            Layer l;
            if (!m_Layers.TryGetValue(layer, out l))
                m_Layers[layer] = l = new Layer();
            return l;
        }

        // Moves every layer on by the time passed since the last call.
        void Advance()
        {
            float now = Time.time;
            float dt = (now - m_LastTime) * m_Speed;
            m_LastTime = now;
            if (dt <= 0f) return;
            foreach (var l in m_Layers.Values)
            {
                if (l.current != null) l.currentTime += dt / k_StateLength;
                if (l.next == null) continue;
                l.nextTime += dt / k_StateLength;
                l.transitionLeft -= dt;
                if (l.transitionLeft <= 0f)
                {
                    l.current = l.next;
                    l.currentTime = l.nextTime;
                    l.next = null;
                }
            }
        }
    }
}
