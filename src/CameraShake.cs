/*
 * Produces a summed positional shake from timed instances. Each instance adds a swing pulse plus a
 * sine jitter on three axes. The jitter's signs are set per instance by random bits, and its
 * amplitude is eased toward zero over the duration. Expired instances are pruned as a side effect
 * of GetShake. CreateShake returns an open-ended instance that the caller adjusts and later
 * removes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	[System.Serializable]
	public class ShakeInstance
	{
		public float StartTime, Duration, Intensity;
		/// <summary>
		/// Random value from 0 to 15; only bits 0 to 2 are read, each one flipping one axis of the
		/// jitter.
		/// </summary>
		public int Rnd;
		public Vector3 Swing;

		public float EndTime => StartTime + Duration;
	}
	public List<ShakeInstance> Shakes = new List<ShakeInstance>();

	public Vector3 GetShake(float time)
	{
		var shake = Vector3.zero;
		for (int i = 0; i < Shakes.Count; i++)
		{
			var inst = Shakes[i];
			if (Time.time > Shakes[i].EndTime)
				Shakes.RemoveAt(i--);
			else
			{
				float deltaTime = Time.time - inst.StartTime;
				if (deltaTime > 0)
				{
					float t = Mathf.Clamp01(deltaTime / inst.Duration);
					Vector3 extra = new Vector3(
						Mathf.Sin(deltaTime * 60),
						Mathf.Sin(deltaTime * 65),
						Mathf.Sin(deltaTime * 70)
					);
					if ((inst.Rnd & 1) != 0) extra.x = -extra.x;
					if ((inst.Rnd & 2) != 0) extra.y = -extra.y;
					if ((inst.Rnd & 4) != 0) extra.z = -extra.z;
					// The swing term t(1−t)²/0.4 peaks at t = 1/3, where it is about 0.37 times
					// Swing. It is zero at the start and at the end.
					shake += inst.Swing * t * (1 - t) * (1 - t) / 0.4f + extra * Easing.PowerIn(inst.Intensity, 0, 2, t);
				}
			}
		}
		return shake;
	}

	public ShakeInstance CreateShake()
	{
		// Because Duration is MaxValue, t stays near zero and the swing term near zero. The caller
		// drives the effect by changing Intensity.
		var shake = new ShakeInstance() { Intensity = 0, Duration = float.MaxValue, StartTime = Time.time, Rnd = Random.Range(0, 16) };
		Shakes.Add(shake);
		return shake;
	}

	public void RemoveShake(ref ShakeInstance shake)
	{
		Shakes.Remove(shake);
		shake = null;
	}

	public void Shake(float intensity, float duration)
	{
		Shake(intensity, duration, Vector3.zero);
	}

	public void Shake(float intensity, float duration, Vector3 swing)
	{
		var shake = new ShakeInstance() { Intensity = intensity, Duration = duration, StartTime = Time.time, Rnd = Random.Range(0, 16), Swing = swing };
		Shakes.Add(shake);
	}
}
