/*
 * Defines one purchasable technology that can have several levels. Default describes the item, and
 * on the first level lookup each level's data is built from LevelOverrides, with gaps filled from
 * Default and costs scaled by CostFactor. Names and descriptions may hold a {{...}} expression,
 * which SetValue evaluates with the level index. PurchaseCount is the only progress state:
 * NotifyPurchased raises it and can mirror it into PlayerPrefs, and Serialize restores it, taking
 * the higher of the saved and mirrored values. Store products are attached later through
 * PushProductData.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;

public class TechItem : MonoBehaviour, ISerializedItemChar, ISerializedItemNotable
{
	[Serializable]
	public struct IAPData
	{
		public string ProductId;

		public string ProductIdApple;

		public string ProductIdGoogle;

		public string ProductIdMicrosoft;

		public bool IsConsumable;

		[NonSerialized]
		public Product Product;

		public bool IsValid => !string.IsNullOrEmpty(ProductId);

		public bool IsPurchasable => Product != null;

		/// <summary>
		/// Empty until PushProductData attaches a store product.
		/// </summary>
		public string CostStr => (Product != null) ? Product.metadata.localizedPriceString : string.Empty;

		public string TitleStr => (Product != null) ? Product.metadata.localizedTitle : string.Empty;

		public string DescriptionStr => (Product != null) ? Product.metadata.localizedDescription : string.Empty;
	}

	[Serializable]
	public struct LevelData
	{
		[Serializable]
		public struct BonusSchedule
		{
			public struct State
			{
				/// <summary>
				/// A factor of 1 with HoursLeft at -1, so IsActive is false.
				/// </summary>
				public static readonly State None = new State(1f, -1);

				public float Factor;

				public int HoursLeft;

				public bool IsActive => HoursLeft >= 0;

				public State(float factor, int hours)
				{
					Factor = factor;
					HoursLeft = hours;
				}
			}

			public float BonusFactor;

			public int BonusActiveDays;

			public int BonusIntervalDays;

			public string SaleTxtOverride;

			public State GetBonusData()
			{
				return GetBonusData(DateTime.Now);
			}

			/// <summary>
			/// Splits time, counted in whole hours from DateTime's zero tick, into repeating
			/// periods of BonusIntervalDays days. The bonus is active for the first BonusActiveDays
			/// days of each period, end hour included. With a 7-day interval and 2 active days,
			/// periods are 168 hours long: at hour 850 the period starts at 840 and ends at 888, so
			/// HoursLeft is 38. BonusIntervalDays must be above zero whenever BonusFactor exceeds
			/// 1.
			/// </summary>
			public State GetBonusData(DateTime time)
			{
				if (BonusFactor > 1f)
				{
					long hours = time.Ticks / TimeSpan.TicksPerHour;
					long intervals = hours / (BonusIntervalDays * 24);
					long intervalStart = intervals * BonusIntervalDays * 24;
					long intervalEnd = intervalStart + BonusActiveDays * 24;
					if (hours >= intervalStart && hours <= intervalEnd)
					{
						return new State(BonusFactor, (int)(intervalEnd - hours));
					}
				}
				return State.None;
			}
		}

		public string Name;

		public string Description;

		public Upgrade Upgrade;

		public Sprite Icon;

		public ResourceSet Cost;

		public RequirementData Requirements;

		public IAPData IAP;

		public string[] Codes;

		public BonusSchedule Bonus;

		/// <summary>
		/// IAP levels show the store's localized price; other levels format the resource cost.
		/// </summary>
		public string CostStr => IAP.IsValid ? IAP.CostStr : Cost.ToString();
	}

	[Serializable]
	public struct RequirementData
	{
		public int CoordinatorId;

		public int PrestiegeId;

		public int TowerId;

		public string[] RequiredStates;

		public TechItem Parent;
	}

	[Serializable]
	public struct LevelOverride
	{
		public int LevelId;

		public LevelData Data;
	}

	public struct ValueData
	{
		public Number Value;
	}

	/// <summary>
	/// Key prefix for the PlayerPrefs copy of PurchaseCount, followed by FileId.
	/// </summary>
	public const string PPKey_PCount = "TIK_PCount_";

	public LevelData Default;

	/// <summary>
	/// Built lazily by GetLevelData, with one entry per level up to MaxLevels.
	/// </summary>
	[NonSerialized]
	public LevelData[] Levels;

	public int OrderId;

	public bool HideWhenMaxed;

	public bool HideOnIOS;

	public bool PersistInPlayerPrefs;

	public char FileId = '#';

	public int MaskId = 1;

	public int PurchaseCount;

	public float CostFactor = 4f;

	public int BaseLevel;

	public int MaxLevels;

	public LevelOverride[] LevelOverrides;

	private bool preprocessed;

	private float purchaseTime = -100f;

	private static StringBuilder builder = new StringBuilder();

	char ISerializedItemChar.FileId => FileId;

	bool ISerializedItemNotable.IsNotable => PurchaseCount > 0;

	public int CurrentLevel => PurchaseCount + BaseLevel;

	/// <summary>
	/// Items with a MaxLevels of 0 never complete.
	/// </summary>
	public bool IsComplete => MaxLevels > 0 && PurchaseCount >= MaxLevels;

	public float TimeSincePurchase => Time.time - purchaseTime;

	/// <summary>
	/// Returns how far purchases can go: unlimited when MaxLevels is 0, otherwise the first level
	/// at or after PurchaseCount whose requirements fail, or MaxLevels if none fail. With 2 of 5
	/// bought and level 3 blocked, it returns 3.
	/// </summary>
	public int ComputeAvailableLevels()
	{
		if (MaxLevels == 0)
		{
			return int.MaxValue;
		}
		int i;
		for (i = PurchaseCount; i < MaxLevels; i++)
		{
			LevelData levelData = GetLevelData(i);
			if (!Singleton<Scene>.Instance.Game.RequirementsMet(levelData.Requirements))
			{
				break;
			}
		}
		return i;
	}

	public void PushProductData(Product product)
	{
		if (Default.IAP.ProductId == product.definition.id)
		{
			Default.IAP.Product = product;
		}
		// Forces Levels to be built; if it is built here, its entries copy Default.IAP, which
		// already carries the product set above.
		GetLevelData();
		if (Levels == null)
		{
			return;
		}
		for (int i = 0; i < Levels.Length; i++)
		{
			if (Levels[i].IAP.ProductId == product.definition.id)
			{
				Levels[i].IAP.Product = product;
			}
		}
	}

	public LevelData GetLevelData()
	{
		return GetLevelData(PurchaseCount);
	}

	public LevelData GetLevelData(int levelId)
	{
		// Unlimited items and negative indices always use Default unchanged.
		if (MaxLevels == 0 || levelId < 0)
		{
			return Default;
		}
		// Runs only once, and LevelOverrides must be non-null here.
		if (!preprocessed)
		{
			preprocessed = true;
			Levels = new LevelData[MaxLevels];
			for (int i = 0; i < Levels.Length; i++)
			{
				// Scans from the end so the last override for a level wins; a level without an
				// override starts blank.
				int overrideIndex = LevelOverrides.Length - 1;
				while (overrideIndex >= 0 && LevelOverrides[overrideIndex].LevelId != i)
				{
					overrideIndex--;
				}
				LevelData data = ((overrideIndex != -1) ? LevelOverrides[overrideIndex].Data : new LevelData());
				if (string.IsNullOrEmpty(data.Name))
				{
					// Level names are templated with the zero-based level index as Value.
					data.Name = SetValue(Default.Name, new ValueData
					{
						Value = (Number)i
					});
				}
				if (string.IsNullOrEmpty(data.Description))
				{
					data.Description = SetValue(Default.Description, new ValueData
					{
						Value = (Number)i
					});
				}
				if (data.Upgrade == null)
				{
					data.Upgrade = Default.Upgrade;
				}
				if (data.Cost.ResourceId == Currency.Unknown)
				{
					// Cost grows geometrically: with a CostFactor of 4, level 2 costs 16 times
					// Default.Cost.
					data.Cost = Default.Cost * Number.Pow(CostFactor, i);
				}
				if (!data.IAP.IsValid)
				{
					data.IAP = Default.IAP;
				}
				if (data.Icon == null)
				{
					data.Icon = Default.Icon;
				}
				if (data.Codes == null || data.Codes.Length == 0)
				{
					data.Codes = Default.Codes;
				}
				// An interval of zero marks the bonus schedule as unset.
				if (data.Bonus.BonusIntervalDays == 0)
				{
					data.Bonus = Default.Bonus;
				}
				// A level can only raise the coordinator requirement above Default's, never lower
				// it.
				data.Requirements.CoordinatorId = Mathf.Max(data.Requirements.CoordinatorId, Default.Requirements.CoordinatorId);
				if (data.Requirements.Parent == null)
				{
					data.Requirements.Parent = Default.Requirements.Parent;
				}
				// The prestige and tower requirements are inherited as a pair, and only when the
				// level sets neither.
				if (data.Requirements.PrestiegeId == 0 && data.Requirements.TowerId == 0)
				{
					data.Requirements.PrestiegeId = Default.Requirements.PrestiegeId;
					data.Requirements.TowerId = Default.Requirements.TowerId;
				}
				if (data.Requirements.RequiredStates == null || data.Requirements.RequiredStates.Length == 0)
				{
					data.Requirements.RequiredStates = Default.Requirements.RequiredStates;
				}
				Levels[i] = data;
			}
			// Default's own texts are templated after the loop, with Value -1; doing this first
			// would feed already-evaluated text into every level.
			Default.Name = SetValue(Default.Name, new ValueData
			{
				Value = Number.NegativeOne
			});
			Default.Description = SetValue(Default.Description, new ValueData
			{
				Value = Number.NegativeOne
			});
		}
		// Past the last level, only the display fields are filled; Upgrade and Cost stay at their
		// defaults.
		if (levelId >= Levels.Length)
		{
			return new LevelData
			{
				Name = Default.Name,
				Icon = Default.Icon,
				Description = Default.Description
			};
		}
		return Levels[levelId];
	}

	/// <summary>
	/// Replaces only the first {{...}} pair, and text without {{ is returned as is. The result is
	/// formatted by UIGame.StringifyValue.
	/// </summary>
	public static string SetValue(string str, ValueData value)
	{
		int start = str.IndexOf("{{");
		if (start == -1)
		{
			return str;
		}
		int end = str.IndexOf("}}");
		builder.Length = 0;
		builder.Append(str.Substring(0, start));
		start += 2;
		builder.Append(UIGame.StringifyValue(SetValueOP(str, ref start, end, 0, value), false, 4));
		end += 2;
		builder.Append(str.Substring(end, str.Length - end));
		return builder.ToString();
	}

	/// <summary>
	/// Operator levels: level 0 joins operands with * or /, level 1 joins them with + or -, and
	/// level 2 reads a single atom.
	/// </summary>
	private static char[][] _ops = new char[2][]
	{
		new char[2] { '*', '/' },
		new char[2] { '+', '-' }
	};

	/// <summary>
	/// A recursive descent parser in which addition binds tighter than multiplication, because
	/// level 0 (* and /) parses its operands at level 1 (+ and -). With Value 3, "2*Value+1" gives
	/// 2 * (3 + 1) = 8. Atoms are unsigned decimals, pow(a,b), parentheses and Value; whitespace is
	/// not skipped, and anything else logs an error and yields 0.
	/// </summary>
	private static Number SetValueOP(string str, ref int start, int end, int opL, ValueData value)
	{
		if (opL >= _ops.Length)
		{
			if (char.IsNumber(str[start]))
			{
				int numberEnd = start;
				while (numberEnd < end && (char.IsNumber(str[numberEnd]) || str[numberEnd] == '.'))
				{
					numberEnd++;
				}
				try
				{
					float n = float.Parse(str.Substring(start, numberEnd - start), CultureInfo.InvariantCulture);
					start = numberEnd;
					return (Number)n;
				}
				catch
				{
					Debug.LogError("Unable to parse num at " + str + "[" + start + "," + numberEnd + "]");
				}
				return Number.Zero;
			}
			if (string.CompareOrdinal(str, start, "pow(", 0, 4) == 0)
			{
				int pos = start + 4;
				Number amnt = SetValueOP(str, ref pos, end, 0, value);
				// Skips the separator between the two arguments without checking it.
				char c = str[pos++];
				Number power = SetValueOP(str, ref pos, end, 0, value);
				// Skips the closing parenthesis.
				c = str[pos++];
				start = pos;
				return Number.Pow(amnt, power);
			}
			if (str[start] == '(')
			{
				int pos = start + 1;
				Number result = SetValueOP(str, ref pos, end, 0, value);
				char c = str[pos++];
				start = pos;
				return result;
			}
			if (string.CompareOrdinal(str, start, "Value", 0, "Value".Length) == 0)
			{
				start += "Value".Length;
				return value.Value;
			}
			Debug.LogError("Unable to parse " + str + "[" + start + "," + end + "]");
			return Number.Zero;
		}
		Number total = Number.Zero;
		// The '=' marker makes the first operand seed total.
		char op = '=';
		while (true)
		{
			int pos = start;
			Number operand = SetValueOP(str, ref pos, end, opL + 1, value);
			switch (op)
			{
			case '=':
				total = operand;
				break;
			case '*':
				total *= operand;
				break;
			case '/':
				total /= operand;
				break;
			case '+':
				total += operand;
				break;
			case '-':
				total -= operand;
				break;
			}
			start = pos;
			// Stops at the end of the expression or at a character that is not an operator of this
			// level, leaving start on it for the caller.
			if (start >= end || Array.IndexOf(_ops[opL], str[start]) == -1)
			{
				break;
			}
			op = str[start];
			start++;
		}
		return total;
	}

	public void NotifyPurchased()
	{
		PurchaseCount++;
		try
		{
			// Mirrored to PlayerPrefs under the prefix plus FileId; a failure is logged and the
			// purchase still counts.
			if (PersistInPlayerPrefs)
			{
				PlayerPrefs.SetInt("TIK_PCount_" + FileId, PurchaseCount);
				PlayerPrefs.Save();
			}
		}
		catch
		{
			Debug.LogError("Failed to save " + base.name + " to PP");
		}
		purchaseTime = Time.time;
		Singleton<Scene>.Instance.NotifySaveAction();
		Singleton<Scene>.Instance.Game.NotifyPurchase(this);
	}

	public void ResetPurchaseCount()
	{
		PurchaseCount = 0;
		purchaseTime = Time.time;
		Singleton<Scene>.Instance.NotifySaveAction();
	}

	public static bool Serialize(Serializer serializer, TechItem item)
	{
		// The count is stored as a single byte. On load, a count that differs replaces
		// PurchaseCount, and the return value tells the caller it changed.
		byte count = serializer.SerializeInline((byte)((item != null) ? item.PurchaseCount : 0));
		if (item != null && item.PurchaseCount != count)
		{
			int pCount = count;
			try
			{
				if (item.PersistInPlayerPrefs)
				{
					// When the count is mirrored, the larger of the saved and PlayerPrefs counts
					// wins, so a purchase recorded only in PlayerPrefs survives an older save.
					pCount = Mathf.Max(pCount, PlayerPrefs.GetInt("TIK_PCount_" + item.FileId, pCount));
				}
			}
			catch
			{
			}
			item.PurchaseCount = pCount;
			return true;
		}
		return false;
	}
}
