using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Frog hatchery world: the frog lays eggs and builds rooms on random tower floors. Levels 0 to 2
/// are the three hires, paid in coins; later levels are paid in eggs. Every few levels the frog
/// evolves, which lets it build on one floor higher.
/// </summary>
public class WLarvaeFrog : World {
    /// <summary>
    /// Time stamp for levels and evolutions reached before this run.
    /// </summary>
    const float LongAgo = -1000f;

    /// <summary>
    /// Levels bought with coins (the helper hires); the first evolution's segments.
    /// </summary>
    const int HireCount = 3;

    /// <summary>
    /// Rooms are shared out over at most this many random floors per update.
    /// </summary>
    const int MaxSpawnPicks = 8;

    public ResourceItem Larvae;
    public int Level;
    public int Evolution;

    // Costs follow WEnergy's pattern (a base times a power of the level): hires cost 10^(level+2)
    // coins like SlimeMeta.Cost_Bonus; from the first egg level on, 10 eggs times 1.5 per level.
    static readonly Number LevelCost_Base = Number.Ten;
    static readonly double LevelCost_Pow = 1.5;

    // Eggs: 0.1 per second per level, doubled by each evolution (SlimeMeta's HatchFactor of 2).
    // Rooms: 0.1 per second per level, so each level adds six rooms a minute.
    static readonly double EggsPerLevel = 0.1;
    static readonly double SpawnsPerLevel = 0.1;

    Number spawnProgress;
    float levelUpTime = LongAgo;
    float evolutionTime = LongAgo;
    readonly List<float> levelTimes = new List<float>();

    public float TimeSinceLevelUp {
        get { return Time.time - levelUpTime; }
    }

    public float TimeSinceEvolution {
        get { return Time.time - evolutionTime; }
    }

    /// <summary>
    /// Time since the frog reached that level; -1 for a level not reached yet.
    /// </summary>
    public float TimeSinceLevel(int level) {
        if (level > Level)
            return -1f;
        if (level < 0 || level >= levelTimes.Count)
            return Time.time - LongAgo;
        return Time.time - levelTimes[level];
    }

    #region Evolution table

    /// <summary>
    /// Evolution 0 is the three hires; each later evolution takes one level more than the one
    /// before it (3, 4, 5, ...).
    /// </summary>
    public static int GetSegmentCount(int evoId) {
        return HireCount + Mathf.Max(evoId, 0);
    }

    /// <summary>
    /// First level of an evolution: 0, 3, 7, 12, 18, ...
    /// </summary>
    public static int GetStartingLevel(int evoId) {
        if (evoId <= 0)
            return 0;
        return HireCount * evoId + evoId * (evoId - 1) / 2;
    }

    public static int GetEvolutionId() {
        return GetEvolutionId(global::Game.Instance.Larvae.Level);
    }

    public static int GetEvolutionId(int level) {
        int evoLevel;
        return GetEvolutionId(level, out evoLevel);
    }

    /// <summary>
    /// The evolution a level belongs to, and the level's segment within it.
    /// </summary>
    public static int GetEvolutionId(int level, out int evoLevel) {
        var id = 0;
        while (GetStartingLevel(id + 1) <= level)
            id++;
        evoLevel = Mathf.Max(level - GetStartingLevel(id), 0);
        return id;
    }

    #endregion

    public ResourceSet Cost_Level() {
        return Cost_Level(Level);
    }

    /// <summary>
    /// Cost of going from level to level + 1.
    /// </summary>
    public ResourceSet Cost_Level(int level) {
        var factor = Game.Technology.State.Income_EvoCostFactor;
        if (level < HireCount)
            return new ResourceSet(Currency.Coins, Number.Pow10(level + 2) * factor);

        return new ResourceSet(Currency.Frog,
            LevelCost_Base * Number.Pow(LevelCost_Pow, (double) level - HireCount) * factor);
    }

    /// <summary>
    /// Eggs per second.
    /// </summary>
    public Number GetIncomePerSecond() {
        return (Number) (EggsPerLevel * Level) * Number.Pow(2.0, Evolution);
    }

    /// <summary>
    /// Rooms built per second.
    /// </summary>
    public Number GetSpawnPerSecond() {
        return (Number) (SpawnsPerLevel * Level);
    }

    /// <summary>
    /// Highest floor the frog builds on: floor 1 once a helper is hired, one higher per committed
    /// evolution; -1 before the first hire.
    /// </summary>
    public int GetMaxSpawnId() {
        if (Level <= 0)
            return -1;
        return Mathf.Min(Evolution + 1, Game.Slime.SlimeMetaCount - 1);
    }

    public bool LevelUp(bool warn) {
        var cost = Cost_Level();
        if (!Game.Consume(cost)) {
            if (warn)
                Game.Coordinator.NotifyResourceRequired(cost.ResourceId);
            return false;
        }

        PerformLevelUp();
        return true;
    }

    /// <summary>
    /// A level without paying for it.
    /// </summary>
    public void PerformLevelUp() {
        Level++;
        levelUpTime = Time.time;
        while (levelTimes.Count < Level)
            levelTimes.Add(LongAgo);
        levelTimes.Add(levelUpTime);

        Game.Coordinator.NotifyFrogLevel(Level);
        // Coins fly from the newly filled charge while it fills (0.2 s to 0.7 s after the level).
        Game.GameUI.HatcheryUI.MakeCoinDelivery(0.7f, 0.5f, 0.3f);
    }

    /// <summary>
    /// Takes on the evolution of the current level; safe to call every frame.
    /// </summary>
    public void CommitEvolution() {
        var id = GetEvolutionId(Level);
        if (id == Evolution)
            return;

        Evolution = id;
        evolutionTime = Time.time;
    }

    public override void SimUpdate(ref SimTime dt) {
        Larvae.Amount += GetIncomePerSecond() * (Number) dt.DT * dt.IncomeFactor;

        spawnProgress += GetSpawnPerSecond() * (Number) dt.DT * dt.IncomeFactor;
        var whole = Number.Floor(spawnProgress);
        if (whole >= Number.One) {
            spawnProgress -= whole;
            Spawn(whole);
        }

        base.SimUpdate(ref dt);
    }

    /// <summary>
    /// Shares rooms out over random unlocked floors 1..GetMaxSpawnId, one pick per room up to
    /// MaxSpawnPicks picks; rooms with no unlocked floor to go to are lost.
    /// </summary>
    void Spawn(Number count) {
        var floors = new List<int>();
        var maxId = GetMaxSpawnId();
        for (var f = 1; f <= maxId; f++) {
            if (Game.Slime.IsUnlocked(f))
                floors.Add(f);
        }
        if (floors.Count == 0)
            return;

        var picks = count >= (Number) MaxSpawnPicks ? MaxSpawnPicks : (int) count.ValueD;
        var share = Number.Floor(count / (Number) picks);
        for (var i = 0; i < picks; i++) {
            var amount = i < picks - 1 ? share : count - share * (Number) (picks - 1);
            var floorId = floors[Random.Range(0, floors.Count)];
            var info = Game.Slime.GetSlimeMeta(floorId).PassiveSpawn(amount);
            Game.GameUI.HatcheryUI.NotifySpawn(floorId, info);
        }
    }

    public override void NotifyPrestige() {
        Larvae.Amount = Number.Zero;
        Level = 0;
        Evolution = 0;
        spawnProgress = Number.Zero;
        ResetTimes();
        base.NotifyPrestige();
    }

    /// <summary>
    /// Levels and the evolution held now count as reached long ago.
    /// </summary>
    void ResetTimes() {
        levelUpTime = LongAgo;
        evolutionTime = LongAgo;
        levelTimes.Clear();
    }

    public static void Serialize(Serializer serializer, WLarvaeFrog frog) {
        ResourceItem.Serialize(serializer, frog != null ? frog.Larvae : null);

        var level = frog != null ? frog.Level : 0;
        var evolution = frog != null ? frog.Evolution : 0;
        var spawnProgress = frog != null ? frog.spawnProgress : Number.Zero;

        serializer.Serialize(ref level);
        serializer.Serialize(ref evolution);
        Number.Serialize(serializer, ref spawnProgress);

        if (frog != null && serializer.IsReading) {
            frog.Level = level;
            frog.Evolution = evolution;
            frog.spawnProgress = spawnProgress;
            frog.ResetTimes();
        }
    }
}
