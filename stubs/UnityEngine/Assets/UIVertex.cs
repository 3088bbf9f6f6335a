// Part of the stand-in for the Unity engine (assets): one vertex of a UI mesh.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;

        // A white vertex at the origin.
        public static UIVertex simpleVert
        {
            get { return new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector2.zero, uv1 = Vector2.zero }; }
        }
    }
}
