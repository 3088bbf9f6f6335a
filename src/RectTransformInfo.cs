using UnityEngine;

/// <summary>
/// Snapshot of a RectTransform's anchors and offsets, to animate it from that rest layout and to
/// restore it.
/// </summary>
public class RectTransformInfo
{
	public RectTransform Transform;
	public Vector2 AnchorMin, AnchorMax;
	public Vector2 OffsetMin, OffsetMax;

	private Vector2 offset;

	public RectTransformInfo(RectTransform transform)
	{
		Transform = transform;
		AnchorMin = transform.anchorMin;
		AnchorMax = transform.anchorMax;
		OffsetMin = transform.offsetMin;
		OffsetMax = transform.offsetMax;
	}

	/// <summary>
	/// Shift of the transform from the stored offsets.
	/// </summary>
	public Vector2 Offset
	{
		get { return offset; }
		set
		{
			offset = value;
			Transform.offsetMin = OffsetMin + value;
			Transform.offsetMax = OffsetMax + value;
		}
	}

	/// <summary>
	/// Moves target (this snapshot's transform when null) weight of the way back to the stored
	/// anchors and offsets.
	/// </summary>
	public void Apply(RectTransform target = null, float weight = 1)
	{
		if (target == null)
		{
			target = Transform;
			offset = Vector2.Lerp(offset, Vector2.zero, weight);
		}

		target.anchorMin = Vector2.Lerp(target.anchorMin, AnchorMin, weight);
		target.anchorMax = Vector2.Lerp(target.anchorMax, AnchorMax, weight);
		target.offsetMin = Vector2.Lerp(target.offsetMin, OffsetMin, weight);
		target.offsetMax = Vector2.Lerp(target.offsetMax, OffsetMax, weight);
	}
}
