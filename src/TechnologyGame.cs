/*
 * Adds timed currency multipliers on top of the technology upgrade pipeline. BeginBonus adds an
 * entry and SimUpdate counts each entry down by simulated time, dropping it once expired; both
 * mark upgrades dirty so ApplyUpgrades is rerun. ApplyUpgrades layers prestige, the achievement
 * rent factor, the base upgrades and then every active bonus onto the state. Serialize stores the
 * bonus list after the base technology data, from serializer version 2 on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyGame : Technology {
    public struct CurrencyBonusItem {
        public Currency Currency;
        public Number Factor;
        public TimeSpan Duration;
    }

    public List<CurrencyBonusItem> Bonuses = new List<CurrencyBonusItem>();

    public void SimUpdate(SimTime dt) {
        var doMarkUpgradesDirty = false;

        var deltaTime = TimeSpan.FromSeconds(dt.DT);
        // RemoveAt(i--) keeps the index on the element that slid into place. The else branch
        // writes the struct copy back, because changing the local bonus alone leaves the list
        // unchanged.
        for (var i = 0; i < Bonuses.Count; i++) {
            var bonus = Bonuses[i];
            bonus.Duration -= deltaTime;
            // An entry with 10 s left and a 12 s step reaches -2 s and is removed here.
            if (bonus.Duration <= TimeSpan.Zero) {
                Bonuses.RemoveAt(i--);
                doMarkUpgradesDirty = true;
            }
            else
                Bonuses[i] = bonus;
        }

        if (doMarkUpgradesDirty)
            MarkUpgradesDirty();
    }

    public bool HasBonuses(Currency currency) {
        for (var i = 0; i < Bonuses.Count; i++)
            if (Bonuses[i].Currency == currency)
                return true;

        return false;
    }

    public void BeginBonus(Currency currency, Number factor, TimeSpan duration) {
        Bonuses.Add(new CurrencyBonusItem {
            Currency = currency,
            Factor = factor,
            Duration = duration
        });

        MarkUpgradesDirty();
    }

    protected override Upgrade.StateData ApplyUpgrades(List<Upgrade> upgrades, Upgrade.StateData state) {
        // Bonuses are applied last and multiply, so two coin bonuses of 2 together multiply the
        // coin factor by 4.
        state = Game.Prestige.Apply(state);
        state.Income_CoinFactor *= Game.Achievements.GetRentBonusFactor();
        state = base.ApplyUpgrades(upgrades, state);

        for (var i = 0; i < Bonuses.Count; i++) {
            var bonus = Bonuses[i];
            switch (bonus.Currency) {
                case Currency.Coins:
                    state.Income_CoinFactor *= Bonuses[i].Factor;
                    break;
                case Currency.Food:
                    state.Income_FoodFactor *= Bonuses[i].Factor;
                    break;
                // Only coin and food bonuses change the state; any other currency is logged and
                // skipped.
                default:
                    Debug.LogError("Unable to find cur " + bonus.Currency);
                    break;
            }
        }

        return state;
    }

    public static void Serialize(Serializer serializer, TechnologyGame tree) {
        Technology.Serialize(serializer, tree);

        if (serializer.Version >= 2) {
            // The count is stored as a short, and 0 is written when there is no tree. When
            // reading, the list is cleared first, so every read entry is appended.
            var count = (short) (tree != null ? tree.Bonuses.Count : 0);
            serializer.Serialize(ref count);

            if (serializer.IsReading && tree != null)
                tree.Bonuses.Clear();

            for (var i = 0; i < count; i++) {
                var bonus = tree != null && i < tree.Bonuses.Count
                    ? tree.Bonuses[i]
                    : default(CurrencyBonusItem);
                // Each entry is stored as a currency short, then the duration in the serializer's
                // LQ form, then the factor as a float.
                bonus.Currency = (Currency) serializer.SerializeInline((short) bonus.Currency);
                serializer.SerializeLQ(ref bonus.Duration);
                bonus.Factor = (Number) serializer.SerializeInline((float) bonus.Factor.ValueD);

                if (tree != null) {
                    if (i >= tree.Bonuses.Count)
                        tree.Bonuses.Add(bonus);
                    else
                        tree.Bonuses[i] = bonus;
                }
            }

            // The rebuilt state then takes the loaded bonuses into account.
            if (count > 0 && tree != null)
                tree.MarkUpgradesDirty();
        }
    }
}
