using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of items that fade in when added and out when removed; GetValue folds them with
/// weights that sum to 1 once the bottom item is fully in: each item covers the ones below it by
/// its own eased weight (the camera cross-fades of CameraManager).
/// </summary>
public class SummationStack<TItem, TValue>
{
	public class Entry
	{
		public TItem Value;
		public int Order;
		public float StartTime, Duration;
		public bool Removing;
		public float EndTime, EndDuration;

		/// <summary>
		/// 0 to 1: ramps up over Duration from StartTime, down over EndDuration from EndTime.
		/// </summary>
		public float GetWeight(float time)
		{
			var w = Ramp(time - StartTime, Duration);
			if (Removing)
				w *= 1 - Ramp(time - EndTime, EndDuration);
			return w;
		}

		public bool IsGone(float time)
		{
			return Removing && time - EndTime >= EndDuration;
		}

		private static float Ramp(float t, float duration)
		{
			if (t < 0)
				return 0;
			return duration > 0 ? Mathf.Clamp01(t / duration) : 1;
		}
	}

	private readonly Func<TValue, TItem, float, TValue> aggregate;
	private readonly Func<float, float> ease;

	/// <summary>
	/// Bottom of the stack first.
	/// </summary>
	public readonly List<Entry> Items = new List<Entry>();

	public SummationStack(Func<TValue, TItem, float, TValue> aggregate, Func<float, float> ease)
	{
		this.aggregate = aggregate;
		this.ease = ease;
	}

	/// <summary>
	/// Pushes item, fading in over duration after delay (a delay of -10 gives full weight at once).
	/// Items of a higher order sit above those of a lower one; equal orders stack in the order added.
	/// </summary>
	public void Add(TItem item, float delay, float duration, int order)
	{
		var entry = new Entry
		{
			Value = item,
			Order = order,
			StartTime = Time.time + delay,
			Duration = duration,
		};

		var index = Items.Count;
		while (index > 0 && Items[index - 1].Order > order)
			index--;
		Items.Insert(index, entry);
	}

	/// <summary>
	/// Fades the topmost entry of item out over duration after delay; a negative duration uses its
	/// fade-in duration.
	/// </summary>
	public void Remove(TItem item, float delay, float duration)
	{
		for (int i = Items.Count - 1; i >= 0; i--)
		{
			var entry = Items[i];
			if (entry.Removing || !EqualityComparer<TItem>.Default.Equals(entry.Value, item))
				continue;

			entry.Removing = true;
			entry.EndTime = Time.time + delay;
			entry.EndDuration = duration < 0 ? entry.Duration : duration;
			return;
		}
	}

	/// <summary>
	/// Drops entries that have faded out, then folds the rest, bottom first.
	/// </summary>
	public TValue GetValue()
	{
		var time = Time.time;
		for (int i = 0; i < Items.Count; i++)
		{
			if (Items[i].IsGone(time))
				Items.RemoveAt(i--);
		}

		var weights = new float[Items.Count];
		var cover = 1f;
		for (int i = Items.Count - 1; i >= 0; i--)
		{
			var w = ease(Items[i].GetWeight(time));
			weights[i] = w * cover;
			cover *= 1 - w;
		}

		var result = default(TValue);
		for (int i = 0; i < Items.Count; i++)
		{
			if (weights[i] > 0)
				result = aggregate(result, Items[i].Value, weights[i]);
		}

		return result;
	}
}
