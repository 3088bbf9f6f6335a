// Part of the stand-in for the Unity engine (assets): a particle system; it draws nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public void Play() { }

        public void Emit(EmitParams emitParams, int count) { }
    }
}
