/*
 * Keeps player statistics: tap counters split into per-round, best and cumulative values, tower
 * height, prestige counts and timings, and active play time. Other systems report events through
 * the Notify methods, and GetStat reads values back by type and scope. Initialise must run first
 * to supply the Game reference and hook up leaderboard reporting. The static Serialize method
 * reads or writes the persisted subset in a fixed field order and copies play time into the save's
 * meta. It does this even when no stats object exists.
 */
using System;
using UnityEngine;

[Serializable]
public class GameStats
{
    #region Inner types

    /// <summary>
    /// Count is the value for the current round, Best is the highest Count ever reached, and Total
    /// accumulates across rounds. ResetRound clears only Count.
    /// </summary>
    [Serializable]
    public struct PropertyCount
    {
        public int Count;
        public int Best;
        public int Total;

        public void Increase(int amount)
        {
            Count += amount;
            Best = Mathf.Max(Best, Count);
            Total += amount;
        }

        /// <summary>
        /// Sets Count directly and shifts Total by the difference. For example, Count 3, Total 10
        /// and amount 5 give Total 12 and Count 5.
        /// </summary>
        public void RequireCurrent(int amount)
        {
            Total = Total + amount - Count;
            Count = amount;
            Best = Mathf.Max(Best, Count);
        }

        public void ResetRound()
        {
            Count = 0;
        }
    }

    [Serializable]
    public struct PropertyDouble
    {
        public float Current;
        public float BestAllTime;
        public float Total;

        /// <summary>
        /// Negative amounts lower Current but never reduce Total. BestAllTime only ever rises.
        /// </summary>
        public void Increase(float amount)
        {
            Current += amount;
            if (amount > 0f)
                Total += amount;
            BestAllTime = Mathf.Max(BestAllTime, Current);
        }

        public void ResetRound()
        {
            Current = 0f;
        }
    }

    public enum StatScopes
    {
        Current,
        BestAllTime,
        Total,
    }

    public enum StatTypes
    {
        TapCoin,
        IncomePerMinute,
        FloorCount,
        Prestieges,
        Resource1,
        Resource2,
        TapSpawn,
        TotalBuys,
        ActiveGameTime,
    }

    #endregion

    /// <summary>
    /// PrestigeFactor is this base raised to PrestigeCount, so three prestiges give 1.1^3 = 1.331.
    /// </summary>
    public const float PrestigeFactorC = 1.1f;

    
    /// <summary>
    /// Not persisted, and it stays null until Initialise runs. GetStat needs it for FloorCount.
    /// </summary>
    [NonSerialized] public Game Game;
    public PropertyCount CoinTapCount;
    public PropertyCount SpawnTapCount;

    public byte MaxTowerLevel;
    public ushort MaxPrestigeInsight;

    public ushort PrestigeCount;        // Total number of times prestiged during this game.
    public DateTime PrestigeEpoch;      // When was the last prestige
    public TimeSpan ActiveGameTime;     // How much real time has the player spend in the game
    public TimeSpan FastestPrestige;    // Shortest time taken by player to prestige.
    public float PrestigeFactor;
    
    /// <summary>
    /// These shared placeholders let Serialize handle a null stats object with the same field
    /// sequence. Whatever is read into them is discarded.
    /// </summary>
    static PropertyCount NullCount;
    static PropertyDouble NullProp;
    static TimeSpan NullTime;
    static DateTime NullDate;

    public GameStats()
    {
        PrestigeEpoch = DateTime.UtcNow;
        ActiveGameTime = TimeSpan.Zero;
    }

    public TimeSpan TimeSincePrestige { get { return DateTime.UtcNow - PrestigeEpoch; } }

    public void Initialise(Game game)
    {
        Game = game;
        PrestigeFactor = 1;
        // Leaderboard values are pushed once the Google Play Games login completes, and again
        // after each prestige.
        GPGames.Instance.WhenLogIn(result => UpdateLeaderboards());
    }

    /// <summary>
    /// Gets a global game statistic using the desired property and scope.
    /// </summary>
    /// <param name="type">Type of property you want</param>
    /// <param name="scope">Scope you want it in (Current, BestAllTime, Total)</param>
    public double GetStat(StatTypes type, StatScopes scope)
    {
        // Scope matters only for the two tap counters. FloorCount, Prestieges and ActiveGameTime
        // return one value whatever scope is asked for, and ActiveGameTime is given in minutes.
        switch (type)
        {
            case StatTypes.TapCoin:
                return Get(CoinTapCount, scope);
            case StatTypes.IncomePerMinute:
                throw new NotImplementedException();
            case StatTypes.FloorCount:
                return Game.Slime.GetFloorCount();
            case StatTypes.Prestieges:
                return PrestigeCount;
            case StatTypes.TapSpawn:
                return Get(SpawnTapCount, scope);
            case StatTypes.ActiveGameTime:
                return ActiveGameTime.TotalMinutes;
            default:
                throw new NotImplementedException();
        }
    }

    public int Get(PropertyCount prop, StatScopes scope)
    {
        switch (scope)
        {
            case StatScopes.Current:
                return prop.Count;
            case StatScopes.BestAllTime:
                return prop.Best;
            case StatScopes.Total:
                return prop.Total;
        }
        throw new NotImplementedException();
    }

    public double Get(PropertyDouble prop, StatScopes scope)
    {
        switch (scope)
        {
            case StatScopes.Current:
                return prop.Current;
            case StatScopes.BestAllTime:
                return prop.BestAllTime;
            case StatScopes.Total:
                return prop.Total;
        }
        throw new NotImplementedException();
    }
    #region Notifications

    /// <summary>
    /// Only non-idle time is added. An OverflowException from TimeSpan addition is swallowed,
    /// leaving ActiveGameTime at its last value.
    /// </summary>
    public void NotifyTimePassed(TimeSpan time, bool idle)
    {
        try
        {
            if (idle == false)
            {
                ActiveGameTime += time;
            }
        }
        catch
        {
            // Eat it
        }
    }

    public void NotifyDeliverResource(ResourceSet set)
    {
    }

    public void NotifyConsumeResource(ResourceSet set)
    {
    }

    public void NotifyTowerHeight(int height)
    {
        // Clamping before the byte cast stops large heights from wrapping, so 300 is stored as
        // 255.
        height = Mathf.Clamp(height, 0, Byte.MaxValue);
        MaxTowerLevel = (byte)Mathf.Max((int)MaxTowerLevel, height);
    }

    public void NotifyTapCoin()
    {
        CoinTapCount.Increase(1);
    }

    public void NotifyTapSpawn()
    {
        SpawnTapCount.Increase(1);
    }

    public void NotifyPrestige(int insight)
    {
        // FastestPrestige starts at zero, so without the first-prestige check no later time could
        // ever be smaller than it. The timing runs from PrestigeEpoch, which is set at
        // construction, on load, or at the previous prestige.
        if (TimeSincePrestige < FastestPrestige || PrestigeCount == 0)
            FastestPrestige = TimeSincePrestige;

        MaxPrestigeInsight = (ushort)Mathf.Max(MaxPrestigeInsight, insight);
        // The count saturates at 65535 rather than wrapping back to zero.
        PrestigeCount = (ushort)Mathf.Min(PrestigeCount + 1, UInt16.MaxValue);
        PrestigeEpoch = DateTime.UtcNow;

        // Reset round stats
        CoinTapCount.ResetRound();
        SpawnTapCount.ResetRound();
        // The factor is recomputed from the count, not multiplied step by step, so it stays
        // consistent with what loading produces.
        PrestigeFactor = Mathf.Pow(PrestigeFactorC, PrestigeCount);
        UpdateLeaderboards();
    }

    #endregion

    #region Leaderboards / Achievements

    void UpdateLeaderboards()
    {
        GPGames.Instance.SetLeaderboard("LEADERBOARD_ID_HIGHEST_PRESTIGE", MaxPrestigeInsight);
        GPGames.Instance.SetLeaderboard("LEADERBOARD_ID_PRESTIGE_COUNT", PrestigeCount);
    }

    #endregion

    /// <summary>
    /// The order of the calls below is the stream layout, and the same calls serve both reading and
    /// writing. When stats is null, a matching placeholder or zero is passed for each field so the
    /// layout is unchanged.
    /// </summary>
    public static void Serialize(Serializer serializer, GameStats stats, ref GameMeta meta)
    {
        if(stats != null) Serialize(serializer, ref stats.CoinTapCount);
        else Serialize(serializer, ref NullCount);
        if(stats != null) Serialize(serializer, ref stats.SpawnTapCount);
        else Serialize(serializer, ref NullCount);

        // The inline zero has the same ushort width as PrestigeCount, which keeps the null path
        // aligned with the non-null one.
        if (stats != null) serializer.Serialize(ref stats.PrestigeCount);
        else serializer.SerializeInline((ushort)0);
        if (stats != null) serializer.Serialize(ref stats.MaxPrestigeInsight);
        else serializer.SerializeInline((ushort)0);
        if (stats != null) serializer.Serialize(ref stats.MaxTowerLevel);
        else serializer.SerializeInline((byte)0);

        // PrestigeFactor is not stored. It is rebuilt from the PrestigeCount that was just
        // serialized.
        if (stats != null)
            stats.PrestigeFactor = Mathf.Pow(PrestigeFactorC, stats.PrestigeCount);
        // Store playtime in meta
        TimeSpan playtime = stats != null ? stats.ActiveGameTime : TimeSpan.Zero;
        // Play time goes through a local copy so meta.PlayTime gets a value, zero when stats is
        // null, on both read and write.
        serializer.SerializeLQ(ref playtime);
        if (stats != null)
            stats.ActiveGameTime = playtime;
        meta.PlayTime = playtime;
        if (stats != null) serializer.SerializeLQ(ref stats.FastestPrestige);
        else serializer.SerializeLQ(ref NullTime);
        if (stats != null) serializer.SerializeLQ(ref stats.PrestigeEpoch);
        else serializer.SerializeLQ(ref NullDate);
    }

    /// <summary>
    /// A compact form: Count and Best are clamped to 0–255 to fit a byte, and Total is cast to 16
    /// bits.
    /// </summary>
    static void SerializeLQ(Serializer serializer, ref PropertyCount count)
    {
        count.Count = serializer.SerializeInline((Byte)Mathf.Clamp(count.Count, 0, Byte.MaxValue));
        count.Best = serializer.SerializeInline((Byte)Mathf.Clamp(count.Best, 0, Byte.MaxValue));
        count.Total = serializer.SerializeInline((UInt16)count.Total);

    }

    /// <summary>
    /// Field order Count, Best, Total is part of the saved format.
    /// </summary>
    static void Serialize(Serializer serializer, ref PropertyCount count)
    {
        serializer.Serialize(ref count.Count);
        serializer.Serialize(ref count.Best);
        serializer.Serialize(ref count.Total);
    }

    static void Serialize(Serializer serializer, ref PropertyDouble prop)
    {
        serializer.Serialize(ref prop.Current);
        serializer.Serialize(ref prop.BestAllTime);
        serializer.Serialize(ref prop.Total);
    }
}
