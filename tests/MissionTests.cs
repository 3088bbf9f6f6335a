/*
 * Drives the missions page through the test runner. OpenMissions puts the game past the tutorial
 * with three hires and opens the food tab, and the other helpers read the offered missions and
 * press the second tab's buttons. The tests follow a mission from paying eggs, through earning
 * food over its duration, to closing and keeping its food rate across a restart. They also cover
 * back navigation, restoring a running mission from a save, and the drill's coin payment, nexus
 * level and energy.
 */
using System.Linq;
using Xunit;

/// <summary>Missions: gatherers sent on a mission for food, its end and its save; the drill started from the missions page.</summary>
public class MissionTests : GameTest
{
	WInsightPen Insight { get { return Game.Insight; } }

	/// <summary>The missions page, opened as its tab button does, past the tutorial and the three hires.</summary>
	void OpenMissions(int evolution, double coins, double eggs)
	{
		SetTutorialStep(200);
		Game.Larvae.Level = 3;
		Game.Larvae.Evolution = evolution;
		Game.Slime.Slime.Amount = (Number)coins;
		Game.Larvae.Larvae.Amount = (Number)eggs;
		Scene.AdvertManager.MaxAdItemCount = 0; // no timed offer on the page
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToFood");
		Runner.Wait(0.5f);
	}

	/// <summary>
	/// Tabs whose mission has not begun, in the strip's tab order, give the offered mission ids.
	/// </summary>
	int[] OfferedMissions()
	{
		return UI.FoodUI.TabManager.Tabs.Where(t => !t.HasBegun).Select(t => t.Mission.MissionId).ToArray();
	}

	/// <summary>The scene name of the strip's n-th tab (the strip reorders its children as tabs are picked).</summary>
	string Tab(int slot)
	{
		var tabs = UI.FoodUI.TabManager.Tabs;
		// Tab names count from 1 in sibling order: if tabs[1] now sits third among its siblings,
		// this returns "MissionTab#3".
		return "MissionTab#" + (1 + tabs.OrderBy(t => t.transform.GetSiblingIndex()).ToList().IndexOf(tabs[slot]));
	}

	/// <summary>Picks the second mission tab and sends its gatherers.</summary>
	WInsightPen.MissionData BeginSecondMission()
	{
		// Selecting comes first, because an unselected tab has no deploy button to press (see the
		// ArgumentException checks in the first test).
		Runner.Press(Tab(1), "NavigateToSelf");
		// The mission is read while its tab is active, before Invoke begins it.
		var mission = UI.FoodUI.GetActiveTab().Mission;
		Runner.Press(Tab(1), "Invoke");
		return mission;
	}

	[Fact]
	public void MissionPaysEggsEarnsFoodOverItsDurationAndCloses()
	{
		OpenMissions(0, 0, 0);
		Assert.Equal(new[] { 0, 1, 2 }, OfferedMissions());
		var cost = Insight.GetMission(1).Cost.Amount.ValueD;

		// Only the selected tab shows its deploy button, and the button starts the mission at its cost.
		Game.Larvae.Larvae.Amount = (Number)cost;
		// Tab 1 is not selected yet, so its deploy button can't be pressed even though the eggs
		// cover the cost.
		Assert.Throws<System.ArgumentException>(() => Runner.Press(Tab(1), "Invoke"));
		Assert.Throws<System.ArgumentException>(() => Runner.Press(Tab(0), "Invoke", "true"));
		Assert.Empty(Insight.Stages);
		Game.Larvae.Larvae.Amount = Number.Zero;

		// With no eggs the press does nothing: no stage starts and the offers stay the same.
		BeginSecondMission();
		Assert.Empty(Insight.Stages);
		Assert.Equal(new[] { 0, 1, 2 }, OfferedMissions());

		Game.Larvae.Larvae.Amount = (Number)cost;
		var mission = BeginSecondMission();
		Assert.Equal(1, mission.MissionId);
		Assert.Equal(0, Game.Larvae.Larvae.Amount.ValueD, 0);
		Assert.Single(Insight.Stages);
		Runner.Wait(1);
		// Once mission 1 has begun it leaves the offers and mission 3 takes its place.
		Assert.Equal(new[] { 0, 2, 3 }, OfferedMissions());
		Assert.Contains(mission.ComputeName() + ": Gatherer", Runner.Print("FoodUI"));

		var reward = mission.Reward.Amount.ValueD;
		// Waiting half the duration less a second should leave about half the reward, so the check
		// allows 45% to 55%.
		Runner.Wait((float)mission.Duration.TotalSeconds / 2 - 1);
		Assert.InRange(Insight.Food.Amount.ValueD, reward * 0.45, reward * 0.55);
		Assert.False(Insight.HasCompletedMission);
		Runner.Wait((float)mission.Duration.TotalSeconds / 2);
		Assert.Equal(reward, Insight.Food.Amount.ValueD, 0);
		Assert.True(Insight.HasCompletedMission);
		Assert.Single(Insight.Stages);

		// The finished mission stays listed for a while, and 61 more seconds removes it.
		Runner.Wait(61);
		Assert.Empty(Insight.Stages);
		Assert.DoesNotContain(mission.ComputeName() + ": Gatherer", Runner.Print("FoodUI"));

		// The missions' food rate is kept over a restart.
		var history = Runner.Print("FoodUI").Split('\n').Single(l => l.StartsWith("Missions bring"));
		// A non-zero rate keeps the restart check from passing on a default value.
		Assert.NotEqual("Missions bring 0 food/min", history);
		Runner.Quit();
		Restart();
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToFood");
		Assert.Contains(history, Runner.Print("FoodUI"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void BackLeavesTheMissionsPageAndKeepsTheSelectedMission()
	{
		OpenMissions(0, 0, 0);
		var selected = UI.FoodUI.GetActiveTab();
		Runner.Back();
		Runner.Wait(0.5f);
		Assert.Same(UI.TowerUI, UI.SubManager.Active);
		Assert.Same(selected, UI.FoodUI.GetActiveTab());
		Runner.Back();
		Assert.True(GameRunner.Find("Menu").activeSelf);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SaveRestoresRunningMissionWithItsTimeLeft()
	{
		OpenMissions(0, 0, 1000);
		var mission = BeginSecondMission();
		Runner.Wait(30);

		Runner.Quit();
		Restart();
		Assert.Single(Insight.Stages);
		Assert.Equal(mission.MissionId, Insight.Stages[0].Mission.MissionId);
		// After 30 seconds of waiting plus the restart, the time left is between Duration-40 and
		// Duration-29; for a 600 s mission that is 560 to 571.
		Assert.InRange(Insight.Stages[0].Timer.TotalSeconds, mission.Duration.TotalSeconds - 40, mission.Duration.TotalSeconds - 29);
		Assert.Equal(new[] { 0, 2, 3 }, Enumerable.Range(0, 3).Select(Insight.GetMissionId).ToArray());
		Assert.Empty(Errors);
	}

	[Fact]
	public void DrillOpensNoticeThenPaysCoinsAndFinishesWithNexusAndEnergy()
	{
		// With coins one short of the drill's price, the notice opens but drilling doesn't start,
		// and the hand points at the tower button.
		OpenMissions(1, 1e7 - 1, 0);
		Assert.Contains("Inspect the drill: 10", Runner.Print("FoodUI"));

		Runner.Press("FoodUI", "BeginDrilling");
		Assert.True(Game.DialogBoxes.DLG_Drill.IsActive);
		Runner.Press("DLG_Drill", "Hide");
		Assert.False(Game.Energy.IsDrilling);
		Assert.Contains(UI.TowerUI.Button, Game.Coordinator.Context.Hand.Targets);

		Game.Slime.Slime.Amount = (Number)1e7;
		Runner.Press("FoodUI", "BeginDrilling");
		Runner.Press("DLG_Drill", "Hide");
		Assert.True(Game.Energy.IsDrilling);
		Assert.Equal(0, Game.Slime.Slime.Amount.ValueD, 0);

		// The timer is set one second before the end, so a 1.5 s wait finishes the drill.
		Game.Energy.DrillTimer = Game.Energy.DrillDuration - 1;
		Runner.Wait(1.5f);
		Assert.False(Game.Energy.IsDrilling);
		Assert.Equal(1, Game.Energy.NexusLevel);
		Assert.Equal(1000, Game.Energy.Energy.Amount.ValueD, 0);
		Assert.Empty(Errors);
	}
}
