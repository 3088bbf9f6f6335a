using UnityEngine;

/// <summary>
/// Ray helpers: points along a ray and where it meets a plane.
/// </summary>
public static class RayExt
{
	public static Vector3 AtDistance(this Ray ray, float distance)
	{
		return ray.origin + ray.direction * distance;
	}

	/// <summary>
	/// Where the ray meets the plane through point with the given normal (the ray's origin when
	/// parallel to it).
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, Vector3 point)
	{
		float den = Vector3.Dot(ray.direction, normal);
		if (Mathf.Abs(den) < 1e-6f)
			return ray.origin;
		float t = Vector3.Dot(point - ray.origin, normal) / den;
		return ray.origin + ray.direction * t;
	}

	/// <summary>
	/// Where the ray meets the plane whose points x satisfy dot(normal, x) = distance.
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, float distance)
	{
		return ProjectTo(ray, normal, normal * (distance / Vector3.Dot(normal, normal)));
	}

	/// <summary>
	/// Where the ray meets the plane facing forward (constant z) through point.
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 point)
	{
		return ProjectTo(ray, Vector3.forward, point);
	}
}
