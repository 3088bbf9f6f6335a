/*
 * Drives an action button's look from a progress value passed to SetData each frame. At 1 the buy
 * icon switches to its available sprite, at 2 a pulsing border appears, and SetSlider draws
 * progress above 1 as a reversed fill. NotifyUse stamps the time of a use, and SetData reads that
 * stamp to flash the fill, refill the slider and shake or shrink the button. Pointer down and up
 * record a held press, which SetData turns into repeated clicks when AllowMultiClick is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIActionButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public UnityEngine.UI.Slider SLD_Progress;
	public UnityEngine.UI.Graphic Background;
	public UnityEngine.UI.Graphic Border;
	public UnityEngine.UI.Image IMG_CostIcon;
	public UnityEngine.UI.Image IMG_BuyIcon;
	public Sprite IMG_BuyAvailable;
	public Sprite IMG_BuyUnavailable;

	public bool ScaleOnUse = true;
	public bool DisplayOvercharge = true;
	public float ScaleAmount = 0.1f;

	public CoinBounce OnUse_Bounce;

	private bool fullRefresh = true;
	/// <summary>
	/// Starts at None, whose change time of -100 puts every use animation far past its end, so a
	/// fresh button sits at scale 1 with an opaque fill.
	/// </summary>
	private BoolTimed use = BoolTimed.None;
	private BoolTimed mult;
	private BoolTimed ready;

	public bool AllowMultiClick;
	private UnityEngine.UI.Button pressButton;
	private PointerEventData pressEvent;
	private float clickTimer;

	#region Properties
	/// <summary>
	/// Pairs a flag with the Time.time of its last change, so animations can be timed from the
	/// moment a threshold was crossed.
	/// </summary>
	private struct BoolTimed {
		public bool Value;
		public float ChangeTime;
		public float TimeSince { get { return Time.time - this.ChangeTime; } }

		public static readonly BoolTimed None = new BoolTimed() { ChangeTime = -100 };

		/// <summary>
		/// Restamps only on a real change and reports whether one happened. Trigger restamps even
		/// when the value is unchanged, so each call to NotifyUse restarts the use animations.
		/// </summary>
		public bool Observe(bool newValue) {
			if (Value == newValue)
				return false;
			Trigger(newValue);
			return true;
		}
		public void Trigger(bool newValue) {
			Value = newValue;
			ChangeTime = Time.time;
		}

		public static implicit operator bool(BoolTimed val) { return val.Value; }
	}
	#endregion

	public void OnDisable() {
		// Forces the next SetData to treat the frame step as 1, so re-enabling does not resume
		// from a stale half-eased state. A press held meanwhile gets no pointer-up, so it ends here.
		fullRefresh = true;
		pressButton = null;
		pressEvent = null;
	}

	public void SetData(float progress) {
		SetData((Number)progress);
	}
	public void SetData(Number progress)
	{
		if (!gameObject.activeInHierarchy)
			return;
		// Because Observe keeps the first crossing time, progress going 1.9, 2.1, 2.3 stamps mult
		// once, at 2.1.
		mult.Observe(progress >= Number.Two);
		ready.Observe(progress >= Number.One);
		// A dt of 1 on the first call after enabling makes the final SetSlider call snap instead
		// of ease.
		float dt = fullRefresh ? 1 : Time.deltaTime;
		fullRefresh = false;

		if (IMG_BuyIcon != null)
			IMG_BuyIcon.sprite = ready.Value ? IMG_BuyAvailable : IMG_BuyUnavailable;
		if (Border != null) {
			Border.gameObject.SetActive(mult);
			// The alpha pulses with a 2 s period. A signed square root lingers near the peaks, so
			// alpha ranges from 0.5 to 0.9 and fades in over the first 0.5 s after mult turns on.
			float cosLerp = Mathf.Sin(mult.TimeSince * Mathf.PI);
			cosLerp = Mathf.Sign(cosLerp) * Mathf.Pow(Mathf.Abs(cosLerp), 0.5f);
			Border.color = Border.color.SetA((0.7f + 0.2f * cosLerp) * Mathf.InverseLerp(0f, 0.5f, mult.TimeSince));
		}
		if (SLD_Progress != null) {
			UnityEngine.UI.Graphic fill = SLD_Progress.fillRect.GetComponent<UnityEngine.UI.Graphic>();
			if (fill != null) {
				// After a successful use, the fill fades from opaque to clear over 0.1 s and is
				// opaque again from then on.
				fill.color = fill.color.SetA((use && use.TimeSince < 0.1f) ? Mathf.Lerp(1, 0, Mathf.Clamp01(use.TimeSince / 0.1f)) : 1);
			}
			// While the fill fades, the slider shows full. Over 0.1 to 0.3 s it regrows from 0 to
			// the current progress, and after that normal display resumes.
			if (use && use.TimeSince < 0.1f) {
				SetSlider(SLD_Progress, Number.One, false);
			} else if (use && use.TimeSince < 0.3f) {
				SetSlider(SLD_Progress, progress * (Number)Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0.1f, 0.3f, use.TimeSince)), false);
			} else {
				Number progressOrClamp = progress;
				if (!DisplayOvercharge)
					progressOrClamp = Number.Clamp01(progressOrClamp);
				SetSlider(SLD_Progress, progressOrClamp, dt < 1f);
			}
			if (Background != null)
				Background.enabled = SLD_Progress.value < 1 || fill.color.a < 1;
		}
		if (ScaleOnUse) {
			float scaleLerp = Mathf.InverseLerp(0.6f, 0f, use.TimeSince);
			// A held press gives 1 - 0.4 * ScaleAmount, which is 0.96 at the default of 0.1. After
			// a success the button wobbles at 50 rad/s, damped by the square of a fade that
			// reaches zero at 0.6 s. After a failure it eases toward a shrink that relaxes back to
			// 1 between 0.2 and 1.5 s. Past 1.5 s the scale is 1.
			transform.localScale = ((pressEvent != null) ? 1f - 0.4f * ScaleAmount :
								( use.TimeSince > 1.5f ? 1f : ( use ? (
								  1f - ScaleAmount * Mathf.Sin(use.TimeSince * 50f) * scaleLerp * scaleLerp ) : (
								  Easing.PowerOut(1, Easing.PowerInOut(1f - ScaleAmount * 0.4f, 1, 3, Mathf.InverseLerp(0.2f, 1.5f, use.TimeSince)), 2, Mathf.InverseLerp(0, 0.1f, use.TimeSince)))))) * Vector3.one;
		}
		// Auto-repeat fires first 0.5 s after pointer down and then every 0.1 s. It runs only on
		// frames where SetData is called.
		if (pressEvent != null && AllowMultiClick && Time.time > this.clickTimer) {
			this.pressButton.OnPointerClick(this.pressEvent);
			this.clickTimer = Time.time + 0.1f;
		}
	}

	/// <summary>
	/// Moves rt's anchors and offsets a fraction lerp toward those of target. A null target leaves
	/// rt as it is.
	/// </summary>
	private void Interpolate(RectTransform rt, RectTransform target, float lerp)
	{
		if (target != null)
		{
			rt.anchorMin = Vector2.Lerp(rt.anchorMin, target.anchorMin, lerp);
			rt.anchorMax = Vector2.Lerp(rt.anchorMax, target.anchorMax, lerp);
			rt.offsetMin = Vector2.Lerp(rt.offsetMin, target.offsetMin, lerp);
			rt.offsetMax = Vector2.Lerp(rt.offsetMax, target.offsetMax, lerp);
		}
	}

	public void NotifyUse(bool success = true)
	{
		// A failure within 0.2 s of a success zeroes the slider, cutting short the refill that
		// SetData is showing.
		if (!success && use && use.TimeSince < 0.2f && SLD_Progress != null)
			SLD_Progress.value = 0;
		use.Trigger(success);
		Game.Instance.Coordinator.BreadCrumbs.NotifyPress(this);
		
		if (success)
		{
			if (OnUse_Bounce != null)
				OnUse_Bounce.Begin();

			Singleton<Scene>.Instance.AudioManager.GenericConfirm.PlayOrNull();
		} else
			Singleton<Scene>.Instance.AudioManager.GenericError.PlayOrNull();
	}

	public static void SetSlider(UnityEngine.UI.Slider slider, Number progress, bool ease = true) { SetSlider(slider, progress, ease, Color.clear); }
	/// <summary>
	/// Progress above 1 is drawn by flipping the slider's direction and showing 2 - p, so the fill
	/// recedes from the far end. The axis, horizontal or vertical, is taken from the current
	/// direction. A non-clear color tints the fill, but white replaces it while overcharged.
	/// </summary>
	public static void SetSlider(UnityEngine.UI.Slider slider, Number progress, bool ease, Color color)
	{
		float raw = (float)progress.ValueD;
		float progressClamped = raw;
		if (ease) {
			// When the last call left the slider overcharged, its true progress is recovered as 2
			// - value. For example, a value of 0.7 means 1.3. Easing then moves 10 * deltaTime of
			// the way toward the target, about 17% per frame at 60 fps.
			float prev = slider.interactable ? (2 - Mathf.Max(slider.value, 0.01f)) : slider.value;
			progressClamped = Mathf.Lerp(prev, raw, Time.deltaTime * 10);
		}
		bool overcharged = progressClamped > 1;
		if (color.a > 0)
		{
			UnityEngine.UI.Graphic fill = slider.fillRect.GetComponent<UnityEngine.UI.Graphic>();
			fill.color = (overcharged ? Color.white : color);
		}
		bool ascending = slider.direction == UnityEngine.UI.Slider.Direction.RightToLeft || slider.direction == UnityEngine.UI.Slider.Direction.LeftToRight;
		slider.direction = (ascending ? (overcharged ? UnityEngine.UI.Slider.Direction.RightToLeft : UnityEngine.UI.Slider.Direction.LeftToRight)
									  : (overcharged ? UnityEngine.UI.Slider.Direction.TopToBottom : UnityEngine.UI.Slider.Direction.BottomToTop));
		// For example, 1.3 becomes RightToLeft with value 0.7, and 2.5 becomes value 0, an empty
		// reversed bar.
		slider.value = (overcharged ? Mathf.Clamp01(2 - progressClamped) : progressClamped);
		// interactable doubles as the overcharged marker that the next eased call reads back.
		slider.interactable = overcharged;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.pressButton = this.GetComponent<UnityEngine.UI.Button>();
		this.pressEvent = eventData;
		this.clickTimer = Time.time + 0.5f;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.pressButton = null;
		this.pressEvent = null;
	}
}
