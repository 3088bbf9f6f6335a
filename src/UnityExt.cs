using UnityEngine;

/// <summary>
/// Helpers and extension methods on Unity types: cloning prefabs, layers, vector components and
/// colours.
/// </summary>
public static class UnityExt
{
	#region Instantiate
	/// <summary>
	/// Clones prefab (with its GameObject) under parent. usePrefabRect keeps the prefab's local
	/// RectTransform values (anchors, offsets, pivot) under the new parent; false keeps its world
	/// placement instead. active sets the clone's GameObject active or inactive.
	/// </summary>
	public static T Instantiate<T>(this T prefab, Transform parent, bool usePrefabRect = true, bool active = true) where T : Component
	{
		T clone = Object.Instantiate(prefab, parent, !usePrefabRect);
		clone.gameObject.SetActive(active);
		return clone;
	}
	#endregion

	#region GameObject
	/// <summary>
	/// Sets the layer of the object and, when recursive, of everything below it.
	/// </summary>
	public static void SetLayer(this GameObject go, int layer, bool recursive)
	{
		go.layer = layer;
		if (!recursive)
			return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			t.GetChild(i).gameObject.SetLayer(layer, true);
	}
	#endregion

	#region Vectors
	/// <summary>The vector with x replaced.</summary>
	public static Vector2 OX(this Vector2 v, float x)
	{
		return new Vector2(x, v.y);
	}

	/// <summary>The vector with y replaced.</summary>
	public static Vector2 OY(this Vector2 v, float y)
	{
		return new Vector2(v.x, y);
	}

	/// <summary>Same as OY.</summary>
	public static Vector2 Y(this Vector2 v, float y)
	{
		return v.OY(y);
	}

	/// <summary>The vector extended with a z.</summary>
	public static Vector3 Z(this Vector2 v, float z = 0f)
	{
		return new Vector3(v.x, v.y, z);
	}

	/// <summary>The vector with z replaced.</summary>
	public static Vector3 Z(this Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	public static Vector2 XY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}
	#endregion

	#region Colours
	/// <summary>The colour with alpha replaced.</summary>
	public static Color SetA(this Color c, float a)
	{
		c.a = a;
		return c;
	}

	/// <summary>The colour's rgb scaled by factor; alpha kept.</summary>
	public static Color Dim(this Color c, float factor)
	{
		return new Color(c.r * factor, c.g * factor, c.b * factor, c.a);
	}

	/// <summary>
	/// Recolours a colour authored around red to the tint: its hue is turned by the tint's hue
	/// (so red becomes the tint's hue), its saturation and value scaled by the tint's; alpha kept.
	/// </summary>
	public static Color ShiftRed(this Color c, Color tint)
	{
		float h, s, v, th, ts, tv;
		ToHSV(c, out h, out s, out v);
		ToHSV(tint, out th, out ts, out tv);
		Color r = FromHSV((h + th) % 1f, s * ts, v * tv);
		r.a = c.a;
		return r;
	}

	static void ToHSV(Color c, out float h, out float s, out float v)
	{
		float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		float d = max - min;
		v = max;
		s = max > 0f ? d / max : 0f;
		if (d <= 0f)
			h = 0f;
		else if (max == c.r)
			h = ((c.g - c.b) / d + 6f) % 6f / 6f;
		else if (max == c.g)
			h = ((c.b - c.r) / d + 2f) / 6f;
		else
			h = ((c.r - c.g) / d + 4f) / 6f;
	}

	static Color FromHSV(float h, float s, float v)
	{
		float h6 = h * 6f;
		int sector = Mathf.FloorToInt(h6) % 6;
		float f = h6 - Mathf.Floor(h6);
		float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
		switch (sector)
		{
			case 0: return new Color(v, t, p);
			case 1: return new Color(q, v, p);
			case 2: return new Color(p, v, t);
			case 3: return new Color(p, q, v);
			case 4: return new Color(t, p, v);
			default: return new Color(v, p, q);
		}
	}
	#endregion
}
