/*
 * Runs the energy world: energy builds up each simulation step to a capacity and is spent on
 * abilities and three capped upgrade tracks, and the nexus level drives generation. At nexus level
 * 0 a timed drill must finish; it then raises the level to 1 and grants 1,000 energy, and later
 * levels are bought. Each ability has a Meta_ method that prices and sizes it without side
 * effects, and an Invoke or Upgrade method that pays through SpendOrWarn and then applies the
 * effect. NotifyPrestige resets energy and nexus, and Serialize stores timer, energy, nexus and
 * upgrade levels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class WEnergy : World {
    /// <summary>
    /// Cost is what an ability spends and Amount its result; Currency.Special marks values that are
    /// not delivered as such, such as warp hours. CurAmount is the current upgrade bonus in
    /// percent, and a None cost marks a failed action.
    /// </summary>
    public struct AbilityMetaData {
        public ResourceSet Cost;
        public Number CurAmount;
        public ResourceSet Amount;
        public bool IsNone { get { return Cost.IsNone; } }

        public static readonly AbilityMetaData None = new AbilityMetaData {
            Cost = ResourceSet.None,
            CurAmount = Number.Zero,
            Amount = ResourceSet.None
        };
    }

    public static readonly Number N800 = (Number) 800;
    public static readonly Number N1000 = (Number) 1000;
    public static readonly Number N2000 = (Number) 2000;
    public static readonly Number N4000 = (Number) 4000;
    public static readonly Number N10000 = (Number) 10000;
    public static readonly Number N16000 = (Number) 16000;
    public static readonly Number N60_60 = (Number) (60 * 60);
    public static readonly Number RushDuration = (Number) 14400;
    public static readonly Number WarpDuration = (Number) 7200;

    public int NexusLevel;
    public ResourceItem Energy;
    public ResourceItem EnergyTotal;
    public int Level_Capacity;
    public int Level_Generation;
    public int Level_Abilities;

    public ResourceSet[] LevelCost_Override = new ResourceSet[] {
        new ResourceSet(Currency.Coins, Number.Pow10(7))
    };

    public ResourceSet LevelCost_Base = new ResourceSet(Currency.Energy, Number.OneHundred);
    public double LevelCost_Pow = 3;
    /// <summary>
    /// -1 means no drill is running; from 0 up it counts simulated seconds since the drill began.
    /// </summary>
    public double DrillTimer = -1;


    public bool IsDrilling {
        get { return DrillTimer >= 0; }
    }

    public float DrillDuration {
        get { return Game.Technology.State.Duration_Drill; }
    }


    public float TimeTillDrillEnd {
        get { return (float) (DrillDuration - DrillTimer); }
    }

    public float TimeSinceDrill {
        get { return (float) (DrillTimer); }
    }

    public float EnergyPercent {
        get { return Number.Clamp01F(Energy.Amount / GetCapacity()); }
    }

    public float TimeTillFill {
        // With capacity 4,000, 1,000 stored and 0.1 per second, this gives 3,000 / 0.1 = 30,000 s.
        get { return (float) ((GetCapacity() - Energy.Amount) / GetIncomePerSecond()).ValueD; }
    }

    public bool IsDrillReady {
        // A drill can start only before the first nexus level, after larvae evolution reaches 1,
        // and while none is running.
        get {
            return NexusLevel == 0
                && Game.Larvae.Evolution >= 1
                && !IsDrilling;
        }
    }

    public bool IsDrillDone {
        get { return NexusLevel >= 1; }
    }

    public Number GetBonusN_Diminishing(float bonusCap, int level, int max) {
        // Both curves give 1 at level 0 and 1 + bonusCap at max. Exponent 1.543 front-loads gains
        // (half way reaches about 66% of the cap), while 0.2405 back-loads them (half way reaches
        // about 15%). The callers below clamp level to 10.
        return (Number) (1f + (1 - Mathf.Pow(1f - (float) level / max, 1.543f)) * bonusCap);
    }

    public Number GetBonusN_Exponential(float bonusCap, int level, int max) {
        return (Number) (1f + (1 - Mathf.Pow(1f - (float) level / max, 0.2405f)) * bonusCap);
    }

    public Number Bonus_Capacity() {
        return Bonus_Capacity(Level_Capacity);
    }

    public Number Bonus_Capacity(int level) {
        // Capacity reaches 10 times at level 10 and about 2.38 at level 5.
        return GetBonusN_Exponential(9f, Mathf.Min(level, 10), 10);
    }

    public Number Bonus_Generation() {
        return Bonus_Generation(Level_Generation);
    }

    public Number Bonus_Generation(int level) {
        // Generation reaches 2 at level 10 and about 1.66 at level 5.
        return GetBonusN_Diminishing(1f, Mathf.Min(level, 10), 10);
    }

    public Number Bonus_Abilities() {
        return Bonus_Abilities(Level_Abilities);
    }

    public Number Bonus_Abilities(int level) {
        return GetBonusN_Diminishing(.6f, Mathf.Min(level, 10), 10);
    }

    public Number GetCapacity() {
        var gs = global::Game.Instance.Technology;
        // At level 0 with no capacity upgrades, (4,000 × 1 + 0) × 1 gives 4,000 energy.
        return (N4000 * Bonus_Capacity() + gs.State.Capacity_Energy)
            * gs.State.Capacity_EnergyFactor;
    }

    public Number GetIncomePerSecond() {
        // Level 0 produces nothing; level 3 with generation bonus 1 produces 0.3 per second.
        return (Number) (.1f * NexusLevel) * Bonus_Generation();
    }

    public ResourceSet Cost_LevelNexus() {
        // Override entries price the first levels, so with the default single entry level 0 (the
        // drill) costs 10^7 coins.
        if (NexusLevel < LevelCost_Override.Length)
            return LevelCost_Override[NexusLevel];

        // Before the first prestige, levels 5 and above return None.
        if (Game.Stats.PrestigeCount == 0
            && NexusLevel >= 5)
            return ResourceSet.None;

        // With the defaults, level n costs 100 × 3^(n−1) energy: level 1 costs 100 and level 3
        // costs 900.
        return LevelCost_Base * Number.Pow(LevelCost_Pow, (double) NexusLevel - LevelCost_Override.Length);
    }

    public AbilityMetaData Meta_Coins() {
        // Coins equal to four hours (14,400 s) of slime income, scaled by ability power and the
        // abilities bonus.
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N800),
            Amount = new ResourceSet(Currency.Coins, 
                Game.Slime.GetIncomePerSecond()
                * RushDuration
                * Game.Technology.State.Power_AbilityProduce * Bonus_Abilities())
        };
    }

    public AbilityMetaData Meta_FrogLvl() {
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N1000),
            Amount = new ResourceSet(Currency.Frog, Number.Zero)
        };
    }

    /// <summary>
    /// visual selects the displayed amount for previews, and the Invoke path passes false to use
    /// the actual amount.
    /// </summary>
    public AbilityMetaData Meta_DblFood(bool visual = true) {
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N800),
            Amount = new ResourceSet(Currency.Food,
                GetAmount(Game.Insight.Food, visual)
                * Game.Technology.State.Power_AbilityClone * Bonus_Abilities())
        };
    }

    /// <summary>
    /// The amount is capped at the current larvae: a computed 5,000 with 2,000 larvae yields 2,000.
    /// </summary>
    public AbilityMetaData Meta_CloneE(bool visual = true) {
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N16000),
            Amount = new ResourceSet(Currency.Frog,
                Number.Min(
                    Game.Larvae.GetIncomePerSecond()
                    * RushDuration
                    * Number.TwentyFive
                    * Game.Technology.State.Power_AbilityClone * Bonus_Abilities(),
                    GetAmount(Game.Larvae.Larvae, visual)))
        };
    }

    public AbilityMetaData Meta_CloneG(bool visual = true) {
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N1000),
            Amount = new ResourceSet(Currency.Special,
                Game.Insight.GetGathererCount(visual)
                * Game.Technology.State.Power_AbilityClone * Bonus_Abilities())
        };
    }

    Number GetAmount(ResourceItem res, bool visual) {
        return visual ? res.GetDisplayAmount(true) : res.Amount;
    }

    /// <summary>
    /// Triangular price baseCost × (level+1)(level+2)/2, so level 0 costs 200, level 1 costs 600
    /// and level 2 costs 1,200. Level 10 and above returns None.
    /// </summary>
    ResourceSet GetCost(float baseCost, int level) {
        if (level >= 10)
            return ResourceSet.None;

        return new ResourceSet(Currency.Energy, (Number) (baseCost * ((level + 1) * (2 + level) / 2)));
    }

    /// <summary>
    /// Amount is the next level's gain in percent: capacity from level 0 to 1 adds about 22.5. At
    /// level 10 the clamp makes the gain 0.
    /// </summary>
    public AbilityMetaData Meta_UCapacity() {
        return new AbilityMetaData {
            Cost = GetCost(200, Level_Capacity),
            CurAmount = Bonus_Capacity() * Number.OneHundred,
            Amount = new ResourceSet(Currency.Special,
                (Bonus_Capacity(Level_Capacity + 1)
                 - Bonus_Capacity(Level_Capacity)) * Number.OneHundred)
        };
    }

    public AbilityMetaData Meta_UGeneration() {
        return new AbilityMetaData {
            Cost = GetCost(200, Level_Generation),
            CurAmount = Bonus_Generation() * Number.OneHundred,
            Amount = new ResourceSet(Currency.Special,
                (Bonus_Generation(Level_Generation + 1)
                 - Bonus_Generation(Level_Generation)) * Number.OneHundred)
        };
    }

    public AbilityMetaData Meta_UAbilities() {
        return new AbilityMetaData {
            Cost = GetCost(200, Level_Abilities),
            CurAmount = Bonus_Abilities() * Number.OneHundred,
            Amount = new ResourceSet(Currency.Special,
                (Bonus_Abilities(Level_Abilities + 1)
                 - Bonus_Abilities(Level_Abilities)) * Number.OneHundred)
        };
    }

    public AbilityMetaData Meta_Warp() {
        // Amount is in hours: 7,200 s / 3,600 gives 2 before power and bonus.
        return new AbilityMetaData {
            Cost = new ResourceSet(Currency.Energy, N2000),
            Amount = new ResourceSet(Currency.Special, 
                WarpDuration / N60_60 
                * Game.Technology.State.Power_AbilityWarp * Bonus_Abilities())
        };
    }

    /// <summary>
    /// Pays first; if payment fails, nothing is delivered and None is returned, which callers can
    /// test with IsNone.
    /// </summary>
    public AbilityMetaData InvokeIncome(AbilityMetaData meta) {
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        Game.Deliver((Game.ResourceDelivery) meta.Amount);
        return meta;
    }

    public AbilityMetaData InvokeCoins() {
        return InvokeIncome(Meta_Coins());
    }

    public AbilityMetaData InvokeFrogLvl() {
        var meta = Meta_FrogLvl();
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        Game.Larvae.PerformLevelUp();
        return meta;
    }

    public AbilityMetaData InvokeDblFood() {
        return InvokeIncome(Meta_DblFood(false));
    }

    public AbilityMetaData InvokeCloneE() {
        return InvokeIncome(Meta_CloneE(false));
    }

    public AbilityMetaData InvokeCloneG() {
        var meta = Meta_CloneG(false);
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        // Clone factor counts the existing gatherers as one, so adding an amount equal to the
        // gatherer count doubles every stage.
        var clones = Number.One + meta.Amount.Amount / Game.Insight.GetGathererCount(false);
        for (var i = 0; i < Game.Insight.Stages.Count; i++) {
            var stage = Game.Insight.Stages[i];
            // Each stage gains count × (clones − 1): an amount of 10 over 20 gatherers gives
            // clones 1.5, so a stage of 8 gains 4.
            stage.Count.Deliver((Number) stage.Count * (clones - Number.One), 1, 1);
        }

        return meta;
    }

    public AbilityMetaData InvokeWarp() {
        var meta = Meta_Warp();
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        // Simulates the whole warp span in one step from the current time; 2 hours advance 7,200
        // s.
        var dt = new SimTime(null, SimTime.Modes.Game) {
            OldTime = Game.time,
            NewTime = Game.time + (meta.Amount.Amount * N60_60).ValueD
        };

        // The energy amount read before the step is written back after it, so energy income from
        // the warp is not kept.
        var e = Game.GetResource(Currency.Energy);
        var amt = e.Amount;
        Game.SimUpdate(ref dt);
        e.Amount = amt;

        var gameUI = global::Game.Instance.GameUI;
        gameUI.Overlay_TimeWarp.NavigateToSelf();

        return meta;
    }

    public AbilityMetaData UpgradeCapacity() {
        var meta = Meta_UCapacity();
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        // The cost was computed at the old level, so each payment matches the level being left.
        Level_Capacity++;
        return meta;
    }

    public AbilityMetaData UpgradeGeneration() {
        var meta = Meta_UGeneration();
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        Level_Generation++;
        return meta;
    }

    public AbilityMetaData UpgradeAbilities() {
        var meta = Meta_UAbilities();
        if (!SpendOrWarn(meta.Cost))
            return AbilityMetaData.None;

        Level_Abilities++;
        return meta;
    }

    public void DeliverEnergy(Number amount) {
        // Only stored energy is clamped to capacity: delivering 500 with 200 of room adds 200 to
        // Energy and 500 to EnergyTotal.
        Energy.Amount = Number.Min(Energy.Amount + amount, GetCapacity());
        EnergyTotal.Amount += amount;
    }

    public bool SpendOrWarn(ResourceSet cost) {
        if (!Game.Consume(cost)) {
            // The coordinator is told which resource was lacking.
            Game.Coordinator.NotifyResourceRequired(cost.ResourceId);
            return false;
        }

        return true;
    }

    public bool BeginDrill() {
        // Valid only at nexus level 0 with no drill running. It pays the level-0 price, then
        // starts the timer at 0.
        if (NexusLevel > 0 || IsDrilling) {
            Debug.LogError("Drill already started!");
            return false;
        }

        if (!Game.Consume(Cost_LevelNexus()))
            return false;

        DrillTimer = 0;
        return true;
    }

    void UnlockNexus() {
        // Called from SimUpdate once the timer reaches DrillDuration; resetting the timer to -1
        // makes IsDrilling false.
        DrillTimer = -1;
        NexusLevel++;
        DeliverEnergy(Number.OneThousand);
    }

    public bool LevelNexus() {
        if (!Game.Consume(Cost_LevelNexus()))
            return false;

        NexusLevel++;
        return true;
    }

    public override void SimUpdate(ref SimTime dt) {
        // Energy per step is income per second × energy factor × step seconds: 0.3/s × 1 × 60 s
        // gives 18.
        DeliverEnergy(GetIncomePerSecond()
            * global::Game.Instance.Technology.State.Income_EnergyFactor
            * (Number) dt.DT);

        // The timer follows simulated time, so one long step can finish the drill at once.
        // DrillDuration comes from the upgrade state, 7,200 s in Identity.
        if (IsDrilling) {
            DrillTimer += dt.DT;
            if (DrillTimer >= DrillDuration)
                UnlockNexus();
        }

        base.SimUpdate(ref dt);
    }

    /// <summary>
    /// This override does not reset the three upgrade levels.
    /// </summary>
    public override void NotifyPrestige() {
        Energy.Amount = Number.Zero;
        EnergyTotal.Amount = Number.Zero;
        NexusLevel = 0;
        DrillTimer = -1;
        base.NotifyPrestige();
    }

    /// <summary>
    /// Reading and writing share one fixed order: drill timer as a float, energy, total energy,
    /// nexus level, then three level bytes. With a null target, defaults are written (timer -1,
    /// level 0, zero bytes), so the layout stays the same.
    /// </summary>
    public static void Serialize(Serializer serializer, WEnergy energy) {
        var nexusLevel = energy != null ? energy.NexusLevel : 0;
        var drillTimer = energy != null ? energy.DrillTimer : (double) -1;

        drillTimer = serializer.SerializeInline((float) drillTimer);
        if (energy != null)
            energy.DrillTimer = drillTimer;

        ResourceItem.Serialize(serializer, energy != null ? energy.Energy : null);
        ResourceItem.Serialize(serializer, energy != null ? energy.EnergyTotal : null);

        serializer.Serialize(ref nexusLevel);

        // NexusLevel is assigned only when reading, while the drill timer above is assigned on
        // both paths.
        if (energy != null && serializer.IsReading)
            energy.NexusLevel = nexusLevel;

        if (energy != null) {
            // The levels are passed by ref, so they are read or written in place.
            serializer.SerializeLQB(ref energy.Level_Capacity);
            serializer.SerializeLQB(ref energy.Level_Generation);
            serializer.SerializeLQB(ref energy.Level_Abilities);
        }
        else {
            serializer.SerializeInline((byte) 0);
            serializer.SerializeInline((byte) 0);
            serializer.SerializeInline((byte) 0);
        }
    }
}
