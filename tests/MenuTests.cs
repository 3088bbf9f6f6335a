/*
 * Drives the menu layer: back and resume, settings with their mixer and stored prefs, the rate
 * prompt, outside links, world tabs, the generic dialogs, the abacus and the dim panel behind
 * dialogs. Main is the canvas's page manager, whose Active and LastActive track the current and
 * previous page. Tests tap buttons by name and check state, printed text or log lines. Logged
 * keeps only the log lines written while its action runs, by slicing Logs from the count taken
 * before.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The main menu and back, settings, rating, links, switching worlds and the generic dialogs.</summary>
public class MenuTests : GameTest
{
	GUIManagerST Main { get { return Runner.Refs.Canvas.GetComponent<GUIManagerST>(); } }
	UIMenu Menu { get { return GameRunner.Find("Menu").GetComponent<UIMenu>(); } }

	/// <summary>The messages logged while act runs.</summary>
	List<string> Logged(Action act)
	{
		int from = Logs.Count;
		act();
		return Logs.GetRange(from, Logs.Count - from);
	}

	[Fact]
	public void BackOpensMenuResumeReturnsAndBackClosesDialogFirst()
	{
		Runner.Wait(1);
		Assert.Same(UI, Main.Active);
		Assert.Null(Main.LastActive);

		// Back swaps the game page for the menu; the old page is switched off only after its 0.5 s
		// transition.
		Runner.Back();
		Assert.Same(Menu, Main.Active);
		Assert.Same(UI, Main.LastActive);
		Assert.True(Menu.IsActive && !UI.IsActive);
		Runner.Wait(0.5f);
		Assert.False(UI.gameObject.activeSelf);

		// Resume reverses it: both objects are active at first, then the menu goes off after its
		// own transition.
		Runner.Press("Menu", "Resume");
		Assert.Same(UI, Main.Active);
		Assert.Same(Menu, Main.LastActive);
		Assert.True(UI.gameObject.activeSelf);
		Assert.True(Menu.gameObject.activeSelf);
		Runner.Wait(0.5f);
		Assert.False(Menu.gameObject.activeSelf);

		// With a dialog open, back closes the dialog and leaves the menu shut.
		Game.ShowMessage("Note", "Back closes me");
		Runner.Frame();
		Assert.NotNull(Game.DialogBoxes.Manager.Active);
		Runner.Back();
		Assert.Null(Game.DialogBoxes.Manager.Active);
		Assert.Same(UI, Main.Active);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SettingsReachMixerAndPrefsAndPersistAfterRestart()
	{
		Runner.Back();
		Runner.Press("SettingsUI", "NavigateToSelf");
		// Each setting is changed through its handler, given the text a control would pass.
		Runner.Press("SettingsUI", "MusicVolume_Changed", "0.75");
		Runner.Press("SettingsUI", "SoundOn_Changed", "false");
		Runner.Press("SettingsUI", "ScreenShake_Changed", "false");
		Runner.Press("SettingsUI", "BannerAds_Changed", "true");
		Runner.Press("SettingsUI", "PowerSave_Changed", "false");
		// Turning power save off turns vSync on straight away.
		Assert.Equal(1, QualitySettings.vSyncCount);
		Runner.Press("SettingsUI", "Notifications_Changed", "false");
		// Turning notifications back on after switching them off logs the permission request.
		var log = Logged(() => Runner.Press("SettingsUI", "Notifications_Changed", "true"));
		Assert.Contains("Notification permission requested", log);

		float db;
		Assert.True(Scene.Settings.MasterMixer.GetFloat("musicVol", out db));
		// Music at 0.75 gives -1.25 dB on the mixer. Sound off stores 0, and after the Restart
		// below it mutes soundVol at -80 dB.
		Assert.Equal(-1.25f, db, 3);
		Assert.Equal(0.75f, PlayerPrefs.GetFloat("SET_AUDIO_MusicVol"));
		Assert.Equal(0f, PlayerPrefs.GetFloat("SET_AUDIO_SoundVol"));

		// Restart reloads settings from PlayerPrefs, so each value checked after it had to be
		// stored.
		Restart();
		var s = Scene.Settings;
		Assert.True(s.MasterMixer.GetFloat("soundVol", out db));
		Assert.Equal(-80f, db, 3);
		Assert.False(s.GetScreenShake());
		Assert.True(s.GetBannerAds());
		Assert.False(s.GetPowerSave());
		Assert.Equal(1, QualitySettings.vSyncCount);
		Runner.Back();
		Runner.Press("SettingsUI", "NavigateToSelf");
		var page = GameRunner.Find("SettingsUI").GetComponent<UISettings>();
		Assert.Equal(0.75f, page.SLD_MusicVolume.value);
		Assert.Equal(0.75f, PlayerPrefs.GetFloat("SET_AUDIO_MusicVol"));
		Assert.False(page.TGL_Sound.isOn);

		// Power save back on: no vSync, the frame rate capped.
		Runner.Press("SettingsUI", "PowerSave_Changed", "true");
		// Turning power save on turns vSync off and caps the frame rate at 30 or 60.
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Contains(Application.targetFrameRate, new[] { 30, 60 });

		// A volume at half or below stays as set when the page opens again; its toggle reads off.
		Runner.Press("SettingsUI", "MusicVolume_Changed", "0.3");
		Runner.Back();
		Runner.Press("SettingsUI", "NavigateToSelf");
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("SET_AUDIO_MusicVol"));
		Assert.False(page.TGL_Music.isOn);
		Assert.Empty(Errors);
	}

	/// <summary>On a fresh install (no stored volume) the mute override's unmute brings the volume back.</summary>
	[Fact]
	public void MuteOverrideOffRestoresTheVolume()
	{
		var s = Scene.Settings;
		float db;
		s.MuteOverride(true);
		Assert.True(s.MasterMixer.GetFloat("musicVol", out db));
		Assert.Equal(-80f, db, 3);
		// Both groups must come back at 0 dB, not stay at -80.
		s.MuteOverride(false);
		Assert.True(s.MasterMixer.GetFloat("musicVol", out db));
		Assert.Equal(0f, db, 3);
		Assert.True(s.MasterMixer.GetFloat("soundVol", out db));
		Assert.Equal(0f, db, 3);
	}

	[Fact]
	public void RateReviewAfterProgressConfirmOpensMarketAndIsNotAskedAgain()
	{
		Runner.Wait(1);
		Runner.Back();
		// Before enough progress the rate prompt is hidden; unlocking floor 10 makes it show the
		// next time the menu opens.
		Assert.False(Menu.RateReviewUI.gameObject.activeSelf);
		Runner.Press("Menu", "Resume");

		Game.Slime.GetSlimeMeta(10).Unlocked = true;
		Runner.Back();
		Assert.True(Menu.RateReviewUI.gameObject.activeSelf);

		// Declined: no link, still asked.
		Runner.Press("RateReview", "ShowReview");
		Assert.Contains("Rate & review", Runner.Print("Dialogs"));
		// Cancel logs no market link and leaves Reviewed unset, so the prompt is still offered.
		var log = Logged(() => Runner.Press("DLG_GenericConfirm", "Cancel"));
		Assert.DoesNotContain(log, l => l.Contains("market://"));
		Assert.False(Game.Coordinator.HasState("Reviewed"));

		Runner.Press("RateReview", "ShowReview");
		log = Logged(() => Runner.Press("DLG_GenericConfirm", "Confirm"));
		// Confirm opens the store page for SceneBuilder.AndroidAppId through startActivity and
		// records Reviewed, which keeps the prompt hidden from then on.
		Assert.Contains("startActivity: market://details?id=" + SceneBuilder.AndroidAppId, log);
		Assert.True(Game.Coordinator.HasState("Reviewed"));
		Assert.False(Menu.RateReviewUI.gameObject.activeSelf);

		Runner.Press("Menu", "Resume");
		Runner.Wait(1);
		Runner.Back();
		Assert.False(Menu.RateReviewUI.gameObject.activeSelf);
		Assert.Empty(Errors);
	}

	[Fact]
	public void MenuLinksOpenTheirUrls()
	{
		Runner.Back();
		var log = Logged(() =>
		{
			Runner.Press("Menu", "OpenMore");
			Runner.Press("Menu", "OpenFacebook");
			Runner.Press("Menu", "OpenTwitter");
			Runner.Press("Menu", "OpenSharkJump");
		});
		// The More link is logged through startActivity and matched without the first two
		// characters of its URL; the other three go through OpenURL with the whole URL.
		Assert.Contains("startActivity: " + Game.GetPaymentURL(ResourceSet.PaymentTypes.MoreGames).Substring(2), log);
		foreach (var link in new[] { ResourceSet.PaymentTypes.Facebook, ResourceSet.PaymentTypes.Twitter, ResourceSet.PaymentTypes.SharkJump })
			Assert.Contains("OpenURL: " + Game.GetPaymentURL(link), log);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SwitchWorldsShowsUnlockedTabsAndIsBlockedDuringPrestigeFlight()
	{
		Runner.Wait(1);
		// No world tab shows at the start; after Larvae level 3 and hydra level 1 are set, the
		// missions tab shows.
		foreach (var tab in new[] { "HatcheryTab", "MissionsTab", "PrestigeTab", "EnergyTab" })
			Assert.False(GameRunner.Find(tab).activeInHierarchy, tab);
		Game.Larvae.Level = 3;
		Game.Energy.NexusLevel = 1;
		Runner.Frame();
		Assert.True(GameRunner.Find("MissionsTab").activeInHierarchy);
		// A hidden tab's page can't be reached: the hatchery's tab shows at the tutorial's end.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("UIGame", "NavigateToHatchery"));
		Assert.Same(UI.TowerUI, UI.SubManager.Active);
		UI.HatcheryUI.Button.gameObject.SetActive(true);

		// Each page switch also sets Game.ActiveWorld to that page's world and brings
		// TimeSinceActiveWorld back to about zero.
		Runner.Press("UIGame", "NavigateToHatchery");
		Assert.Same(UI.HatcheryUI, UI.SubManager.Active);
		Assert.Same(Game.Larvae, Game.ActiveWorld);
		Assert.InRange(Game.TimeSinceActiveWorld, 0f, 0.1f);
		Runner.Press("UIGame", "NavigateToFood");
		Assert.Same(Game.Insight, Game.ActiveWorld);
		Runner.Press("UIGame", "NavigateToEnergy");
		Assert.Same(Game.Energy, Game.ActiveWorld);
		Runner.Press("UIGame", "NavigateToTower");
		Assert.Same(UI.TowerUI, UI.SubManager.Active);
		Assert.Same(Game.Slime, Game.ActiveWorld);

		// Once a prestige flight has begun, neither the tower tab nor back leaves the prestige
		// page, and its active tab stays up.
		Runner.Press("UIGame", "NavigateToPrestige");
		Runner.Press("PrestigeUI", "BeginPrestige");
		Runner.Press("UIGame", "NavigateToTower");
		Runner.Back();
		Assert.Same(UI.PrestigeUI, UI.SubManager.Active);
		Assert.True(UI.PrestigeUI.Tab_Active.IsActive);
		Assert.Empty(Errors);
	}

	[Fact]
	public void GenericDialogsGiveResultsAndTapOutsideClosesAfterAMoment()
	{
		Runner.Wait(1);
		var dialogs = Game.DialogBoxes.Manager;
		// A PointerEventData with no event system acts as a tap on the panel outside the dialog.
		var tapOutside = new PointerEventData(null);

		Game.ShowMessage("Hello", "Just so you know");
		Runner.Frame();
		Assert.Contains("Just so you know", Runner.Print("Dialogs"));
		Runner.Press("DLG_GenericMessage", "Hide");
		Assert.Null(dialogs.Active);

		var results = new List<bool>();
		// Each confirm box passes its result to the callback: true for Confirm, false for Cancel.
		Game.ShowConfirm("Sure?", "Go ahead?", results.Add);
		Runner.Press("DLG_GenericConfirm", "Confirm");
		Game.ShowConfirm("Sure?", "Go ahead?", results.Add);
		Runner.Press("DLG_GenericConfirm", "Cancel");
		Assert.Equal(new[] { true, false }, results);

		// A tap outside in the first 0.3 s is the opening tap; later it closes without a result.
		Game.ShowConfirm("Sure?", "Go ahead?", results.Add);
		Runner.Frame();
		dialogs.OnPointerClick(tapOutside);
		Runner.Frame();
		Assert.Same(Game.DialogBoxes.DLG_GenericConfirm, dialogs.Active);
		Runner.Wait(0.3f);
		dialogs.OnPointerClick(tapOutside);
		Runner.Frame();
		Assert.Null(dialogs.Active);
		// Closing by a tap outside gives the callback nothing, so the count stays at 2.
		Assert.Equal(2, results.Count);

		// The action box's button takes the player to its target.
		Game.ShowAction("Frogs", "Visit the hatchery", null, UI.HatcheryUI);
		Runner.Press("DLG_GenericAction", "ShowAction");
		Assert.Null(dialogs.Active);
		Assert.Same(UI.HatcheryUI, UI.SubManager.Active);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AbacusBeadFollowsTheDragAndPushesItsNeighbour()
	{
		Runner.Back();
		Runner.Wait(0.5f);
		var abacus = GameRunner.Find("Abacus").GetComponent<UIAbacus>();
		var beads = abacus.WoodItems;
		// x0 and next are the starting positions of beads 1 and 2, at least Separation apart,
		// allowing 0.001 for float error.
		float x0 = beads[1].localPosition.x, next = beads[2].localPosition.x;
		Assert.True(next - x0 >= abacus.Separation - 0.001f);

		var cam = Camera.main;
		Vector2 from = cam.WorldToScreenPoint(beads[1].position);
		// The drag ends 0.5 units to the right of bead 2, in screen points, and runs by calling
		// the abacus's pointer handlers in the order the event system would.
		Vector2 to = cam.WorldToScreenPoint(beads[2].position + Vector3.right * 0.5f);
		var drag = new PointerEventData(null) { position = from };
		abacus.OnPointerDown(drag);
		abacus.OnBeginDrag(drag);
		drag.position = to;
		drag.delta = to - from;
		abacus.OnDrag(drag);
		abacus.OnEndDrag(drag);
		Runner.Frame();

		// Bead 1 follows past its old spot, and bead 2 is pushed on, keeping at least Separation
		// between them.
		Assert.True(beads[1].localPosition.x > x0 + 0.5f);
		Assert.True(beads[2].localPosition.x - beads[1].localPosition.x >= abacus.Separation - 0.001f);
		Assert.True(beads[2].localPosition.x > next);
		Assert.Empty(Errors);
	}

	[Fact]
	public void OpenDialogDimsTheScreenBehindItUntilClosed()
	{
		var dim = Game.DialogBoxes.Manager.DimPanel.GetComponent<UnityEngine.UI.Graphic>();
		var clear = dim.color;
		Game.ShowMessage("Note", "Dim behind me");
		Runner.Wait(1);
		// While the dialog shows, the dim panel's red is 0.3 and its alpha is unchanged; after
		// closing, the colour is back exactly.
		Assert.Equal(0.3f, dim.color.r, 2);
		Assert.Equal(clear.a, dim.color.a, 2);
		Runner.Press("DLG_GenericMessage", "Hide");
		Runner.Wait(1);
		Assert.Equal(clear, dim.color);
	}
}
