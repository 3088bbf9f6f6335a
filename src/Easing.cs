using UnityEngine;

/// <summary>
/// Easing curves: each maps t (0 to 1, clamped unless noted) onto a value between from and to.
/// </summary>
public static class Easing
{
	#region Power
	public static float PowerIn(float from, float to, float power, float t)
	{
		return Mathf.LerpUnclamped(from, to, Mathf.Pow(Mathf.Clamp01(t), power));
	}

	public static float PowerOut(float from, float to, float power, float t)
	{
		return Mathf.LerpUnclamped(from, to, 1f - Mathf.Pow(1f - Mathf.Clamp01(t), power));
	}

	public static float PowerInOut(float from, float to, float power, float t)
	{
		t = Mathf.Clamp01(t);
		float k = t < 0.5f ? 0.5f * Mathf.Pow(2f * t, power) : 1f - 0.5f * Mathf.Pow(2f - 2f * t, power);
		return Mathf.LerpUnclamped(from, to, k);
	}
	#endregion

	#region Back
	/// <summary>
	/// Pulls back past from before heading to to; overshoot sets how far (1.70158 is the usual).
	/// </summary>
	public static float BackIn(float from, float to, float overshoot, float t)
	{
		t = Mathf.Clamp01(t);
		return Mathf.LerpUnclamped(from, to, t * t * ((overshoot + 1f) * t - overshoot));
	}

	/// <summary>
	/// Goes past to and settles back on it.
	/// </summary>
	public static float BackOut(float from, float to, float overshoot, float t)
	{
		t = Mathf.Clamp01(t) - 1f;
		return Mathf.LerpUnclamped(from, to, t * t * ((overshoot + 1f) * t + overshoot) + 1f);
	}
	#endregion

	#region Bounce
	/// <summary>
	/// A fall onto to with three shrinking bounces (segments end at 1, 2, 2.5 and 2.75 over 2.75).
	/// t is clamped above only: a negative t continues the first arc backwards, so from t = -4/11
	/// the value rises from to up to from (at 0) and falls back, a full bounce.
	/// </summary>
	public static float Bounce(float from, float to, float t)
	{
		t = Mathf.Min(t, 1f);
		float k;
		if (t < 1f / 2.75f)
			k = 7.5625f * t * t;
		else if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			k = 7.5625f * t * t + 0.75f;
		}
		else if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			k = 7.5625f * t * t + 0.9375f;
		}
		else
		{
			t -= 2.625f / 2.75f;
			k = 7.5625f * t * t + 0.984375f;
		}
		return Mathf.LerpUnclamped(from, to, k);
	}

	/// <summary>
	/// Which segment of Bounce t is in: 0 for the fall, then 1, 2, 3 for each bounce.
	/// </summary>
	public static int GetBounceId(float t)
	{
		return t < 1f / 2.75f ? 0 : t < 2f / 2.75f ? 1 : t < 2.5f / 2.75f ? 2 : 3;
	}

	/// <summary>
	/// A fall onto to over t 0..1, then (segments - 1) bounces back towards from, one per unit of
	/// t; the first rises height (a fraction of the distance) and each next one is divided by
	/// decay. At t >= segments the value rests on to.
	/// </summary>
	public static float Bounce2(float from, float to, int segments, float decay, float t, float height)
	{
		if (t <= 0f)
			return from;
		if (t >= segments)
			return to;
		if (t < 1f)
			return Mathf.LerpUnclamped(from, to, t * t);
		int bounce = Mathf.FloorToInt(t);
		float u = t - bounce;
		float h = height / Mathf.Pow(decay, bounce - 1);
		return Mathf.LerpUnclamped(from, to, 1f - h * 4f * u * (1f - u));
	}
	#endregion

	#region Bubble
	/// <summary>
	/// Eases out with a cubic decay and a wobble around to: frequency is the number of half waves
	/// over the ease, amplitude (0 to 1) how much of the wobble is kept (0 gives PowerOut 3).
	/// </summary>
	public static float BubbleEase(float from, float to, float amplitude, float frequency, float t)
	{
		t = Mathf.Clamp01(t);
		float decay = (1f - t) * (1f - t) * (1f - t);
		float wave = 1f + amplitude * (Mathf.Cos(frequency * Mathf.PI * t) - 1f);
		return Mathf.LerpUnclamped(from, to, 1f - decay * wave);
	}

	/// <summary>
	/// As BubbleEase with a quadratic decay: a livelier pop whose wobble lasts longer.
	/// </summary>
	public static float BubbleEase2(float from, float to, float amplitude, float frequency, float t)
	{
		t = Mathf.Clamp01(t);
		float decay = (1f - t) * (1f - t);
		float wave = 1f + amplitude * (Mathf.Cos(frequency * Mathf.PI * t) - 1f);
		return Mathf.LerpUnclamped(from, to, 1f - decay * wave);
	}
	#endregion

	#region Rates
	/// <summary>
	/// Moves current towards target by at most maxStep.
	/// </summary>
	public static float ConstantRate(float current, float target, float maxStep)
	{
		return Mathf.MoveTowards(current, target, maxStep);
	}

	/// <summary>
	/// Fraction of the remaining distance to cover this frame, so that lerping towards a target
	/// by it each frame follows the curve over duration (1 once the time is up).
	/// </summary>
	static float Stateful(float k0, float k1)
	{
		if (k0 >= 1f || k1 >= 1f)
			return 1f;
		return Mathf.Clamp01((k1 - k0) / (1f - k0));
	}

	public static float StatefulPowerIn(float elapsed, float dt, float duration, float power)
	{
		if (duration <= 0f) return 1f;
		return Stateful(PowerIn(0, 1, power, (elapsed - dt) / duration), PowerIn(0, 1, power, elapsed / duration));
	}

	public static float StatefulPowerOut(float elapsed, float dt, float duration, float power)
	{
		if (duration <= 0f) return 1f;
		return Stateful(PowerOut(0, 1, power, (elapsed - dt) / duration), PowerOut(0, 1, power, elapsed / duration));
	}

	public static float StatefulPowerInOut(float elapsed, float dt, float duration, float power)
	{
		if (duration <= 0f) return 1f;
		return Stateful(PowerInOut(0, 1, power, (elapsed - dt) / duration), PowerInOut(0, 1, power, elapsed / duration));
	}
	#endregion
}
