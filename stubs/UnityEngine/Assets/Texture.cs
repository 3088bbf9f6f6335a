// Part of the stand-in for the Unity engine (assets): textures; blank placeholders stand for art.
namespace UnityEngine
{
    public class Texture : Object
    {
        int m_Width, m_Height;

        protected Texture(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        // A blank texture of that size.
        public Texture2D(int width, int height) : base(width, height) { }
    }
}
