// Part of the stand-in for the Unity engine (assets): renderers; they hold a material and draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material m_Material;

        // As in Unity, the renderer's own material; one is made on first use when none is set.
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material((Shader)null);
                return m_Material;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
