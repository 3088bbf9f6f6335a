/*
 * Dialog that presents idle coin income with a collect button, and a double button that appears
 * once an interstitial ad has stayed ready for a while and then plays a rewarded ad. Initialise
 * registers a display modifier for the income on the coin resource. LateUpdate tracks ad
 * readiness, eases the two buttons' anchors and scale, and pushes the amount text. Claiming sends
 * coin icons toward the tower button and hides the box; the close animation is then delayed so the
 * coins can fly first.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PUI;
using static Game;

public class DLG_IdleIncome : DialogBox
{
	public DynamicTextSet DynamicText;

	public RectTransform RT_Collect, RT_Double;

	[NonSerialized]
	public Number Income;
	bool coinsAnimated = false;
	float adReadyTime = -1f;

	/// <summary>
	/// Negative (-1) while no ad is ready; otherwise the seconds since it became ready, never below
	/// 0.
	/// </summary>
	public float TimeSinceAdReady => adReadyTime < 0f ? -1f : Mathf.Max(0f, Time.time - adReadyTime);
	ResourceItem.Modifier resModifier;

	public void Initialise(Number income)
	{
		Income = income;
		DynamicText.Require();

		adReadyTime = -1f;

		// A modifier still held from an earlier Initialise has its StartTime set to now before a
		// new one replaces it.
		if (resModifier != null)
			resModifier.StartTime = Time.time;

		resModifier = Game.Instance.GetResource(Currency.Coins).CreateDisplayModifier(income, 0.5f);
		coinsAnimated = false;
	}

	public override void Deactivate()
	{
		if (resModifier != null)
			resModifier.StartTime = Time.time + 0.3f;

		resModifier = null;

		base.Deactivate();
	}

	public void LateUpdate()
	{
		// adReadyTime keeps the moment the interstitial first became ready and drops back to -1
		// whenever it stops being ready, so the button animation restarts from zero.
		bool adready = Singleton<Scene>.Instance.AdvertManager.InterstitualReady;
		if (adReadyTime < 0f)
		{
			if (adready)
				adReadyTime = Time.time;
		}
		else if (!adready)
		{
			adReadyTime = -1f;
		}

		// With no ad, closeTime is 0, so Collect sits at anchor x 0.5 and Double stays hidden.
		// After an ad is ready, Collect slides to 0.28 over 0.6 s.
		var closeTime = Mathf.Max(0f, TimeSinceAdReady);

		EaseAnchor(RT_Collect, closeTime, 0.5f, 0.28f);
		EaseAnchor(RT_Double, closeTime, 0.72f, 0.72f);
		// Double becomes visible at 0.5 s and its scale eases between 0.5 and 1.3 s, since
		// InverseLerp maps closeTime - 0.5 over 0..0.8.
		RT_Double.transform.localScale = Vector3.one * (closeTime >= 0.0f ? Easing.BubbleEase2(0.4f, 1
			, 0.3f, 5, Mathf.InverseLerp(0f, 0.8f, closeTime - 0.5f)) : 1f);
		RT_Double.gameObject.SetActive(closeTime > 0.5f);

		DynamicText.SetDynamic("Amount", UIGame.StringifyValue(Income));
		DynamicText.Push();
		base.LateUpdate();
	}

	void EaseAnchor(RectTransform rt, float time, float target1, float target2)
	{
		var x = rt.anchorMin;
		// The same x is written to anchorMin and anchorMax so the rect stays point-anchored. For
		// example, time 0.3 is halfway (0.5) through the 0.6 s slide before easing.
		x.x = Mathf.LerpUnclamped(time < 0f ? target2 : target1, time < 0f ? target1 : target2, time < 0f ? 1f : Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(0f, 0.6f, time)));
		rt.anchorMin = x;
		rt.anchorMax = x;
	}

	public override void UpdateAnimation(float delay = 0f)
	{
		// Once coins have been animated, closing waits an extra 0.6 s before the base scale-out
		// starts, and before the page is disabled.
		base.UpdateAnimation(delay + ((!IsActive && coinsAnimated) ? 0.6f : 0f));
	}

	public void Claim()
	{
		AnimateCoins(RT_Collect);
		Hide();
	}

	public void Double()
	{
		Singleton<Scene>.Instance.AdvertManager.ShowRewardedAd((bool result) =>
		{
			// Coins are delivered only when the ad reports success, but the coin animation and
			// hide run in either case.
			if (result) Game.Instance.Deliver(new Game.ResourceDelivery(new ResourceSet(Currency.Coins, Income), 0.3f, 0.5f));

			AnimateCoins(RT_Double);

			Hide();
		});
	}

	public void AnimateCoins(RectTransform from)
	{
		var game = Game.Instance;
		var gameUI = game.GameUI;

		var z = gameUI.ResourceZoomerUI;
		var tp = gameUI.TowerUI.Button.transform;
		var r = game.GetResource(Currency.Coins);

		// Five 60-pixel coin icons spread from the pressed button and zoom to the tower button.
		z.AddInstance(new UIResourceZoomer.InstanceData(from, tp, r.Icon, 0.2f, 0.8f, 0.1f, 0.5f)
		{
			FromArea = new Rect(-100, -40, 200, 80),
			SpreadArea = new Rect(-100, 50, 200, 150),

			SpreadPower = 2f,
			Count = 5,

			ZoomStayPower = 1f,
			ZoomPower = 1.5f,

			SizeMin = 60f,
			SizeMax = 60f
		});
		coinsAnimated = true;
	}
}
