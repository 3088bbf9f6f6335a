using UnityEngine.EventSystems;
using Xunit;

/// <summary>Prestige: the flight to a new planet for insight, and the permanent upgrades insight buys.</summary>
public class PrestigeTests : GameTest
{
	WPrestige Prestige { get { return Game.Prestige; } }

	/// <summary>The prestige page, opened as its tab button does, with this much insight.</summary>
	void OpenPrestige(double insight)
	{
		Game.Energy.NexusLevel = 1;
		Prestige.Prestige.Amount = (Number)insight;
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToPrestige");
	}

	/// <summary>A tap on the speech bubble.</summary>
	void Tap()
	{
		Game.Coordinator.DialogManager.OnPointerDown(new PointerEventData(null));
		Runner.Frame();
	}

	[Fact]
	public void PrestigeIsRefusedBelowTheRequiredDigits()
	{
		OpenPrestige(0);
		Game.Slime.Slime.Amount = Number.Pow10(Prestige.GetRequiredDigits() - 2) * (Number)9.9;
		Runner.Press("PrestigeUI", "ClickPrestige");
		Assert.False(GameRunner.Find("DLG_Prestige").activeSelf);
		Runner.Press("PrestigeUI", "ForcePrestige");
		Assert.Equal(0, Game.Stats.PrestigeCount);
		Assert.Equal(0, Prestige.Prestige.Amount.ValueD);
		Assert.Empty(Errors);
	}

	[Fact]
	public void PrestigeResetsTheWorldsForInsightAndKeepsUpgrades()
	{
		// The tutorial is over, as in a save that has passed it (its conversations would hold the flight).
		SetTutorialStep(200);
		Game.Coordinator.StartTutorial();
		OpenPrestige(3);
		Prestige.Upgrades[0].Level = 2;
		Game.Larvae.Level = 3;
		Game.Energy.NexusLevel = 4;
		Game.Slime.SlimeMetas[1].SlimeCount.Amount = (Number)10;
		Game.Slime.Slime.Amount = Number.Pow10(12) * (Number)5;
		Runner.Press("PrestigeUI", "ClickPrestige");
		Assert.Contains("+13", Runner.Print("DLG_Prestige"));
		Runner.Press("DLG_Prestige", "Confirm");
		Runner.Wait(1);
		Assert.Contains("Off to a new planet!", Runner.Print("DialogManager"));
		// The player taps through the boss's lines; the flight waits for the achievement banners
		// this run earned (5 s each).
		for (int i = 0; i < 4; i++)
		{
			Tap();
			Runner.Wait(1);
		}
		Runner.Wait(40);

		Assert.Equal(1, Game.Stats.PrestigeCount);
		Assert.Equal(13, Game.Stats.MaxPrestigeInsight);
		Assert.Equal(13, Prestige.Prestige.Amount.ValueD);
		Assert.True(Game.Slime.Slime.Amount.ValueD < 1000);
		Assert.Equal(0, Game.Slime.SlimeMetas[1].SlimeCount.Amount.ValueD);
		Assert.Equal(0, Game.Larvae.Level);
		Assert.Equal(0, Game.Energy.NexusLevel);
		Assert.Equal(2, Prestige.Upgrades[0].Level);
		Assert.Empty(Errors);
	}

	[Fact]
	public void UnlockingTheNextUpgradePaysInsightAndShowsItsRow()
	{
		OpenPrestige(35);
		Assert.DoesNotContain("More energy from the hydra", Runner.Print("PrestigeUI"));
		Runner.Press("PrestigeUI", "BuyUpgrade");
		Assert.Equal(25, Prestige.Prestige.Amount.ValueD);
		Assert.Equal(1, Prestige.Upgrades[3].Level);
		Assert.Contains("More energy from the hydra", Runner.Print("PrestigeUI"));

		// The next one costs 30.
		Runner.Press("PrestigeUI", "BuyUpgrade");
		Assert.Equal(25, Prestige.Prestige.Amount.ValueD);
		Assert.Equal(0, Prestige.Upgrades[4].Level);
		Assert.DoesNotContain("A faster drill", Runner.Print("PrestigeUI"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void LevellingAnUpgradePaysInsightRaisesTotalsAndIsSaved()
	{
		OpenPrestige(20);
		Runner.Press("Upgrade(Clone)", "Purchase");
		Runner.Press("Upgrade(Clone)", "Purchase");
		Assert.Equal(2, Prestige.Upgrades[0].Level);
		Assert.Equal(5, Prestige.Prestige.Amount.ValueD);
		Assert.Contains("Rent: More rent from every floor (Increased by 100%)", Runner.Print("PrestigeUI"));
		var rent = Game.Achievements.GetRentBonusFactor().ValueD;
		Assert.Equal(2 * 1.05 * rent, Game.Technology.State.Income_CoinFactor.ValueD, 6);

		Runner.Press("Upgrade(Clone)", "Purchase");
		Assert.Equal(2, Prestige.Upgrades[0].Level);
		Assert.Equal(5, Prestige.Prestige.Amount.ValueD);

		Runner.Wait(6);
		Runner.Quit();
		Restart();
		Runner.Wait(1);
		Assert.Equal(5, Prestige.Prestige.Amount.ValueD);
		Assert.Equal(2, Prestige.Upgrades[0].Level);
		Assert.Equal(2 * 1.05 * rent, Game.Technology.State.Income_CoinFactor.ValueD, 6);
		Assert.Empty(Errors);
	}
}
