using System;
using System.Collections;
using System.Collections.Generic;
using CoordinatorUtil;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Manages the game flow and tutorial.
/// </summary>
public class Coordinator : MonoBehaviour
{
    [Serializable]
    public struct ReferenceData
    {
        public DCharacter Internal;
    }

    public class ContextData
    {
        public HandPointer Hand;
    }

    [Serializable]
    public class DialogData
    {
        // Monologues

        public Conversation CONV_GameStart;

        public Conversation CONV_F1Wait;
        public Conversation CONV_F1Build;
        public Conversation CONV_F1Done;
        public Conversation CONV_StarReveal;
        public Conversation CONV_F1BRoom;

        public Conversation CONV_F2Wait;
        public Conversation CONV_F2Build;

        public Conversation CONV_OpenHatch;
        public Conversation CONV_Hire1;
        public Conversation CONV_HireDone;

        public Conversation CONV_Stars;

        public C_Loop[] Loops;
        public C_Loop DefaultLoop;
    }

    /// <summary>
    /// Game is at a point right after the tutorial.
    /// </summary>
    public const int Id_TutDone = 100;

    /// <summary>
    /// Pointing hand.
    /// </summary>
    public HandPointer HandPrefab;
    /// <summary>
    /// Internal Dialog handler.
    /// </summary>
    public DialogManager DialogManager;
    /// <summary>
    /// Managed by code dialogs.
    /// </summary>
    public DialogBoxManager DialogBoxManager;
    /// <summary>
    /// References of use
    /// </summary>
    public ReferenceData References;
    /// <summary>
    /// Metaphors.
    /// </summary>
    public BreadCrumbs BreadCrumbs;
    /// <summary>
    /// Tutorial text buffer.
    /// </summary>
    public UITTutBuffer TutBuffer;
    /// <summary>
    /// Storyline script.
    /// </summary>
    public DialogData Dialog;

    /// <summary>
    /// Game context.
    /// </summary>
    public ContextData Context = new ContextData();
    /// <summary>
    /// Static states for dialogs.
    /// </summary>
    private uint conditionState = 0;
    /// <summary>
    /// Runtime only game flags
    /// </summary>
    public string[] DynamicStateNames;
    /// <summary>
    /// Runtime only game flags
    /// </summary>
    private uint dynamicState = 0;
    /// <summary>
    /// Runtime only game counters.
    /// </summary>
    public string[] DynamicCounters;
    /// <summary>
    /// Game state counters.
    /// </summary>
    private int[] dynamicCountStates = new int[0];
    /// <summary>
    /// Storyline co-routine
    /// </summary>
    private Coroutine routine;
    /// <summary>
    /// 0 is nothing, every the next id needs to be filled before this value.
    /// </summary>
    private short tutorialId = 0;
    /// <summary>
    /// For restarting the storyline after a skip.
    /// </summary>
    private short lastTutId = 0;
    /// <summary>
    /// Last tower anim state.
    /// </summary>
    private string towerAnimState;

    /// <summary>
    /// Currently finding conversation data
    /// </summary>
    private List<int> _convIds = new List<int>();
    /// <summary>
    /// Currently playing dialog.
    /// </summary>
    private ConversationExecution convActive;
    /// <summary>
    /// Keeps storyelements alive while tutorial is running.
    /// </summary>
    private Scene.Busy convBusy;

    /// <summary>
    /// The game manager.
    /// </summary>
    public Game Game { get { return global::Game.Instance; } }

    /// <summary>
    /// Whether an overlay is active, direct access to this value to be immediate, game coordinator handles this stuff with a delay.
    /// </summary>
    public bool IsOverlayActive
    {
        get { return Scene.Busy.CurrentBusyId > 0; }
    }

    /// <summary>
    /// Returns the currently active loop for the storyline.
    /// </summary>
    /// <returns></returns>
    public C_Loop GetLoop()
    {
        // PrestigeCount picks the loop; past the last entry the final loop repeats. With 3 loops
        // and 5 prestiges, loopId is 2. An empty Loops array makes the upper bound -1 and the
        // index fails.
        int loopId = Mathf.Clamp(Game.Stats.PrestigeCount, 0, Dialog.Loops.Length - 1);
        C_Loop loopState = Dialog.Loops[loopId];
        // A null slot in Loops falls back to DefaultLoop, so gaps in the array are allowed.
        if (loopState == null)
        {
            loopState = Dialog.DefaultLoop;
        }
        return loopState;
    }

    /// <summary>
    /// Whether a boolean has been read.
    /// </summary>
    /// <param name="stateId"></param>
    /// <returns></returns>
    public bool HasCondition(int stateId)
    {
        // Shifts an int, so a stateId of 32 or more wraps modulo 32 and aliases a lower bit; a
        // negative id gives an unrelated bit. Only ids 0 to 31 are distinct.
        uint mask = (uint)(1 << stateId);
        return (this.conditionState & mask) != 0;
    }

    /// <summary>
    /// Read a boolean, returns whether the value was changed.
    /// </summary>
    /// <param name="stateId"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool SetCondition(int stateId, bool value)
    {
        uint prev = conditionState;

        // Same 32-bit mask as HasCondition: condition index i maps to bit i, so a loop with more
        // than 32 conditions reuses bits and marks unrelated conditions as played.
        uint mask = (uint)(1 << stateId);

        if (value)
            conditionState |= mask;
        else
            conditionState &= ~mask;

        // Comparing the whole word reports a change only when the bit actually flipped, so setting
        // an already-set condition returns false.
        return prev != conditionState;
    }

    private int GetStateId(string state, string[] states)
    {
        // Returns -1 when the name is not in the list; callers pass that id on without checking.
        return ArrayExt.IndexOf(states, state);
    }

    public bool HasState(int stateId)
    {
        uint mask = (uint)(1 << stateId);
        return (this.dynamicState & mask) != 0;
    }

    public bool HasState(string state)
    {
        return HasState(GetStateId(state, DynamicStateNames));
    }

    public bool SetState(string state, bool value)
    {
        uint prev = dynamicState;

        // An unknown name gives id -1, and 1 << -1 is bit 31, so every unknown name sets or clears
        // the same high bit.
        uint mask = (uint)(1 << GetStateId(state, DynamicStateNames));

        if (value)
            dynamicState |= mask;
        else
            dynamicState &= ~mask;

        return prev != dynamicState;
    }

    public int GetCounter(int stateId)
    {
        // One counter per name in DynamicCounters; an unknown name gives -1 and throws.
        if (dynamicCountStates.Length != DynamicCounters.Length)
            dynamicCountStates = new int[DynamicCounters.Length];
        return dynamicCountStates[stateId];
    }

    public int GetCounter(string state)
    {
        return GetCounter(GetStateId(state, DynamicCounters));
    }

    public bool SetCounter(string state, int value)
    {
        int stateId = GetStateId(state, DynamicCounters);
        int prev = GetCounter(stateId);

        if (prev == value)
            return false;

        dynamicCountStates[stateId] = value;
        return true;
    }

    /// <summary>
    /// Starts the storyline.
    /// </summary>
    public void StartTutorial()
    {
        if (routine != null)
            this.StopCoroutine(routine);

        routine = this.StartCoroutine(GameCoordinator());
    }

    /// <summary>
    /// Gets the current tutorial id.
    /// </summary>
    /// <returns></returns>
    public int TutorialId
    {
        get { return tutorialId; }
    }

    /// <summary>
    /// Get if a tutorial step has passed
    /// </summary>
    /// <param name="tutId"></param>
    /// <param name="endTutId"></param>
    /// <returns></returns>
    public bool IsSkip(short tutId = -1, short endTutId = -1)
    {
        // Passing an id both records it as lastTutId and raises the stored progress; calling with
        // no argument reuses the last id, so the bare IsSkip() calls in a wait loop test against
        // the step most recently entered.
        if (tutId == -1)
            tutId = lastTutId;
        else
            lastTutId = tutId;

        if (endTutId == -1)
            endTutId = tutId;

        // Progress only ever rises here; entering an earlier step never lowers tutorialId.
        if (tutId > tutorialId)
            tutorialId = tutId;

        // True once stored progress is past endTutId. With tutorialId 100 loaded from a save,
        // IsSkip(0, 100) is false but IsSkip(101) is true, so a save can resume mid-script.
        return tutorialId > endTutId;
    }

    /// <summary>
    /// Whether the provided tutorial has passed.
    /// </summary>
    /// <param name="tutId"></param>
    /// <returns></returns>
    public bool HasPassed(int tutId)
    {
        return tutorialId >= tutId;
    }

    /// <summary>
    /// Checks if dialogs should be played
    /// </summary>
    public void Update()
    {
        // Runs every frame: collects eligible story conditions, drops a conversation that no
        // longer applies, and starts the highest-priority one.
        C_Loop loopState = GetLoop();

        // Check if a conversation must be playing, but isnt.
        Conversation activeConversation = null;
        object convContext = null;
        int convArgument = -1;

        // activeConversation is always null at this point, so the scan always runs.
        if (activeConversation == null)
        {
            // Ask all conditions to find a valid monologue
            for (int i = 0; i < loopState.Conditions.Length; i++)
            {
                // A set bit means this condition's conversation already started in this loop; it
                // is not offered again until the bits are cleared on prestige.
                if (HasCondition(i))
                    continue;

                C_LCondition cond = loopState.Conditions[i];
                if (!cond.isActiveAndEnabled)
                    continue;

                if (!ConditionsMet(cond))
                    continue;

                // Indexes are added in ascending order, so the last entry is the highest index and
                // is treated as the highest priority.
                _convIds.Add(i);
            }
        }

        // Validate if an active dialog is wrong & kill it
        if (convActive != null)
        {
            bool cancelConv = false;

            // A UIScaffolding-bound conversation is cancelled once a conversation found this frame
            // (the one played below) differs from it.
            if (convActive.Context is UIScaffolding)
            {
                // Abort any UIScaffolding specific conversation if no longer active
                cancelConv = _convIds.Count > 0 && convActive.Conversation != loopState.Conditions[_convIds[_convIds.Count - 1]].Conversation;
            }
            else if (convActive.Context == loopState)
            {
                // ContextArgument holds the condition index that started this conversation, set
                // when it was created below.
                int id = convActive.ContextArgument;
                C_LCondition cond = loopState.Conditions[id];

                // Cancel any conversation which should no longer run.
                cancelConv = !ConditionsMet(cond);

                // A higher index found this frame outranks the running one, so the running
                // conversation is cut off.
                if (_convIds.Count > 0 && _convIds[_convIds.Count - 1] > id)
                {
                    // Cancel, if another conversation with higher priority was found.
                    cancelConv = true;
                }
            }

            if (cancelConv)
            {
                // Interrupt the other thing
                CancelConversation();
            }
        }

        if (activeConversation == null)
        {
            if (_convIds.Count > 0)
            {
                // Play highest priority conversation
                int id = _convIds[_convIds.Count - 1];
                activeConversation = loopState.Conditions[id].Conversation;
                convContext = loopState;
                convArgument = id;
            }
        }

        // Create game context
        if (activeConversation != null || convActive != null)
        {
            // Holds a Scene.Busy while any conversation is pending or playing, which makes
            // IsOverlayActive true; it is released as soon as both are gone.
            if (!convBusy.IsValid)
                convBusy = new Scene.Busy(10);
        }
        else
        {
            // Remove game busy status
            convBusy.Dispose();
        }

        // Start a conversation if no speech is on-going
        if (activeConversation != null &&
            convBusy.IsActive
            && convActive == null)
        {
            convActive = new ConversationExecution(this, activeConversation, true)
            {
                Context = convContext,
                ContextArgument = convArgument
            };

            // Every eligible condition this frame is marked played, not just the chosen one, so
            // lower-priority ones that matched together are skipped for good in this loop.
            if (convContext == loopState)
            {
                // Disable this monologue for the rest:
                for (int i = 0; i < _convIds.Count; i++)
                {
                    SetCondition(_convIds[i], true);
                }
            }
        }

        // A conversation whose speech has finished is disposed here so the next frame can pick
        // another.
        if (convActive != null && !convActive.IsWaiting(false))
        {
            // Done talking cancel
            CancelConversation();
        }

        // The list is per-frame scratch; clearing it keeps stale indexes from steering the next
        // frame.
        _convIds.Clear();
    }



    /// <summary>
    /// Cancels the currently active conversation.
    /// </summary>
    private void CancelConversation()
    {
        // Disposing ends the running speech before the reference is dropped; every new
        // conversation goes through here so only one plays at a time.
        if (convActive != null)
        {
            convActive.Dispose();
            convActive = null;
        }
    }

    private bool ConditionsMet(C_LCondition cond)
    {
        return cond.ConditionsMet(Game);
    }

    /// <summary>
    /// Tutorial script for first slime.
    /// </summary>
    /// <returns></returns>
    private IEnumerator GameCoordinator()
    {
        // Tutorial coroutine. Each wait loop also checks IsSkip(), so progress loaded from a save
        // makes the whole sequence fall through without waiting.
        var camManager = Singleton<Scene>.Instance.CameraManager;

        // Do tutorial for first time.
        if (!IsSkip(0, Id_TutDone) && Game.Larvae.Level == 0)
        {
            ResourceItem resCoins = Game.GetResource(Currency.Coins);

            SlimeMeta slime1 = Game.Slime.GetSlimeMeta(1);
            SlimeMeta slime2 = Game.Slime.GetSlimeMeta(2);
            SlimeMeta slime3 = Game.Slime.GetSlimeMeta(3);

            // Wait until the 'How to make a floor' is done.
            TutBuffer.SetHeight(240);

            // Scrolling, stars and the hatchery are hidden first and unlocked step by step below;
            // LimitAtLevel caps which floors the scaffolding may build.
            Game.GameUI.TowerUI.Scroll_Tower.enabled = false;
            Game.GameUI.TowerUI.Stars.SetEnabled(false);
            Game.GameUI.HatcheryUI.Button.gameObject.SetActive(false);
            Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = 1;

            if (!slime1.Unlocked)
            {
                Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = 0;

                using (var conv = Begin(Dialog.CONV_GameStart, false))
                {
                    // IsWaiting(10) ends the wait after ten seconds of speech even if the player
                    // has not reached twenty coins.
                    while (!IsSkip() && conv.IsWaiting(10) && resCoins < Number.Twenty)
                        yield return null;
                }

                while (!IsSkip() && resCoins < Number.Twenty)
                    yield return null;

                using (var waiter = new Waiter(0.5f))
                    while (!IsSkip() && waiter)
                        yield return null;

                Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = 1;
                // Each step waits for overlays to close so the next speech does not open over
                // another dialog.
                while (!IsSkip() && IsOverlayActive)
                    yield return null;

                using (var conv = Begin(Dialog.CONV_F1Wait, false))
                {
                    while (!IsSkip() && conv.IsWaiting() && !slime1.Unlocked && resCoins < Number.Fifty)
                        yield return null;
                }

                while (!IsSkip() && IsOverlayActive)
                    yield return null;

                using (var conv = Begin(Dialog.CONV_F1Build, false))
                {
                    while (!IsSkip() && conv.IsWaiting() && !slime1.Unlocked)
                        yield return null;
                }

                using (var waiter = new Waiter(0.5f))
                    while (!IsSkip() && waiter)
                        yield return null;

                while (!IsSkip() && IsOverlayActive)
                    yield return null;

                using (var conv = Begin(Dialog.CONV_F1Done))
                {
                    while (!IsSkip() && conv.IsWaiting(10))
                        yield return null;
                }
            }

            while (!IsSkip() && IsOverlayActive)
                yield return null;

            Game.GameUI.TowerUI.Stars.SetEnabled(true);

            TutBuffer.SetHeight(100);
            using (var conv = Begin(Dialog.CONV_StarReveal))
            {
                while (!IsSkip() && conv.IsWaiting(10))
                    yield return null;
            }

            // Begin room tutorial...
            while (slime1.SlimeCount < Number.Ten)
            {
                while (!IsSkip() && IsOverlayActive)
                    yield return null;

                // Give contextual hints
                Number startCount = slime1.SlimeCount.Amount;

                // Wait for event for purchase of first room
                using (var conv = Begin(Dialog.CONV_F1BRoom))
                {
                    while (!IsSkip() && conv.IsWaiting() && slime1.SlimeCount == startCount)
                        yield return null;
                }

                // Show hint again, if 5 seconds without action happen.
                using (var timer = new Waiter(5))
                    while (timer && slime1.SlimeCount < Number.Ten)
                    {
                        // The five-second idle timer restarts whenever a room is bought or the
                        // room cannot be afforded, so the hint only returns after five idle
                        // seconds while a purchase is possible.
                        if (startCount != slime1.SlimeCount || !Game.CanAfford(slime1.Cost_Room().AsResourceCost()))
                        {
                            timer.Reset();
                            startCount = slime1.SlimeCount;
                        }
                        yield return null;
                    }
            }

            if (!slime2.Unlocked)
            {
                // Wait until a few seconds "for the story".
                while (!IsSkip() &&
                        Game.Slime.GetSlimeMeta(1).TimeSinceUnlock < 13)
                {
                    yield return null;
                }

                TutBuffer.SetHeight(0);
                Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = 2;

                Game.GameUI.TowerUI.Scroll_Tower.enabled = true;
                Game.GameUI.TowerUI.BeginAutoScroll();

                // When affordability of floor two changes, the inner loop breaks and the outer one
                // restarts with the matching conversation, Build when affordable, Wait otherwise.
                while (!slime2.Unlocked)
                {
                    // Determine whether the ui has changed
                    bool beforeCanAfford = Game.Slime.CanAfford(slime2.Cost_BuildFloor());

                    using (var conv = Begin(beforeCanAfford ? Dialog.CONV_F2Build : Dialog.CONV_F2Wait, false))
                    {
                        while (!IsSkip() && conv.IsWaiting() && !slime2.Unlocked)
                        {
                            if (beforeCanAfford != Game.Slime.CanAfford(slime2.Cost_BuildFloor()))
                            {
                                break;
                            }

                            yield return null;
                        }
                    }
                }
            }
            else
            {
                // Skip second floor tutorial?
                TutBuffer.SetHeight(0);
                Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = 2;
            }

            // Raises progress to step 80; from here a resumed save skips the earlier waits.
            while (!IsSkip(80) && IsOverlayActive)
                yield return null;

            // Open up the final construction option       
            Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = Id_TutDone;

            Game.GameUI.TowerUI.Scroll_Tower.enabled = true;
            Game.GameUI.TowerUI.BeginAutoScroll();

            // Wait for purchase of second floor, the tutorial will end then.
            while (!IsSkip() &&
                    !slime3.Unlocked)
            {
                yield return null;
            }

            while (!IsSkip(80) && IsOverlayActive)
                yield return null;

            Game.GameUI.HatcheryUI.Button.gameObject.SetActive(true);
            // The hatchery lesson runs only while no larvae have been hired yet.
            if (Game.Larvae.Level == 0)
            {
                using (var conv = Begin(Dialog.CONV_OpenHatch))
                {
                    while (!IsSkip() &&
                            conv.IsWaiting() &&
                            !Game.GameUI.HatcheryUI.IsActive)
                    {
                        yield return null;
                    }
                }

                using (var conv = Begin(Dialog.CONV_Hire1))
                {
                    while (!IsSkip() &&
                            conv.IsWaiting() &&
                            Game.Larvae.Level == 0)
                    {
                        yield return null;
                    }
                }


                using (var conv = Begin(Dialog.CONV_HireDone))
                {
                    while (!IsSkip() &&
                            conv.IsWaiting(10) &&
                            !Game.GameUI.TowerUI.IsActive)
                    {
                        yield return null;
                    }
                }
            }

            // Go back to the tower view.
            while (!IsSkip(90) &&
                   !Game.GameUI.TowerUI.IsActive)
            {
                yield return null;
            }
        }

        // Step 101 shows the stars conversation once, then pauses a second.
        if (!IsSkip(101))
        {
            // Wait for rest of the game.
            Game.GameUI.TowerUI.Scaffolding.LimitAtLevel = Id_TutDone;

            using (var conv = Begin(Dialog.CONV_Stars))
            {
                while (!IsSkip() && conv.IsWaiting(10))
                    yield return null;
            }

            // Cooldown
            using (var waiter = new Waiter(1))
            {
                while (waiter)
                    yield return null;
            }
        }

        // Records step 110 once progress is not above 200; the repeated call stores it as
        // lastTutId.
        if (!IsSkip(110, 200))
        {
            IsSkip(110);
        }
    }

    /// <summary>
    /// A floor was built.
    /// </summary>
    public void NotifyBuildFloor(int floorId)
    {
        // Analytics failures are swallowed so a tracking error never interrupts building.
        try
        {
            Analytics.CustomEvent("floorBuild", new Dictionary<string, object>() {
                { "tower", floorId },
                { "atimeh", (float)Game.Stats.ActiveGameTime.TotalHours},
                { "ptimeh", (float)Game.Stats.TimeSincePrestige.TotalHours},
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// A room was build.
    /// </summary>
    public void NotifyBuildRoom(int floorId, bool first)
    {
    }

    /// <summary>
    /// A star was triggered.
    /// </summary>
    /// <param name="starId"></param>
    public void NotifyStar(int starId)
    {
        var loopState = GetLoop();

        // An out-of-range star id gives null, and Begin ignores null.
        var starConversation = starId < loopState.Stars.Length ? loopState.Stars[starId] : null;
        Begin(starConversation);
    }

    public void NotifyPrestige()
    {
        // Clear all states..
        dynamicState = 0;

        // Prestige wipes flags, counters and played conditions so the next loop's conversations
        // can play again.
        for (int i = 0; i < dynamicCountStates.Length; i++)
        {
            dynamicCountStates[i] = 0;
        }

        conditionState = 0;

        // Show other monologue?
        var loopState = GetLoop();
        if (loopState.BeginLoop != null)
        {
            Begin(loopState.BeginLoop);
        }
    }

    public void NotifyFrogLevel(int level)
    {
        // Levels are 1-based; level 1 maps to FrogLevels[0]. A level of 0 becomes -1 and fails the
        // indexer.
        level--;

        // Show frog level up monologue
        var loopState = GetLoop();
        Conversation conv = level < loopState.FrogLevels.Length ? loopState.FrogLevels[level] : null;

        if (conv != null)
        {
            Begin(conv);
        }
    }

    /// <summary>
    /// Returns true when the loop has its own prestige conversation; the caller is expected to skip
    /// its default handling then.
    /// </summary>
    public bool InterceptPrestige()
    {
        var loopState = GetLoop();
        var prestigeDone = loopState.PrestigeDone;

        if (prestigeDone == null) return false;

        Begin(prestigeDone);
        return true;
    }

    public bool InterceptDrillStart()
    {
        var loopState = GetLoop();
        var drill = loopState.InterceptDrill;

        if (drill == null) return false;

        Begin(drill);
        return true;
    }

    /// <summary>
    /// Executes the command from the dialog/monologue
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="execution"></param>
    public void ExecuteCommand(string cmd, CoordinatorUtil.ConversationExecution execution = null)
    {
        // Command text is matched by prefix in order and the matched prefix is removed, so the
        // remainder feeds the next check; one string can chain several commands.
        if (Consume(ref cmd, "hideslice"))
        {
            var floor = Game.GameUI.TowerUI.GetFloor(int.Parse(cmd));
            if (floor != null)
            {
                floor.gameObject.SetActive(false);
            }
        }

        if (Consume(ref cmd, "revealslice"))
        {
            var floor = Game.GameUI.TowerUI.RequireFloor(int.Parse(cmd));
            if (floor != null)
            {
                floor.gameObject.SetActive(true);
            }
        }

        // The trailing space is part of the prefix, so the number must follow one space.
        if (Consume(ref cmd, "tapslice "))
        {
            var floor = Game.GameUI.TowerUI.GetFloor(int.Parse(cmd));

            // Prefers the floor's spawn button; without one the floor itself gets the tap
            // animation.
            Component tapItem = floor != null ? (Component)floor.BTN_Spawn.BTN_Invoke : floor;
            if (tapItem == null)
                tapItem = floor;

            if (tapItem != null)
            {
                BeginTap(tapItem);
            }
        }

        if (Consume(ref cmd, "tapui "))
        {
            Component item = null;

            // TakeWord leaves the separating space on the remainder, so any following command in
            // the string starts with a space and no later prefix matches.
            switch (TakeWord(ref cmd))
            {
                case "Scaffolding":
                    item = Game.GameUI.TowerUI.Scaffolding.BTN_Build;
                    break;

                case "Tower":
                    item = Game.GameUI.TowerUI.Button;
                    break;

                case "Hatchery":
                    item = Game.GameUI.HatcheryUI.Button;
                    break;

                case "Gathering":
                    item = Game.GameUI.FoodUI.Button;
                    break;

                case "Prestige":
                    item = Game.GameUI.PrestigeUI.Button;
                    break;

                case "Energy":
                    item = Game.GameUI.EnergyUI.Button;
                    break;

                case "Evolve":
                    item = GetEvolveBtn();
                    break;

            }

            if (item != null)
            {
                BeginTap(item);
            }
        }

        if (Consume(ref cmd, "tapcancel") &&
            Context.Hand != null)
        {
            Context.Hand.Stop();
        }

        if (Consume(ref cmd, "beginDrill"))
        {
            // Navigates to the energy view even when the drill is not ready.
            if (Game.Energy.IsDrillReady)
            {
                Game.Energy.BeginDrill();
            }
            Game.GameUI.EnergyUI.NavigateToSelf();
        }

        if (Consume(ref cmd, "noskip") && execution != null)
        {
            execution.MakeNonSkippable();
        }

        if (Consume(ref cmd, "gameFinished"))
        {
            Game.ShowMessage("Congratulations!",
                "You have completed the sad tale of the rise and fall of the little green helper thing that never even got a name. " +
                "You may now continue the game and spread your chain of Hotels across the universe without his constant nagging and megalomaniacal dreams of grandeur getting in your way! " +
                "Thanks for playing!", null, null, "OK");
        }

        // Inside the prestige screen this starts its flow; elsewhere the prestige is performed
        // directly.
        if (Consume(ref cmd, "prestige"))
        {
            if (Game.GameUI.PrestigeUI.IsActive)
            {
                Game.Prestige.BeginPrestige();
            }
            else
            {
                Game.PerformPrestige();
            }
        }

        if (Consume(ref cmd, "play"))
        {
            switch (TakeWord(ref cmd))
            {
                case "ring":
                    Singleton<Scene>.Instance.AudioManager.RingSound.PlayOrNull();
                    break;
            }
        }

        if (Consume(ref cmd, "drilldlg") &&
            Game.Energy.IsDrillReady)
        {
            Game.ShowDrillDlg();
        }
    }

    /// <summary>
    /// Presses a ui element while the hand is active
    /// </summary>
    /// <param name="button"></param>
    private void BeginTap(Component button)
    {
        if (button != null)
        {
            RequireHand().DoPressAnim(button);
        }
    }

    /// <summary>
    /// Drags a ui element while the hand is active
    /// </summary>
    /// <param name="button"></param>
    private void BeginDrag(Component button)
    {
        if (button != null)
        {
            RequireHand().DoDragAnim(button);
        }
    }


    private MonoBehaviour GetEvolveBtn()
    {
        var hatch = Game.GameUI.HatcheryUI;

        var larvae = global::Game.Instance.Larvae;
        // Below level 3 the hand points to the next hire button for that level; from level 3 on it
        // points to evolve. Employees must hold at least three entries.
        return larvae.Level < 3 ? hatch.Employees[larvae.Level].BTN_Hire : (MonoBehaviour)hatch.BTN_Evolve;
    }

    /// <summary>
    /// Consume the text & return if it matches
    /// </summary>
    /// <param name="str"></param>
    /// <param name="cmd"></param>
    /// <returns></returns>
    private bool Consume(ref string str, string cmd)
    {
        // Ordinal-insensitive culture rules of StartsWith(string) apply; the prefix is
        // case-sensitive.
        if (!str.StartsWith(cmd))
            return false;

        str = str.Substring(cmd.Length);
        return true;
    }

    /// <summary>
    /// Takes a part out of the command.
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private string TakeWord(ref string str)
    {
        int idx = str.IndexOf(' ');
        if (idx == -1)
            idx = str.Length;

        string word = str.Substring(0, idx);

        str = str.Substring(idx);
        return word;
    }

    /// <summary>
    /// Creates a hand
    /// </summary>
    public HandPointer RequireHand()
    {
        if (Context.Hand == null)
        {
            // The hand is created lazily once and reused; it keeps the prefab's parent.
            Context.Hand = HandPrefab.Instantiate(HandPrefab.transform.parent, true, true);
        }

        return Context.Hand;
    }

    /// <summary>
    /// Playes a conversation.
    /// </summary>
    /// <param name="conversation"></param>
    /// <param name="cancelable"></param>
    /// <returns></returns>
    public ConversationExecution Begin(Conversation conversation, bool cancelable = true)
    {
        if (conversation == null) return null;

        // Any running conversation is disposed first, so a story trigger interrupts the current
        // one.
        CancelConversation();
        return convActive = new ConversationExecution(this, conversation, cancelable);
    }

    /// <summary>
    /// Playes a conversation.
    /// </summary>
    /// <param name="conversation"></param>
    /// <param name="context"></param>
    /// <param name="cancelable"></param>
    public void BeginConversation(Conversation conversation, object context = null, bool cancelable = true)
    {
        if (conversation == null) return;

        CancelConversation();
        // Begin already cancels, so the earlier CancelConversation is a repeat; context is
        // attached afterwards so the Update checks can match it.
        convActive = Begin(conversation, cancelable);
        convActive.Context = context;
    }

    /// <summary>
    /// Visually explains why a resource was required by pointing and explaning to the user what to click to get more.
    /// </summary>
    /// <param name="resourceId"></param>
    public void NotifyResourceRequired(Currency resourceId)
    {
        switch (resourceId)
        {
            case Currency.Coins:
                FlashButton(Game.GameUI.TowerUI.Button, Game.GameUI.TowerUI.GetTopFloor());
                break;

            case Currency.Frog:
                var eggs = Game.GetResource(Currency.Frog);
                Game.GameUI.InfoBarUI.Show(eggs.Name + " required", "Evolve your frog produce more slimes", Currency.Frog);
                break;

            case Currency.Food:
                var food = Game.GetResource(Currency.Food);
                Game.GameUI.InfoBarUI.Show(food.Name + " required", "Start more missions to get more " + food.Name, Currency.Food);
                break;

            case Currency.PrestigeActive:
                var prestige = Game.GetResource(Currency.PrestigeActive);
                if (Game.CanAfford(Game.Prestige.Cost_Prestige()))
                {
                    Game.GameUI.InfoBarUI.Show(prestige.Name + " required", "Prestige now to earn " + prestige.Name, Currency.PrestigeActive);
                }
                else
                {
                    Game.GameUI.InfoBarUI.Show(prestige.Name + " required", "Earn more coins to unlock prestige", Currency.PrestigeActive);
                }

                break;

            case Currency.Energy:
                var nrg = Game.GetResource(Currency.Energy);
                // If the nexus can still be levelled the hint points there, otherwise the player
                // is told to wait.
                if (!global::Game.Instance.Energy.Cost_LevelNexus().IsNone)
                {
                    Game.GameUI.InfoBarUI.Show("Energy required", "Level up your hydra to gain more " + nrg.Name, Currency.Energy);
                }
                else
                {
                    Game.GameUI.InfoBarUI.Show("Energy required", "You need to wait for more " + nrg.Name, Currency.None, nrg.Icon);
                }
                break;
        }
    }

    /// <summary>
    /// Get the UI to use for a currency.
    /// </summary>
    /// <param name="resourceId"></param>
    /// <returns></returns>
    public UIWorld GetUIForCurrency(Currency resourceId)
    {
        switch (resourceId)
        {
            case Currency.Coins:
                return Game.GameUI.TowerUI;

            case Currency.Frog:
                return Game.GameUI.HatcheryUI;

            case Currency.Food:
                return Game.GameUI.FoodUI;

            case Currency.PrestigeActive:
                return Game.GameUI.PrestigeUI;

            case Currency.Energy:
                return Game.GameUI.EnergyUI;
        }

        // Currencies without a dedicated view return null.
        return null;
    }

    /// <summary>
    /// Attracts the player towards the floor spawn zone.
    /// </summary>
    /// <param name="floorId"></param>
    public void ShowSlimesPointer(int floorId)
    {
        // Throws if the floor does not exist, since GetFloor's result is used directly.
        FlashButton(Game.GameUI.TowerUI.Button, Game.GameUI.TowerUI.GetFloor(floorId).BTN_Spawn.BTN_Invoke);
    }
    public void ShowResourcePointer(Currency resourceId)
    {
        switch (resourceId)
        {
            case Currency.Coins:
                FlashButton(Game.GameUI.TowerUI.Button, Game.GameUI.TowerUI.GetTopFloor());
                break;

            case Currency.Frog:
                FlashButton(Game.GameUI.HatcheryUI.Button, GetEvolveBtn());
                break;

            case Currency.Food:
                FlashButton(Game.GameUI.FoodUI.Button);
                break;

            case Currency.PrestigeActive:
                FlashButton(Game.GameUI.PrestigeUI.Button);
                break;

            case Currency.Energy:
                FlashButton(Game.GameUI.EnergyUI.Button);
                break;
        }
    }

    private void FlashButton(params MonoBehaviour[] items)
    {
        BreadCrumbs.FlashButton(items);
    }

    /// <summary>
    /// Field order tutorialId, dynamicState, conditionState is the save format; reordering breaks
    /// old saves. Counters and lastTutId are not saved.
    /// </summary>
    public static void Serialize(Serializer serializer, Coordinator coordinator)
    {
        // With no coordinator, zeros are written and read values are discarded, keeping the stream
        // aligned.
        short tutId = coordinator != null ? coordinator.tutorialId : (short)0;
        uint dynState = coordinator != null ? coordinator.dynamicState : 0;
        uint condState = coordinator != null ? coordinator.conditionState : 0;

        serializer.Serialize(ref tutId);
        serializer.Serialize(ref dynState);
        serializer.Serialize(ref condState);

        if (serializer.IsReading && coordinator != null)
        {
            coordinator.tutorialId = tutId;
            coordinator.dynamicState = dynState;
            coordinator.conditionState = condState;
        }
    }
}

namespace CoordinatorUtil
{
    /// <summary>
    /// Waits for a given time, can be used both as event or struct; keep it on the stack if possible!
    /// </summary>
    public struct Waiter : IDisposable
    {
        public float StartTime;
        public float Duration;

        public Waiter(float duration)
        {
            // Uses scaled Time.time, so pausing time scale stretches the wait.
            StartTime = Time.time;
            Duration = duration;
        }

        /// <summary>
        /// Lets a Waiter stand as a loop condition: true while time remains.
        /// </summary>
        public static implicit operator bool(Waiter waiter)
        {
            return waiter.IsWaiting();
        }

        public bool IsWaiting()
        {
            return Time.time < StartTime + Duration;
        }

        public void Reset()
        {
            StartTime = Time.time;
        }

        /// <summary>
        /// Empty on purpose so the Waiter fits a using block.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Destroys a game object on when the struct is disposed
    /// </summary>
    public struct DestroyOnDispose<T> : IDisposable
        where T : Component
    {
        public T Item;

        public DestroyOnDispose(T item)
        {
            Item = item;
        }

        public void Dispose()
        {
            // Destruction is deferred by Unity to the end of the frame.
            UnityEngine.Object.Destroy(Item.gameObject);
        }
    }

    /// <summary>
    /// Disable a game object on when the struct is disposed
    /// </summary>
    public struct DisableGOOnDispose<T> : IDisposable
        where T : Component
    {
        public T Item;

        public DisableGOOnDispose(T item)
        {
            Item = item;
        }

        public void Dispose()
        {
            Item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Disable a game object on when the struct is disposed
    /// </summary>
    public struct DisableOnDispose<T> : IDisposable
        where T : Behaviour
    {
        public T Item;

        public DisableOnDispose(T item)
        {
            Item = item;
        }

        public void Dispose()
        {
            Item.enabled = false;
        }
    }

    /// <summary>
    /// Creates a call to the DoPressAnim, which stops when the struct is disposed.
    /// </summary>
    public struct DoPressAnim : IDisposable
    {
        public HandPointer Hand;

        public DoPressAnim(HandPointer hand, Component item)
        {
            Hand = hand;
            Hand.DoPressAnim(item);
        }

        public DoPressAnim SetRotation(float rot)
        {
            Hand.SetRotation(rot);
            // Returns a copy of the struct; the hand is a reference, so later Dispose on either
            // copy stops the same hand.
            return this;
        }

        public void Dispose()
        {
            Hand.Stop();
            Hand = null;
        }
    }

    /// <summary>
    /// Adds a transform.
    /// </summary>
    public struct MakeDummy : IDisposable
    {
        public readonly Transform Transform;

        public MakeDummy(Vector3 pos)
        {
            Transform = new GameObject("Dummy").transform;
            Transform.position = pos;
        }

        public static implicit operator UnityEngine.Transform(MakeDummy item)
        {
            return item.Transform;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Transform.gameObject);
        }
    }

    /// <summary>
    /// Instance of a Dialog, inheritor, if there's no speech the monologue will cancel itself when there is no speech queued up.
    /// </summary>
    public struct DialogInstance : IDisposable
    {
        public readonly Coordinator Coordinator;
        public DialogManager.SpeechInstance Instance;

        public DialogInstance(Coordinator coordinator, DialogManager.SpeechInstance instance)
        {
            this.Coordinator = coordinator;
            Instance = instance;
        }

        public bool IsWaiting()
        {
            return Instance.IsActive;
        }

        public bool IsWaiting(float duration)
        {
            // Ends the wait after duration seconds of active speech even if it is still showing.
            return Instance.IsActive && Instance.TimeSinceActive < duration;
        }

        public void Dispose()
        {
            // Disposing cancels the speech, so leaving a using block cuts it off.
            Coordinator.DialogManager.CancelSpeech(Instance);
        }
    }
}
