using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Technologies, the store (real money, answered unpaid), timed ad offers and social "payments".</summary>
public class ShopTests : GameTest
{
	/// <summary>The path of the item's row in an open technology tab ("TechItem#n": the rows are clones of one template).</summary>
	string Row(string tab, string item)
	{
		var rows = GameRunner.Find(tab).GetComponentsInChildren<UITechItem>();
		for (int i = 0; i < rows.Length; i++)
			if (rows[i].Item.name == item)
				return "TechItem#" + (i + 1);
		throw new KeyNotFoundException(item);
	}

	TechItem Item(string name)
	{
		return Game.Technology.GetItem(name);
	}

	/// <summary>Locked is silent, unaffordable asks to get more, a purchase applies its factor, maxed is refused.</summary>
	[Fact]
	public void TechnologyUpgradeBuysAppliesAndRefuses()
	{
		var rent = Item("RentBoost");
		var coins = Game.Slime.Slime;
		Runner.Press("TAB_Tech", "NavigateToSelf");
		string row = Row("TAB_Tech", "RentBoost");

		// Locked (a prestige needed): nothing at all, even without the coins.
		rent.GetLevelData(0);
		rent.Levels[0].Requirements.PrestiegeId = 1;
		Runner.Press(row, "Purchase");
		Assert.DoesNotContain("Insufficient", Runner.Print("Dialogs"));
		rent.Levels[0].Requirements.PrestiegeId = 0;

		// Buy shows on the selected row only.
		Assert.Throws<ArgumentException>(() => Runner.Press("TAB_Tech", "BuySelected"));

		// Unlocked but unaffordable: the offer to get more coins, with their icon in the image dialog.
		var icon = Game.DialogBoxes.DLG_GenericConfirmImg.ICO_Icon = new GameObject("Icon").AddComponent<Image>();
		Runner.Press(row, "Select");
		Runner.Press("TAB_Tech", "BuySelected");
		Assert.Contains("You need more Coins", Runner.Print("Dialogs"));
		Assert.Same(Game.GetResourceIcon(Currency.Coins), icon.sprite);
		Runner.Press("DLG_GenericConfirmImg", "Cancel");
		Assert.Equal(0, rent.PurchaseCount);

		// Five levels (500 x4 each) double the rent each time; the sixth is refused.
		var factor = Game.Technology.State.Income_CoinFactor;
		coins.Amount = (Number)200000;
		for (int i = 0; i < 6; i++)
			Runner.Press("TAB_Tech", "BuySelected");
		Assert.Equal(5, rent.PurchaseCount);
		Assert.Equal(200000 - 170500, coins.Amount.ValueD, 3);
		Assert.Equal(32 * factor.ValueD, Game.Technology.State.Income_CoinFactor.ValueD, 3);
		Assert.Contains("Rent x2 (level 5): ", Runner.Print("TAB_Tech"));
		Assert.Contains("MAX", Runner.Print("TAB_Tech"));
		Assert.Empty(Errors);
	}

	/// <summary>Upgrade commands read decimals the same in any culture, and "at least" (>=) raises a value.</summary>
	[Fact]
	public void UpgradeCommandsReadDecimalsInAnyCultureAndAtLeast()
	{
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			var food = Game.Technology.State.Income_FoodFactor.ValueD;
			Game.Insight.Food.Amount = (Number)100;
			Game.Slime.Slime.Amount = (Number)5000;
			Item("IdleCollect").GetComponent<Upgrade>().Commands = "IdleCollectDuration>=900";
			Runner.Press("TAB_Tech", "NavigateToSelf");
			foreach (var name in new[] { "FoodBoost", "IdleCollect" })
			{
				Runner.Press(Row("TAB_Tech", name), "Select");
				Runner.Press("TAB_Tech", "BuySelected");
			}
			Assert.Equal(1.5 * food, Game.Technology.State.Income_FoodFactor.ValueD, 3);
			Assert.Equal(900f, Game.Technology.State.IdleCollectDuration);
			Assert.Empty(Errors);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	/// <summary>The store answers unpaid and nothing is granted; only a processed purchase grants and mirrors the count.</summary>
	[Fact]
	public void ShopItemIsGrantedOnlyByAProcessedPurchase()
	{
		var dbl = Item("DoubleRent");
		var factor = Game.Technology.State.Income_CoinFactor;
		Runner.Press("TowerUI", "ToggleStore");
		var shop = UI.DLG_Shop;
		Assert.True(shop.IsActive);
		Assert.Same(dbl, shop.Item);
		Assert.True(shop.EnableBuy);

		Runner.Press("DLG_Shop", "Invoke");
		Assert.Contains(Logs, l => l.StartsWith("OnPurchaseFailed"));
		Assert.Equal(0, dbl.PurchaseCount);
		Assert.False(PlayerPrefs.HasKey("TIK_PCount_A"));
		Assert.Equal(factor.ValueD, Game.Technology.State.Income_CoinFactor.ValueD, 3);

		// A tap reaches the screen only, never the store's or the game's model.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("Technology", "NotifyPurchased", "DoubleRent"));
		Assert.Throws<System.ArgumentException>(() => Runner.Press("Coins", "Deliver", "1000000"));
		Assert.Equal(0, dbl.PurchaseCount);

		// The test's own paid purchase.
		Scene.PurchaseManager.ProcessPurchase(new PurchaseEventArgs(dbl.GetLevelData().IAP.Product));
		Assert.Equal(1, dbl.PurchaseCount);
		Assert.Equal(1, PlayerPrefs.GetInt("TIK_PCount_A"));
		Assert.Equal(2 * factor.ValueD, Game.Technology.State.Income_CoinFactor.ValueD, 3);

		// The shop opens again on the bought-out item, which offers nothing more.
		Runner.Press("TowerUI", "ToggleStore");
		Assert.Contains("Double rent forever", Runner.Print("DLG_Shop"));
		Assert.False(shop.EnableBuy);
		Assert.Empty(Errors);
	}

	/// <summary>A product the store did not load can't be bought, from the shop or from the store tab.</summary>
	[Fact]
	public void ShopItemWithoutLoadedProductCannotBeBought()
	{
		var rush = Item("RentRush");
		rush.GetLevelData();
		rush.Default.IAP.Product = null;
		Runner.Press("TowerUI", "ToggleStore");
		Runner.Press("Item#2", "Select");
		Assert.Same(rush, UI.DLG_Shop.Item);
		Assert.False(UI.DLG_Shop.EnableBuy);
		Runner.Press("DLG_Shop", "Invoke");
		Assert.DoesNotContain(Logs, l => l.StartsWith("Purchasing product"));

		Runner.Press("TAB_Store", "NavigateToSelf");
		Runner.Press(Row("TAB_Store", "RentRush"), "Purchase");
		Assert.Contains("Trouble connecting to servers", Runner.Print("Dialogs"));
		Assert.Equal(0, rush.PurchaseCount);
		Assert.Empty(Game.Technology.Bonuses);
		Assert.Empty(Errors);
	}

	/// <summary>After the tutorial, with an ad ready, an offer appears; a skipped ad grants nothing, a watched one grants the item.</summary>
	[Fact]
	public void TimedAdOfferGrantsItsItemOnlyWhenTheAdIsWatched()
	{
		var ads = Scene.AdvertManager;
		var energy = Game.Energy;
		energy.NexusLevel = 1;
		Runner.Wait(1);
		Assert.Empty(ads.AdItems);

		SetTutorialStep(Coordinator.Id_TutDone);
		Runner.Wait(3);
		var offer = Assert.Single(ads.AdItems);
		Assert.Same(UI.EnergyUI, offer.Page);
		Assert.True(UI.EnergyUI.PANEL_Offer.IsAvailable);

		Heyzap.HZIncentivizedAd.ReportIncomplete = true;
		Runner.Press("UIGame", "NavigateToEnergy");
		Runner.Press("EnergyUI/PANEL_Offer", "Toggle");
		Assert.Same(offer.Tech, UI.DLG_Offer.Item);
		Runner.Press("DLG_Offer", "Invoke");
		Assert.True(energy.Energy.Amount < energy.GetCapacity());
		Assert.False(UI.EnergyUI.PANEL_Offer.IsAvailable);

		Heyzap.HZIncentivizedAd.ReportIncomplete = false;
		Runner.Wait(13);
		Assert.True(UI.EnergyUI.PANEL_Offer.IsAvailable);
		Runner.Press("EnergyUI/PANEL_Offer", "Toggle");
		Runner.Press("DLG_Offer", "Invoke");
		Assert.Equal(energy.GetCapacity().ValueD, energy.Energy.Amount.ValueD, 3);
		Assert.Empty(Errors);
	}

	/// <summary>Like / Follow / Rate open their page and grant the item once; a second tap is refused.</summary>
	[Fact]
	public void SocialPaymentsOpenTheLinkAndGrantOnce()
	{
		var factor = Game.Technology.State.Income_CoinFactor;
		Runner.Press("TAB_Store", "NavigateToSelf");
		foreach (var name in new[] { "Like", "Follow", "Rate" })
			Runner.Press(Row("TAB_Store", name), "Purchase");
		Assert.Contains("OpenURL: https://www.facebook.com/examplestudio/", Logs);
		Assert.Contains("OpenURL: https://twitter.com/examplestudio", Logs);
		Assert.Equal(1, Item("Rate").PurchaseCount);
		Assert.Equal(1.1 * 1.1 * 1.1 * factor.ValueD, Game.Technology.State.Income_CoinFactor.ValueD, 3);

		Logs.Clear();
		Runner.Press(Row("TAB_Store", "Like"), "Purchase");
		Assert.Equal(1, Item("Like").PurchaseCount);
		Assert.DoesNotContain(Logs, l => l.StartsWith("OpenURL"));
		Assert.Empty(Errors);
	}
}
