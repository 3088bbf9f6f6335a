/*
 * Animates icons flying from a source rect to a target rect in screen space, with an optional glow
 * on the target when they land. AddInstance queues an instance, and LateUpdate keeps the right
 * number of icons alive for each one, moves and scales them, and fades its glow. An instance is
 * removed once its leave phase is over and its glow has faded. Instances landing on the same
 * parent with the same prefab share one glow, which RequireGlow finds or creates, and a reference
 * count governs its destruction.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIResourceZoomer : MonoBehaviour
{
	// Prefab to use if no one is specified in the instance data
	public UnityEngine.UI.Graphic GlowPrefab;

	public List<Instance> Instances = new List<Instance>();

	[System.Serializable]
	public struct InstanceData
	{
		public Transform From; public Rect FromArea;

		public Transform To; public Rect ToArea;

		public float ZoomPower;
		public float ZoomStayPower;

		public Rect SpreadArea;
		public float SpreadPower;

		public int Count;

		public Sprite Sprite;
		public float SizeMin;
		public float SizeMax;

		public float ScalePower;

		public float StartTime;
		public float StartDuration;
		public float EndTime;
		public float EndDuration;

		public float Seed;

		// Prefab to use when zoomer has ended (make it null to use the default one from the parent)
		public UnityEngine.UI.Graphic ToGlowPrefab;

		/// <summary>
		/// Times are stored as absolute Time.time values, so the instance starts delay seconds
		/// after construction, not after AddInstance.
		/// </summary>
		public InstanceData(Transform from, Transform to, Sprite sprite, float delay, float duration, float inDur = 0.3f, float outDur = 0.3f)
		{
			From     = from;
			To       = to;
			FromArea = new Rect(-10.0f, -10.0f, 20.0f, 20.0f);
			ToArea   = new Rect(-10.0f, -10.0f, 20.0f, 20.0f);

			ZoomPower     = 1.0f;
			ZoomStayPower = 1.5f;

			SpreadArea  = new Rect(-50.0f, -50.0f, 100.0f, 100.0f);
			SpreadPower = 2.0f;

			Count = 1;

			Sprite   = sprite;
			SizeMin  = 30.0f;
			SizeMax  = 40.0f;

			ScalePower = 12.0f;

			StartTime     = Time.time + delay;
			StartDuration = inDur;
			// The final icon lands at the end of the full duration: with delay 1, duration 2 and
			// outDur 0.3, EndTime is now+2.7 and arrivals run until now+3.
			EndTime       = Time.time + delay + duration - outDur;
			EndDuration   = outDur;

			Seed = Random.value;

			ToGlowPrefab = null;
		}
	}

	[System.Serializable]
	public class Instance
	{
		public InstanceData Data;

		public GlowInstance EndGlow;

		public List<UnityEngine.UI.Image> Icons = new List<UnityEngine.UI.Image>();
	}

	public class GlowInstance
	{
		public UnityEngine.UI.Graphic Instance;
		public UnityEngine.UI.Graphic Prefab;
		public int                    References;

		public Transform Parent { get { return Instance.transform.parent; } }
		public Color     Color { get { return Instance.color; } set { Instance.color = value; } }
	}

	List<GlowInstance> glows = new List<GlowInstance>();

	public void AddInstance(InstanceData data)
	{
		// A zero SizeMax marks unset sizes, as a default struct would have, and falls back to a
		// fixed 10 units.
		if (data.SizeMax == 0.0f)
		{
			data.SizeMin = data.SizeMax = 10.0f;
		}

		Instances.Add(new Instance() { Data = data });
	}

	public void LateUpdate()
	{
		var time = Time.time;

		// Every glow is reset to invisible each frame; each instance then raises its glow's alpha
		// with Max, so a shared glow shows the brightest request.
		for (var i = 0; i < glows.Count; i++)
		{
			var glow = glows[i].Instance;
			glow.color = glow.color.SetA(0.0f);
		}

		for (var i = 0; i < Instances.Count; i++)
		{
			var insta = Instances[i];
			var data  = insta.Data;
			var alive = false;
			var enter  = GetTimeN(time, data.StartTime, data.StartDuration);
			var leave  = GetTimeN(time, data.EndTime, data.EndDuration);

			var active = Mathf.CeilToInt(data.Count * enter);
			// Only require another icon after EndTime
			var arrived = Mathf.FloorToInt(data.Count * leave);

			// Icons that have entered minus icons that have landed: Count 4, enter 0.6 and leave
			// 0.3 give ceil(2.4)=3 minus floor(1.2)=1, so 2 icons.
			var count = active - arrived;

			// Remove required
			while (insta.Icons.Count > count)
			{
				// Icons land oldest-first, so surplus icons are removed from the front of the
				// list.
				Destroy(insta.Icons[0].gameObject);
				insta.Icons.RemoveAt(0);
			}

			// Create required
			while (insta.Icons.Count < count)
			{
				var icon = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
				icon.transform.SetParent(transform, false);
				icon.sprite         = data.Sprite;
				icon.preserveAspect = true;
				var rectTransform = icon.rectTransform;
				rectTransform.sizeDelta = Vector2.one * Random.Range(data.SizeMin, data.SizeMax);
				insta.Icons.Add(icon);
			}

			if (count > 0)
			{
				alive = true;
			}

			var glowPrefab = data.ToGlowPrefab;

			if (glowPrefab == null)
				glowPrefab = GlowPrefab;

			if (glowPrefab != null)
			{
				// This is the time since the latest icon arrived, when EndTime + arrived *
				// EndDuration / Count has passed.
				var time2 = time - (data.EndTime + (arrived * data.EndDuration / data.Count));

				if (time2 > 0.0f)
				{
					if (insta.EndGlow == null)
					{
						// The reference is counted only when this instance first takes the glow,
						// so each instance releases it once on removal.
						insta.EndGlow = RequireGlow(glowPrefab, insta.Data.To.transform);
						insta.EndGlow.References += 1;
					}

					var color = insta.EndGlow.Color;

					// The glow brightens with the share of icons landed and fades over 0.2 to 0.6
					// seconds after the last landing: 4 of 4 landed at 0.4 seconds gives 0.8*1*0.5
					// = 0.4.
					color.a = Mathf.Max(color.a, 0.8f * Mathf.Pow((float)arrived / data.Count, 0.5f) * Mathf.InverseLerp(0.6f, 0.2f, time2));

					insta.EndGlow.Color = color;

					alive |= insta.EndGlow.Color.a > 0.0f;
				}
			}

			// Is this instance done?
			if (leave >= 1.0f && alive == false)
			{
				if (insta.EndGlow != null)
				{
					insta.EndGlow.References -= 1;

					if (insta.EndGlow.References <= 0)
					{
						Destroy(insta.EndGlow.Instance.gameObject);

						glows.Remove(insta.EndGlow);
					}

					insta.EndGlow = null;
				}

				// The index is stepped back so the instance that shifts into this slot is not
				// skipped.
				Instances.RemoveAt(i--);
			}
			else
			{
				var fromWorldRect = GetWorldRect(data.From, data.FromArea);
				var toWorldRect   = GetWorldRect(data.To, data.ToArea);

				for (var j = 0; j < insta.Icons.Count; j++)
				{
					var icon     = insta.Icons[j];
					// Absolute icon index, so each icon keeps the same seed and timing while
					// earlier icons are removed before it.
					var iN       = arrived + j;
					var iHash    = ((1.3f + data.Seed) * (4096 + iN * 3005));
					// Fractional parts of the hash give each icon a repeatable point in [0,1) that
					// picks matching spots in the source, target and spread rects.
					var iSeedX   = Mathf.Lerp((iHash / 13f) % 1.0f, (iHash / 24.0f) % 1.0f, 0.5f);
					var iSeedY   = Mathf.Lerp((iHash / 26f) % 1.0f, (iHash / 17.0f) % 1.0f, 0.5f);
					var iFromPos = fromWorldRect.Lerp(iSeedX, iSeedY);
					var iToPos   = toWorldRect.Lerp(iSeedX, iSeedY);
					var iArea    = data.SpreadArea.Lerp(iSeedX, iSeedY);
					// Each icon has its own window, from its staggered start to its staggered
					// landing time.
					var iTimeN   = Mathf.InverseLerp(data.StartTime + (data.StartDuration * iN / data.Count), data.EndTime + (data.EndDuration * (iN + 1) / data.Count), time);
					// Triangle that is 0 at both ends of the flight and 1 halfway, driving the
					// spread offset and scale, so icons start and land at zero size.
					var iZoom    = 1.0f - Mathf.Abs(1.0f - iTimeN * 2.0f);
					var iAlpha   = Easing.PowerInOut(0.0f, 1.0f, data.ZoomPower, iTimeN);
					var iAlpha2  = Easing.PowerOut(0.0f, 0.5f, data.ZoomStayPower, 1.0f - Mathf.Abs(1.0f - iAlpha * 2.0f));

					// Both halves of the path use the same eased curve, mirrored around the
					// halfway point.
					iAlpha = iAlpha < 0.5f ? iAlpha2 : 1.0f - iAlpha2;

					icon.transform.position = (Vector2.Lerp(iFromPos, iToPos, iAlpha) + iArea * Easing.PowerOut(0.0f, 1.0f, data.SpreadPower, iZoom));

					var scale = Easing.PowerOut(0.0f, 1.0f, data.ScalePower, iZoom);

					icon.transform.localScale = Vector3.one * scale;
				}
			}
		}
	}

	private GlowInstance RequireGlow(UnityEngine.UI.Graphic prefab, Transform parent)
	{
		for (var i = 0; i < glows.Count; i++)
		{
			var g = glows[i];

			// Glows are shared by prefab and parent, so several instances landing on one target
			// light a single glow.
			if (g.Prefab == prefab && g.Parent == parent)
			{
				return g;
			}
		}

		var glow = new GlowInstance() { Prefab = prefab, Instance = prefab.Instantiate(parent) };

		glow.Color = glow.Color.SetA(0.0f);

		glows.Add(glow);

		return glow;
	}

	private Rect GetWorldRect(Transform tf, Rect area)
	{
		// The corners of the local area are mapped through the transform into world space to form
		// the rect that icons interpolate across.
		var p0 = tf.TransformPoint(area.min);
		var p1 = tf.TransformPoint(area.max);

		return Rect.MinMaxRect(p0.x, p0.y, p1.x, p1.y);
	}

	private float GetTimeN(float time, float startTime, float startDuration)
	{
		// A zero duration is treated as an instant step, which also avoids dividing by zero.
		if (startDuration == 0.0f)
		{
			return time < startTime ? 0 : 1;
		}

		return Mathf.Clamp01((time - startTime) / startDuration);
	}
}
