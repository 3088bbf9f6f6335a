using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The stars view that fills in with progress. Implements the 'slot machine' animation
/// </summary>
public class UITStars : MonoBehaviour {

	#region variables
	/// <summary>
	/// The star prefab
	/// </summary>
	public Image StarPrefab;
	/// <summary>
	/// All the different star states
	/// </summary>
	public Sprite[] StarStates;
	/// <summary>
	/// The star glow that appears every now and then
	/// </summary>
	public Image StarGlow;
	/// <summary>
	/// The local position for calculating glow position from
	/// </summary>
	private Vector3 starLocalPos;
	/// <summary>
	/// Rectangle to clamp to
	/// </summary>
	public RectTransform ClampYPosition;
	/// <summary>
	/// The base local position
	/// </summary>
	private Vector3 localPosition;
	/// <summary>
	/// All the star images
	/// </summary>
	private List<Image> stars = new List<Image>();
	/// <summary>
	/// The time we were revealed
	/// </summary>
	private float showTime = -100f;
	/// <summary>
	/// How long since we were revealed
	/// </summary>
	public float TimeSinceShow { get { return showTime != -1f ? Time.time - showTime : -1f; } }
	/// <summary>
	/// The star count we were last checked at
	/// </summary>
	private int starCount = -1;
	/// <summary>
	/// The time our star count was last checked
	/// </summary>
	private float starCountTime;
	/// <summary>
	/// How long since we were last checked for a star count
	/// </summary>
	public float TimeSinceStarCount { get { return Time.time - starCountTime; } }
	/// <summary>
	/// A time that we are having a glow
	/// </summary>
	private float glowTime = -1f;
	/// <summary>
	/// How long since the last glow
	/// </summary>
	public float TimeSinceGlow { get { return glowTime == -1f ? -1f : Time.time - glowTime; } }
	/// <summary>
	/// The amount of stars to show for the count
	/// </summary>
	public int FullStarCount { get { return starCount / 2; } }
	/// <summary>
	/// The social bar to show after we've revealed
	/// </summary>
	public UISocialBar SocialBar;
	/// <summary>
	/// The sound to play when a star shows
	/// </summary>
	public AudioSourceRandomizer Sound_StarShow;
	#endregion

	#region methods
	public void Start () {
		StarPrefab.gameObject.SetActive(false);

		localPosition = transform.localPosition;

		if (StarGlow != null) {
			StarGlow.gameObject.SetActive(false);
			starLocalPos = StarGlow.rectTransform.localPosition;
		}
	}
	/// <summary>
	/// Enables/disables us, and does some other stuff
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	public void SetEnabled(bool value) {
		gameObject.SetActive(value);

		// -1 marks "waiting to be revealed": LateUpdate swaps it for the current time once the
		// view is no longer pushed down. float.MaxValue makes TimeSinceShow negative, so a
		// disabled view never counts as shown.
		showTime = value ? -1f : float.MaxValue;
		SocialBar.gameObject.SetActive(TimeSinceShow > 5);

		Scene.Instance.TimeQuality.Require(2.5f);
	}
	/// <summary>
	/// Gets a star image, for animations
	/// </summary>
	/// <returns>The star.</returns>
	/// <param name="starId">Star identifier.</param>
	public Image GetStar(int starId) {
		return stars[starId];
	}
	public void Update () {
		var game = Game.Instance;
		var overlay = game.GameUI.Overlay_NewStar;

		var timeSinceReveal = TimeSinceShow;

		if (timeSinceReveal > 0) {
			#region star count checks
			while (stars.Count < 5) {
				stars.Add(StarPrefab.Instantiate(StarPrefab.transform.parent, true));
			}

			// Star count is kept doubled, so half stars are representable: 2.5 stars gives 5,
			// clamped to 0..10 so five star images cover it.
			var newStarCount = Mathf.Clamp(Mathf.FloorToInt(game.Slime.GetStarCount() * 2), 0, 10);
			// Changes are held back while any overlay is up, so the new-star overlay isn't stacked
			// on another one.
			if (starCount != newStarCount && !UIOverlay.IsAnyActive) {
				// No sound on the first read (-1) or when the count drops; only a real gain
				// animates.
				var noSound = starCount == -1 || newStarCount <= starCount;
				
				//this'll never happen first time stars are always initialised so it'll be greater than or equal to 2 stars
				if (!noSound 
					&& timeSinceReveal > 5f
					&& newStarCount % 2 == 0
				) {
					// Only whole-star gains reach here (even count). Six half-stars gives id 6/2-1
					// = 2, clamped into the star list.
					overlay.Initialise(Mathf.Clamp(newStarCount/2 - 1, 0, stars.Count - 1)); //id from tower 1 stars
					overlay.NavigateToSelf();
				}

				starCount = newStarCount;

				// -10 puts TimeSinceStarCount well past the 1 second wobble window, so silent
				// updates don't wobble.
				starCountTime = noSound ? -10f : Time.time;
			}
			#endregion
		}

		if (SocialBar != null)
			SocialBar.gameObject.SetActive(timeSinceReveal > 5f);

		if(StarGlow != null) {
			//maybe create a glow
			if(glowTime == -1f && starCount >= 2) {
				// glowTime is set in the future, so TimeSinceGlow stays negative for the 5 to 30
				// second wait before the glow plays.
				glowTime = Time.time + Random.Range(5, 30);
				// Only full stars can host the glow; starCount/2 is an exclusive upper bound for
				// Random.Range on ints.
				StarGlow.transform.SetParent(stars[Random.Range(0, starCount/2)].transform, false); //move to a star image
			}
			
			if (TimeSinceGlow > 0f) {
				var sinceGlow = TimeSinceGlow;
				// Alpha fades in over 0 to 0.5s and out over 0.5 to 2s; the product of the two
				// curves is 1 only around 0.5s.
				StarGlow.color = StarGlow.color.SetA(Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.5f, sinceGlow)) * Easing.PowerInOut(1f, 0f, 2f, Mathf.InverseLerp(0.5f, 2f, sinceGlow)));
				var ssrt = StarGlow.rectTransform;
				ssrt.localPosition = starLocalPos + ssrt.up * Mathf.Lerp(-10f, 10f, Mathf.InverseLerp(0f, 2f, sinceGlow));

				//end glow?
				if (sinceGlow >= 2f) {
					// Resetting to -1 lets the next Update schedule a new glow.
					glowTime = -1f;
				}

				StarGlow.gameObject.SetActive(TimeSinceGlow > 0f);
			}
		}
	}
	public float GetOffsetY() {
		return transform.localPosition.y - localPosition.y;
	}

	public void LateUpdate() {
		var game = Game.Instance;
		var overlay = game.GameUI.Overlay_NewStar;

		//the scene downwards movement thing
		bool clamped = true;
		if (ClampYPosition != null) {
			// Reset to the base position first so the clamp below is measured from the unclamped
			// layout each frame, not from last frame's result.
			transform.localPosition = localPosition;
			var tpos = transform.position;
			var minY = ClampYPosition.position.y;
			// t goes 0 to 1 as the view falls 0 to 100 units below the clamp rect, easing the
			// clamp line down by up to 25 so the stop is soft.
			var t = Mathf.InverseLerp(0f, -100f, tpos.y - minY);
			minY += Easing.PowerOut(0f, -25f, 2f, t);

			// While pinned at the clamp line, clamped is false and the reveal below keeps waiting.
			if (minY > tpos.y) {
				tpos.y = minY;
				clamped = false;
			}

			transform.position = tpos;
		}

		//yield show mechanic
		if (showTime == -1 && clamped) {
			showTime = Time.time;
		}
		

		float sinceShow = TimeSinceShow;

		//stars animation

		float prevOffsetTime = ((sinceShow - Time.deltaTime) - 1) / stars.Count * 3; //-1 for delayed start, *3 for speed+1 to make sure that 3*delta <= 1
		float offsetTime = (sinceShow - 1) / stars.Count * 3;

		#region star count offset
		var countOffset = Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(0f, 1f, offsetTime));

		//reset to 0. then move backwards half the width
		float lOffset = Mathf.Lerp(0f, -0.5f * 130 * (stars.Count-1), countOffset);
		#endregion

		for (int i = 0; i < stars.Count; i++) {
			// Each star uses StarStates.Length-1 steps of the doubled count; with three states
			// star 1 gets starCount-2, and values below 0 or above the last state are clamped to
			// empty or full.
			int starId = starCount - i * (StarStates.Length-1);

			var star = stars[i];
			var easingOffset = Easing.PowerInOut(0f, 1f, 1f, (float)i / stars.Count);
			var timeOffset = ((offsetTime - easingOffset) * stars.Count) * 0.4f;
			var rt = star.rectTransform;

			//when star reveal
			if (offsetTime >= easingOffset && prevOffsetTime < easingOffset) {
				Sound_StarShow.PlayOrNull();
			}

			float scale = 1f;

			if (timeOffset < 1) {
				scale *= Easing.BubbleEase2(0f, 1f, 1f, 3f, Mathf.InverseLerp(0f, 1f, timeOffset));
			}

			//star count changed recently
			if (starId == 1 && TimeSinceStarCount < 1f) {
				scale *= 1f + 0.2f * Mathf.Sin(TimeSinceStarCount * 25f) * Mathf.Pow(Mathf.InverseLerp(1f, 0f, TimeSinceStarCount), 2f);
			}

			// The star the new-star overlay is showing fades out here, so it looks like it has
			// moved into the overlay.
			bool notify = overlay.IsActive && overlay.StarId == i;
			if (!notify) {
				star.gameObject.SetActive(timeOffset > 0); //fucks with the graphics rebuilt thing, so we need to do it afterwards

				//set graphic state
				star.sprite = StarStates[Mathf.Clamp(starId, 0, StarStates.Length-1)];
				star.color = star.color.SetA(1f);
			}
			else {
				//animate to invisible
				var activation = overlay.GetActivation(0.3f, 1f, 0f, 0f);
				scale *= Easing.PowerIn(1f, 0.8f, 2f, activation);
				star.color = star.color.SetA(1f - activation);


				star.gameObject.SetActive(activation < 1f); //fucks with the graphics rebuilt thing, so we need to do it afterwards
			}

			//set scale
			rt.localScale = Vector3.one * scale;

			//offset
			rt.offsetMin = rt.offsetMin.OX(lOffset - 60 + i * 0.5f * 260);
			// Each star is 120 wide, placed 130 apart (i*0.5*260) from the shifted left edge.
			rt.offsetMax = rt.offsetMax.OX(lOffset + 60 + i * 0.5f * 260);
		}

		//social bar slide-up
		if (SocialBar != null) {
			var rt = (RectTransform)SocialBar.transform;
			var piv = rt.pivot;
			// The social bar slides up between 5 and 5.5 seconds after showing, matching the 5
			// second gate in Update.
			var offsetT = Mathf.InverseLerp(5, 5.5f, sinceShow);
			piv.y = offsetT < 1 ? Easing.PowerOut(1f, 0f, 2f, offsetT) : 0;
			rt.pivot = piv;
		}
	}
	#endregion

}
