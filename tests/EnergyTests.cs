/*
 * Drives the energy page through taps, as a player would, and checks the energy spent and the
 * effects gained. OpenEnergy sets the hydra level, capacity level and energy, runs a frame so the
 * page can update, then taps the energy tab. Tests then press buttons by name and read the outcome
 * from game state, the page's printed text or the info bar. About allows up to 10 energy above the
 * expected amount because income keeps arriving between frames.
 */
using Xunit;

/// <summary>The energy world: the drill finished with an ad, the nexus, abilities, permanent upgrades and energy packs.</summary>
public class EnergyTests : GameTest
{
	WEnergy Energy { get { return Game.Energy; } }

	/// <summary>The hydra's page, opened as its tab button does (the nexus is reached).</summary>
	void OpenEnergy(int nexusLevel, double energy, int capacityLevel = 0)
	{
		Energy.NexusLevel = nexusLevel;
		Energy.Level_Capacity = capacityLevel;
		Energy.Energy.Amount = (Number)energy;
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToEnergy");
	}

	/// <summary>The energy left: what was expected plus at most a few seconds of income.</summary>
	void About(double expected)
	{
		Assert.InRange(Energy.Energy.Amount.ValueD, expected, expected + 10);
	}

	/// <summary>The last tap's button played the success sound rather than the error one.</summary>
	bool LastUseSucceeded()
	{
		var audio = Scene.AudioManager;
		// A smaller TimeSinceLastPlay means the sound played more recently, so a confirm sound
		// newer than the error sound means the last tap succeeded.
		return audio.GenericConfirm.TimeSinceLastPlay < audio.GenericError.TimeSinceLastPlay;
	}

	[Fact]
	public void AdFinishesDrillOnlyWhileDrillingAndOnlyWhenWatched()
	{
		// The drill's finish button shows after the first prestige, while drilling.
		Game.Stats.PrestigeCount = 1;
		Runner.Frame();
		// Before drilling, the finish button can't be tapped; these tests detect a button that
		// can't be reached by Press throwing ArgumentException.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("EnergyUI", "ForceComplete"));

		Energy.DrillTimer = 0;
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToEnergy");
		// The first ad reports itself unwatched: the drill must keep going and the hydra stay at
		// level 0.
		Heyzap.HZIncentivizedAd.ReportIncomplete = true;
		Runner.Press("EnergyUI", "ForceComplete");
		Assert.Contains("Watch an ad to complete the drill now", Runner.Print("DLG_GenericConfirmImg"));
		Runner.Press("DLG_GenericConfirmImg", "Confirm");
		Runner.Wait(1.5f);
		Assert.True(Energy.IsDrilling);
		Assert.Equal(0, Energy.NexusLevel);
		Assert.Throws<System.ArgumentException>(() => Runner.Press("EnergyUI", "LevelUp"));

		Heyzap.HZIncentivizedAd.ReportIncomplete = false;
		// Watched this time: the drill completes, the hydra reaches level 1 and about 1000 energy
		// is granted.
		Runner.Press("EnergyUI", "ForceComplete");
		Runner.Press("DLG_GenericConfirmImg", "Confirm");
		Runner.Wait(1.5f);
		Assert.False(Energy.IsDrilling);
		Assert.Equal(1, Energy.NexusLevel);
		About(1000);
		Assert.Contains("Hydra level 1", Runner.Print("EnergyUI"));
		Assert.DoesNotContain("Drill:", Runner.Print("EnergyUI"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void NexusLevelsCostTripleEnergyCappedAtFiveBeforePrestige()
	{
		// The asserted amounts fit a cost of 100 that triples each level: 1 to 2 costs 100 and 2
		// to 3 costs 300, spending all 400, and 3 to 4 would need 900.
		OpenEnergy(1, 400);
		Runner.Press("EnergyUI", "LevelUp");
		Runner.Press("EnergyUI", "LevelUp");
		Assert.Equal(3, Energy.NexusLevel);
		About(0);

		Runner.Press("EnergyUI", "LevelUp");
		Assert.Equal(3, Energy.NexusLevel);
		Assert.Contains("Insufficient Energy", Runner.Print("InfoBar"));

		// At the cap the level button gives way to the max-level note.
		OpenEnergy(5, 30000, 10);
		Assert.Throws<System.ArgumentException>(() => Runner.Press("EnergyUI", "LevelUp"));
		Assert.Contains("Max level", Runner.Print("EnergyUI"));
		Assert.Equal(5, Energy.NexusLevel);
		About(30000);

		// After a prestige the cap of 5 no longer holds; 5 to 6 costs 100 times 3^4 = 8100,
		// leaving 21900.
		Game.Stats.PrestigeCount = 1;
		Runner.Frame();
		Runner.Press("EnergyUI", "LevelUp");
		Assert.Equal(6, Energy.NexusLevel);
		About(30000 - 8100);
		Assert.Contains("Hydra level 6", Runner.Print("EnergyUI"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void AbilitiesSpendEnergyForTheirEffect()
	{
		Game.Slime.SlimeMetas[1].SlimeCount.Amount = (Number)10;
		Game.Larvae.Level = 3;
		Game.Larvae.Larvae.Amount = (Number)100;
		Game.Insight.Food.Amount = (Number)50;
		Game.Insight.BeginMission(Game.Insight.GetMission(0), true);
		OpenEnergy(6, 30000, 10);
		var income = Game.Slime.GetIncomePerSecond().ValueD;
		Assert.True(income > 0);
		var gatherers = Game.Insight.GetGathererCount(false).ValueD;

		var coins = Game.Slime.Slime.Amount.ValueD;
		Runner.Press("Abilities/Coins", "Invoke");
		Assert.True(LastUseSucceeded());
		Runner.Press("Abilities/Eggs", "Invoke");
		Runner.Press("Abilities/Food", "Invoke");
		Runner.Press("Abilities/CloneE", "Invoke");
		Runner.Press("Abilities/CloneG", "Invoke");
		Runner.Wait(3);
		// The five abilities cost 19600 together. Coins pays 14400 seconds of tower income, Eggs
		// raises the frog one level, food and eggs roughly double from 50 and 100, and the
		// gatherer count doubles.
		About(30000 - 800 - 1000 - 800 - 16000 - 1000);
		Assert.InRange(Game.Slime.Slime.Amount.ValueD - coins, income * 14400, income * 14410);
		Assert.Equal(4, Game.Larvae.Level);
		Assert.InRange(Game.Insight.Food.Amount.ValueD, 100, 110);
		Assert.InRange(Game.Larvae.Larvae.Amount.ValueD, 200, 260);
		Assert.Equal(2 * gatherers, Game.Insight.GetGathererCount(false).ValueD, 0);

		coins = Game.Slime.Slime.Amount.ValueD;
		Runner.Press("Abilities/Warp", "Invoke");
		Assert.True(Game.Slime.Slime.Amount.ValueD - coins >= income * 7200);
		// Warp costs 2000 on top of the earlier 19600 and pays at least 7200 seconds of income,
		// leaving its overlay showing.
		About(30000 - 19600 - 2000);
		Assert.True(GameRunner.Find("Overlay_TimeWarp").activeSelf);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AbilityWithoutEnoughEnergyIsRefusedAndChangesNothing()
	{
		OpenEnergy(1, 500);
		Game.Slime.SlimeMetas[1].SlimeCount.Amount = (Number)10;
		var coins = Game.Slime.Slime.Amount.ValueD;
		Runner.Press("Abilities/Coins", "Invoke");
		// With 500 energy Coins is refused with the error sound, and Warp can't be tapped at all.
		Assert.False(LastUseSucceeded());
		Assert.Throws<System.ArgumentException>(() => Runner.Press("Abilities/Warp", "Invoke"));
		Assert.Equal(coins, Game.Slime.Slime.Amount.ValueD, 0);
		About(500);
		Assert.False(GameRunner.Find("Overlay_TimeWarp").activeSelf);
		Assert.Contains("Energy required", Runner.Print("InfoBar"));
	}

	[Fact]
	public void PermanentUpgradesCostTriangularEnergyUpToTen()
	{
		OpenEnergy(6, 15000, 9);
		Energy.Level_Generation = 2;
		// Each cost is 200 times the triangular number of the target level. Gen 2 to 3 costs 200 ×
		// 6 = 1200, Abil 0 to 1 costs 200, and Cap 9 to 10 costs 200 × 55 = 11000, leaving 2600.
		Runner.Press("EnergyUpgrades/Gen", "Invoke");
		Assert.Equal(3, Energy.Level_Generation);
		About(15000 - 200 * 6);
		Game.Slime.SlimeMetas[1].SlimeCount.Amount = (Number)10;
		var shown = Energy.Meta_UAbilities().Amount.Amount.ValueD;
		var rush = Energy.Meta_Coins().Amount.Amount.ValueD;
		Runner.Press("EnergyUpgrades/Abil", "Invoke");
		Assert.Equal(1, Energy.Level_Abilities);
		// The Abil level raises the Coins ability's amount by the percentage Meta_UAbilities
		// showed, checked to within one part in 10000.
		Assert.Equal(rush * (1 + shown / 100), Energy.Meta_Coins().Amount.Amount.ValueD, rush * 1e-4);
		Runner.Press("EnergyUpgrades/Cap", "Invoke");
		Assert.Equal(10, Energy.Level_Capacity);
		About(15000 - 1200 - 200 - 11000);

		// Capacity stops at 10: the button is gone and no energy is taken.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("EnergyUpgrades/Cap", "Invoke"));
		Assert.Equal(10, Energy.Level_Capacity);
		About(2600);
		Assert.Empty(Errors);
	}

	[Fact]
	public void EnergyPackPurchaseAnsweredUnpaidGrantsNothing()
	{
		OpenEnergy(1, 100);
		// A tap passes only what a button on the page passes: the packs the page sells, not an ad's reward.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("EnergyUI", "BuyEnergy", "AdRent"));
		Assert.Equal(0, Game.Technology.GetItem("AdRent").PurchaseCount);
		// EnergySmall is answered unpaid, so neither energy nor capacity changes; capacity level 0
		// stays at 4000.
		Runner.Press("EnergyUI", "BuyEnergy", "EnergySmall");
		Runner.Wait(2);
		Assert.InRange(Energy.Energy.Amount.ValueD, 100, 101);
		Assert.Equal(4000, Energy.GetCapacity().ValueD, 0);
		Assert.Empty(Errors);
	}
}
