/*
 * Draws a sprite as one quad whose corners are sheared. HSkew moves x in proportion to a corner's
 * height above or below the pivot, and VSkew moves y in proportion to its horizontal distance from
 * the pivot. GetDrawingDimensions turns the pixel-adjusted rect, the sprite padding and the
 * optional aspect lock into the quad's bounds, and OnPopulateMesh lerps corners and UVs across
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class ImageSkewed : MaskableGraphic {
  [SerializeField]
  private Sprite m_Sprite;

  [NonSerialized]
  private Sprite m_OverrideSprite;

  [SerializeField]
  private bool m_PreserveAspect;

  public float HSkew;
  public float VSkew;

  /// <summary>
  /// These scratch buffers are shared by every instance, and each mesh build empties them before
  /// returning.
  /// </summary>
  private static List<UIVertex> vertices = new List<UIVertex>();
  private static List<int> indices = new List<int>();

  public Sprite sprite {
    get {
      return this.m_Sprite;
    }
    set {
      this.m_Sprite = value;
      this.SetAllDirty();
    }
  }

  public Sprite overrideSprite {
    get {
      return m_OverrideSprite != null ? m_OverrideSprite : sprite;
    }
    set {
      m_OverrideSprite = value;
      SetAllDirty();
    }
  }

  public bool preserveAspect {
    get {
      return this.m_PreserveAspect;
    }
    set {
      this.m_PreserveAspect = value;
      this.SetVerticesDirty();
    }
  }

  public override Texture mainTexture {
    get {
      return !(this.overrideSprite == null) ?
        this.overrideSprite.texture : Graphic.s_WhiteTexture;
    }
  }

  protected override void OnPopulateMesh(VertexHelper vh) {
    var pivot = rectTransform.pivot;

    var drawingDimensions = GetDrawingDimensions(preserveAspect);
    var drawingRect = Rect.MinMaxRect(
      drawingDimensions.x, drawingDimensions.y,
      drawingDimensions.z, drawingDimensions.w);

    Vector4 outerUv = (overrideSprite != null) ?
      DataUtility.GetOuterUV(overrideSprite) : Vector4.zero;

    var drawingUvs = Rect.MinMaxRect(outerUv.x, outerUv.y, outerUv.z, outerUv.w);

    vh.Clear();
    for (var i = 0; i < 4; i++) {
      // i gives the corners (0,0), (1,0), (0,1), (1,1): bottom-left, bottom-right, top-left,
      // top-right.
      var rVal = new Vector2(i % 2, i / 2);

      var v = drawingRect.Lerp(rVal);

      // Example: pivot (0.5, 0.5) and HSkew 10 move the top corners 5 right and the bottom corners
      // 5 left, while the pivot line stays put.
      v.x += HSkew * (rVal.y - pivot.y);
      v.y += VSkew * (rVal.x - pivot.x);

      // uv1 gets the plain 0..1 corner coordinate, independent of the sprite's atlas UVs.
      vertices.Add(new UIVertex {
        position = v,
        uv0 = drawingUvs.Lerp(rVal),
        uv1 = rVal,
        color = color,
      });
    }

    indices.Add(0);
    indices.Add(1);
    indices.Add(3);

    indices.Add(0);
    indices.Add(3);
    indices.Add(2);

    vh.AddUIVertexStream(vertices, indices);
    vertices.Clear();
    indices.Clear();
  }

  private Vector4 GetDrawingDimensions(bool shouldPreserveAspect) {
    var padding = overrideSprite == null ?
      Vector4.zero : DataUtility.GetPadding(overrideSprite);

    var size = overrideSprite == null ?
      Vector2.zero : new Vector2(
        overrideSprite.rect.width, overrideSprite.rect.height);

    var r = GetPixelAdjustedRect();

    // At least 1, so with no sprite the fractions are 0 and 1 (the whole rect), not 0 / 0.
    var spriteW = Mathf.Max(Mathf.RoundToInt(size.x), 1);
    var spriteH = Mathf.Max(Mathf.RoundToInt(size.y), 1);
    // Padding becomes fractions of the sprite: left and bottom measured from the low edge, and 1
    // minus right and top for the far edges.
    var dataOriginalPadding = new Vector4(
      padding.x / spriteW, padding.y / spriteH,
      (spriteW - padding.z) / spriteW, (spriteH - padding.w) / spriteH);

    if (shouldPreserveAspect && size.sqrMagnitude > 0.0f) {
      var spriteRatio = size.x / size.y;
      var rectRatio = r.width / r.height;

      // Example: a 400x100 sprite in a 200x200 rect has ratio 4, which is more than 1. The height
      // drops to 50 and y moves up by 150 times the pivot's y, so the shrink stays centred on the
      // pivot.
      if (spriteRatio > rectRatio) {
        var oldHeight = r.height;
        r.height = r.width * (1.0f / spriteRatio);
        r.y += (oldHeight - r.height) * rectTransform.pivot.y;
      }
      else {
        var oldWidth = r.width;
        r.width = r.height * spriteRatio;
        r.x += (oldWidth - r.width) * rectTransform.pivot.x;
      }
    }

    // Maps the fractions into the adjusted rect, giving xMin, yMin, xMax, yMax.
    dataOriginalPadding = new Vector4(
      r.x + r.width * dataOriginalPadding.x,
      r.y + r.height * dataOriginalPadding.y,
      r.x + r.width * dataOriginalPadding.z,
      r.y + r.height * dataOriginalPadding.w);

    return dataOriginalPadding;
  }
}
