/*
 * Tracks where two UI rects sit on screen, as viewport rectangles of the parent canvas's world
 * camera: this transform's rect and FullRT's rect. The LayoutGroup layout overrides are empty, so
 * the component arranges nothing. UpdateBounds does nothing outside play mode or before OnEnable
 * has found a canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICameraBounds : LayoutGroup
{
    public RectTransform FullRT;

    [NonSerialized]
    private Canvas canvas;
    [NonSerialized]
    public Rect FullRect;
    [NonSerialized]
    public Rect CurrentRect;

    public void OnEnable()
    {
        base.OnEnable();

        canvas = GetComponentInParent<Canvas>();
    }

    public void UpdateBounds()
    {
        if (!Application.isPlaying)
            return;

        if (canvas == null)
            return;

        var rt = (RectTransform) transform;

        CurrentRect = GetViewportRect(rt);
        FullRect    = GetViewportRect(FullRT);
    }

    private Rect GetViewportRect(RectTransform rt)
    {
        // The rect's min and max corners go to world space, then to viewport coordinates, where
        // the visible area spans 0 to 1 on both axes.
        var rtCam = canvas.worldCamera;
        var crect = rt.rect;

        var v1 = rt.TransformPoint(crect.min);
        var v2 = rt.TransformPoint(crect.max);

        v1 = rtCam.WorldToViewportPoint(v1);
        v2 = rtCam.WorldToViewportPoint(v2);

        return Rect.MinMaxRect(v1.x, v1.y, v2.x, v2.y);
    }

    public override void CalculateLayoutInputVertical()
    {

    }

    public override void SetLayoutHorizontal()
    {

    }

    public override void SetLayoutVertical()
    {
    }
}
