/*
 * Draws a digit-by-digit readout of one currency's displayed amount. The readout is widened to the
 * prestige requirement's digit count when that is larger, and each slot shows one decimal place,
 * lit or dark. Awake hides the template objects and Update rebuilds everything each frame. Update
 * clones or destroys slot objects until their number matches the wanted width, writes each slot's
 * digit and light colour, and moves each slot's reward graphic through a looping pivot animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPrestigeCounter : UnityEngine.EventSystems.UIBehaviour
{
	public Currency Currency = Currency.Coins;
	public Color ColOn = Color.white;
	public Color ColOff = Color.black;

	public UIPrestigeCDigit DigitPrefab;
	public UIPrestigeCDigit BigDigit;

	List<UIPrestigeCDigit> digits = new List<UIPrestigeCDigit>();

	public void Awake()
	{
		base.Awake();

		// The prefab is only a template; its clones are parented beside it, so it must stay
		// hidden.
		DigitPrefab.gameObject.SetActive(false);
		BigDigit.gameObject.SetActive(false);
	}

	public void Update()
	{
		var ui     = GetComponentInParent<UIWPrestige>();
		var w      = Game.Instance.Prestige;
		var res    = Game.Instance.GetResource(Currency);
		var amount = res.GetDisplayAmount().ValueD;

		// Decimal digit count of the amount: 4523 gives floor(3.655)+1 = 4.
		var dCurrency = Mathf.FloorToInt((float)System.Math.Log10(amount)) + 1;
		var dRequired = w.GetRequiredDigits();
		var dMax      = Mathf.Max(dCurrency, dRequired);

		var digitB = dMax;

		// Past 11 digits the leading 10 are shown plus a "+N" badge: dMax 14 shows 10 slots and
		// "+4".
		BigDigit.gameObject.SetActive(digitB > 11);
		if (BigDigit.gameObject.activeSelf)
		{
			BigDigit.Text.text = "+" + (digitB - 10);
			digitB             = 10;
		}

		while (digits.Count < digitB)
		{
			var digit = DigitPrefab.Instantiate(DigitPrefab.transform.parent);

			digits.Add(digit);
		}

		while (digits.Count > digitB)
		{
			Destroy(digits[digits.Count - 1].gameObject);

			digits.RemoveAt(digits.Count - 1);
		}

		// Animation clock that stays at zero for 2 seconds after activation, then repeats every 5
		// seconds.
		var timeN = Mathf.Max(0.0f, ui.TimeSinceActivation - 2.0f) % 5.0f;

		for (var i = 0; i < digits.Count; i++)
		{
			var digit = digits[i];
			// Place value of slot i, counted from the left: with dMax 6 and amount 4523, slots 0
			// and 1 (100000 and 10000) stay blank and slot 2 (1000) shows 4.
			var d     = System.Math.Pow(10.0, dMax - (i + 1));

			if (amount < d)
			{
				digit.Text.text = string.Empty;
			}
			else if (double.IsInfinity(amount) == true)
			{
				digit.Text.text = "9";
			}
			else
			{
				var di = (amount / d) % 10.0;
				digit.Text.text = ((int)di).ToString();
			}

			if (digit.Light != null)
			{
				digit.Light.color = amount >= d ? ColOn : ColOff;
			}

			if (digit.Reward != null)
			{
				// Slots are counted from the right here, so the last slot has order 0 and animates
				// first.
				var order = digits.Count - i - 1;

				var start = order < dCurrency
					? Easing.PowerOut(-0.5f, 0.5f, 2.0f, Mathf.InverseLerp(0.0f, 0.3f, timeN - order * 0.15f))
					: order == dCurrency
						? Easing.BubbleEase(-0.5f, 0.3f, 0.5f, 5.0f, Mathf.InverseLerp(0.0f, 1.5f, timeN - order * 0.15f))
						: -0.5f;
				var back = Mathf.InverseLerp(0.0f, 0.5f, timeN - (1.0f + (dCurrency * 0.15f + 1.5f) - (digits.Count - order) * 0.1f));

				digit.Reward.rectTransform.pivot = new Vector2(0.5f, Easing.PowerInOut(start, -0.5f, 2.0f, back));
			}
		}
	}
}
