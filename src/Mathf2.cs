/// <summary>
/// Maths helpers missing from Mathf.
/// </summary>
public static class Mathf2
{
	/// <summary>
	/// Where v lies between a and b, clamped to 0..1 (a step at a when a equals b, so a
	/// zero-length span is complete once reached).
	/// </summary>
	public static float Unlerp(float a, float b, float v)
	{
		if (a == b)
			return v < a ? 0f : 1f;
		float t = UnlerpUnclamped(a, b, v);
		return t < 0f ? 0f : t > 1f ? 1f : t;
	}

	/// <summary>
	/// Where v lies between a and b, not clamped (0 when a equals b).
	/// </summary>
	public static float UnlerpUnclamped(float a, float b, float v)
	{
		return a == b ? 0f : (v - a) / (b - a);
	}
}
