using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAchieveBar : MonoBehaviour
{
	public const float Duration = 5.0f;

	//--Properties (Set in Inspector)
	/// <summary>A set of dynamic texts, using dynamic tags</summary>
	public DynamicTextSet DynamicText;
	/// <summary>The icon image</summary>
	public Image Icon;
	/// <summary>A star prefab to show individual levels</summary>
	public Image StarPrefab;
	/// <summary>The star glow effect image</summary>
	private Image starGlow;

	public Gradient Star_Filling;
	public Color Star_FilledC = Color.yellow, Star_EmtpyC = Color.grey;

	//--Fields (Set Internally)
	/// <summary>The achievement to display</summary>
	[System.NonSerialized] public Achievement Achievement;
	/// <summary>The level of achievement to display</summary>
	[System.NonSerialized] public int Level;
	/// <summary>Is this object busy</summary>
	private Scene.Busy busy;
	/// <summary>The stars UI</summary>
	private List<Image> stars = new List<Image>();
	/// <summary>The activation time</summary>
	private float activationTime = -100;

	//--Properties
	public float TimeSinceActivation { get { return Time.time - activationTime; } }
	public bool Activated { get { return activationTime >= 0f; } }

	//--Methods (Unity Messages)
	/// <summary>Initialises this component</summary>
	public void Awake()
	{
		// Ensure star prefab is deactivated
		StarPrefab.gameObject.SetActive(false);
		// The glow is a separate copy of the star prefab placed under the parent, so it can move
		// over any star without being laid out with the star row.
		starGlow = UnityExt.Instantiate(StarPrefab, this.transform.parent, false, true);
	}

	//-Methods (Public)
	/// <summary>Shows an achievement UI</summary>
	public void Show(Achievement achievement)
	{
		Achievement = achievement;
		// Level is the whole part of progress, e.g. 2.7 gives 2; the description and star use
		// Level - 1, so Show expects progress of at least 1.
		Level = Mathf.FloorToInt(Achievement.Progress);
		// Activate time
		activationTime = Time.time;
		if (Icon != null)
			Icon.sprite = Achievement.Icon;

		// Create dynamic values
		DynamicText.Require();
		DynamicText.SetDynamic("Title", achievement.Title);
		DynamicText.SetDynamic("Description", achievement.GetDescription(Level - 1));
		DynamicText.Push();
		
		// Open 
		gameObject.SetActive(true);
		Scene.Instance.TimeQuality.RequireFrame();
		var trans = (RectTransform)transform;
		// Starts hidden below the pivot; LateUpdate eases the pivot back in.
		trans.pivot = trans.pivot.OY(0f);

		// Play sound
		Scene.Instance.AudioManager.Achievement.PlayOrNull();

		// Silence music
		Scene.Instance.AudioManager.BeginSilence(2f);
	}

	public void OnEnable()
	{
		// Ensure busy
		busy = new Scene.Busy(5);
	}
	public void OnDisable()
	{
		// Ensure not busy
		busy.Dispose();
	}
	public void Update()
	{
		// Update
		if (TimeSinceActivation >= Duration) {
			// Any negative time marks it inactive, since Activated only checks for a time of zero
			// or more.
			activationTime = -100f;
			gameObject.SetActive(false);
		} else
			Scene.Instance.TimeQuality.RequireFrame();
	}
	public void LateUpdate()
	{
		float time = TimeSinceActivation;
		var trans = (RectTransform)transform;
		var pvt = trans.pivot;
		// Slides in with an overshoot over the first 0.3 s, then slides out during the last 0.5 s
		// before the 5 s duration.
		pvt.y = Easing.PowerIn(Easing.BackOut(0f, 1f, 0.2f, Mathf.InverseLerp(0, 0.3f, time)), 0f, 4f, Mathf.InverseLerp(-0.5f, 0f, time - Duration));
		trans.pivot = pvt;

		// Create star list
		while (stars.Count < Achievement.Values.Length) {
			Image starImg = UnityExt.Instantiate(StarPrefab, StarPrefab.transform.parent, true, true);
			stars.Add(starImg);
		}
		int curLevel = Level - 1;

		// Star clow update
		starGlow.transform.position = stars[curLevel].transform.position;
		// The glow shows only while time is strictly between 1.5 s and 2 s.
		float lerp = Mathf.InverseLerp(1.5f, 2.0f, time);
		starGlow.gameObject.SetActive(lerp > 0f && lerp < 1f);
		starGlow.transform.localScale = Vector3.one * Easing.PowerOut(1f, 2f, 2f, lerp);
		starGlow.transform.localRotation = Quaternion.AngleAxis(Easing.PowerOut(-60f, 0f, 4f, lerp), Vector3.forward);
		starGlow.color = starGlow.color.SetA(1f - lerp);

		for (int i = 0; i < stars.Count; i++)
		{
			Image img = stars[i];
			img.gameObject.SetActive(i < Achievement.Values.Length);
			img.color = (i > curLevel) ? Star_EmtpyC : Star_FilledC;
			if (i == curLevel)
			{
				// Colour and wiggle
				float current = Mathf.InverseLerp(1.0f, 2.0f, time);
				img.color = Star_Filling.Evaluate(current);
				img.transform.localRotation = Quaternion.AngleAxis(Easing.PowerInOut(0, 360, 3, current), Vector3.forward);
			}
		}

		// Play bling midway
		if (time - Time.deltaTime < 1.3f && time >= 1.3f)
			Scene.Instance.AudioManager.AchievementBling.PlayOrNull();
	}
	public void ClickOpen()
	{
		// Jumps to 4.7 s elapsed so the exit animation plays at once, never moving the time
		// backwards.
		activationTime = Mathf.Min(activationTime, Time.time - 4.7f);
		Game.Instance.GameUI.AchievementsUI.NavigateToSelf();
	}
}
