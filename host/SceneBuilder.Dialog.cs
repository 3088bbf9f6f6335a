// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The Coordinator: the tutorial and story conversations, their loops, characters and commands.</summary>
public static partial class SceneBuilder
{
	/// <summary>
	/// Shared by the builders in this class. BuildCoordinator sets these fields, Say compares
	/// against chInternal, and Loop and BuildDialogManager read them. Each build overwrites them,
	/// so BuildDialogManager sees the current scene's characters only if BuildCoordinator has
	/// already run for that scene.
	/// </summary>
	static DCharacter chInternal, chBoss, chFrog;

	static Coordinator BuildCoordinator(Game game)
	{
		var co = Make<Coordinator>("Coordinator", game);
		co.BreadCrumbs = Make<BreadCrumbs>("BreadCrumbs", co);
		co.DynamicStateNames = new[] { "Reviewed" };

		// Characters; the Internal one speaks the commands.
		chInternal = Character(co, "Internal", DCharacter.Positions.Centre);
		// Boss stands on the left and Frog on the right, with Internal (made just above) at the
		// centre. All three must exist before the first Say call, because Say reads chInternal to
		// choose each line's variant.
		chBoss = Character(co, "Boss", DCharacter.Positions.Left);
		chFrog = Character(co, "Frog", DCharacter.Positions.Right);
		// The Internal character is also handed to the coordinator directly. It is the same object
		// whose lines carry the tap commands below.
		co.References = new Coordinator.ReferenceData { Internal = chInternal };

		// Each tutorial conversation goes under one shared Tutorial object and into its own field
		// of the dialog data. A conversation mixes spoken text with Internal lines such as "tapui
		// Scaffolding" or "tapslice 1".
		var d = new Coordinator.DialogData();
		var tut = Obj("Tutorial", co).transform;
		d.CONV_GameStart = Conv(tut, "GameStart", Say(chBoss, "Welcome to your new hotel! Tap the ground floor to collect coins."));
		d.CONV_F1Wait = Conv(tut, "F1Wait", Say(chBoss, "Keep tapping! The first floor costs 50 coins."));
		d.CONV_F1Build = Conv(tut, "F1Build", Say(chBoss, "You can afford the first floor. Build it!"), Say(chInternal, "tapui Scaffolding"));
		// F1Done, F2Wait, OpenHatch, Hire1, HireDone and Stars each open with an Internal
		// "tapcancel" line. The conversation listed just before each of them ends with a tap line.
		d.CONV_F1Done = Conv(tut, "F1Done", Say(chInternal, "tapcancel"), Say(chBoss, "Our first floor! Slimes will rent rooms here."));
		d.CONV_StarReveal = Conv(tut, "StarReveal", Say(chBoss, "Guests rate the hotel with stars. Grow it to earn more of them."));
		d.CONV_F1BRoom = Conv(tut, "F1BRoom", Say(chBoss, "Build rooms on the first floor so more slimes pay rent."), Say(chInternal, "tapslice 1"));
		d.CONV_F2Wait = Conv(tut, "F2Wait", Say(chInternal, "tapcancel"), Say(chBoss, "Save up rent for the second floor."));
		d.CONV_F2Build = Conv(tut, "F2Build", Say(chBoss, "The second floor is ready to build!"), Say(chInternal, "tapui Scaffolding"));
		d.CONV_OpenHatch = Conv(tut, "OpenHatch", Say(chInternal, "tapcancel"), Say(chFrog, "Ribbit! Come see the hatchery."), Say(chInternal, "tapui Hatchery"));
		d.CONV_Hire1 = Conv(tut, "Hire1", Say(chInternal, "tapcancel"), Say(chFrog, "Hire a helper and I will build rooms for you."), Say(chInternal, "tapui Evolve"));
		d.CONV_HireDone = Conv(tut, "HireDone", Say(chInternal, "tapcancel"), Say(chFrog, "Thanks! Now back to the tower."), Say(chInternal, "tapui Tower"));
		d.CONV_Stars = Conv(tut, "Stars", Say(chInternal, "tapcancel"), Say(chBoss, "More stars bring richer guests. Keep building!"));

		// Loop 0: the first run; loop 1: every run after a prestige.
		var loop0 = Loop(co, "Loop0", null);
		// Loop 0 alone gets PrestigeDone and the drill conversation, which are set after Loop
		// returns, and it has no BeginLoop conversation. Loop 1's BeginLoop sits directly under
		// the coordinator rather than under the loop object.
		loop0.PrestigeDone = Conv(loop0.transform, "PrestigeDone", Say(chBoss, "Off to a new planet! Your insight will make everything faster."));
		loop0.InterceptDrill = Conv(loop0.transform, "Drill", Say(chBoss, "The drill is running. Let us see what lies below."), Say(chInternal, "beginDrill"));
		var loop1 = Loop(co, "Loop1", Conv(co.transform, "BeginLoop", Say(chBoss, "A new planet, a new hotel. Let us build it even higher!")));
		// The array order matches the loop numbering above. Loop 1 is also the default loop.
		d.Loops = new[] { loop0, loop1 };
		d.DefaultLoop = loop1;
		co.Dialog = d;
		return co;
	}

	/// <summary>
	/// Each character is a child named "CHR_" plus its name, with one blank avatar sprite and its
	/// own speech sound.
	/// </summary>
	static DCharacter Character(Coordinator co, string name, DCharacter.Positions position)
	{
		var ch = Make<DCharacter>("CHR_" + name, co);
		ch.Name = name;
		ch.Pitch = 1f;
		ch.Position = position;
		ch.AvatarSprites = new[] { BlankSprite() };
		ch.SpeechAudio = Sound("Speech", ch);
		return ch;
	}

	/// <summary>
	/// Internal lines get variant -1 and every other line gets variant 0. The test is against the
	/// static chInternal, so that field must already hold this build's character.
	/// </summary>
	static ConversationData.Instance Say(DCharacter who, string text)
	{
		return new ConversationData.Instance {
			Character = new DCharacterVariant(who, who == chInternal ? -1 : 0),
			Text = text,
		};
	}

	/// <summary>A conversation object under parent, its lines spoken in order.</summary>
	static ConversationInstance Conv(Transform parent, string name, params ConversationData.Instance[] lines)
	{
		var c = Make<ConversationInstance>(name, parent);
		// The lines array is stored as passed. A Conv call with no lines gives an empty array,
		// because of params.
		c.Conversation = new ConversationData { Instances = lines };
		return c;
	}

	/// <summary>A story loop: its star and frog conversations and the conditions that start the others.</summary>
	static C_Loop Loop(Coordinator co, string name, Conversation beginLoop)
	{
		// Loop is called once per loop. Each loop gets its own five star, three frog and five
		// condition conversations, with the same names inside every loop object.
		var loop = Make<C_Loop>(name, co);
		var t = loop.transform;
		loop.BeginLoop = beginLoop;
		var stars = new List<Conversation>();
		// The star text comes from the index. For example, i = 0 gives "1 star! The guests love
		// the hotel." and i = 2 gives "3 stars! ...".
		for (int i = 0; i < 5; i++)
			stars.Add(Conv(t, "Star" + (i + 1), Say(chBoss, (i + 1) + (i == 0 ? " star" : " stars") + "! The guests love the hotel.")));
		loop.Stars = stars.ToArray();
		loop.FrogLevels = new Conversation[] {
			Conv(t, "Frog1", Say(chFrog, "One helper hired!")),
			Conv(t, "Frog2", Say(chFrog, "Two helpers: rooms go up faster.")),
			Conv(t, "Frog3", Say(chFrog, "Three helpers! Next I can evolve.")),
		};
		// Each condition pairs a page with exactly one required state. DrillReady and Prestige use
		// PageIds.Any instead of a specific page.
		loop.Conditions = new[] {
			Condition(t, "Hatchery", C_LCondition.PageIds.Hatch, "HatcheryUnlock", Say(chFrog, "This is the hatchery. Level me up to build rooms faster.")),
			Condition(t, "Missions", C_LCondition.PageIds.Missions, "MissionsUnlock", Say(chBoss, "Send gatherers on missions to bring back food.")),
			Condition(t, "DrillReady", C_LCondition.PageIds.Any, "DrillReady", Say(chBoss, "The drill is ready. Let us dig for energy!")),
			Condition(t, "Energy", C_LCondition.PageIds.Energy, "EnergyUnlock", Say(chBoss, "The hydra makes energy. Spend it on abilities.")),
			Condition(t, "Prestige", C_LCondition.PageIds.Any, "PrestigeAfford", Say(chBoss, "We can afford a prestige now: fly to a new planet for insight.")),
		};
		return loop;
	}

	static C_LCondition Condition(Transform parent, string name, C_LCondition.PageIds page, string state, params ConversationData.Instance[] lines)
	{
		// The condition's conversation is a child of the condition object and takes a "Talk"
		// suffix, for example "HatcheryTalk".
		var c = Make<C_LCondition>(name, parent);
		c.PageId = page;
		c.ReqStates = new[] { state };
		c.Conversation = Conv(c.transform, name + "Talk", lines);
		return c;
	}

	/// <summary>The speech bubble templates and the hand, under the canvas.</summary>
	static DialogManager BuildDialogManager(Transform canvas, Coordinator co)
	{
		var dm = Fill(Make<DialogManager>("DialogManager", canvas));
		// The Speech and SpeechRight templates are built the same way. Each has a CanvasGroup
		// added on the template's own object, an avatar, and a bubble that holds the name, the
		// text and the tap cue.
		var templates = new List<DDialogTemplate>();
		foreach (var name in new[] { "Speech", "SpeechRight" })
		{
			var tpl = Make<DDialogTemplate>(name, dm);
			tpl.Group = tpl.gameObject.AddComponent<CanvasGroup>();
			tpl.Avatar = Make<Image>("Avatar", tpl);
			tpl.SpeechBubble = Panel("Bubble", tpl);
			tpl.NameText = Make<Text>("Name", tpl.SpeechBubble);
			tpl.SpeechText = Make<Text>("Text", tpl.SpeechBubble);
			tpl.TapCue = Make<CanvasGroup>("TapCue", tpl.SpeechBubble);
			// The tap cue is the only transform animated after the text.
			tpl.AnimateAfterText = new Transform[] { tpl.TapCue.transform };
			templates.Add(tpl);
		}
		dm.Templates = templates.ToArray();
		// The characters are listed as boss, frog, internal. They are read from the static fields,
		// so they are null or stale unless BuildCoordinator ran first.
		dm.Characters = new[] { chBoss, chFrog, chInternal };
		co.DialogManager = dm;

		// The hand is made under the canvas with the same false flag that FloorBonus uses for its
		// prefab. It is stored on the coordinator as its HandPrefab.
		var hand = Make<HandPointer>("Hand", canvas, false);
		hand.HandSprite = Make<Image>("HandSprite", hand);
		co.HandPrefab = hand;
		return dm;
	}
}
