/*
 * Tests that drive the game only through Runner: Wait advances game time, Frame runs one frame,
 * Print reads the text of a named object and Press fires a named action. Tap and SkipTutorial are
 * shared steps built on these calls. Each test checks the dialog or info bar text at set times and
 * ends by asserting that no errors were logged.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The tutorial and story conversations, and the hints when a resource is missing.</summary>
public class TutorialTests : GameTest
{
	DialogManager Speech { get { return Game.Coordinator.DialogManager; } }

	void Tap()
	{
		// A pointer-down with no event system. The following frame lets the dialog react before
		// the next assert reads its text.
		Speech.OnPointerDown(new PointerEventData(null));
		Runner.Frame();
	}

	void SkipTutorial()
	{
		// Sets the tutorial step to 200, then waits a second before the test's own conversations
		// begin.
		SetTutorialStep(200);
		Runner.Wait(1);
	}

	[Fact]
	public void StartConversationTypesTapCompletesAndFloorTapsStepTheTutorialOn()
	{
		const string welcome = "Welcome to your new hotel! Tap the ground floor to collect coins.";
		// After 0.2 s the welcome line is still typing, so part of it is shown but not the whole
		// line. The tap below completes it.
		Runner.Wait(0.2f);
		var shown = Runner.Print("DialogManager");
		Assert.Contains("Welcome", shown);
		Assert.DoesNotContain(welcome, shown);
		Tap();
		Assert.Contains(welcome, Runner.Print("DialogManager"));
		// This line is not skippable: it stays until the player has tapped for coins.
		Runner.Wait(1);
		Tap();
		Runner.Wait(1);
		Assert.Contains(welcome, Runner.Print("DialogManager"));

		// Twenty coin taps on the ground floor move the tutorial on to its next line.
		for (int i = 0; i < 20; i++)
			Runner.Press("Floor0", "TapMoney");
		Runner.Wait(3);
		Assert.Contains("Keep tapping! The first floor costs 50 coins.", Runner.Print("DialogManager"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void StoryLineDismissesOnSecondTapAfterItsMinimumAndConversationOncePlaysOnce()
	{
		SkipTutorial();
		Game.Coordinator.NotifyStar(0);
		Runner.Wait(0.1f);
		// The first tap completes the typing. The second comes before the line's minimum time, so
		// the line stays. After 0.5 s, the third tap dismisses it.
		Tap();
		Tap();
		Assert.Contains("1 star! The guests love the hotel.", Runner.Print("DialogManager"));
		Runner.Wait(0.5f);
		Tap();
		Runner.Wait(1);
		Assert.Equal("", Runner.Print("DialogManager"));

		// Count 1 on counter "Once" lets the conversation play the first time only, so the second
		// BeginConversation shows nothing.
		Game.Coordinator.DynamicCounters = new[] { "Once" };
		var once = new GameObject("Once").AddComponent<ConversationOnce>();
		once.Counter = "Once";
		once.Count = 1;
		once.Conversation = new ConversationData { Instances = new[] {
			new ConversationData.Instance { Character = new DCharacterVariant(Speech.Characters[0], 0), Text = "Only once" } } };
		Game.Coordinator.BeginConversation(once);
		Runner.Wait(1);
		Assert.Contains("Only once", Runner.Print("DialogManager"));
		Speech.CancelSpeech();
		Runner.Wait(1);
		Game.Coordinator.BeginConversation(once);
		Runner.Wait(1);
		Assert.Equal("", Runner.Print("DialogManager"));
		Assert.Empty(Errors);
	}

	/// <summary>A conversation about the scaffolding plays on, and its "delay 0.5" waits half a second in any culture.</summary>
	[Fact]
	public void ScaffoldingConversationPlaysAndItsDelayCountsSecondsInAnyCulture()
	{
		SkipTutorial();
		var culture = CultureInfo.CurrentCulture;
		// German writes decimals with a comma, so "0.5" must be read culture-independently to mean
		// half a second. The finally block restores the culture for other tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			var conv = new GameObject("Delayed").AddComponent<ConversationInstance>();
			conv.Conversation = new ConversationData { Instances = new[] {
				new ConversationData.Instance { Character = new DCharacterVariant(Game.Coordinator.References.Internal, -1), Text = "delay 0.5" },
				new ConversationData.Instance { Character = new DCharacterVariant(Speech.Characters[0], 0), Text = "Later" } } };
			Game.Coordinator.BeginConversation(conv, UI.TowerUI.Scaffolding);
			// At 0.3 s the delay still holds, and by 1.8 s "Later" shows.
			Runner.Wait(0.3f);
			Assert.Equal("", Runner.Print("DialogManager"));
			Runner.Wait(1.5f);
			Assert.Contains("Later", Runner.Print("DialogManager"));
			Assert.Empty(Errors);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void MissingResourceShowsHintThatLeadsToItsWorld()
	{
		SkipTutorial();
		Game.Coordinator.NotifyResourceRequired(Currency.Food);
		Runner.Frame();
		Assert.Contains(Game.GetResource(Currency.Food).Name + " required", Runner.Print("InfoBar"));
		// The hint's pointer switches to the food world's UI.
		Runner.Press("InfoBar", "ShowPointer");
		Assert.Same(UI.FoodUI, UI.SubManager.Active);
		Runner.Wait(0.5f);
		Assert.False(UI.InfoBarUI.gameObject.activeSelf);

		// Insight before prestige is affordable: earn coins first; the bar hides itself after 5 s.
		Game.Coordinator.NotifyResourceRequired(Currency.PrestigeActive);
		Runner.Frame();
		Assert.Contains("Earn more coins to unlock prestige", Runner.Print("InfoBar"));
		Runner.Wait(5.5f);
		Assert.False(UI.InfoBarUI.gameObject.activeSelf);

		// Coins: the hand taps the trail, and stops once a dialog opens.
		Game.Coordinator.NotifyResourceRequired(Currency.Coins);
		Runner.Wait(0.5f);
		var hand = Game.Coordinator.Context.Hand;
		Assert.Equal(HandPointer.Actions.Press, hand.Action);
		Game.ShowMessage("Note", "A dialog");
		Runner.Wait(0.5f);
		Assert.Equal(HandPointer.Actions.Stop, hand.Action);
		Assert.Empty(Errors);
	}
}
