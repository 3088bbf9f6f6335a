using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blends tint instances, in the order added, over the base colour of the Graphic on this object.
/// Each instance fades in, holds, then fades out over its Duration and is dropped (the timing of
/// CameraManager.Modification); an instance with Duration float.MaxValue stays until removed.
/// </summary>
public class ColourStack : MonoBehaviour
{
	public class Instance
	{
		public Color Tint;
		public float StartTime;
		public float FadeIn;
		/// <summary>
		/// Fade-out time after the fade-in; float.MaxValue holds the tint until it is removed.
		/// </summary>
		public float Duration { get; set; }

		public bool Expired(float time)
		{
			return Duration < float.MaxValue && time - StartTime > FadeIn + Duration;
		}

		/// <summary>
		/// 0 before the delay, ramps to 1 over FadeIn, back to 0 over Duration.
		/// </summary>
		public float GetWeight(float time)
		{
			var t = time - StartTime;
			if (t < 0)
				return 0;

			var w = FadeIn > 0 ? Mathf.Clamp01(t / FadeIn) : 1f;
			if (Duration < float.MaxValue)
			{
				var tOut = t - FadeIn;
				w *= Duration > 0 ? Mathf.Clamp01(1 - tOut / Duration) : (tOut <= 0 ? 1 : 0);
			}

			return w;
		}
	}

	[NonSerialized]
	private Graphic graphic;
	[NonSerialized]
	private Color baseColour;
	[NonSerialized]
	private List<Instance> instances = new List<Instance>();

	public Instance AddInstance(Color tint, float fadeIn = 0, float duration = float.MaxValue, float delay = 0)
	{
		Require();

		var instance = new Instance
		{
			Tint = tint,
			StartTime = Time.time + delay,
			FadeIn = fadeIn,
			Duration = duration,
		};
		instances.Add(instance);
		return instance;
	}

	/// <summary>
	/// Removes the instance and clears the caller's reference.
	/// </summary>
	public void RemoveInstance(ref Instance instance)
	{
		instances.Remove(instance);
		instance = null;
		Apply();
	}

	public void LateUpdate()
	{
		Apply();
	}

	private void Require()
	{
		if (graphic != null)
			return;

		graphic = GetComponent<Graphic>();
		if (graphic != null)
			baseColour = graphic.color;
	}

	/// <summary>
	/// Composites each weighted tint over the colour so far ("over" alpha blending).
	/// </summary>
	private void Apply()
	{
		Require();
		if (graphic == null)
			return;

		var time = Time.time;
		var result = baseColour;
		for (int i = 0; i < instances.Count; i++)
		{
			var instance = instances[i];
			if (instance.Expired(time))
			{
				instances.RemoveAt(i--);
				continue;
			}

			var tint = instance.Tint;
			var a = tint.a * instance.GetWeight(time);
			var outA = a + result.a * (1 - a);
			if (outA <= 0)
			{
				result = new Color(result.r, result.g, result.b, 0);
				continue;
			}

			result = new Color(
				(tint.r * a + result.r * result.a * (1 - a)) / outA,
				(tint.g * a + result.g * result.a * (1 - a)) / outA,
				(tint.b * a + result.b * result.a * (1 - a)) / outA,
				outA);
		}

		graphic.color = result;
	}
}
