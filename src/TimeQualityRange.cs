/*
 * Keeps one time window in which Get is true; Require widens an open window or starts a new one.
 */
using UnityEngine;

public class TimeQualityRange
{
	float startTime;
	float endTime = -1;

	public void Require(float duration, float delay = 0)
	{
		float t = Time.time;
		// Once the window has ended, it is dropped, so the old start can't stretch over the gap.
		if (t > endTime)
		{
			startTime = float.MaxValue;
			endTime = float.MinValue;
		}

		endTime = Mathf.Max(endTime, t + delay + duration);
		startTime = Mathf.Min(startTime, t + delay);
	}

	public bool Get()
	{
		float t = Time.time;
		return t >= startTime && t <= endTime;
	}

	public void RequireFrame()
	{
		Require(0.5f);
	}
}
