// Part of the stand-in for the Unity engine (assets): a particle system; it counts what it is
// asked to emit and draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        [System.NonSerialized] bool m_Playing;
        [System.NonSerialized] int m_Emitted;

        public void Play()
        {
            m_Playing = true;
        }

        public void Emit(EmitParams emitParams, int count)
        {
            if (count > 0) m_Emitted += count;
        }
    }
}
