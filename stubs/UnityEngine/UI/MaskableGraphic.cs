// Part of the stand-in for the Unity engine (UI): a Graphic that masks may clip (no clipping here).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
