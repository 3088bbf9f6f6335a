// Part of the stand-in for the Unity engine (UI): a rectangular mask (no clipping here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour
    {
    }
}
