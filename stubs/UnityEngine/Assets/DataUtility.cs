// Part of the stand-in for the Unity engine (assets): sprite UV and padding helpers.
namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // The sprite's rect in its texture as UVs: (xMin, yMin, xMax, yMax) from 0 to 1.
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var tex = sprite.texture;
            if (tex == null || tex.width <= 0 || tex.height <= 0) return Vector4.zero;
            var r = sprite.rect;
            return new Vector4(r.xMin / tex.width, r.yMin / tex.height, r.xMax / tex.width, r.yMax / tex.height);
        }

        // Blank sprites are not trimmed, so their art fills the rect: no padding.
        public static Vector4 GetPadding(Sprite sprite)
        {
            return Vector4.zero;
        }
    }
}
