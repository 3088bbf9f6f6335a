using UnityEngine;

/// <summary>
/// How a tab switch slides: direction in anchor units and duration in seconds.
/// </summary>
public struct SlideParameters
{
	public Vector2 Direction;
	public float Duration;
}
