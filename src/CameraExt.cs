using UnityEngine;

/// <summary>
/// Camera helpers.
/// </summary>
public static class CameraExt
{
	/// <summary>
	/// Moves target from the world seen by one camera to the world seen by another, so it shows
	/// at the same screen point and the same depth in front of the camera.
	/// </summary>
	public static void Transform(Camera from, Transform target, Camera to)
	{
		Vector3 screen = from.WorldToScreenPoint(target.position);
		target.position = to.ScreenToWorldPoint(screen);
	}
}
