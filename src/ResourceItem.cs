/*
 * Holds one resource's amount and display assets. It also keeps a list of display modifiers that
 * make newly delivered amounts appear to count up over time. Deliver adds to Amount at once and,
 * when given a non-negative duration plus delay, records a modifier. GetDisplayAmount then
 * subtracts each modifier's undelivered share and drops the ones that have finished. Take,
 * TakeWhole and CanAfford work on the real Amount only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceItem : MonoBehaviour
{
    /// <summary>
    /// Only a display effect: by the time a modifier exists, its Amount has already been added to
    /// the real count.
    /// </summary>
    [Serializable]
    public class Modifier
    {
        /// <summary>Seconds since start time when it started.</summary>
        public float StartTime;
        /// <summary>Total duration in seconds.</summary>
        public float Duration;
        /// <summary>Amount to deliver in total. This amount is spread out linearly over time into the resource counter.</summary>
        public Number Amount;
    }

    public ResourceZoomer Zoomer;

    public string Name;
    public Sprite Icon;
    public Sprite IconWhite;
    public Color Color = Color.white;
    public Number Amount;

    public AudioSourceRandomizer Sound_Collect;
    public AudioSourceRandomizer Sound_Deliver;

    /// <summary>
    /// Read and also pruned by GetDisplayAmount, so finished modifiers are removed only when the
    /// display amount is requested.
    /// </summary>
    List<Modifier> modifiers = new List<Modifier>();

    public static implicit operator float(ResourceItem item)
    {
        return (float)item.Amount.ValueD;
    }

    public static implicit operator Number(ResourceItem item)
    {
        return item.Amount;
    }

    #region Modifiers

    public Modifier CreateDisplayModifier(Number amount, float duration, float delay = 0f)
    {
        Modifier mod = new Modifier()
        {
            StartTime = Time.time + delay,
            Duration = duration,
            Amount = amount,
        };
        modifiers.Add(mod);
        return mod;
    }

    /// <summary>
    /// Gets the current amount displayed for the resource, taking into account any relevant modifiers.
    /// </summary>
    public Number GetDisplayAmount(bool floor = true, float timeCutoff = float.MaxValue)
    {
        Number amount = Amount;

        // For each modifier:
        for(int i = 0; i < modifiers.Count; i++)
        {
            Modifier mod = modifiers[i];

            // Modifiers that start at or after the cutoff, within 1 ms, are skipped, so their full
            // amount is shown as already delivered.
            if (mod.StartTime - timeCutoff >= -0.001f)
                continue;

            // Factor
            float prog = Mathf2.Unlerp(0, mod.Duration, Time.time - mod.StartTime);

            // - Remove completed
            if (prog >= 1)
                modifiers.RemoveAt(i--);

            // - Apply remainder to active amount
            else
                amount -= mod.Amount * (1 - prog);
        }

        return floor ? Number.Floor(amount) : amount;
    }

    /// <summary>
    /// Gets an L-value indicating the negative deliver status of the current value.
    /// </summary>
    public float GetNegativeL()
    {
        // Each negative modifier ramps to 1 over its first 0.02 seconds and back to 0 over its
        // last 0.15 seconds. The strongest of them is returned, in the range 0–1, or 0 if there
        // are none.
        float r = 0f;

        for (int i = 0; i < modifiers.Count; i++)
        {
            Modifier mod = modifiers[i];

            // Ignore positive values
            if (mod.Amount >= 0)
                continue;

            // Velocity
            float prog = Time.time - mod.StartTime;

            r = Mathf.Max(r, Mathf.Min(Mathf.InverseLerp(0f, 0.02f, prog), Mathf.InverseLerp(0f, 0.15f, mod.Duration - prog)));
        }

        return r;
    }

    #endregion

    #region Data delivery

    public bool CanAfford(Number amount)
    {
        return Amount >= amount;
    }

    /// <summary>
    /// All or nothing: Amount is left unchanged when it is short.
    /// </summary>
    public bool TakeWhole(Number amount)
    {
        if (Amount < amount)
            return false;
        Amount -= amount;
        return true;
    }

    /// <summary>
    /// Takes as much as is available and returns the amount actually removed.
    /// </summary>
    public Number Take(Number amount)
    {
        if (Amount < amount)
            amount = Amount;
        Amount -= amount;
        return amount;
    }

    public Modifier Deliver(double amount, float duration = -1f, float delay = -1f)
    {
        return Deliver((Number)amount, duration, delay);
    }

    public Modifier Deliver(Number amount, float duration = -1f, float delay = -1f)
    {
        Amount += amount;
        // The defaults (−1, −1) sum to −2, so no modifier is made and the change shows at once.
        // Duration 1 with delay −1 sums to 0 and gives a modifier with zero delay.
        if (amount >= 0 && duration + delay >= 0)
            return CreateDisplayModifier(amount, duration, Mathf.Max(delay, 0f));
        else return null;
    }
    
    #endregion

    #region Serialization

    public static void Serialize(Serializer serializer, ResourceItem resource)
    {
        // A null resource still writes a zero so the stream stays aligned. The value read back is
        // applied only while reading.
        Number val = resource != null ? resource.Amount : Number.Zero;
        Number.Serialize(serializer, ref val);
        if (resource != null && serializer.IsReading)
            resource.Amount = val;
    }

    #endregion
}
