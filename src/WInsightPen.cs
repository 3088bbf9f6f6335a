using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Missions world: three offered missions are bought with eggs (the gatherers sent); each started
/// mission becomes an InsightStage that pays its food reward evenly over its duration.
/// </summary>
public class WInsightPen : World {
    [Serializable]
    public struct MissionData {
        public int MissionId;
        public ResourceSet Reward;
        public ResourceSet Cost;
        public TimeSpan Duration;
        public UIInsightStage StagePrefab;
        /// <summary>
        /// Food per second for each egg paid; the mission tab ranks neighbouring missions by it.
        /// </summary>
        public Number IncomePerCost;

        public string ComputeName() {
            return StagePrefab.name + " " + (MissionId + 1);
        }
    }

    /// <summary>
    /// Missions offered at once (the tab strip's three slots, GUITabManagerGat).
    /// </summary>
    public const int SlotCount = 3;

    /// <summary>
    /// Mission lengths in minutes; early missions only pick from the short end.
    /// </summary>
    static readonly int[] DurationMinutes = { 2, 5, 10, 15, 30, 60 };

    public static readonly Number CostBase = (Number) 10;
    public static readonly double CostPow = 1.5;

    public ResourceItem Food;

    [NonSerialized]
    public List<InsightStage> Stages = new List<InsightStage>();
    /// <summary>
    /// Food per second of the last mission that finished (shown per minute in the history panel).
    /// </summary>
    [NonSerialized]
    public Number HistoryIncome;
    [NonSerialized]
    public bool HasCompletedMission;

    /// <summary>
    /// Offered mission ids in tab order; a begun one leaves and the next new id joins at the end.
    /// </summary>
    int[] slotMissions = { 0, 1, 2 };
    int nextMissionId = SlotCount;

    /// <summary>
    /// Missions open after the hatchery's three hires (UIWLarvae shows Explore from then on).
    /// </summary>
    public bool IsUnlocked {
        get { return Game.Larvae.Level >= 3; }
    }

    /// <summary>
    /// Deterministic value in [0, 1) for a mission id; salt picks an independent stream.
    /// </summary>
    static float Hash01(int missionId, int salt) {
        unchecked {
            var x = (uint) missionId * 2654435761u + (uint) salt * 40503u + 1u;
            x ^= x >> 15;
            x *= 2246822519u;
            x ^= x >> 13;
            x *= 3266489917u;
            x ^= x >> 16;
            return (x & 0xFFFFFF) / (float) 0x1000000;
        }
    }

    /// <summary>
    /// Builds a mission from its id alone. Cost in eggs grows 1.5x per id from 10 (SlimeMeta's
    /// geometric pattern), +/-25%; the reward is cost x minutes x 0.8..1.2 food.
    /// </summary>
    public MissionData GetMission(int missionId) {
        var maxDuration = Mathf.Min(DurationMinutes.Length - 1, missionId / 2);
        var minutes = DurationMinutes[Mathf.Min(maxDuration, (int) (Hash01(missionId, 0) * (maxDuration + 1)))];

        var cost = Number.Floor(CostBase * Number.Pow(CostPow, missionId) * (0.75f + 0.5f * Hash01(missionId, 1)));
        var reward = Number.Floor(cost * minutes * (0.8f + 0.4f * Hash01(missionId, 2)));
        var duration = TimeSpan.FromMinutes(minutes);

        var prefabs = Game.GameUI.FoodUI.StagePrefabs;
        var prefab = prefabs[Mathf.Min(prefabs.Length - 1, (int) (Hash01(missionId, 3) * prefabs.Length))];

        return new MissionData {
            MissionId = missionId,
            Reward = new ResourceSet(Currency.Food, reward),
            Cost = new ResourceSet(Currency.Frog, cost),
            Duration = duration,
            StagePrefab = prefab,
            IncomePerCost = reward / duration.TotalSeconds / cost
        };
    }

    public int GetMissionId(int slot) {
        return slotMissions[slot];
    }

    public bool BeginMission(MissionData mission, bool free) {
        if (!free && !Game.Consume(mission.Cost))
            return false;

        var stage = CreateStage();
        stage.BeginMission(mission);
        // The eggs paid are the gatherers sent.
        stage.Count.Amount = mission.Cost.Amount;

        var slot = Array.IndexOf(slotMissions, mission.MissionId);
        if (slot >= 0) {
            for (var i = slot; i < SlotCount - 1; i++)
                slotMissions[i] = slotMissions[i + 1];
            slotMissions[SlotCount - 1] = nextMissionId++;
        }

        return true;
    }

    public void RemoveStage(int missionId) {
        for (var i = 0; i < Stages.Count; i++) {
            if (Stages[i].Mission.MissionId != missionId)
                continue;

            DestroyStage(Stages[i]);
            Stages.RemoveAt(i);
            return;
        }
    }

    InsightStage CreateStage() {
        var go = new GameObject("Mission");
        go.transform.SetParent(transform, false);
        var stage = go.AddComponent<InsightStage>();
        stage.Count = go.AddComponent<ResourceItem>();
        stage.Initialise(this);
        Stages.Add(stage);
        return stage;
    }

    void DestroyStage(InsightStage stage) {
        if (stage.UIStage != null) {
            Game.GameUI.FoodUI.Stages.Remove(stage.UIStage);
            Object.Destroy(stage.UIStage.gameObject);
        }

        Object.Destroy(stage.gameObject);
    }

    void ClearStages() {
        for (var i = 0; i < Stages.Count; i++)
            DestroyStage(Stages[i]);
        Stages.Clear();
    }

    /// <summary>
    /// Gatherers on a stage over those sent: 1 until the CloneG ability adds clones.
    /// </summary>
    Number GetGathererFactor(InsightStage stage) {
        return stage.Count.Amount / stage.Mission.Cost.Amount;
    }

    public Number GetGathererCount(bool visual) {
        var count = Number.Zero;
        for (var i = 0; i < Stages.Count; i++)
            count += visual ? Stages[i].Count.GetDisplayAmount(true) : Stages[i].Count.Amount;
        return count;
    }

    public Number GetIncomePerSecond() {
        var income = Number.Zero;
        for (var i = 0; i < Stages.Count; i++) {
            var stage = Stages[i];
            if (stage.IsMissionActive)
                income += stage.GetIncomePerSecond() * GetGathererFactor(stage);
        }
        return income;
    }

    public float GetTimeTillAllComplete() {
        var time = 0f;
        for (var i = 0; i < Stages.Count; i++)
            if (Stages[i].IsMissionActive)
                time = Mathf.Max(time, (float) Stages[i].Timer.TotalSeconds);
        return time;
    }

    public override void SimUpdate(ref SimTime dt) {
        for (var i = 0; i < Stages.Count; i++) {
            var stage = Stages[i];
            var wasActive = stage.IsMissionActive;

            if (wasActive) {
                // The stage pays for the gatherers sent; clones beyond them earn their share here,
                // over the same time the stage credits.
                var credit = Math.Min(dt.DT, stage.Timer.TotalSeconds);
                Food.Amount += stage.GetIncomePerSecond() * (GetGathererFactor(stage) - Number.One) * credit;
            }

            stage.SimUpdate(ref dt);

            if (wasActive && !stage.IsMissionActive) {
                HasCompletedMission = true;
                HistoryIncome = stage.GetIncomePerSecond() * GetGathererFactor(stage);
            }
        }

        base.SimUpdate(ref dt);
    }

    public override void NotifyPrestige() {
        Food.Amount = Number.Zero;
        ClearStages();
        HistoryIncome = Number.Zero;
        for (var i = 0; i < SlotCount; i++)
            slotMissions[i] = i;
        nextMissionId = SlotCount;
        base.NotifyPrestige();
    }

    public static void Serialize(Serializer serializer, WInsightPen insight) {
        ResourceItem.Serialize(serializer, insight != null ? insight.Food : null);

        for (var i = 0; i < SlotCount; i++) {
            var missionId = insight != null ? insight.slotMissions[i] : i;
            serializer.Serialize(ref missionId);
            if (insight != null && serializer.IsReading)
                insight.slotMissions[i] = missionId;
        }

        var nextMissionId = insight != null ? insight.nextMissionId : SlotCount;
        serializer.Serialize(ref nextMissionId);
        if (insight != null && serializer.IsReading)
            insight.nextMissionId = nextMissionId;

        var completed = (byte) (insight != null && insight.HasCompletedMission ? 1 : 0);
        serializer.Serialize(ref completed);
        if (insight != null && serializer.IsReading)
            insight.HasCompletedMission = completed != 0;

        // The last mission's income exists in the save format only from version 3 on.
        if (serializer.Version >= 3) {
            var historyIncome = insight != null ? insight.HistoryIncome : Number.Zero;
            Number.Serialize(serializer, ref historyIncome);
            if (insight != null && serializer.IsReading)
                insight.HistoryIncome = historyIncome;
        }

        var count = insight != null ? insight.Stages.Count : 0;
        serializer.Serialize(ref count);

        // Reading replaces the running stages.
        if (insight != null && serializer.IsReading)
            insight.ClearStages();

        for (var i = 0; i < count; i++) {
            InsightStage stage = null;
            if (insight != null)
                stage = serializer.IsReading ? insight.CreateStage() : insight.Stages[i];

            InsightStage.Serialize(serializer, stage);
            ResourceItem.Serialize(serializer, stage != null ? stage.Count : null);
        }
    }
}
