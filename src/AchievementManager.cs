/*
 * Tracks progress on each achievement and turns earned points into a rent bonus. Each frame,
 * Update reads a live value for every achievement and maps it onto that achievement's thresholds.
 * Any achievement that crosses a whole tier goes into a queue. LateUpdate then shows queued
 * entries one at a time in the achievement bar. Levelling up costs energy and scales the rent
 * bonus by total points. Serialize saves and loads the level and per-achievement progress through
 * the same code path.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
	public Achievement[] Achievements;
	public int Level;

	private Scene.Busy beginBusy;
	/// <summary>
	/// Starts at -1 so that TimeSinceLevel before any level-up counts from before the game began.
	/// </summary>
	private float levelTime = -1f;
	/// <summary>
	/// Achievements waiting to be shown in the bar, in the order their tier was crossed; an entry
	/// is never queued twice.
	/// </summary>
	private List<Achievement> newAchievements = new List<Achievement>();

	public float TimeSinceLevel => Time.time - levelTime;

	public void Awake()
	{
		GPGames.Instance.WhenLogIn(result => { if (result) PushAchievements(); });
	}

	/// <summary>
	/// Total points earned from achievements.
	/// </summary>
	public int GetPoints()
	{
		int result = 0;
		for (int i = 0; i < Achievements.Length; i++)
			result += Achievements[i].GetPoints();
		return result;
	}

	/// <summary>
	/// Total points of all achievements, complete or not.
	/// </summary>
	public int GetPointsAll()
	{
		int result = 0;
		for (int i = 0; i < Achievements.Length; i++)
			result += Achievements[i].Values.Length * Achievements[i].Points;
		return result;
	}

	public void Update()
	{
		UpdateAchievements();
	}

	public void LateUpdate()
	{
		// Opening the achievements page discards all pending notifications rather than showing
		// them later.
		if (Game.Instance.GameUI.AchievementsUI.IsActive)
			newAchievements.Clear();
		while (newAchievements.Count > 0 && newAchievements[0].Hidden)
			newAchievements.RemoveAt(0);
		if (newAchievements.Count > 0 && !Game.Instance.GameUI.AchievementBarUI.Activated)
		{
			// Creates one busy handle when there is something to show and waits until it reports
			// active before showing the head of the queue; the handle is disposed once the queue
			// empties or the bar is showing.
			if (!beginBusy.IsValid)
				beginBusy = new Scene.Busy(20);
			if (beginBusy.IsActive)
			{
				Game.Instance.GameUI.AchievementBarUI.Show(newAchievements[0]);
				newAchievements.RemoveAt(0);
			}
		}
		else
			beginBusy.Dispose();
	}

	/// <summary>
	///   Process achievements.
	/// </summary>
	private void UpdateAchievements()
	{
		// Check all achievements
		for (int i = 0; i < Achievements.Length; i++)
		{
			Achievement ach = Achievements[i];
			// -1 marks "no value available", so achievements with unrecognised names are skipped
			// below.
			Number value = Number.NegativeOne;

			// Fetch the value
			if (ach.ValueResource == null)
			{
				Game game = Game.Instance;
				if (ach.ValueName.StartsWith("Slice"))
				{
					// Strips the "Slice[" prefix and the closing bracket, e.g. "Slice[12]" has
					// length 9, so Substring(6, 2) gives "12". Once found, the resource is cached,
					// so later frames skip this parsing.
					int v = int.Parse(ach.ValueName.Substring(6, ach.ValueName.Length - 1 - 6));
					SlimeMeta meta = game.Slime.GetSlimeMeta(v);
					ach.ValueResource = meta != null ? meta.SlimeCount : null;
				}
				else if (ach.ValueName == "Rent")
					value = game.Slime.GetIncomePerSecond() * 60;
				else if (ach.ValueName == "THeight")
					value = (Number) game.Slime.GetFloorCount();
				else if (ach.ValueName == "PrestigeC")
					value = (Number) (int) game.Stats.PrestigeCount;
				else if (ach.ValueName == "Stars")
					value = (Number) game.Slime.GetStarCount();
				else if (ach.ValueName == "HydraLvl")
					value = (Number) game.Energy.NexusLevel;
			}
			if (ach.ValueResource != null)
				value = ach.ValueResource.Amount;
			
			// Validate
			if (value != -1)
			{
				// Calculate completion since last value
				float parts = ach.Values.Length;
				for (int j = 0; j < ach.Values.Length; j++)
				{
					Number prev = j > 0 ? ach.Values[j - 1] : Number.Zero;
					Number next = ach.Values[j];
					// Progress is tiers completed plus the fraction toward the next one. With
					// Values {100, 1000, 10000} and a value of 550, the loop stops at j = 1,
					// giving 1 + 450/900 = 1.5. Reaching the last threshold leaves parts at
					// Values.Length.
					if (value < next)
					{
						parts = j + Number.Clamp01F((value - prev) / (next - prev));
						break;
					}
				}

				// Progress only ever rises; a lower live value never reduces stored progress.
				if (parts > ach.Progress)
				{
					// Notifies only when a whole tier is newly crossed, e.g. going from 0.9 to
					// 1.2, not from 1.2 to 1.8.
					bool notify = Mathf.FloorToInt(parts) > Mathf.FloorToInt(ach.Progress);
					ach.SetProgress(Mathf.Max(ach.Progress, parts));

					if (notify && !newAchievements.Contains(ach))
						newAchievements.Add(ach);
				}
			}
		}
	}

	/// <summary>
	///   Push all achievements to the platform.
	///   Does not contain checks to ensure they're completed.
	/// </summary>
	private void PushAchievements()
	{
		for (int i = 0; i < Achievements.Length; i++)
		{
			Achievement ach = Achievements[i];
			ach.PushToPlatform();
		}
	}

	/// <summary>
	///   Notify when the game is updated or loaded.
	/// </summary>
	public void NotifyLoad()
	{
		UpdateAchievements();
	}
	
	public Number GetRentBonusPerAchievement()
	{
		return 0.01f * Level;
	}

	public Number GetRentBonusFactor()
	{
		return GetRentBonusFactor(Level);
	}

	public Number GetRentBonusFactor(int level)
	{
		// With level 2 and 30 points the factor is 1 + 0.01 * 2 * 30 = 1.6.
		return 1 + 0.01f * level * GetPoints();
	}

	public ResourceSet Cost_LevelUp()
	{
		// The level cap is 4 plus the prestige count, and never above 10.
		if (Level >= 4 + Game.Instance.Stats.PrestigeCount)
			return ResourceSet.None;
		if (Level >= 10)
			return ResourceSet.None;
		// Cost doubles with each level, e.g. level 3 costs 1000 * 8 = 8000 energy.
		return new ResourceSet(Currency.Energy, 1000 * Number.Pow(2.0, Level));
	}

	public bool LevelUp()
	{
		if (Game.Instance.Consume(Cost_LevelUp(), 0.4f, 0f))
		{
			Level++;
			// Resets TimeSinceLevel and marks upgrades dirty so that values depending on the bonus
			// are recomputed.
			levelTime = Time.time;
			Game.Instance.Technology.MarkUpgradesDirty();
			return true;
		}
		return false;
	}

	public static void Serialize(Serializer serializer, AchievementManager achievements)
	{
		// A null manager still walks the same read/write steps with default values, so the stream
		// stays aligned.
		byte level = (byte) (achievements != null ? achievements.Level : 0);
		if (serializer.Serialize(ref level) && achievements != null)
			achievements.Level = level;

		// Serialize achievement completion
		short count = 0;
		if (achievements != null)
			for (int i = 0; i < achievements.Achievements.Length; i++)
				if (achievements.Achievements[i].Progress >= 0.04f)
					count = (short) (i + 1);
		serializer.Serialize(ref count);
		for (int i = 0; i < count; i++)
		{
			byte prog = 0;
			if (achievements != null && serializer.IsWriting)
				prog = (byte) Mathf.Clamp(achievements.Achievements[i].Progress * 25, 0, 255);
			prog = serializer.SerializeInline(prog);
			if (achievements != null && serializer.IsReading)
				achievements.Achievements[i].Progress = prog / 25f;
		}
	}
	
	[ContextMenu("Generate slime achieves")]
	public void GenerateSlimeAchievements()
	{
		WSlimeTower self = FindObjectOfType<WSlimeTower>();
		// Starts at index 1, so the first slime meta gets no achievement. Children whose names
		// already exist are kept as they are.
		for (int i = 1; i < self.SlimeMetas.Length; i++)
		{
			SlimeMeta meta = self.SlimeMetas[i];
			Transform trans = transform.Find(meta.Name);
			if (trans == null)
			{
				GameObject content = new GameObject(meta.Name);
				content.transform.SetParent(transform, false);
				Achievement ach = content.AddComponent<Achievement>();
				ach.Title = meta.Name;
				ach.Description = "Get {{Value}} " + meta.name;
				ach.Icon = meta.Sprite;
				ach.Points = 1;
				ach.ValueName = "Slice[" + i + "]";
				ach.Values = new Number[] {100, 1000, 10000};
			}
		}
	}
}
