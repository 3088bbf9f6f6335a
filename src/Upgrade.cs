/*
 * Upgrades whose effects are text commands, one per line, of the form Name[item].prop op value.
 * Apply runs the Commands lines as changes on a StateData value, which starts from Identity.
 * Activate runs the ImpulseCommands lines once: currency names become resource deliveries and the
 * other names become game actions. SplitCommand cuts each line into name, item, property, operator
 * and value. The ApplyModifier overloads carry out the operator on float, int or Number fields and
 * scale additive and multiplicative values by a multiplier. GuessAmount picks out the first
 * currency command for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Upgrade : MonoBehaviour {
    [Serializable]
    public struct StateData {
        public Number Income_CoinFactor;
        public Number Income_CoinTapFactor;
        public Number Spawn_CoinProductionFactor;
        public Number Income_EvoCostFactor;
        public Number Income_FoodFactor;
        public Number Income_EnergyFactor;
        public Number Capacity_Energy;
        public Number Capacity_EnergyFactor;
        public Number Income_PrestigeFactor;
        public Number Prestige_EnergyRequiredFactor;
        public Number Power_AbilityProduce;
        public Number Power_AbilityClone;
        public Number Power_AbilityWarp;
        public float Duration_Drill;
        public int PremiumPerDay;
        public float IdleCollectDuration;
        public Number IdleCollectFactor;
        public float DailyBonusModifier;
        public float AdvertBonus;
        public uint AbilityMask;

        /// <summary>
        /// The neutral start: factors are 1 so multiplying leaves them unchanged, additive
        /// Capacity_Energy is 0, drill, idle and daily values have fixed defaults, and AbilityMask
        /// keeps its default of 0.
        /// </summary>
        public static readonly StateData Identity = new StateData {
            Income_CoinFactor = Number.One,
            Income_CoinTapFactor = Number.One,
            Spawn_CoinProductionFactor = Number.One,
            Income_EvoCostFactor = Number.One,
            Income_FoodFactor = Number.One,
            Income_EnergyFactor = Number.One,
            Capacity_Energy = Number.Zero,
            Capacity_EnergyFactor = Number.One,
            Income_PrestigeFactor = Number.One,
            Prestige_EnergyRequiredFactor = Number.One,
            Power_AbilityProduce = Number.One,
            Power_AbilityClone = Number.One,
            Power_AbilityWarp = Number.One,
            Duration_Drill = 7200,
            PremiumPerDay = 0,
            IdleCollectDuration = 720,
            IdleCollectFactor = Number.Half,
            DailyBonusModifier = 0.05f,
            AdvertBonus = 0f,
        };
    }

    /// <summary>
    /// Both line-ending styles separate commands; with RemoveEmptyEntries, blank lines produce no
    /// command.
    /// </summary>
    public static readonly string[] NewLines = new[] { "\r\n", "\n" };

    public string Name;
    public string Description;
    public Sprite Icon;
    [Multiline] public string ImpulseCommands;
    [Multiline] public string Commands;
    static Dictionary<string, int> go;
    static Dictionary<string, int> gp;
    /// <summary>
    /// Names GuessAmount treats as currencies; PrestigeI is not listed, although Activate handles
    /// it.
    /// </summary>
    static string[] currencies = new[] { "Coins", "Food", "Energy", "PrestigeA" };

    /// <summary>
    /// Splits "Name[item].prop+=value" into its parts; the operator is the first run of + = - * /
    /// &gt; characters, so a negative value after "=" would be absorbed into the operator.
    /// </summary>
    static void SplitCommand(string command, out string cmd, out string cmdItm, out string cmdProp, out string op,
        out string value) {
        // Example "Coins[x].a+=5": x stops at '+' and y after '=', giving cmd "Coins[x].a", op
        // "+=" and value "5". The '.' split then gives prop "a", and the '[' split gives item
        // "x]", which is trimmed to "x". A line with no operator, such as "FrogLvl", leaves op and
        // value empty.
        int x = 0;
        for (; x < command.Length && !IsOp(command[x]); x++) { }

        int y = x;
        for (; y < command.Length && IsOp(command[y]); y++) { }

        cmd = command.Substring(0, x);
        op = command.Substring(x, y - x);
        value = command.Substring(y);

        Split('.', ref cmd, out cmdProp);
        Split('[', ref cmd, out cmdItm);
        if (cmdItm.EndsWith("]"))
            cmdItm = cmdItm.Substring(0, cmdItm.Length - 1);
    }

    static void Split(char d, ref string left, out string right) {
        // The split is at the first delimiter; without one, left is unchanged and right is empty.
        var di = left.IndexOf(d);
        right = string.Empty;

        if (di >= 0) {
            right = left.Substring(di + 1);
            left = left.Substring(0, di);
        }
    }

    void NotifyError(string command) {
        Debug.LogError("Not implemented " + command);
    }

    /// <summary>
    /// Additive and multiplicative operators scale the parsed value by multiplier, while = and
    /// &gt;= use it unscaled: "+=0.5" with multiplier 3 adds 1.5. "&gt;=" only raises the variable,
    /// never lowers it. An unknown operator is logged and leaves the variable unchanged.
    /// </summary>
    static void ApplyModifier(ref float variable, string op, string value, float multiplier = 1f) {
        switch (op) {
            case "=":
                // Values are read with a decimal point, whatever the culture.
                variable = float.Parse(value, CultureInfo.InvariantCulture);
                break;
            case "+=":
                variable += float.Parse(value, CultureInfo.InvariantCulture) * multiplier;
                break;
            case "-=":
                variable -= float.Parse(value, CultureInfo.InvariantCulture) * multiplier;
                break;
            case "*=":
                variable *= (float.Parse(value, CultureInfo.InvariantCulture) * multiplier);
                break;
            case "/=":
                variable /= (float.Parse(value, CultureInfo.InvariantCulture) * multiplier);
                break;
            case ">=":
                variable = Mathf.Max(variable, float.Parse(value, CultureInfo.InvariantCulture));
                break;
            default:
                Debug.LogError("Unsupported operation " + op);
                break;
        }
    }

    /// <summary>
    /// The value is parsed before the switch, so malformed text throws even for an unknown
    /// operator. Scaled values are rounded, so "+=3" with multiplier 0.5 adds 2. "/=" is integer
    /// division (7 /= 2 gives 3), and a divisor that rounds to 0 throws DivideByZeroException.
    /// </summary>
    static void ApplyModifier(ref int variable, string op, string value, float multiplier = 1f) {
        var ivalue = int.Parse(value);
        switch (op) {
            case "=":
                variable = ivalue;
                break;
            case "+=":
                variable += Mul(ivalue, multiplier);
                break;
            case "-=":
                variable -= Mul(ivalue, multiplier);
                break;
            case "*=":
                variable *= Mul(ivalue, multiplier);
                break;
            case "/=":
                variable /= Mul(ivalue, multiplier);
                break;
            case ">=":
                variable = Mathf.Max(variable, ivalue);
                break;
            default:
                Debug.LogError("Unsupported operation " + op);
                break;
        }
    }

    static void ApplyModifier(ref Number variable, string op, string value, float multiplier = 1f) {
        // The value passes through float before becoming a Number, so it is limited to float range
        // and precision.
        var nvalue = (Number) float.Parse(value, CultureInfo.InvariantCulture);
        switch (op) {
            case "=":
                variable = nvalue;
                break;
            case "+=":
                variable += Mul(nvalue, multiplier);
                break;
            case "-=":
                variable -= Mul(nvalue, multiplier);
                break;
            case "*=":
                variable *= Mul(nvalue, multiplier);
                break;
            case "/=":
                variable /= Mul(nvalue, multiplier);
                break;
            case ">=":
                variable = Number.Max(variable, nvalue);
                break;
            default:
                Debug.LogError("Unsupported operation " + op);
                break;
        }
    }

    static Number Mul(Number nvalue, float multiplier) {
        return nvalue * (Number) multiplier;
    }

    static int Mul(int ivalue, float multiplier) {
        return Mathf.RoundToInt(ivalue * multiplier);
    }

    /// <summary>
    /// '&gt;' is an operator character, so "&gt;=" splits off whole from the name.
    /// </summary>
    static bool IsOp(char c) {
        return c == '+' || c == '=' || c == '-' || c == '*' || c == '/' || c == '>';
    }

    /// <summary>
    /// Each impulse line acts once. Currency names produce a delta against the current amount, and
    /// action names call into the game directly. An unknown name is logged and later lines still
    /// run.
    /// </summary>
    public void Activate(Game game, Technology technology, IUpgradeIntercept intercept) {
        var lines = ImpulseCommands.Split(NewLines, StringSplitOptions.RemoveEmptyEntries);

        foreach (var command in lines) {
            string cmd, cmdItm, cmdProp, op, value;
            SplitCommand(command, out cmd, out cmdItm, out cmdProp, out op, out value);

            // Action commands leave res as it starts, and the check below passes on only results
            // with a non-zero ResourceId.
            var res = ResourceSet.None;
            switch (cmd) {
                case "Coins":
                    res = ApplyModifierR(game, Currency.Coins, op, value);
                    break;
                case "Food":
                    res = ApplyModifierR(game, Currency.Food, op, value);
                    break;
                case "Energy":
                    res = ApplyModifierR(game, Currency.Energy, op, value);
                    break;
                case "PrestigeA":
                    res = ApplyModifierR(game, Currency.PrestigeActive, op, value);
                    break;
                case "PrestigeI":
                    res = ApplyModifierR(game, Currency.PrestigeInactive, op, value);
                    break;
                case "FrogLvl": {
                    game.Larvae.PerformLevelUp();
                }
                break;

                case "FillEnergy": {
                    // Delivers exactly the gap to capacity: 3,000 stored of 4,000 delivers 1,000.
                    game.Energy.DeliverEnergy(game.Energy.GetCapacity() - game.Energy.Energy.Amount);
                }
                break;

                case "MissionStart": {
                    var tabGather = game.GameUI.FoodUI.GetActiveTab();
                    if (tabGather != null)
                        tabGather.Invoke(true);
                    else
                        Debug.LogError("Failed to start mission");
                }
                break;

                case "CoinBonus2h": {
                    // Here the value is a factor, not an amount: "CoinBonus2h=2" starts a two-hour
                    // coin factor of 2 through BeginBonus.
                    game.Technology.BeginBonus(Currency.Coins, (Number) float.Parse(value, CultureInfo.InvariantCulture), TimeSpan.FromHours(2));
                }
                break;

                case "FoodBonus2h": {
                    game.Technology.BeginBonus(Currency.Food, (Number) float.Parse(value, CultureInfo.InvariantCulture), TimeSpan.FromHours(2));
                }
                break;

                case "Game":
                    // The bracketed item is the message name and the value its argument:
                    // "Game[M]=v" calls game.SendMessage("M", "v").
                    Debug.Log("Sending message " + cmdItm + " to " + game + " with " + value);
                    game.SendMessage(cmdItm, value);
                    break;

                default:
                    Debug.LogError("Unable to find command " + cmd);
                    break;
            }

            // Any currency result goes on, even a zero delta. An intercept takes the resource
            // instead of the animated delivery.
            if (res.ResourceId != 0) {
                if (intercept != null)
                    intercept.Intercept(res);
                else
                    game.Deliver(new Game.ResourceDelivery(res).MakeAnimated());
            }
        }
    }

    /// <summary>
    /// Scans the impulse lines and then the state lines and returns the first whose name is in
    /// currencies, so "Food+=50" gives ("Food", "50"). Both outputs stay null if nothing matches.
    /// The value is the raw text, with no operator or multiplier applied.
    /// </summary>
    public void GuessAmount(out string ocurrency, out string ovalue) {
        ocurrency = null;
        ovalue = null;

        foreach (var c in (ImpulseCommands + "\n" + Commands).Split(
            NewLines, StringSplitOptions.RemoveEmptyEntries)) {
            string cmd, cmdItm, cmdProp, op, value;
            SplitCommand(c, out cmd, out cmdItm, out cmdProp, out op, out value);

            if (Array.IndexOf(currencies, cmd) >= 0) {
                ocurrency = cmd;
                ovalue = value;
                return;
            }
        }
    }

    /// <summary>
    /// Returns the change, not the new total. With 100 coins, "*=3" makes 300 and returns +200,
    /// while "=50" returns -50.
    /// </summary>
    private ResourceSet ApplyModifierR(Game game, Currency resourceId, string op, string value) {
        var res = new ResourceSet(resourceId, game.GetResource(resourceId).Amount);
        var newRes = res;
        ApplyModifier(ref newRes.Amount, op, value);
        newRes.Amount -= res.Amount;
        return newRes;
    }

    public StateData Apply(StateData state, float multiplier = 1f) {
        // Lines run in order on a copy of state, so mixed operators depend on order: "+=1" then
        // "*=2" on 1 gives 4, while the reverse gives 3. An unknown name is logged and does not
        // stop later lines.
        var lines = Commands.Split(NewLines, StringSplitOptions.RemoveEmptyEntries);

        foreach (var command in lines)
            if (!Apply(ref state, command, multiplier))
                Debug.LogError("Unknown command: " + command + " in " + this);

        return state;
    }

    /// <summary>
    /// Maps command names to StateData fields, for example SlimeFactor to Income_CoinFactor. It
    /// returns false only for unknown names; a bad operator is logged inside ApplyModifier and
    /// still counts as handled. Item and property parts are ignored, and no command here sets
    /// Capacity_EnergyFactor or AbilityMask.
    /// </summary>
    public static bool Apply(ref StateData state, string command, float multiplier = 1f) {
        string cmd, cmdItm, cmdProp, op, value;
        SplitCommand(command, out cmd, out cmdItm, out cmdProp, out op, out value);

        switch (cmd) {
            case "SlimeFactor":
                ApplyModifier(ref state.Income_CoinFactor, op, value, multiplier);
                break;
            case "CoinTapFactor":
                ApplyModifier(ref state.Income_CoinTapFactor, op, value, multiplier);
                break;
            case "SlimeProductionFactor":
                ApplyModifier(ref state.Spawn_CoinProductionFactor, op, value, multiplier);
                break;
            case "LarvaeFactor":
                ApplyModifier(ref state.Income_EvoCostFactor, op, value, multiplier);
                break;
            case "FoodFactor":
                ApplyModifier(ref state.Income_FoodFactor, op, value, multiplier);
                break;
            case "EnergyFactor":
                ApplyModifier(ref state.Income_EnergyFactor, op, value, multiplier);
                break;
            case "EnergyCapacity":
                ApplyModifier(ref state.Capacity_Energy, op, value, multiplier);
                break;
            case "PrestigeFactor":
                ApplyModifier(ref state.Income_PrestigeFactor, op, value, multiplier);
                break;
            case "PEnergyReq":
                ApplyModifier(ref state.Prestige_EnergyRequiredFactor, op, value, multiplier);
                break;
            case "AbilityProduce":
                ApplyModifier(ref state.Power_AbilityProduce, op, value, multiplier);
                break;
            case "AbilityClone":
                ApplyModifier(ref state.Power_AbilityClone, op, value, multiplier);
                break;
            case "AbilityWarp":
                ApplyModifier(ref state.Power_AbilityWarp, op, value, multiplier);
                break;
            case "DrillDuration":
                ApplyModifier(ref state.Duration_Drill, op, value, multiplier);
                break;
            case "PremiumPerDay":
                ApplyModifier(ref state.PremiumPerDay, op, value, multiplier);
                break;
            case "IdleCollectDuration":
                ApplyModifier(ref state.IdleCollectDuration, op, value, multiplier);
                break;
            case "IdleCollectFactor":
                ApplyModifier(ref state.IdleCollectFactor, op, value, multiplier);
                break;
            case "DailyBonusModifier":
                ApplyModifier(ref state.DailyBonusModifier, op, value, multiplier);
                break;
            case "AdvertBonus":
                ApplyModifier(ref state.AdvertBonus, op, value, multiplier);
                break;
            default:
                return false;
        }

        return true;
    }
}
