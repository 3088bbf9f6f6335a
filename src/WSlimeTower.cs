using UnityEngine;

/// <summary>
/// Coin tower world: floors of rooms (one SlimeMeta per floor) that earn coins. Floor 0 is the
/// coin pseudo-floor, so its SlimeCount is the coin resource itself.
/// </summary>
public class WSlimeTower : World {
    /// <summary>
    /// Time stamp given to floors unlocked before this run, so they count as unlocked long ago.
    /// </summary>
    const float LongAgo = -1000f;

    public ResourceItem Slime;
    public SlimeMeta[] SlimeMetas;

    Number incomeBonusFactorAll = Number.One;

    public int SlimeMetaCount {
        get { return SlimeMetas.Length; }
    }

    public SlimeMeta GetSlimeMeta(int floorId) {
        if (floorId < 0 || floorId >= SlimeMetas.Length)
            return null;
        return SlimeMetas[floorId];
    }

    public bool IsUnlocked(int floorId) {
        var meta = GetSlimeMeta(floorId);
        return meta != null && meta.Unlocked;
    }

    /// <summary>
    /// Lowest locked floor id, or -1 when every floor is built.
    /// </summary>
    public int GetNextFloor() {
        for (var i = 0; i < SlimeMetas.Length; i++) {
            if (!SlimeMetas[i].Unlocked)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Unlocked floors, floor 0 included.
    /// </summary>
    public int GetFloorCount() {
        var count = 0;
        for (var i = 0; i < SlimeMetas.Length; i++) {
            if (SlimeMetas[i].Unlocked)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Hotel stars, 0 to 5 in half steps: none before floor 1, then one star with floor 1 and half
    /// a star for each further floor, so floor 9 gives five stars.
    /// </summary>
    public float GetStarCount() {
        var built = GetFloorCount() - 1;
        if (built <= 0)
            return 0f;
        return Mathf.Min(5f, (built + 1) * 0.5f);
    }

    /// <summary>
    /// Coins per second of every floor above the coin floor.
    /// </summary>
    public Number GetIncomePerSecond() {
        var income = Number.Zero;
        for (var i = 1; i < SlimeMetas.Length; i++)
            income += SlimeMetas[i].GetIncomePerSecond();
        return income;
    }

    public Number GetIncomeBonusFactorAll() {
        return incomeBonusFactorAll;
    }

    /// <summary>
    /// Product of every floor's hotel-wide bonus; floors not initialised yet are left out.
    /// </summary>
    public void ComputeIncomeBonusFactorAll() {
        var factor = Number.One;
        for (var i = 0; i < SlimeMetas.Length; i++) {
            var meta = SlimeMetas[i];
            if (meta.Tower == null)
                continue;
            factor *= meta.BonusFactor.All;
        }
        incomeBonusFactorAll = factor;
    }

    /// <summary>
    /// Floor 0 costs are paid in coins through the game; other floors in that floor's rooms.
    /// </summary>
    public bool CanAfford(SliceCost cost) {
        if (cost.FloorId == 0)
            return Game.CanAfford(cost.AsResourceCost());

        var meta = GetSlimeMeta(cost.FloorId);
        if (meta == null)
            return cost.Amount <= Number.Zero;
        return meta.SlimeCount.CanAfford(cost.Amount);
    }

    public bool Consume(SliceCost cost) {
        if (cost.FloorId == 0)
            return Game.Consume(cost.AsResourceCost());

        var meta = GetSlimeMeta(cost.FloorId);
        return meta != null && meta.SlimeCount.TakeWhole(cost.Amount);
    }

    /// <summary>
    /// How many times the cost fits in its stock; with cap set, at most 1.
    /// </summary>
    public Number GetConsumeN(SliceCost cost, bool cap = true) {
        if (cost.FloorId == 0)
            return Game.GetConsumeN(cost.AsResourceCost(), cap);

        var meta = GetSlimeMeta(cost.FloorId);
        if (meta == null)
            return Number.Zero;
        if (cap && meta.SlimeCount.Amount >= cost.Amount)
            return Number.One;
        return meta.SlimeCount.Amount / cost.Amount;
    }

    public override void Initialise() {
        for (var i = 0; i < SlimeMetas.Length; i++)
            SlimeMetas[i].Initialise(this, i);

        SlimeMetas[0].NotifyUnlocked(LongAgo);
        base.Initialise();
    }

    public override void SimUpdate(ref SimTime dt) {
        // Idle time earns the factor of its mode: full in play, half in the idle-collect window.
        Slime.Amount += GetIncomePerSecond() * (Number) dt.DT * dt.IncomeFactor;

        for (var i = 0; i < SlimeMetas.Length; i++)
            SlimeMetas[i].SimUpdate(ref dt);

        base.SimUpdate(ref dt);
    }

    public override void NotifyPrestige() {
        for (var i = 0; i < SlimeMetas.Length; i++)
            SlimeMetas[i].NotifyPrestige();

        SlimeMetas[0].NotifyUnlocked(LongAgo);
        Slime.Amount = SlimeMeta.StartingSlime;
        base.NotifyPrestige();
    }

    /// <summary>
    /// The floor count, then per floor whether it is unlocked and its meta. Floors missing from a
    /// save are reset; floors the tower lacks are read and dropped.
    /// </summary>
    public static void Serialize(Serializer serializer, WSlimeTower tower) {
        var count = tower != null ? tower.SlimeMetas.Length : 0;
        serializer.Serialize(ref count);

        for (var i = 0; i < count; i++) {
            var meta = tower != null ? tower.GetSlimeMeta(i) : null;

            byte unlocked = (byte) (meta != null && meta.Unlocked ? 1 : 0);
            serializer.Serialize(ref unlocked);
            SlimeMeta.Serialize(serializer, meta);

            // Floor 0 is always unlocked; loaded floors count as unlocked long ago.
            if (meta != null && serializer.IsReading)
                meta.NotifyUnlocked(LongAgo, unlocked != 0 || i == 0);
        }

        if (tower != null && serializer.IsReading) {
            for (var i = count; i < tower.SlimeMetas.Length; i++) {
                tower.SlimeMetas[i].Reset();
                if (i == 0)
                    tower.SlimeMetas[0].NotifyUnlocked(LongAgo);
            }
        }
    }
}
