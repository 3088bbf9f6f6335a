/*
 * Pairs a currency id with an amount, for prices and rewards. Positive ids name in-game resources
 * looked up through the game instance, while negative ids stand for special payment methods mapped
 * onto PaymentTypes. Operators scale an amount or add one set to another.
 */
using System;
using UnityEngine;

[Serializable]
public struct ResourceSet
{
    public enum PaymentTypes
    {
        None,

        /// <summary>
        /// These values are matched by position against negative Currency values, as GetPaymentType
        /// shows.
        /// </summary>
        IAP, Facebook, Twitter, Review, MoreGames, SharkJump
    }

    public static readonly ResourceSet None = new ResourceSet(Currency.None, Number.Zero);

    public Currency ResourceId;
    public Number Amount;

    public ResourceSet(Currency currency, Number amount)
    {
        ResourceId = currency;
        Amount = amount;
    }

    public string ResourceName { get { return GetResourceName(ResourceId); } }
    public bool IsNone { get { return ResourceId == Currency.None; } }
    public bool IsFree { get { return ResourceId == Currency.Free; } }

    #region Utilities

    public override string ToString()
    {
        string s = string.Empty;
        if (ResourceId != Currency.None)
        {
            s += UIGame.StringifyValue(Amount, false, 4) + " " + ResourceName;
        }
        return s;
    }

    public bool GetCost(ref string costType, ref Number costAmnt)
    {
        // Reports a cost only when the amount is positive, and leaves the ref arguments untouched
        // otherwise.
        if (Amount > Number.Zero)
        {
            costType = ResourceName;
            costAmnt = Amount;
            return true;
        }
        return false;
    }
    
    public static PaymentTypes GetPaymentType(Currency currency)
    {
        // A negative currency is negated to get the payment type, so −1 maps to IAP. Zero and
        // positive ids give None.
        return currency < 0 ? (PaymentTypes)(-(int)currency) : PaymentTypes.None;
    }

    public static string GetResourceName(Currency resourceId)
    {
        // Positive ids resolve to a resource item's Name, and the rest use fixed labels or the
        // enum name.
        if (resourceId > 0)
        {
            ResourceItem item = Game.Instance.GetResource(resourceId);
            return item != null ? item.Name : "<unknown>";
        }
        return resourceId == Currency.IAP ? "$" : resourceId == Currency.None ? "<Unknown>" : resourceId.ToString();
    }

    #endregion

    public static ResourceSet operator *(ResourceSet set, Number amnt)
    {
        return new ResourceSet(set.ResourceId, set.Amount * amnt);
    }

    public static ResourceSet operator +(ResourceSet set, ResourceSet other)
    {
        // A None left side takes the other set whole. Otherwise the left currency is kept and the
        // amounts are summed, whatever currency the right side has.
        if (set.IsNone) return other;
        return new ResourceSet(set.ResourceId, set.Amount + other.Amount);
    }
}
