using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>An IU displaying an in game Achievement</summary>
public class UIAchievementItem : MonoBehaviour, IUIItem<UIAchievementItem, Achievement>
{	
	//--Properties (Set In Inspector)
	/// <summary>The dynamic texts</summary>
	public DynamicTextSet DynamicText;
	/// <summary>The icon image (Optional)</summary>
	public Image Icon;
	/// <summary>The achievement progress slider (Optional)</summary>
	public Slider SLD_Progress;
	/// <summary>The background image (Optional)</summary>
	public Image Background;

	//--Fields (Set Internally)
	/// <summary>The UI holding this item</summary>
	[System.NonSerialized] public UIAchievements AchievementsUI;

	public Image StarPrefab;

	//--Fields
	private bool isDiscovered;
	private List<Image> stars = new List<Image>();

	//--Properties
	/// <summary>Gets the achievement represented</summary>
	public Achievement Item { get; private set; }

	//--Methods (Unity Messages)
	/// <summary>Initialises this UI item</summary>
	public void Awake()
	{
		// Ensure star prefab is deactivated
		StarPrefab.gameObject.SetActive(false);
	}
	/// <summary>Updates this item</summary>
	public void Update()
	{
		// Gradient odd rows
		if (Background != null)
			Background.gameObject.SetActive(transform.GetSiblingIndex() % 2 == 0);

		// Check discovery
		bool disc = Item.Progress > 0f; 
		// Rebuilds title, icon and stars only when discovery changes, not every frame.
		if (disc != isDiscovered)
			SetDiscovered(disc);

		var DTTitle = DynamicText.GetDynamic("Title");
		var DTDesc = DynamicText.GetDynamic("Description");
		// Full colour only once at least one level is complete; partial progress stays greyed.
		DTTitle.SetColor(Item.Progress >= 1f ? Color.white : Color.black * 0.3f);
		DTDesc.SetColor(Item.Progress >= 1f ? Color.white : Color.black * 0.3f);

		// Update dynamic text values
		if (disc)
		{
			// Get achievement details
			int level = Mathf.FloorToInt(Item.Progress);
			// Clamps the level so a fully complete achievement shows its last description instead
			// of reading past the array.
			int maxLevel = Mathf.Clamp(level, 0, Item.Values.Length - 1);
			DTDesc.SetValue(Item.GetDescription(maxLevel));

			// Get points info
			DynamicText DTPoints = DynamicText.GetDynamic("Points");
			int points = Item.GetPoints();
			DTPoints.SetEnabledGO(points > 0);
			DTPoints.SetValue(points.ToString());

			// Progress slider
			if (SLD_Progress != null)
				SLD_Progress.value = Mathf.Clamp01(Item.Progress / Item.Values.Length);

			// Icon animation
			if (Icon != null)
			{
				// Active animation
				Icon.transform.localScale = Vector3.one;

			}

			// Update stars
			for (int i = 0; i < stars.Count; i++)
				stars[i].color = (i < level) ? AchievementsUI.Star_FilledC : AchievementsUI.Star_EmtpyC;

			// Push dirty
			DynamicText.Push();
		}
		else if (Icon != null)
		{
			// Incomplete animation
			float iconCurrent = Mathf.Repeat(Time.time - (transform.GetSiblingIndex() * 0.1f), 5f);
			// Scale sits at 0.8 plus a fast sine wiggle that fades out by 0.8 s into each 5 s
			// cycle.
			Icon.transform.localScale = Vector3.one * (0.8f + 0.2f * Mathf.Sin(iconCurrent * (iconCurrent + 0.3f) * 40f) * Mathf.Pow(Mathf.InverseLerp(0.8f, 0f, iconCurrent), 2f));
		}
	}

	//--Methods (Private)
	private void SetDiscovered(bool discovered)
	{
		DynamicText DT_Title = DynamicText.GetDynamic("Title");
		if (!discovered)
		{
			// Undiscovered
			DT_Title.SetValue("Undiscovered");
			DT_Title.SetColor(Color.black * 0.3f);
			DynamicText.SetDynamic("Description", string.Empty);
			DynamicText.GetDynamic("Points").SetEnabledGO(false);

			// Progress slider
			if (SLD_Progress != null)
				SLD_Progress.value = 0f;

			// Icon rotation
			if (Icon != null)
			{
				// Gives each undiscovered icon a fixed tilt from its row: (index*53)%14 - 7 times
				// 3, from -21 to 18 degrees.
				Icon.transform.localRotation = Quaternion.AngleAxis(3f * ((transform.GetSiblingIndex() * 53) % 14 - 7), Vector3.forward);
				Icon.color = Icon.color.SetA(0.3f);
			}

			// Push dirty
			DynamicText.Push();
		}
		else
		{
			// Discovered
			DT_Title.SetValue(Item.Title);

			// Set icon
			if(Icon != null)
			{
				Icon.sprite = Item.Icon;
				Icon.color = Icon.color.SetA(1f);
			}
			
			// Create star list
			while (stars.Count < Item.Values.Length)
			{
				Image starImg = UnityExt.Instantiate(StarPrefab, StarPrefab.transform.parent, true, true);
				stars.Add(starImg);
			}

			// Push dirty
			DynamicText.Push();
		}
		// Recorded last so Update compares against the state actually applied.
		isDiscovered = discovered;
	}

	//--Methods
	/// <summary>Creates a sibling of this item</summary>
	public UIAchievementItem Create()
	{
		return UnityExt.Instantiate(this, transform.parent, true, true);
	}
	/// <summary>Initialises this UI item</summary>
	public void Initialise(Achievement item)
	{
		Item = item;
		DynamicText.Require();
		// Applies the correct state right away, as Update only acts on a change.
		SetDiscovered(Item.Progress > 0f);
	}
}
