/*
 * Holds the per-floor state of a slime tower: the slime count, the hatch and reproduction levels,
 * a byte mask of bought bonuses, and the formulas that price rooms, floors, bonuses and upgrades
 * and turn counts into income. Initialise must run first, because it sets Tower and the cached
 * cost and income bases, and ComputeBonusFactor calls back into Tower. Purchases go through
 * Tower.Consume and change levels or counts only when that succeeds. Reset and Serialize reapply
 * the bonus mask so BonusFactor stays in step with bonusBuy.
 */
using System;
using UnityEngine;

public class SlimeMeta : MonoBehaviour
{
	public struct SpawnInfo
	{
		private readonly float time;

		private readonly Number amount;

		public float TimeSince => Time.time - time;

		public Number Amount => amount;

		public SpawnInfo(Number amnt)
			: this(amnt, Time.time)
		{
		}

		public SpawnInfo(Number amnt, float _time)
		{
			time = _time;
			amount = amnt;
		}
	}

	public struct BonusFactorData
	{
		public Number Self;

		public Number All;
	}

	public static readonly Number StartingSlime = Number.Zero;

	/// <summary>
	/// Level requirement for each bonus index, read by BonusLvlReq; only indices 0 to 7 exist, and
	/// any other index throws.
	/// </summary>
	private static Number[] reqLvls = new Number[8]
	{
		200,
		1000,
		5000,
		75000,
		500000,
		2000000,
		10000000,
		100000000
	};

	public static readonly Number UpgradeProduction_Base = 66;

	public static readonly float UpgradeProduction_Power = 666f;

	public static readonly float HatchFactor = 2f;

	public static readonly float ReproductionFactor = 2f;

	[Multiline]
	public string Description;

	[NonSerialized]
	public WSlimeTower Tower;

	[NonSerialized]
	public int FloorId;

	[NonSerialized]
	public bool Unlocked;

	public float BobbleIntensity = 0.05f;

	public float BobbleSpeed = 8f;

	public Sprite Sprite;

	public Sprite SpriteBlink;

	public TFloorBonus[] Bonuses;

	public ResourceItem SlimeCount;

	[NonSerialized]
	public Number MaximumCount;

	[NonSerialized]
	public int HatchLevel;

	[NonSerialized]
	public int ReproLevel;

	/// <summary>
	/// Bit i set means bonus i is bought, so the byte holds bonuses 0 to 7.
	/// </summary>
	private byte bonusBuy;

	/// <summary>
	/// Starts in the past so TimeSinceHatchLevel is already 10 seconds or more at load.
	/// </summary>
	private float hatchLvlTime = -10f;

	private float reproLvlTime = -10f;

	/// <summary>
	/// Set by NotifyUnlocked; TimeSinceUnlock returns -1 while locked and can be negative during an
	/// unlock delay.
	/// </summary>
	private float unlockTime = float.MaxValue;

	public Color Color = Color.white;

	public bool WaterWaves = true;

	public float WaterViscosity = 0.1f;

	private Number income_perSecCount;

	private Number cost_roombase;

	private Number cost_roominc;

	private Number cost_floor;

	public AudioSourceRandomizer AUDIO_BuildRoom;

	/// <summary>
	/// A time of -100 makes TimeSince start at 100 seconds or more, so nothing reads as freshly
	/// spawned at load.
	/// </summary>
	public SpawnInfo LastPassive = new SpawnInfo(Number.Zero, -100f);

	public SpawnInfo LastActive = new SpawnInfo(Number.Zero, -100f);

	public BonusFactorData BonusFactor;

	public string Name => name;

	public float TimeSinceHatchLevel => Time.time - hatchLvlTime;

	public float TimeSinceReproduceLevel => Time.time - reproLvlTime;

	public float TimeSinceUnlock => Unlocked ? (Time.time - unlockTime) : (-1f);

	public void Initialise(WSlimeTower tower, int floorId)
	{
		Tower = tower;
		FloorId = floorId;
		// Income per slime is 5^(FloorId-1)/6: floor 1 gives 1/6, floor 2 gives 5/6.
		income_perSecCount = Number.Pow(5.0, FloorId - 1) / Number.Six;
		cost_roombase = 4;
		// The room price step grows tenfold per floor: floor 1 has a step of 1, floor 3 a step of
		// 100.
		cost_roominc = Number.Pow(10.0, FloorId - 1);
		// Floor 1 costs 50; higher floors cost 5 + 5*(FloorId-1), so floor 2 costs 10 and floor 4
		// costs 20.
		cost_floor = FloorId > 1 ? 5 + 5 * (Number)(FloorId - 1) : Number.Fifty;
		ComputeBonusFactor();
	}

	public bool IsBonusPurchased(int id)
	{
		return (bonusBuy & (1 << id)) != 0;
	}

	public ResourceSet Cost_Bonus(int index)
	{
		// The coin price is 10^(index+2+FloorId): bonus 0 on floor 1 costs 1000.
		return new ResourceSet(Currency.Coins, Number.Pow10(index + 2 + FloorId));
	}

	public void PurchaseBonus(int id)
	{
		bonusBuy = (byte)(bonusBuy | (1 << id));
		ComputeBonusFactor();
	}

	public Number BonusLvlReq(int index)
	{
		return reqLvls[index];
	}

	/// <summary>
	/// Recomputes both multipliers from scratch. Each bought Double doubles Self, each bought
	/// FivePercent multiplies All by OneP5, and other effects are logged and ignored; two Doubles
	/// give a Self of 4. It ends by asking Tower to refresh its tower-wide factor, so Tower must
	/// already be set.
	/// </summary>
	public void ComputeBonusFactor()
	{
		Number selfFactor = Number.One;
		Number allFactor = Number.One;
		// Bonuses past index 7 never test as bought, because bonusBuy has only eight bits.
		for (int i = 0; i < Bonuses.Length; i++)
		{
			if (!IsBonusPurchased(i))
			{
				continue;
			}
			TFloorBonus.Effects effect = Bonuses[i].Effect;
			if (effect == TFloorBonus.Effects.Double)
			{
				selfFactor *= Number.Two;
				continue;
			}
			switch (effect)
			{
			default:
				Debug.LogError("Unknown effect ");
				break;
			case TFloorBonus.Effects.FivePercent:
				allFactor *= Number.OneP5;
				break;
			}
		}
		BonusFactor = new BonusFactorData
		{
			Self = selfFactor,
			All = allFactor
		};
		Tower.ComputeIncomeBonusFactorAll();
	}

	public static SliceCost Cost_Spawn(int floorId)
	{
		// Paid from slice 0 at 6*12^(floorId-1): floor 1 costs 6, floor 2 costs 72.
		return new SliceCost(0, Number.Six * Number.Pow(12.0, floorId - 1));
	}

	public Number GetHatchingFactor()
	{
		return GetHatchingFactor(HatchLevel);
	}

	public Number GetHatchingFactor(int level)
	{
		// Gives 2^level, so level 3 gives 8.
		return Number.Pow(HatchFactor, level);
	}

	public Number GetProductionFactor()
	{
		return GetProductionFactor(ReproLevel);
	}

	public Number GetProductionFactor(int reprodLvl)
	{
		// A locked floor produces nothing, whatever its level.
		if (!Unlocked)
		{
			return Number.Zero;
		}
		// FloorId times 2^level times the technology coin factor: floor 2 at level 3 with a factor
		// of 1 gives 16.
		return (Number)FloorId * Number.Pow(ReproductionFactor, reprodLvl) * Game.Instance.Technology.State.Income_CoinFactor;
	}

	public SliceCost Cost_SpawnSlime()
	{
		return Cost_Spawn(FloorId);
	}

	public ResourceSet Cost_SpawnLarvae()
	{
		return new ResourceSet(Currency.Frog, Number.One);
	}

	public SliceCost Cost_UpgradeHatching()
	{
		// Paid from the floor above at 10^HatchLevel: level 0 costs 1, level 2 costs 100.
		return new SliceCost(FloorId + 1, Number.Pow10(HatchLevel));
	}

	public SliceCost Cost_UpgradeProduction()
	{
		// Paid from this floor's slice at 66 * 666^ReproLevel: level 1 costs 43956.
		return new SliceCost(FloorId, UpgradeProduction_Base * Number.Pow(UpgradeProduction_Power, ReproLevel));
	}

	private Number GetIncomePerSecond_Base()
	{
		return income_perSecCount;
	}

	private Number GetIncomePerSecond_Factor()
	{
		Game instance = Game.Instance;
		// Self covers only this floor's doubling bonuses; the tower-wide All factor comes through
		// the game's slime system.
		return BonusFactor.Self * instance.Slime.GetIncomeBonusFactorAll() * instance.Technology.State.Income_CoinFactor;
	}

	public Number GetUnitIncomePerSecond()
	{
		return GetIncomePerSecond_Base() * GetIncomePerSecond_Factor();
	}

	public Number GetIncomePerSecond()
	{
		// Per-slime income scaled by the current count, so zero slimes give zero.
		return (Number)SlimeCount * GetUnitIncomePerSecond();
	}

	public SliceCost Cost_BuildFloor()
	{
		// Paid from the floor below.
		return new SliceCost(FloorId - 1, cost_floor);
	}

	public Number Cost_RoomInc()
	{
		return cost_roominc;
	}

	public SliceCost Cost_Room()
	{
		return Cost_Room(Number.One);
	}

	/// <summary>
	/// Sums an arithmetic series: each extra slime raises the next room price by one increment,
	/// starting from (4 + count) * increment. On floor 1 with no slimes, a count of 3 gives 3*4 +
	/// 2*3*1/2 = 15, which is 4 + 5 + 6.
	/// </summary>
	public SliceCost Cost_Room(Number count)
	{
		Number increment = Cost_RoomInc();
		Number baseCost = (cost_roombase + (Number)SlimeCount) * increment;
		return new SliceCost(0, count * baseCost + (count - Number.One) * count * increment / Number.Two);
	}

	public Number ComputeWorth()
	{
		Number increment = Cost_RoomInc();
		Number amnt = Cost_Room().Amount;
		Number count = SlimeCount.Amount;
		// Uses the single next-room price as amnt. On floor 1 with 3 slimes, amnt is 7, so the
		// worth is 3 * (7 - 1.5) = 16.5.
		return count * (amnt - count * increment / Number.Two);
	}

	public float GetHeight()
	{
		return 0.3f;
	}

	public bool UpgradeHatching()
	{
		// The level and its timestamp change only after the cost has been taken.
		bool consumed = Tower.Consume(Cost_UpgradeHatching());
		if (consumed)
		{
			HatchLevel++;
			hatchLvlTime = Time.time;
		}
		return consumed;
	}

	public bool UpgradeProduction()
	{
		bool consumed = Tower.Consume(Cost_UpgradeProduction());
		if (consumed)
		{
			ReproLevel++;
			reproLvlTime = Time.time;
		}
		return consumed;
	}

	public bool Spawn(Number count, bool showHint = false)
	{
		// The whole batch is priced and paid at once, so either all count slimes arrive or none
		// do.
		SliceCost cost = Cost_Room(count);
		bool consumed = Tower.Consume(cost);
		if (consumed)
		{
			SlimeCount.Deliver(count, -1f, -1f);
			AUDIO_BuildRoom.PlayOrNull();
			LastActive = new SpawnInfo(count);
			Singleton<Scene>.Instance.NotifySaveAction();
		}
		else if (showHint)
		{
			// A slice of 0 means a plain resource, so the hint names that resource; otherwise it
			// points at the paying floor.
			if (cost.FloorId == 0)
			{
				Game.Instance.Coordinator.NotifyResourceRequired(cost.AsResourceCost().ResourceId);
			}
			else
			{
				Game.Instance.Coordinator.ShowSlimesPointer(cost.FloorId);
			}
		}
		return consumed;
	}

	public SpawnInfo PassiveSpawn(Number count)
	{
		// Adds slimes with no cost, sound or Deliver call; it only records LastPassive and flags a
		// save.
		SlimeCount.Amount += count;
		LastPassive = new SpawnInfo(count);
		Singleton<Scene>.Instance.NotifySaveAction();
		return LastPassive;
	}

	public void SimUpdate(ref SimTime dt)
	{
		// MaximumCount only grows, and Reset leaves it unchanged.
		MaximumCount = Number.Max(MaximumCount, SlimeCount.Amount);
	}

	/// <summary>
	/// Clears the count, levels, bonuses and unlock, then recomputes the factors so BonusFactor
	/// returns to one for both parts.
	/// </summary>
	public void Reset()
	{
		SlimeCount.Amount = Number.Zero;
		HatchLevel = 0;
		ReproLevel = 0;
		bonusBuy = 0;
		Unlocked = false;
		ComputeBonusFactor();
	}

	public void NotifyPrestige()
	{
		Reset();
	}

	public static void Serialize(Serializer serializer, SlimeMeta slime)
	{
		// One routine both reads and writes. With a null slime, the same two fields still go
		// through the serializer, with null and a zero mask.
		ResourceItem.Serialize(serializer, (slime != null) ? slime.SlimeCount : null);
		byte val = ((slime != null) ? slime.bonusBuy : ((byte)0));
		serializer.Serialize(ref val);
		if (slime != null)
		{
			// After loading, a negative count is raised to zero and the mask is reapplied to
			// BonusFactor.
			slime.SlimeCount.Amount = Number.Max(slime.SlimeCount.Amount, Number.Zero);
			slime.bonusBuy = val;
			slime.ComputeBonusFactor();
		}
	}

	[ContextMenu("Editor Init")]
	public void EditorInit()
	{
		if (SlimeCount == null)
		{
			SlimeCount = gameObject.AddComponent<ResourceItem>();
		}
		SlimeCount.Icon = Sprite;
	}

	public void NotifyUnlocked(float delay = 0f, bool unlocked = true)
	{
		Unlocked = unlocked;
		// With a delay, unlockTime lies in the future, so TimeSinceUnlock stays negative until the
		// delay passes.
		unlockTime = Time.time + delay;
		if (unlocked)
		{
			Game.Instance.Stats.NotifyTowerHeight(FloorId);
		}
	}
}
