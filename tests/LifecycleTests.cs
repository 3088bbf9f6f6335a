using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The app's lifecycle: start and load, idle income, saves, notifications, cloud save, sign-in, reset.</summary>
public class LifecycleTests : GameTest
{
	Persistence Persistence { get { return Scene.Persistence; } }
	double Coins { get { return Game.Slime.Slime.Amount.ValueD; } }
	string CloudPath { get { return Path.Combine(DataPath, "cloud.sav"); } }

	string LocalSave { get { return PlayerPrefs.GetString(Persistence.GameSaveKey); } }

	/// <summary>Lets the wall clock since the last save pass (frames run faster than it here).</summary>
	void SaveAgo(double seconds)
	{
		Persistence.LastSaveTime = DateTime.UtcNow.AddSeconds(-seconds);
	}

	/// <summary>The app is away for the given wall-clock seconds, then comes back.</summary>
	void Away(double seconds)
	{
		Runner.Background();
		Game.UpdateTime = DateTime.UtcNow.AddSeconds(-seconds);
		Runner.Foreground();
	}

	/// <summary>Floor 1 built with 10 rooms, so the tower earns coins.</summary>
	double EarnCoins()
	{
		var floor = Game.Slime.SlimeMetas[1];
		floor.NotifyUnlocked();
		floor.SlimeCount.Amount = (Number)10;
		return Game.Slime.GetIncomePerSecond().ValueD;
	}

	bool Active(string name)
	{
		return GameRunner.Find(name).activeInHierarchy;
	}

	[Fact]
	public void LoadKeepsBackupsAndSurvivesCorruptOrNewerSaves()
	{
		Game.Slime.Slime.Amount = (Number)100;
		SaveAgo(121);
		Runner.Frame();
		var save = LocalSave;

		// A load from slot 0 copies the older slots down as backups.
		Restart();
		Assert.Equal(100, Coins, 0);
		Assert.Equal(save, PlayerPrefs.GetString(Persistence.GameSaveKey + "1"));

		// A corrupt save, or one that is not base64 at all, gives way to its backup.
		var corrupt = Convert.ToBase64String(new byte[] { 2, 0, 1, 2, 3 });
		PlayerPrefs.SetString(Persistence.GameSaveKey, corrupt);
		Restart();
		Assert.Equal(100, Coins, 0);
		PlayerPrefs.SetString(Persistence.GameSaveKey, "not base64!");
		Restart();
		Assert.Equal(100, Coins, 0);
		Assert.False(Persistence.IsLoading);

		// A corrupt save without a backup: the message shows and the game runs.
		var backup = PlayerPrefs.GetString(Persistence.GameSaveKey + "1");
		PlayerPrefs.DeleteKey(Persistence.GameSaveKey + "1");
		PlayerPrefs.SetString(Persistence.GameSaveKey, corrupt);
		Restart();
		Runner.Wait(1);
		Assert.Contains("save file is corrupt", Runner.Print("DLG_GenericMessage"));
		Assert.True(Game.IsLoaded());
		Errors.Clear();
		Runner.Wait(2);
		Assert.Empty(Errors);

		// A save from a newer version: not stuck, a fresh game starts.
		var data = Convert.FromBase64String(backup);
		data[0] = Persistence.SerialVersion + 1;
		PlayerPrefs.SetString(Persistence.GameSaveKey, Convert.ToBase64String(data));
		Restart();
		Runner.Wait(10);
		Assert.True(Game.IsLoaded());
		Assert.Equal(0, Coins, 0);
		Assert.Contains("Tap the ground floor", Runner.Print("DialogManager"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void IdleIncomeShowsOnReturnClaimAndDoubleWithAd()
	{
		double perSecond = EarnCoins();
		Runner.Wait(1);

		// Under 90 s counts as normal play: full income, no dialog.
		double before = Coins;
		Away(60);
		Assert.Equal(60 * perSecond, Coins - before, 60 * perSecond * 0.02);
		Assert.False(Active("DLG_IdleIncome"));

		// An hour away earns the idle factor of the income; the dialog shows the gain.
		var state = Game.Technology.State;
		before = Coins;
		Away(3600);
		double gain = Coins - before;
		Assert.Equal(3600 * perSecond * state.IdleCollectFactor.ValueD, gain, gain * 0.02);
		Runner.Wait(1);
		Assert.Contains("While you were away you earned " + UIGame.StringifyValue((Number)gain), Runner.Print("DLG_IdleIncome"));

		// Claim keeps the coins and closes.
		Runner.Press("DLG_IdleIncome", "Claim");
		Runner.Wait(2);
		Assert.False(Active("DLG_IdleIncome"));
		Assert.True(Coins >= before + gain);

		// Past the idle-collect window nothing more is earned; Double with an ad pays the gain again.
		before = Coins;
		Away(state.IdleCollectDuration * 60 * 3);
		gain = Coins - before;
		Assert.Equal(state.IdleCollectDuration * 60 * perSecond * state.IdleCollectFactor.ValueD, gain, gain * 0.02);
		Runner.Press("DLG_IdleIncome", "Double");
		Runner.Wait(2);
		Assert.Equal(before + 2 * gain, Coins, gain * 0.02);
		Assert.False(Active("DLG_IdleIncome"));
		// The closed dialog can't be tapped again.
		Assert.Throws<ArgumentException>(() => Runner.Press("DLG_IdleIncome", "Double"));
		Assert.Equal(before + 2 * gain, Coins, gain * 0.02);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AutoSaveEveryTwoMinutesAndSaveOnPauseUnlessNothingHappened()
	{
		Game.Slime.Slime.Amount = (Number)100;
		SaveAgo(60);
		Runner.Frame();
		Assert.False(PlayerPrefs.HasKey(Persistence.GameSaveKey));
		SaveAgo(121);
		Runner.Frame();
		var save = LocalSave;
		Assert.NotEmpty(save);

		// Pausing right after a save with nothing done skips the save.
		Game.Slime.Slime.Amount = (Number)200;
		Runner.Background();
		// In the background nothing runs and no tap lands.
		int frame = Time.frameCount;
		Runner.Wait(0.1f);
		Assert.Equal(frame, Time.frameCount);
		Assert.Throws<ArgumentException>(() => Runner.Press("Floor0", "TapMoney"));
		Runner.Foreground();
		Assert.Equal(save, LocalSave);

		// Later, the pause saves.
		Runner.Wait(1);
		SaveAgo(6);
		Runner.Background();
		Restart();
		Assert.Equal(200, Coins, 0);
		Assert.Empty(Errors);
	}

	[Fact]
	public void NotificationsScheduledOnPauseWhenOnAndClearedOnResume()
	{
		Game.Energy.DrillTimer = 0;
		Runner.Wait(1);
		SaveAgo(6);
		Runner.Background();
		var drill = Notifications.Scheduled.Single(n => n.Title == "Drill finished");
		Assert.InRange(drill.Delay.TotalSeconds, Game.Energy.DrillDuration - 60, Game.Energy.DrillDuration);
		Runner.Foreground();
		Assert.Empty(Notifications.Scheduled);

		// Setting off: nothing scheduled.
		Runner.Back();
		Runner.Press("SettingsUI", "NavigateToSelf");
		Runner.Press("SettingsUI", "Notifications_Changed", "false");
		Runner.Wait(1);
		SaveAgo(6);
		Runner.Background();
		Assert.Empty(Notifications.Scheduled);
		Assert.Empty(Errors);
	}

	[Fact]
	public void CloudSaveUploadsOrAsksWithBothSides()
	{
		Game.Slime.Slime.Amount = (Number)100;
		Runner.Back();

		// No cloud data: the local game is uploaded.
		Runner.Press("Menu", "OpenCloud");
		Assert.True(Persistence.EnableCloudSave);
		Assert.Equal(LocalSave, Convert.ToBase64String(File.ReadAllBytes(CloudPath)));

		// Cloud data: the conflict dialog shows both sides (a save's metadata is read without a
		// game, so the cloud side's amounts show 0); Cloud loads it.
		Game.Slime.Slime.Amount = (Number)5000;
		Runner.Press("Menu", "OpenCloud");
		Runner.Wait(1);
		var sides = Runner.Print("DLG_CloudConflict").Split('\n');
		Assert.StartsWith("5k ", sides[1]);
		Assert.NotEmpty(sides[3]);
		Runner.Press("DLG_CloudConflict", "ConfirmCloud");
		Assert.Equal(100, Coins, 0);
		Assert.True(Persistence.EnableCloudSave);

		// Local uploads the local game.
		Game.Slime.Slime.Amount = (Number)7000;
		Runner.Press("Menu", "OpenCloud");
		Runner.Press("DLG_CloudConflict", "ConfirmLocal");
		Assert.Equal(LocalSave, Convert.ToBase64String(File.ReadAllBytes(CloudPath)));
		Assert.Equal(7000, Coins, 0);

		// Cancel turns cloud save off.
		Runner.Press("Menu", "OpenCloud");
		Runner.Press("DLG_CloudConflict", "Hide");
		Assert.False(Persistence.EnableCloudSave);

		// Not signed in: no connection.
		GPGames.Instance.Logout();
		Runner.Press("Menu", "OpenCloud");
		Runner.Wait(1);
		Assert.Contains("Unable to connect to cloud saves", Runner.Print("DLG_GenericMessage"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void SignInShowsUserNameInMenu()
	{
		GPGames.Instance.Logout();
		Runner.Back();
		Runner.Wait(1);
		Assert.Contains("Log In", Runner.Print("Menu"));
		Runner.Press("Menu", "OpenLogin");
		Assert.True(GPGames._IsLoggedIn);
		Assert.Contains(GPGames.Instance.Username, Runner.Print("Menu"));
		Assert.DoesNotContain("Log In", Runner.Print("Menu"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void ResetProgressRebuildsAFreshGameAndDeletesSaves()
	{
		Game.Slime.Slime.Amount = (Number)100;
		SaveAgo(121);
		Runner.Frame();
		Restart();
		Runner.Back();
		Runner.Press("Menu", "OpenCloud");
		Assert.True(File.Exists(CloudPath));
		var oldGame = Game;

		Runner.Press("SettingsUI", "NavigateToSelf");
		Runner.Press("SettingsUI", "ResetProgress");
		Runner.Press("DLG_GenericConfirm", "Confirm");
		Assert.NotSame(oldGame, Game);
		Assert.Equal(0, Coins, 0);
		for (int s = 0; s < Persistence.SaveKeeps; s++)
			Assert.False(PlayerPrefs.HasKey(Persistence.GameSaveKey + (s == 0 ? "" : s.ToString())));
		Assert.False(File.Exists(CloudPath));
		Runner.Wait(2);
		Assert.Contains("Tap the ground floor", Runner.Print("DialogManager"));

		// The store set up before the reset serves the new scene: Buy reaches it (answered unpaid).
		Runner.Press("TowerUI", "ToggleStore");
		Runner.Press("DLG_Shop", "Invoke");
		Assert.Contains(Logs, l => l.StartsWith("OnPurchaseFailed"));
		Assert.Empty(Errors);
	}
}
