/*
 * Draws the sprite at its own aspect ratio across the full rect width, from the bottom edge up. If
 * that height is taller than the rect, one quad fills the rect and the UVs are cut off at the top.
 * Otherwise a second quad, from the sprite's top to the rect's top, repeats the sprite's top UV
 * row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class ImageAspectClamp : Image {
  private static readonly int[] _quadInds = new int[] { 0, 3, 1, 0, 2, 3 };
  private List<UIVertex> vertices = new List<UIVertex>();
  private List<int> indices = new List<int>();

  protected override void OnPopulateMesh(VertexHelper toFill) {
    Rect rect = rectTransform.rect;
    Vector4 outerUv = sprite != null
      ? DataUtility.GetOuterUV(sprite) : Vector4.zero;
    // The top V stops at 99% of the way up, so the stretched strip samples a row just inside the
    // sprite's edge.
    Rect drawingUvs = Rect.MinMaxRect(
      outerUv.x, outerUv.y, outerUv.z, Mathf.Lerp(outerUv.y, outerUv.w, 0.99f));
    float spriteAspect = sprite != null ? sprite.rect.width / sprite.rect.height : 1.0f;
    toFill.Clear();
    // Example: a 100x300 rect and a 2:1 sprite give 50, so the sprite fills the lowest 50 units
    // and the strip fills the other 250. A 100x30 rect keeps only 30/50 of the V range.
    var naturalHeight = rect.width / spriteAspect;
    var drawingDimensions = naturalHeight > rect.height
      ? rect
      : new Rect(rect.x, rect.y, rect.width, naturalHeight);
    var drawingUvs2 = naturalHeight > rect.height
      ? new Rect(drawingUvs.x, drawingUvs.y, drawingUvs.width,
          drawingUvs.height * rect.height / naturalHeight)
      : drawingUvs;

    var rowNum = naturalHeight > rect.height ? 2 : 3;

    for (var y = 0; y < rowNum; y++) {
      for (var x = 0; x < 2; x++) {
        vertices.Add(new UIVertex {
          position = new Vector2(
            drawingDimensions.LerpX(x),
            y < 2 ? drawingDimensions.LerpY(y) : rect.yMax),
          color = color,
          uv0 = drawingUvs2.Lerp(x, Mathf.Clamp01(y)),
        });
      }

      if (y > 0) {
        for (var i = 0; i < _quadInds.Length; i++) {
          indices.Add((vertices.Count - 4) + _quadInds[i]);
        }
      }
    }

    toFill.AddUIVertexStream(vertices, indices);
    vertices.Clear();
    indices.Clear();
  }
}
