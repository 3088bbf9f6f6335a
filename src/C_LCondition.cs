using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   Conditions required to talk to a character.
/// </summary>
public class C_LCondition : MonoBehaviour
{
	/// <summary>
	///   Only fire the conversation when the associated page has focus.
	/// </summary>
	public PageIds PageId;
	/// <summary>
	///   Resources necessary to start the conversation.
	/// </summary>
	public ResourceSet[] ReqResources;
	/// <summary>
	///   General states required to start the conversation.
	///   Search the source for details.
	/// </summary>
	public string[] ReqStates;
	/// <summary>
	///   Height of tower necessary.
	///   1 for stage 1, 11 for stage 2.
	/// </summary>
	public int ReqTowerHeight;
	/// <summary>
	///   Larvae level necessary.
	///   Negative values check for equivalence.
	/// </summary>
	public int ReqFrogLevel;
	/// <summary>
	///   If true, we do not necessarily have to hit a page to fire.
	///   The page visit will be considered played upon the talk open being completed.
	/// </summary>
	public bool FireOnVisit;
	/// <summary>
	///   The conversation we play.
	/// </summary>
	public Conversation Conversation;

	private static Dictionary<string, int> gk;

	public enum PageIds
	{
		Any = 0,
		None = 1,
		Tower = 2,
		Hatch = 3,
		Missions = 4,
		Energy = 5,
		Prestige = 6
	}

	/// <summary>
	///   Validates that the conditions for playing this condition have been met.
	/// </summary>
	/// <param name="game"></param>
	/// <returns></returns>
	public bool ConditionsMet(Game game)
	{
		// Check the current page
		UIGame gameUI = game.GameUI;
		switch (PageId)
		{
			// Any and None add no page requirement.
			case PageIds.Tower:
				if (!gameUI.TowerUI.IsActive) return false;
				break;
			case PageIds.Hatch:
				if (!gameUI.HatcheryUI.IsActive) return false;
				break;
			case PageIds.Missions:
				if (!gameUI.FoodUI.IsActive) return false;
				break;
			case PageIds.Energy:
				if (!gameUI.EnergyUI.IsActive) return false;
				break;
			case PageIds.Prestige:
				if (!gameUI.PrestigeUI.IsActive) return false;
				break;
		}
		
		// Validation states
		if (ReqFrogLevel != 0 && !Compare(game.Larvae.Level, ReqFrogLevel)) return false;
		if (ReqTowerHeight != 0 && !Compare(game.Slime.GetFloorCount(), ReqTowerHeight)) return false;

		// Validate resources
		for (int i = 0; i < ReqResources.Length; i++)
			if (!game.CanAfford(ReqResources[i])) return false;

		// Validate all reqstates
		for (int i = 0; i < ReqStates.Length; i++)
			switch (ReqStates[i])
			{
				case "DrillReady":
					if (!game.Energy.IsDrillReady) return false;
					break;
				case "DrillInvoke":
					if (!game.Energy.IsDrilling) return false;
					break;
				case "EnergyUnlock":
					if (!game.Energy.IsDrillDone) return false;
					break;
				case "HatcheryUnlock":
					if (!game.GameUI.HatcheryUI.Button.gameObject.activeSelf) return false;
					break;
				case "MissionsUnlock":
					if (!game.Insight.IsUnlocked) return false;
					break;
				case "PrestigeUnlock":
					if (!game.Prestige.IsUnlocked) return false;
					break;
				case "PrestigeAfford":
					if (!game.CanAfford(game.Prestige.Cost_Prestige())) return false;
					break;
				// Unknown state names are logged but do not block the conversation.
				default:
					Debug.LogError("Unknown state " + ReqStates[i]);
					break;
			}

		// All conditions met!
		return true;
	}

	private bool Compare(int level, int req)
	{
		// Negative req means an exact match with its absolute value; otherwise a minimum.
		return req < 0 ? level == -req : level >= req;
	}
}
