using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The UI overview for your achievements</summary>
public class UIAchievements : UIWorld
{
	//--Properties (Set In Inspector)
	/// <summary>The achievement prefab</summary>
	public UIAchievementItem AchievementPrefab;
	/// <summary>The UI text</summary>
	public DynamicTextSet DynamicText;
	/// <summary>The upgrade dropdown</summary>
	public RectTransform RT_Upgrade;
	/// <summary>The level up button</summary>
	public UIActionButton BTN_LevelUp;
	/// <summary>The achieved star slider (Optional)</summary>
	public Slider SLD_AchieveStars;
	/// <summary>The bonuses UI elements holder</summary>
	public RectTransform RT_Bonuses;

	public Color Star_FilledC = Color.yellow, Star_EmtpyC = Color.grey;

	//--Fields
	private List<UIAchievementItem> achievements = new List<UIAchievementItem>();

	//--Methods (Unity Messages)
	/// <summary>Initialises this menu</summary>
	public void Awake()
    {
		// Keeps the base menu setup that this Awake would otherwise hide.
		base.Awake();
		DynamicText.Initialise();
	}
	
	//--Methods (Public)
	/// <summary>Activates this UI element</summary>
	public override void Activate()
	{
		// Create achievements displays
		UIListItems.RefreshList(achievements, Game.Instance.Achievements.Achievements, AchievementPrefab);

		// Update achievements parents
		for (int i = 0; i < achievements.Count; i++)
			achievements[i].AchievementsUI = this;

		// Continue
		base.Activate();
	}
	/// <summary>Updates this UI with new data</summary>
    public void Update()
	{
		// Create local reference
		AchievementManager man = Game.Instance.Achievements;
		ResourceSet cost = man.Cost_LevelUp();
		
		base.Update();

		// Update star slider
		int pts = man.GetPoints(), ptsAll = man.GetPointsAll();
		if (SLD_AchieveStars != null)
			SLD_AchieveStars.value = (float)pts / ptsAll;
		
		// Update dynamic text
		DynamicText.SetDynamic("AchieveCount", pts);
		DynamicText.SetDynamic("AchieveTotal", ptsAll);
		DynamicText.SetDynamic("LevelCost", UIGame.StringifyValue(cost.Amount));
		DynamicText.SetDynamic("LevelCostCur", cost.ResourceName);

		// Update current bonus value
		Number curBonus = man.GetRentBonusFactor();
		// For one second after a level-up the shown bonus eases from the previous level's factor
		// to the current one, moving between 0.6 s and 1 s.
		if (man.Level > 0 && man.TimeSinceLevel < 1f)
		{
			// Outgoing
			float lerp = Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0.6f, 1f, man.TimeSinceLevel));
			curBonus = Number.Lerp(man.GetRentBonusFactor(man.Level - 1), curBonus, lerp);
		}
		// A factor of 1.25 is shown as 25 (percent).
		DynamicText.SetDynamic("AchieveBonus", UIGame.StringifyValue((curBonus - Number.One) * Number.OneHundred));
		DynamicText.SetDynamic("AchieveBonusBase", UIGame.StringifyValue(man.GetRentBonusPerAchievement() * Number.OneHundred));
		DynamicText.SetDynamic("LevelCue", (man.Level == 0) ? "Earn 1% bonus per point!" : "Increase rent bonus");

		// Push dirty
		DynamicText.Push();

		// Resource availability
		if (RT_Upgrade != null)
			RT_Upgrade.gameObject.SetActive(!cost.IsNone);

		// Button data
		if (BTN_LevelUp != null)
			BTN_LevelUp.SetData(Game.Instance.GetConsumeN(cost, true));

		// Bonuses active
		RT_Bonuses.gameObject.SetActive(man.Level > 0);
		// The bonus panel drops in only on the first level, when it first appears.
		RT_Bonuses.pivot = new Vector2(0.5f, (man.Level == 1) ? Easing.PowerOut(1f, 0.5f, 3f, Mathf.InverseLerp(0f, 0.2f, man.TimeSinceLevel)) : 0.5f);
	}
	/// <summary>Levels up the achievement bonus</summary>
	public void LevelUp()
	{
		bool success = Game.Instance.Achievements.LevelUp();
		if (BTN_LevelUp != null)
			BTN_LevelUp.NotifyUse(success);
	}

	/// <summary>Gets the desired resource</summary>
	public override Currency GetDesiredResource(int resourceId)
	{
		return Currency.None;
	}
	public override int GetNotificationCount()
	{
		int count = base.GetNotificationCount();
		Game game = Game.Instance;
		// Adds one notification when the level-up cost can be paid.
		if (game.CanAfford(game.Achievements.Cost_LevelUp()))
			count++;
		return count;
	}
}
