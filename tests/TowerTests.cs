using System;
using UnityEngine;
using Xunit;

/// <summary>The coin tower: taps, rooms, floors, floor bonuses, the slimeopedia, stars, income and its save.</summary>
public class TowerTests : GameTest
{
	WSlimeTower Tower { get { return Game.Slime; } }
	double Coins { get { return Tower.Slime.Amount.ValueD; } }

	void SetCoins(double amount) { Tower.Slime.Amount = (Number)amount; }

	double Rooms(int floor) { return Tower.GetSlimeMeta(floor).SlimeCount.Amount.ValueD; }

	/// <summary>Floors 1..top unlocked (as built long ago), with rooms on floor 1; their floor views appear.</summary>
	void Unlock(int top, double rooms = 0)
	{
		for (int i = 1; i <= top; i++)
			Tower.GetSlimeMeta(i).NotifyUnlocked(-10f);
		Tower.GetSlimeMeta(1).SlimeCount.Amount = (Number)rooms;
		Runner.Frame();
	}

	/// <summary>The tutorial passed, as a save past it leaves it: its script runs out, every floor may be built.</summary>
	void SkipTutorial()
	{
		SetTutorialStep(200);
		Runner.Frame();
		Game.Coordinator.StartTutorial();
		UI.TowerUI.Scaffolding.LimitAtLevel = Coordinator.Id_TutDone;
		Runner.Frame();
	}

	/// <summary>What the tutorial hand points at (a resource hint), or null.</summary>
	static Component HandTarget()
	{
		var hand = UnityEngine.Object.FindObjectOfType<HandPointer>();
		return hand != null && hand.Action == HandPointer.Actions.Press && hand.Targets.Length > 0 ? hand.Targets[0] : null;
	}

	[Fact]
	public void TapFloorPaysThreeToTheFloorsMinusOne()
	{
		Runner.Press("Floor0", "TapMoney");
		Runner.Wait(1);
		Assert.Equal(1, Coins);

		Unlock(2);
		Runner.Press("Floor0", "TapMoney");
		Runner.Wait(1);
		Assert.Equal(1 + 9, Coins);
		Assert.Empty(Errors);
	}

	[Fact]
	public void BuyRoomsSpendsCoinsInBatchesAndRefusesWhenUnaffordable()
	{
		SkipTutorial();
		Unlock(1);

		Runner.Press("Floor", "Spawn");
		Assert.Equal(0, Rooms(1));
		Assert.Equal(0, Coins);
		Assert.Same(UI.TowerUI.GetTopFloor(), HandTarget());

		// The batch is the largest power of ten costing at most half the coins: 10 rooms for 4+5+...+13 = 85.
		SetCoins(1000);
		Runner.Press("Floor", "Spawn");
		Assert.Equal(10, Rooms(1));
		Assert.Equal(915, Coins, 0);
		Assert.Contains("10 rooms", Runner.Print("Floor"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void BuildFloorWaitsForItsCostBeforeAndAfterPrestige()
	{
		SkipTutorial();
		var scaffolding = UI.TowerUI.Scaffolding;
		Assert.Equal(1, scaffolding.FloorId);
		Assert.Contains("Build the Slimey floor for 50", Runner.Print("Scaffolding"));

		SetCoins(49);
		Runner.Press("Scaffolding", "Build");
		Assert.False(Tower.IsUnlocked(1));
		Assert.Equal(49, Coins);
		Assert.Same(UI.TowerUI.GetFloor(0).BTN_Spawn.BTN_Invoke, HandTarget());

		// Before any prestige the floor opens at once, with its first room and the new-slime overlay.
		SetCoins(50);
		Runner.Press("Scaffolding", "Build");
		Assert.True(Tower.IsUnlocked(1));
		Assert.Equal(0, Coins, 1);
		Assert.Equal(1, Rooms(1));
		Assert.True(UI.Overlay_NewSlime2.IsActive);

		SetCoins(50);
		Runner.Press("Scaffolding", "Build");
		Assert.Equal(50, Coins, 1);
		Assert.Equal(1, Rooms(1));

		// After a prestige the floor is built by the scaffolding's animation; a second tap changes nothing.
		Game.Stats.PrestigeCount = 1;
		Runner.Wait(8);
		Assert.Equal(2, scaffolding.FloorId);
		Tower.GetSlimeMeta(1).SlimeCount.Amount = (Number)9;
		Runner.Press("Scaffolding", "Build");
		Assert.False(scaffolding.IsBuilding);
		Assert.Same(UI.TowerUI.GetFloor(1).BTN_Spawn.BTN_Invoke, HandTarget());

		Tower.GetSlimeMeta(1).SlimeCount.Amount = (Number)10;
		Runner.Press("Scaffolding", "Build");
		Assert.True(scaffolding.IsBuilding);
		Assert.False(Tower.IsUnlocked(2));
		Runner.Press("Scaffolding", "Build");
		Runner.Wait(3);
		Assert.True(Tower.IsUnlocked(2));
		Assert.Equal(1, Rooms(2));
		Assert.Empty(Errors);
	}

	[Fact]
	public void FloorBonusesBuyDoubleAndWifiOnlyWhenUnlockedAndAffordable()
	{
		SkipTutorial();
		Unlock(1, 201);
		var meta = Tower.GetSlimeMeta(1);
		Runner.Press("Floor", "ToggleBonuses");
		Runner.Frame();

		// Wifi (+5% all) costs 10^(0+2+1) coins; the floor's rent adds about a coin a frame.
		Runner.Press("BonusItem", "Select");
		SetCoins(900);
		Runner.Press("FloorBonuses", "PurchaseSelected");
		Assert.False(meta.IsBonusPurchased(0));
		Assert.InRange(Coins, 900, 902);
		Assert.Same(UI.TowerUI.GetTopFloor(), HandTarget());

		// The minibar (2x this floor) needs more than 1000 rooms.
		Runner.Press("BonusItem#2", "Select");
		SetCoins(1e6);
		Runner.Press("FloorBonuses", "PurchaseSelected");
		Assert.False(meta.IsBonusPurchased(1));
		Assert.InRange(Coins, 1e6, 1e6 + 2);

		Runner.Press("BonusItem", "Select");
		SetCoins(1e6);
		Runner.Press("FloorBonuses", "PurchaseSelected");
		Runner.Frame();
		Assert.True(meta.IsBonusPurchased(0));
		Assert.InRange(Coins, 1e6 - 1000, 1e6 - 1000 + 3);
		Assert.Equal(1.05, Tower.GetIncomeBonusFactorAll().ValueD, 6);
		Assert.Contains("Owned", Runner.Print("FloorBonuses"));
		Assert.False(UI.TowerUI.GetFloor(1).BonusesUI.BTN_Buy.gameObject.activeSelf);

		meta.SlimeCount.Amount = (Number)1001;
		Runner.Press("BonusItem#2", "Select");
		Runner.Wait(0.1f);
		Runner.Press("FloorBonuses", "PurchaseSelected");
		Assert.True(meta.IsBonusPurchased(1));
		Assert.Equal(1001 / 6.0 * 2 * 1.05, Tower.GetIncomePerSecond().ValueD, 3);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SlimeopediaShowsAFloorAndStepsOnlyToUnlockedFloors()
	{
		SkipTutorial();
		Unlock(2);
		Runner.Press("Floor", "ShowInformation");
		var dlg = UI.TowerUI.DLG_Slimeopedia;
		Assert.True(dlg.IsActive);
		Assert.Contains("Slimey", Runner.Print("DLG_Slimeopedia"));
		Assert.True(dlg.BTN_Previous.gameObject.activeSelf);
		Assert.True(dlg.BTN_Next.gameObject.activeSelf);

		Runner.Press("DLG_Slimeopedia", "Delta", "1");
		Assert.Contains("Gloop", Runner.Print("DLG_Slimeopedia"));
		Assert.True(dlg.BTN_Previous.gameObject.activeSelf);
		Assert.False(dlg.BTN_Next.gameObject.activeSelf);
		Assert.Empty(Errors);
	}

	[Fact]
	public void NewWholeStarShowsOverlayThenStarConversation()
	{
		SkipTutorial();
		Unlock(1);
		Runner.Wait(6);

		// Floor 2 adds half a star: no overlay; floor 3 makes two whole stars.
		Unlock(2);
		Runner.Frame();
		Assert.False(UI.Overlay_NewStar.IsActive);
		Unlock(3);
		Runner.Frame();
		Assert.True(UI.Overlay_NewStar.IsActive);

		Runner.Wait(UIONewStar.Duration + 0.5f);
		Assert.False(UI.Overlay_NewStar.IsActive);
		Assert.Contains("2 stars!", Runner.Print("DialogManager"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void RentAccruesWhilePlaying()
	{
		SkipTutorial();
		Unlock(1, 10);
		Assert.Equal(10 / 6.0, Tower.GetIncomePerSecond().ValueD, 6);
		Runner.Wait(6);
		Assert.Equal(10, Coins, 0);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SaveKeepsCoinsRoomsBonusesAndFloorsAndTruncatedSaveIsRefused()
	{
		SkipTutorial();
		Unlock(2);
		Tower.GetSlimeMeta(1).PurchaseBonus(0);
		SetCoins(1e4);
		Runner.Press("Floor", "Spawn");
		double rooms = Rooms(1);
		SetCoins(1234);
		Runner.Quit();
		Restart();
		Assert.InRange(Coins, 1234, 1240);
		Assert.Equal(rooms, Rooms(1));
		Assert.True(Tower.GetSlimeMeta(1).IsBonusPurchased(0));
		Assert.True(Tower.IsUnlocked(2));
		Assert.False(Tower.IsUnlocked(3));
		Assert.Empty(Errors);

		Runner.Quit();
		var data = Convert.FromBase64String(PlayerPrefs.GetString(Persistence.GameSaveKey));
		PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(data, 0, data.Length / 2));
		PlayerPrefs.Save();
		// The truncated save gives way to its backup (the save loaded at the last start).
		Restart();
		Runner.Wait(1);
		Assert.InRange(Coins, 1234, 1240);
		Assert.Equal(rooms, Rooms(1));
		Assert.DoesNotContain("save file is corrupt", Runner.Print());
		Assert.NotEmpty(Errors);
		Assert.All(Errors, e => Assert.StartsWith("Failed to load save", e));
	}
}
