/*
 * Defines one prestige upgrade: its level, a formula turning that level into a multiplier, and the
 * named state field the multiplier applies to. Upgrade pays the rising cost from the game's
 * prestige currency, unless the upgrade is free, then bumps Level and flags the technology state
 * as dirty. Apply later scales the matching field of an Upgrade.StateData by GetBonusAmount.
 * GetAffordUpgradeLevels inverts the cost series to tell how many levels a given balance can buy.
 */
using System;
using UnityEngine;

public class PrestigeUpgrade : MonoBehaviour
{
    #region Inner types

    public enum FactorTypes
    {
        Linear,
        Capped,
    }

    [Serializable]
    public struct MetadataInfo
    {
        public string Name;
        public string Description;
        public Sprite Icon;
    }

    /// <summary>Omega for cost</summary>
    const int CostTriOmega = 5;

    #endregion

    public MetadataInfo Metadata;

    /// <summary>
    /// Unity does not serialize this field, so any inspector value is not kept.
    /// </summary>
    [NonSerialized]
    public int Level;
    public FactorTypes FactorType;
    public float Base = 1f;
    public float Argument = 0.5f;
    /// <summary>
    /// Used only by the Capped formula, as the level at which half of Argument has been reached.
    /// </summary>
    public int FactorOver = 10;
    /// <summary>
    /// Key matched against the names in Apply. A value with no match leaves the state unchanged.
    /// </summary>
    public string Resource;

    /// <summary>
    /// Calculates the upgrade level cap at a certain level that is possible given the amount of p-credits
    /// and the base level.
    /// </summary>
    public float GetAffordUpgradeLevels(Number prestige, int baseLevel)
    {
        // Level k costs 5k, so reaching level n costs 5·n(n+1)/2 in total. The formula solves that
        // quadratic for the budget plus what baseLevel already cost, then subtracts baseLevel. For
        // example, base 0 and 15 credits give sqrt(625)/10 − 0.5 = 2, since levels 1 and 2 cost 5
        // + 10. The result can be fractional.
        int triBase = baseLevel * (1 + baseLevel) / 2;
        return (Mathf.Sqrt(8 * CostTriOmega * (float)(prestige.ValueD + CostTriOmega * triBase) + CostTriOmega * CostTriOmega) / (2 * CostTriOmega)) - 0.5f - baseLevel;
    }

    public ResourceSet Cost_Upgrade()
    {
        // The next level's price grows linearly: at Level 2 the upgrade costs 15.
        return new ResourceSet(Currency.PrestigeActive, CostTriOmega * (Level + 1));
    }

    public Number GetBonusAmount()
    {
        return GetBonusAmount(Level);
    }

    public Number GetBonusAmount(float level)
    {
        switch (FactorType)
        {
            case FactorTypes.Linear:
                // With the defaults (Base 1, Argument 0.5), level 4 gives 1 + 2 = 3.
                return Base + level * Argument;
            case FactorTypes.Capped:
                // Approaches Base + Argument as the level grows. Level 10 with FactorOver 10 gives
                // 1 + 0.5·10/20 = 1.25.
                return Base + level * Argument / (level + FactorOver);
            default:
                throw new NotImplementedException();
        }
    }

    #region Upgrade installing

    public bool Upgrade(bool free = false)
    {
        if (!free)
        {
            // A paid upgrade stops here without raising Level when consumption fails.
            if (!Game.Instance.Consume(Cost_Upgrade(), 0.4f, 0f))
                return false;
        }

        Level++;

        // Flags the technology state so derived values are rebuilt with the new level.
        Game.Instance.Technology.MarkUpgradesDirty();

        return true;
    }

    public Upgrade.StateData Apply(Upgrade.StateData state)
    {
        // The current bonus multiplies at most one field, picked by Resource.
        switch (Resource)
        {
            case "SlimeFactor":
                ApplyModifier(ref state.Income_CoinFactor);
                break;
            case "CoinTapFactor":
                ApplyModifier(ref state.Income_CoinTapFactor);
                break;
            case "EvoCostFactor":
                ApplyModifier(ref state.Income_EvoCostFactor);
                break;
            case "FoodFactor":
                ApplyModifier(ref state.Income_FoodFactor);
                break;
            case "EnergyFactor":
                ApplyModifier(ref state.Income_EnergyFactor);
                break;
            case "EnergyCapacity":
                ApplyModifier(ref state.Capacity_EnergyFactor);
                break;
            case "PrestigeFactor":
                ApplyModifier(ref state.Income_PrestigeFactor);
                break;
            case "PEnergyReq":
                ApplyModifier(ref state.Prestige_EnergyRequiredFactor);
                break;
            case "AbilityProduce":
                ApplyModifier(ref state.Power_AbilityProduce);
                break;
            case "AbilityClone":
                ApplyModifier(ref state.Power_AbilityClone);
                break;
            case "AbilityWarp":
                ApplyModifier(ref state.Power_AbilityWarp);
                break;
            case "DrillDuration":
                ApplyModifier(ref state.Duration_Drill);
                break;
            case "PremiumPerDay":
                ApplyModifier(ref state.PremiumPerDay);
                break;
            case "IdleCollectDuration":
                ApplyModifier(ref state.IdleCollectDuration);
                break;
            case "IdleCollectFactor":
                ApplyModifier(ref state.IdleCollectFactor);
                break;
            case "DailyBonusModifier":
                ApplyModifier(ref state.DailyBonusModifier);
                break;
            case "AdvertBonus":
                ApplyModifier(ref state.AdvertBonus);
                break;
        }

        return state;
    }

    void ApplyModifier(ref float number)
    {
        number = (float)(number * GetBonusAmount().ValueD);
    }

    void ApplyModifier(ref int number)
    {
        // The product is truncated toward zero, so 3 × 1.5 gives 4.
        number = (int)(number * GetBonusAmount().ValueD);
    }

    void ApplyModifier(ref Number number)
    {
        number *= GetBonusAmount();
    }

    #endregion
}
