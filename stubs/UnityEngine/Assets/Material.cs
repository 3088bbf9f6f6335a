// Part of the stand-in for the Unity engine (assets): a material's colour and main texture.
namespace UnityEngine
{
    public class Material : Object
    {
        // No shader is run; it is taken as Unity's constructor takes it.
        public Material(Shader shader) { }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }
}
