/*
 * Draws a vertical gradient mesh, one row of vertices per gradient key time, with the bottom edge
 * optionally bent into an arc. LateUpdate watches the ClipAtY transform and marks the mesh dirty
 * when its position changes. OnPopulateMesh builds the key rows into shared static lists, then
 * triangulates neighbouring rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A graphic that fills the rectangle with an arc-like gradient.
/// </summary>
public class UIGradient : MaskableGraphic {

	public Gradient Gradient;
	public float BottomAngFrom;
	public float BottomAngTo;
	public float BottomArcHeight;
	public Transform ClipAtY;
	private float clipYMin;
	public int BottomSegments = 2;

	/// <summary>
	/// Static, so every instance shares these buffers; OnPopulateMesh clears them before it
	/// returns.
	/// </summary>
	private static List<UIVertex> vertices = new List<UIVertex>();
	private static List<int> indices = new List<int>();
	private static List<float> keys = new List<float>();

	public void LateUpdate() {
		float newClipYMin = ComputeClipY();
		// Rebuilds the mesh only when the clip value changes, not every frame.
		if (newClipYMin != clipYMin) {
			clipYMin = newClipYMin;
			SetVerticesDirty();
		}
	}

	private float ComputeClipY() {
		if (ClipAtY != null) {
			RectTransform t = rectTransform;
			Rect r = t.rect;
			Vector3 clipPoint = t.InverseTransformPoint(ClipAtY.position);
			return r.InverseLerpY(clipPoint.y);
		} else {
			return 0;
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh) {

		RectTransform t = rectTransform;
		Rect r = t.rect;

		clipYMin = ComputeClipY();

		vh.Clear();

		float bottomArcBottom = 0;
		float bottomArcTop = 0;
		if (BottomArcHeight > 0) {
			// Angles are weird.
			float a = Mathf.Cos(Mathf.Deg2Rad * BottomAngFrom);
			float b = Mathf.Cos(Mathf.Deg2Rad * BottomAngTo);
			// The cosine's extremes lie at the range ends unless the range crosses 180 or 0
			// degrees. From -90 to 90, both ends give 0 and 0 lies inside, so the arc spans 0 to
			// 1.
			bottomArcBottom = AnglePasses(180) ? -1 : Mathf.Min(a, b);
			bottomArcTop = AnglePasses(  0) ? +1 : Mathf.Max(a, b);
		}

		var gcolors = Gradient.colorKeys;
		var galphas = Gradient.alphaKeys;

		// The clip value is the lowest key. Colour and alpha key times are merged in order, so
		// colour keys 0, 0.5, 1 and alpha keys 0, 1 give rows 0, 0.5, 1.
		keys.Add(clipYMin);
		for (int gci = 0, gai = 0; gci < gcolors.Length || gai < galphas.Length;) {

			float c = gci < gcolors.Length ? gcolors[gci].time : 1;
			float a = gai < galphas.Length ? galphas[gai].time : 1;

			float next = Mathf.Min(c, a);
			// Only times above the last key are kept, which drops duplicates and keys under the
			// clip.
			if (next > keys[keys.Count - 1]) {
				keys.Add(next);
			}

			// Skip to the next used time.
			for (; gci < gcolors.Length && next >= gcolors[gci].time - 0.001f; gci++);
			for (; gai < galphas.Length && next >= galphas[gai].time - 0.001f; gai++);

		}
		if (keys[keys.Count - 1] < 1) {
			keys.Add(1);
		}

		for (int ki = 0; ki < keys.Count; ki++) {

			float k = keys[ki];
			Color32 c = Gradient.Evaluate(k);

			for (int i = 0; i < BottomSegments; i++) {

				float ti = (float) i / (BottomSegments - 1);
				Vector2 add = Vector2.zero;

				if (bottomArcTop > bottomArcBottom) {
					// Angles are weird.
					float bottomAng = Mathf.Deg2Rad * Mathf.Lerp(BottomAngFrom, BottomAngTo, ti);
					// Maps the cosine into 0 to 1 across the arc bounds, then scales it to
					// BottomArcHeight.
					add.y += BottomArcHeight * (Mathf.Cos(bottomAng) - bottomArcBottom) / (bottomArcTop - bottomArcBottom);
				}

				vertices.Add(new UIVertex() {
					position = r.Lerp(ti, k) + add,
					color = c * color
				});

			}

		}

		// Each cell between two rows becomes two triangles.
		for (int ki = 0; ki < keys.Count - 1; ki++) {
			for (int i = 0; i < BottomSegments - 1; i++) {
				indices.Add(i + (ki + 0) * BottomSegments);
				indices.Add(i + (ki + 1) * BottomSegments);
				indices.Add(i + 1 + (ki + 1) * BottomSegments);
				indices.Add(i + (ki + 0) * BottomSegments);
				indices.Add(i + 1 + (ki + 1) * BottomSegments);
				indices.Add(i + 1 + (ki + 0) * BottomSegments);
			}
		}

		vh.AddUIVertexStream(vertices, indices);
		vertices.Clear();
		indices.Clear();
		keys.Clear();
	}

	private bool AnglePasses(float angle) {
		// Shifts the angle by whole turns to lie nearest the range's midpoint before checking it.
		angle = angle + Mathf.Round(((BottomAngFrom + BottomAngTo) / 2 - angle) / 360) * 360;
		return BottomAngFrom <= angle && BottomAngTo >= angle;
	}

}
