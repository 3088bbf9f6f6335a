using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Achievements (progress, the pop-up bar, the page and its rent bonus), the Play screens and the stats dialog.</summary>
public class AchievementTests : GameTest
{
	/// <summary>A tier crossed shows the bar, progress is reported in 5% steps, the bar opens the page.</summary>
	[Fact]
	public void AchievementTierShowsBarAndReportsProgress()
	{
		var rooms = Game.Slime.GetSlimeMeta(1).SlimeCount;
		rooms.Amount = (Number)10;
		Runner.Wait(1);
		Assert.Contains("Achievement: Slimey rooms - Have 10 rooms on floor 1", Runner.Print("AchievementBar"));
		Assert.Contains("PlayGames: achievement progress: ACH_SLIMEY_ROOMS 25%", Logs);

		// Part of the next tier: reported in 5% steps.
		rooms.Amount = (Number)30;
		Runner.Wait(1);
		Assert.Contains("PlayGames: achievement progress: ACH_SLIMEY_ROOMS 37%", Logs);

		Runner.Press("AchievementBar", "ClickOpen");
		Assert.True(UI.AchievementsUI.IsActive);
		Assert.Contains("Slimey rooms\nHave 50 rooms on floor 1\n1 points", Runner.Print("AchievementsUI"));
		Assert.Empty(Errors);
	}

	/// <summary>The rent bonus costs 1000 x 2^level energy and adds 1% rent a point a level; unaffordable is refused; the cap is 4 + prestiges, 10 at most.</summary>
	[Fact]
	public void AchievementRentBonusLevelsUpUntilCapped()
	{
		var man = Game.Achievements;
		var energy = Game.Energy.Energy;
		Game.Slime.GetSlimeMeta(1).SlimeCount.Amount = (Number)10;
		Runner.Press("UIGame", "NavigateAchievements");
		Assert.True(UI.AchievementsUI.IsActive);
		int points = man.GetPoints();
		Assert.True(points > 0);
		Assert.Contains("Achievements " + points + " / 52,", Runner.Print("AchievementsUI"));

		Runner.Press("AchievementsUI", "LevelUp");
		Assert.Equal(0, man.Level);

		var factor = Game.Technology.State.Income_CoinFactor.ValueD;
		energy.Amount = (Number)3000;
		Runner.Press("AchievementsUI", "LevelUp");
		Runner.Press("AchievementsUI", "LevelUp");
		Assert.Equal(2, man.Level);
		Assert.Equal(0, energy.Amount.ValueD, 3);
		Assert.Equal(factor * (1 + 0.02 * points), Game.Technology.State.Income_CoinFactor.ValueD, 3);

		// Capped: no cost, the upgrade panel hides and a level-up does nothing.
		var upgrade = UI.AchievementsUI.RT_Upgrade.gameObject;
		man.Level = 4;
		Runner.Press("AchievementsUI", "LevelUp");
		Assert.Equal(4, man.Level);
		Assert.False(upgrade.activeSelf);
		Game.Stats.PrestigeCount = 1;
		Runner.Frame();
		Assert.True(upgrade.activeSelf);
		man.Level = 10;
		Game.Stats.PrestigeCount = 10;
		Runner.Frame();
		Assert.False(upgrade.activeSelf);
		Assert.Empty(Errors);
	}

	/// <summary>The Play achievements and leaderboards screens open when signed in, and not when signed out.</summary>
	[Fact]
	public void PlayScreensOpenOnlyWhenSignedIn()
	{
		Runner.Back();
		Runner.Press("Menu", "OpenAchievements");
		Runner.Press("Menu", "OpenLeaderboard");
		Assert.Contains(Logs, l => l.StartsWith("PlayGames: achievements: "));
		Assert.Contains(Logs, l => l.StartsWith("PlayGames: leaderboard "));

		GPGames.Instance.Logout();
		Logs.Clear();
		Runner.Press("Menu", "OpenAchievements");
		Runner.Press("Menu", "OpenLeaderboard");
		Assert.DoesNotContain(Logs, l => l.StartsWith("PlayGames: achievements") || l.StartsWith("PlayGames: leaderboard"));
		Assert.Empty(Errors);
	}

	/// <summary>The stats dialog shows the run, the tower, the taps and the play time.</summary>
	[Fact]
	public void StatsDialogShowsRunTapsAndPlayTime()
	{
		for (int i = 0; i < 3; i++)
			Runner.Press("Floor0", "TapMoney");
		Runner.Wait(2);
		Runner.Back();
		Runner.Press("DLG_Stats", "Show");
		string text = Runner.Print("DLG_Stats");
		Assert.Contains("Run 1st", text);
		Assert.Contains("taps 3 for coins, 0 for rooms", text);
		Assert.Contains("play time 2s", text);
		Assert.DoesNotContain("Best insight", text);
		Assert.Empty(Errors);
	}
}
