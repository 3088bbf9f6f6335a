using UnityEngine;

/// <summary>
/// Rect helpers: interpolating between rects and between a rect's edges (0 is the min edge,
/// 1 the max edge).
/// </summary>
public static class RectEx
{
	/// <summary>Position, width and height interpolated, unclamped.</summary>
	public static Rect Lerp(Rect a, Rect b, float t)
	{
		return new Rect(
			a.x + (b.x - a.x) * t,
			a.y + (b.y - a.y) * t,
			a.width + (b.width - a.width) * t,
			a.height + (b.height - a.height) * t);
	}

	/// <summary>Position, width and height added.</summary>
	public static Rect Add(Rect a, Rect b)
	{
		return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
	}

	/// <summary>The point at fractions x, y across the rect.</summary>
	public static Vector2 Lerp(this Rect r, float x, float y)
	{
		return new Vector2(r.LerpX(x), r.LerpY(y));
	}

	public static Vector2 Lerp(this Rect r, Vector2 f)
	{
		return Lerp(r, f.x, f.y);
	}

	public static float LerpX(this Rect r, float x)
	{
		return r.x + r.width * x;
	}

	public static float LerpY(this Rect r, float y)
	{
		return r.y + r.height * y;
	}

	/// <summary>The fractions across the rect at which the point lies, unclamped.</summary>
	public static Vector2 InverseLerp(this Rect r, Vector2 p)
	{
		return new Vector2(InverseLerpX(r, p.x), InverseLerpY(r, p.y));
	}

	static float InverseLerpX(Rect r, float x)
	{
		return r.width != 0 ? (x - r.x) / r.width : 0f;
	}

	public static float InverseLerpY(this Rect r, float y)
	{
		return r.height != 0 ? (y - r.y) / r.height : 0f;
	}
}
