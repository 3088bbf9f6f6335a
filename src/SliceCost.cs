/*
 * Pairs a slime floor id with an amount and can express that amount as a coin cost or as text
 * labelled with the floor's name.
 */
using UnityEngine;
using UnityEngine.UI;

public struct SliceCost
{
    public int FloorId;
    public Number Amount;

    public SliceCost(int floor, Number amount)
    {
        FloorId = floor;
        Amount = amount;
    }

    #region Operators

    /// <summary>
    /// cost is a struct copy, so scaling it leaves the caller's value unchanged.
    /// </summary>
    public static SliceCost operator *(SliceCost cost, Number mul)
    {
        cost.Amount *= mul;
        return cost;
    }

    #endregion

    public string ToString(int digits = 4, bool label = true)
    {
        WSlimeTower slime = Game.Instance.Slime;
        // The label comes from the slime tower's meta for FloorId, so Game.Instance must be
        // available even when label is false.
        return UIGame.StringifyValue(Amount, false, digits) + (label ? " " + slime.GetSlimeMeta(FloorId).Name : string.Empty);
    }

    public ResourceSet AsResourceCost()
    {
        return new ResourceSet(Currency.Coins, Amount);
    }
}
