// Part of the stand-in for the Unity engine (assets): a rect of a texture; made with Sprite.Create.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite() { }

        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        // The pivot is taken as Unity takes it; nothing here uses it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}
