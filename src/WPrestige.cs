using System;
using UnityEngine;

/// <summary>
/// Prestige world: enough coin digits fly the rocket to the next planet, resetting the run for
/// insight, which buys permanent upgrades or, left unspent, raises rent.
/// </summary>
public class WPrestige : World {
    /// <summary>
    /// Upgrades before this index always show; later ones are unlocked one by one with insight.
    /// </summary>
    public const int AlwaysShownUpgrades = 3;

    /// <summary>
    /// Coin digits a prestige needs before upgrades: 10 digits, i.e. 10^9 coins (two orders past
    /// the drill's 10^7).
    /// </summary>
    public const int RequiredDigits = 10;

    /// <summary>
    /// Triangular unlock cost as WEnergy.GetCost: 10 insight x (k+1)(k+2)/2 for the k-th unlock.
    /// </summary>
    public const int UnlockCostBase = 10;

    /// <summary>
    /// Each unspent insight adds 1% to coin income, like the achievements' 1% rent steps.
    /// </summary>
    public static readonly Number RentBonusPerInsight = 0.01;

    public ResourceItem Prestige;
    public PrestigeUpgrade[] Upgrades;
    public Planet[] Planets;

    /// <summary>
    /// The prestige tab opens once the drill has reached the nexus, and stays open after a
    /// prestige.
    /// </summary>
    public bool IsUnlocked {
        get { return Game.Stats.PrestigeCount > 0 || Game.Energy.IsDrillDone; }
    }

    /// <summary>
    /// Digit count as UIPrestigeCounter shows it: 4500 gives 4, amounts below 1 give 0.
    /// </summary>
    static int GetDigits(Number amount) {
        var value = amount.ValueD;
        if (value < 1)
            return 0;
        return (int) Math.Floor(Math.Log10(value)) + 1;
    }

    /// <summary>
    /// The coin digits; once they meet the requirement, scaled by the "PrestigeFactor" upgrades
    /// (Income_PrestigeFactor's only reader), truncated as PrestigeUpgrade does for integers.
    /// </summary>
    public int GetCurrentDigits() {
        var digits = GetDigits(Game.Slime.Slime.Amount);
        if (digits < GetRequiredDigits())
            return digits;
        return (int) (digits * Game.Technology.State.Income_PrestigeFactor.ValueD);
    }

    public int GetRequiredDigits() {
        return GetDigits(Cost_Prestige().Amount);
    }

    /// <summary>
    /// The smallest coin amount with the required digits, scaled by the "PEnergyReq" upgrade
    /// factor (its only reader).
    /// </summary>
    public ResourceSet Cost_Prestige() {
        return new ResourceSet(Currency.Coins,
            Number.Pow10(RequiredDigits - 1) * Game.Technology.State.Prestige_EnergyRequiredFactor);
    }

    public int GetNextUpgrade() {
        for (var i = AlwaysShownUpgrades; i < Upgrades.Length; i++)
            if (Upgrades[i].Level == 0)
                return i;
        return Upgrades.Length;
    }

    public ResourceSet Cost_BuyUpgrade() {
        var next = GetNextUpgrade();
        if (next >= Upgrades.Length)
            return ResourceSet.None;

        var k = next - AlwaysShownUpgrades;
        return new ResourceSet(Currency.PrestigeActive, (Number) (UnlockCostBase * ((k + 1) * (k + 2) / 2)));
    }

    public bool BuyUpgrade() {
        var next = GetNextUpgrade();
        if (next >= Upgrades.Length)
            return false;

        if (!Game.Consume(Cost_BuyUpgrade()))
            return false;

        return Upgrades[next].Upgrade(true);
    }

    public Number GetUnspentRentBonusFactor() {
        return Number.One + Prestige.Amount * RentBonusPerInsight;
    }

    public Upgrade.StateData Apply(Upgrade.StateData state) {
        for (var i = 0; i < Upgrades.Length; i++)
            state = Upgrades[i].Apply(state);

        state.Income_CoinFactor *= GetUnspentRentBonusFactor();
        return state;
    }

    public void BeginPrestige() {
        // Refused below the required digits, as the prestige button is.
        if (!Game.CanAfford(Cost_Prestige()))
            return;

        Game.PerformPrestige();
    }

    public override void NotifyPrestige() {
        // Upgrade levels are permanent; unspent insight goes, and the insight this prestige earns
        // is delivered afterwards (Game.PerformPrestige).
        Prestige.Amount = Number.Zero;
        base.NotifyPrestige();
    }

    public static void Serialize(Serializer serializer, WPrestige prestige) {
        ResourceItem.Serialize(serializer, prestige != null ? prestige.Prestige : null);

        var count = prestige != null ? prestige.Upgrades.Length : 0;
        serializer.Serialize(ref count);

        // Reading replaces every level; upgrades missing from the save start at 0.
        if (prestige != null && serializer.IsReading)
            for (var i = 0; i < prestige.Upgrades.Length; i++)
                prestige.Upgrades[i].Level = 0;

        for (var i = 0; i < count; i++) {
            var inRange = prestige != null && i < prestige.Upgrades.Length;
            var level = inRange ? prestige.Upgrades[i].Level : 0;
            serializer.Serialize(ref level);
            if (inRange && serializer.IsReading)
                prestige.Upgrades[i].Level = level;
        }
    }
}
