/*
 * Exercises the hatchery page through taps: hiring helpers for coins, levelling and evolving the
 * frog for eggs, its walking workers and mirrored parts, the rooms it builds, idle gains and the
 * save. OpenHatchery writes level, evolution, coins and eggs straight into the game, clears timed
 * offers and forces the tab button and first-mission flag on. It then runs a frame and taps the
 * tab, so later presses act on a page already showing that state.
 */
using System.Linq;
using Xunit;

/// <summary>The frog hatchery: the helpers hired, the frog levelled and evolved, its rooms, the help text and its save.</summary>
public class HatcheryTests : GameTest
{
	WLarvaeFrog Frog { get { return Game.Larvae; } }

	/// <summary>The tutorial counts as done (as in a save past it).</summary>
	void SkipTutorial()
	{
		SetTutorialStep(200);
		Runner.Wait(0.5f);
	}

	/// <summary>The hatchery page, opened as its tab button does.</summary>
	void OpenHatchery(int level, int evolution, double coins, double eggs)
	{
		Frog.Level = level;
		Frog.Evolution = evolution;
		Game.Slime.Slime.Amount = (Number)coins;
		Frog.Larvae.Amount = (Number)eggs;
		Scene.AdvertManager.MaxAdItemCount = 0; // no timed offer unless a test adds one
		UI.HatcheryUI.Button.gameObject.SetActive(true); // as the tutorial's end shows it
		Game.Insight.HasCompletedMission = true; // the level and evolve buttons show after a first mission
		Runner.Frame();
		Runner.Press("UIGame", "NavigateToHatchery");
	}

	bool HireEnabled(int slot)
	{
		// Reads the hire button's interactable flag instead of tapping it, so a disabled button
		// can be checked without Press throwing.
		return GameRunner.Find("Employee" + slot + "/BTN_Hire").GetComponent<UnityEngine.UI.Button>().interactable;
	}

	[Fact]
	public void HiringHelpersPaysCoinsInTurnAndOnlyWhenAffordable()
	{
		// 150 coins: helper 1 costs 100, and helper 2 stays disabled until helper 1 is hired.
		OpenHatchery(0, 0, 150, 0);
		Assert.True(HireEnabled(1));
		Assert.False(HireEnabled(2));
		Assert.Contains("Hire helper 1 for 100", Runner.Print("Employee1"));

		Runner.Press("Employee1", "Hire");
		Assert.Equal(1, Frog.Level);
		Assert.Equal(50, Game.Slime.Slime.Amount.ValueD, 0);
		Runner.Wait(0.5f);
		Assert.Contains("Helper 1 hired", Runner.Print("Employee1"));
		Assert.False(HireEnabled(2));

		// After the hire 50 coins remain; helper 2 still can't be tapped, and neither level nor
		// coins change.
		Assert.Throws<System.ArgumentException>(() => Runner.Press("Employee2", "Hire"));
		Assert.Equal(1, Frog.Level);
		Assert.Equal(50, Game.Slime.Slime.Amount.ValueD, 0);
		Assert.Empty(Errors);
	}

	[Fact]
	public void WalkingHelpersKeepTheirWalkPlaying()
	{
		OpenHatchery(1, 0, 0, 0);
		var prefab = UI.HatcheryUI.WorkerPrefab;
		int walking = 0;
		for (int f = 0; f < 60; f++)
		{
			Runner.Frame();
			foreach (var w in prefab.transform.parent.GetComponentsInChildren<UILWorker>())
			{
				// Skips the template prefab and any worker not currently in its walk state.
				if (w == prefab || !w.Animator.GetCurrentAnimatorStateInfo(0).IsName("walk"))
					continue;
				walking++;
				Assert.False(w.Animator.GetNextAnimatorStateInfo(0).IsName("walk")); // no crossfade into the walk it plays
			}
		}
		// At least one walking worker must have been seen over the 60 frames, or the loop checked
		// nothing.
		Assert.True(walking > 0);
		Assert.Empty(Errors);
	}

	[Fact]
	public void MirroredFrogPartStaysUpright()
	{
		var part = UI.HatcheryUI.FrogAnim.FrogLevels[0].Transforms[0];
		// A part mirrored by a negative x scale must keep that scale after the frog animates for
		// 1.5 s.
		part.localScale = new UnityEngine.Vector3(-1, 1, 1);
		OpenHatchery(1, 0, 0, 0);
		Runner.Wait(1.5f);
		Assert.Equal(new UnityEngine.Vector3(-1, 1, 1), part.localScale);
	}

	[Fact]
	public void LevellingUpPaysEggsAndUnaffordableLevelWarnsAndChangesNothing()
	{
		SkipTutorial();
		// 48.5 eggs cover levels costing 10, 15 and 22.5, each 1.5 times the last, with 1 to
		// spare. LevelUp leaves 38.5, and LevelAll buys two more up to level 6, leaving about 1,
		// short of the next level.
		OpenHatchery(3, 1, 0, 10 + 15 + 22.5 + 1);
		Assert.Contains("Costs 10", Runner.Print("HatcheryUI"));

		Runner.Press("HatcheryUI", "LevelUp");
		Assert.Equal(4, Frog.Level);
		Assert.InRange(Frog.Larvae.Amount.ValueD, 38.5, 38.7); // and a few frames of eggs

		Runner.Press("HatcheryUI", "LevelAll");
		Assert.Equal(6, Frog.Level);
		var eggs = Frog.Larvae.Amount.ValueD;
		Assert.InRange(eggs, 1, 1.5);

		Runner.Press("HatcheryUI", "EvolveOrLevel");
		Assert.Equal(6, Frog.Level);
		// The refused EvolveOrLevel takes nothing, so the eggs can only have grown by income.
		Assert.InRange(Frog.Larvae.Amount.ValueD, eggs, eggs + 0.1);
		Assert.Contains("Eggs required", Runner.Print("InfoBar"));

		// With a timed offer on this page, LevelUp without enough eggs opens the offer dialog
		// instead of levelling.
		Scene.AdvertManager.AdItems.Add(new AdvertManager.AdItem { Page = UI.HatcheryUI, Tech = UI.HatcheryUI.Offer_BuffetTech, EndTime = UnityEngine.Time.time + 60 });
		Runner.Wait(1);
		Runner.Press("HatcheryUI", "LevelUp");
		Assert.Equal(6, Frog.Level);
		Assert.True(UI.DLG_Offer.IsActive);
		Assert.Empty(Errors);
	}

	[Fact]
	public void EvolvingAtTheLastSegmentRaisesEvolutionAndFrogBuildsRoomsUpToItsFloor()
	{
		SkipTutorial();
		for (int f = 1; f <= 3; f++)
			Game.Slime.GetSlimeMeta(f).Unlocked = true;
		// At level 2 with 10000 coins, hiring helper 3 makes Evolve available. The evolution count
		// rises only after the overlay has played for a while.
		OpenHatchery(2, 0, 10000, 0);
		Runner.Wait(0.5f);
		Assert.Contains("Frog Evolve", Runner.Print("HatcheryUI"));
		Assert.Equal(1, Frog.GetMaxSpawnId());

		Runner.Press("Employee3", "Hire");
		Runner.Wait(1.5f);
		Runner.Press("HatcheryUI", "Evolve");
		Assert.True(UI.Overlay_EvoFrog.IsActive);
		Assert.Equal(0, Frog.Evolution);
		Runner.Wait(3.5f);
		Assert.Equal(1, Frog.Evolution);
		Assert.Equal(2, Frog.GetMaxSpawnId());

		var before = Enumerable.Range(1, 3).Select(f => Game.Slime.GetSlimeMeta(f).SlimeCount.Amount.ValueD).ToArray();
		Runner.Wait(20);
		var added = Enumerable.Range(1, 3).Select(f => Game.Slime.GetSlimeMeta(f).SlimeCount.Amount.ValueD - before[f - 1]).ToArray();
		// At evolution 1 rooms are built on floors 1 and 2 only, 5 to 7 of them in 20 s; floor 3,
		// though unlocked, gets none.
		Assert.InRange(added[0] + added[1], 5, 7);
		Assert.Equal(0, added[2]);

		// 32 h away: eggs and rooms only for the idle-collect window, at its factor.
		var state = Game.Technology.State;
		// IdleCollectDuration times 60 times IdleCollectFactor gives the seconds of income
		// expected for the absence.
		double idle = state.IdleCollectDuration * 60 * state.IdleCollectFactor.ValueD;
		double eggs = Frog.Larvae.Amount.ValueD, rooms = Enumerable.Range(1, 2).Sum(f => Game.Slime.GetSlimeMeta(f).SlimeCount.Amount.ValueD);
		Runner.Background();
		Game.UpdateTime = System.DateTime.UtcNow.AddHours(-32);
		Runner.Foreground();
		Assert.Equal(idle * Frog.GetIncomePerSecond().ValueD, Frog.Larvae.Amount.ValueD - eggs, 2.0);
		Assert.Equal(idle * Frog.GetSpawnPerSecond().ValueD, Enumerable.Range(1, 2).Sum(f => Game.Slime.GetSlimeMeta(f).SlimeCount.Amount.ValueD) - rooms, 2.0);
		Assert.Empty(Errors);
	}

	[Fact]
	public void HelpTextShowsAndSaveKeepsLevelEvolutionAndEggs()
	{
		SkipTutorial();
		OpenHatchery(5, 1, 0, 1234);
		Runner.Press("HatcheryUI", "ShowInfo");
		Assert.Contains("Rooms for these slimes are being built automatically", Runner.Print("DLG_GenericMessage"));
		Game.Slime.GetSlimeMeta(1).Unlocked = true;
		Runner.Wait(3);

		// Quit then Restart loads the save; the eggs may only have grown by income since.
		Runner.Quit();
		Restart();
		Assert.Equal(5, Frog.Level);
		Assert.Equal(1, Frog.Evolution);
		Assert.InRange(Frog.Larvae.Amount.ValueD, 1234, 1300);
		Assert.Empty(Errors);
	}
}
