/*
 * A Graphic that clears its mesh, so it draws nothing while still occupying its rect for pointer
 * raycasts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIHitSurface : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
