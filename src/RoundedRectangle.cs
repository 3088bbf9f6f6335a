using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A rectangle with rounded corners.
/// </summary>
public class RoundedRectangle : MaskableGraphic {

	public bool Invert;
	public int Segments = 8;
	public float[] CornerRadii = new float[] { 30, 30, 30, 30 };
	private List<UIVertex> vertices = new List<UIVertex>();
	private List<int> indices = new List<int>();

	public RoundedRectangle() {
	}

	protected override void OnPopulateMesh(VertexHelper vh) {

		RectTransform t = rectTransform;
		Rect r = t.rect;

		vh.Clear();

		for (int i = 0; i < 4; i++) {

			// Where we are.
			float dx = i < 2 ? +1 : -1;
			float dy = i == 0 || i == 3 ? +1 : -1;
			// Corner 0 is the top right and the order runs clockwise, so dx and dy point from the
			// rect centre to this corner.
			Vector2 rcenter = r.Lerp(dx / 2 + 0.5f, dy / 2 + 0.5f);

			// How far we'll go. The last value is for what we come from.
			float rfrom0 = CornerRadii[(i + 3) % 4];
			float rfrom1 = CornerRadii[i];
			float rfrom2 = CornerRadii[(i + 1) % 4];

			// Draw only if there's a corner radius right here in the first place.
			if (rfrom1 > 0) {

				int vfrom = vertices.Count;
				// Inverted corners are separate fans around the rect corner, each stitched alone
				// instead of forming one polygon.
				if (Invert) {
					// In this case, we need to generate the center point too.
					vertices.Add(new UIVertex() {
						position = rcenter,
						color = color
					});
				}

				// At which angle we should start and stop.
				float v = i * Mathf.PI / 2;
				float vmax = (i + 1) * Mathf.PI / 2;

				// Linearly smooth the angle, based on how big the corner radius is.
				float va = Mathf.Lerp(v, vmax, GetRatio(rfrom0, rfrom1, i % 2 == 0 ? r.width : r.height));
				float vamax = Mathf.Lerp(vmax, v, GetRatio(rfrom1, rfrom2, i % 2 == 1 ? r.width : r.height));

				// Draw the rounded corners.
				for (int j = 0; j < Segments; j++) {
					// With Segments of 1 the divisor is zero and the single angle becomes NaN, so
					// at least 2 segments are needed to reach both ends.
					float va2 = Mathf.Lerp(va, vamax, (float) j / (Segments - 1));
					float vf2x = Mathf.Sin(va2);
					float vf2y = Mathf.Cos(va2);
					vertices.Add(new UIVertex() {
						position = rcenter + new Vector2(
							rfrom1 * (vf2x - dx),
							rfrom1 * (vf2y - dy)
						),
						color = color
					});
				}

				if (Invert) {
					Stitch(vfrom, vertices.Count);
				}

			} else {

				// In this case, only add the point.
				if (!Invert) {
					vertices.Add(new UIVertex() {
						position = rcenter,
						color = color
					});
				}

			}

		}

		if (!Invert) {
			// The non-inverted outline is convex, so one fan from the first vertex covers the
			// whole shape.
			Stitch(0, vertices.Count);
		}

		// The lists are reused between rebuilds and cleared after, so they must be empty on entry.
		vh.AddUIVertexStream(vertices, indices);
		vertices.Clear();
		indices.Clear();
	}

	private float GetRatio(float r0, float r1, float width) {
		float rr = r0 + r1;
		if (width >= rr) {
			// No smoothing required, since the rounded corner should
			// be complete.
			return 0;
		}
		// Overlapping radii trim each arc's start; 1.57 is about pi/2, so an asin result of pi/2
		// (width zero) maps to a ratio near 1.
		return Mathf.Asin(1 - (width / rr)) / 1.57f;
	}

	private void Stitch(int vfrom, int vto) {
		// Fan triangulation: every triangle shares vfrom; fewer than three vertices add nothing.
		for (int i = vfrom + 2; i < vto; i++) {
			indices.Add(vfrom);
			indices.Add(i - 1);
			indices.Add(i);
		}
	}

}
