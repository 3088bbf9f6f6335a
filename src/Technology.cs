/*
 * Maintains a tree of upgrade sets. Each Technology owns the TechItem components beneath it, turns
 * their purchased levels into a list of active Upgrades, and folds them over its parent's State to
 * produce its own. Any change recomputes State and then each child's, and HoldChanges batches many
 * changes into one recompute. Purchases go through Purchase, which charges a cost or hands off to
 * the store or a payment URL, then feeds NotifyPurchased; loading goes through Serialize. Require
 * lazily sets everything up and is called before use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Technology : MonoBehaviour
{
	/// <summary>
	/// A scratch pair that counts how often one Upgrade appears; it is used only inside
	/// ApplyUpgrades.
	/// </summary>
	private struct UpgradeItem
	{
		public Upgrade Upgrade;

		public int Count;
	}

	/// <summary>
	/// Increments the hold counter on creation and decrements it on Dispose. Recomputes of State
	/// are deferred while any hold is open and run once when the last one closes, if something
	/// changed. Holds nest, and a null Technology makes the struct do nothing.
	/// </summary>
	public struct HoldChanges : System.IDisposable
	{
		public readonly Technology Technology;

		public HoldChanges(Technology tech)
		{
			Technology = tech;
			if (Technology != null)
			{
				Technology.holds++;
			}
		}

		public void Dispose()
		{
			if (Technology != null)
			{
				Technology.holds--;
				if (Technology.holds == 0 && Technology.dirty)
				{
					Technology.NotifyUpgradesChanged();
				}
			}
		}
	}

	[HideInInspector]
	public TechItem[] Items;

	public Technology Inherit;

	private int holds;

	private bool dirty;

	[SerializeField]
	public Upgrade.StateData State;

	public Upgrade[] DefaultUpgrades;

	private bool ready;

	/// <summary>
	/// Technologies that inherit from this one; each is recomputed after this one.
	/// </summary>
	private List<Technology> children = new List<Technology>();

	private List<Upgrade> activeUpgrades = new List<Upgrade>();

	private List<UpgradeItem> ugItems = new List<UpgradeItem>();

	/// <summary>
	/// Remembered by Purchase, so a later NotifyPurchased for the same item without an intercept
	/// reuses this one.
	/// </summary>
	private TechItem _intercept_item;

	private IUpgradeIntercept _intercept_intercept;

	/// <summary>
	/// Shared across all instances, so UpdateId values increase over every tree.
	/// </summary>
	private static int _transactionId = 0;

	public Game Game => global::Game.Instance;

	public int UpdateId { get; private set; }

	public void Awake()
	{
		Require();
	}

	/// <summary>
	/// Runs once: gathers child TechItems, checks their FileIds for duplicates, registers with
	/// Inherit and starts from its State, then adds DefaultUpgrades under a hold so State is
	/// computed once.
	/// </summary>
	protected void Require()
	{
		if (!ready)
		{
			ready = true;
			Items = GetComponentsInChildren<TechItem>();
			ISerializdExt.CheckDuplicatesChar(Items);
			if (Inherit != null)
			{
				Inherit.children.Add(this);
				Inherit.Require();
				State = Inherit.State;
			}
			else
			{
				State = Upgrade.StateData.Identity;
			}
			using (new HoldChanges(this))
			{
				for (int i = 0; i < DefaultUpgrades.Length; i++)
				{
					// Default upgrades are activated as new purchases when the tree sets up.
					Add(DefaultUpgrades[i], isNewPurchase: true);
				}
			}
		}
	}

	public void Add(Upgrade upgrade, bool isNewPurchase = false, IUpgradeIntercept intercept = null)
	{
		if (upgrade != null)
		{
			// Calls Require first so the parent's state is ready even if Add runs before Awake.
			Require();
			if (isNewPurchase)
			{
				Debug.Log("Activating: " + upgrade + " for the first time!");
				upgrade.Activate(Game, this, intercept);
			}
			// Duplicates are allowed, and ApplyUpgrades applies each copy again.
			activeUpgrades.Add(upgrade);
			NotifyUpgradesChanged();
		}
	}

	public void Remove(Upgrade upgrade)
	{
		if (upgrade != null)
		{
			// Removes one occurrence only.
			activeUpgrades.Remove(upgrade);
			NotifyUpgradesChanged();
		}
	}

	public bool Purchase(TechItem item, IUpgradeIntercept intercept = null)
	{
		// Items not owned here are passed up to Inherit, which must then exist.
		if (Array.IndexOf(Items, item) == -1)
		{
			return Inherit.Purchase(item, intercept);
		}
		_intercept_item = item;
		_intercept_intercept = intercept;
		TechItem.LevelData levelData = item.GetLevelData();
		// Store purchases return true at once without raising the count here.
		if (levelData.IAP.IsValid)
		{
			Singleton<Scene>.Instance.PurchaseManager.PurchaseProductID(levelData.IAP.ProductId);
			return true;
		}
		// Complete items skip straight to the payment URL check.
		if (!item.IsComplete && Game.Consume(levelData.Cost, 0.4f, 0f))
		{
			NotifyPurchased(item, intercept);
			return true;
		}
		// Falls back to an external payment URL and counts the purchase once the URL has been
		// opened.
		string paymentURL = global::Game.GetPaymentURL(levelData.Cost);
		if (paymentURL != null)
		{
			global::Game.InvokeURL(paymentURL);
			NotifyPurchased(item, intercept);
			return true;
		}
		return false;
	}

	public void Reset(TechItem item)
	{
		int oldpcount = item.PurchaseCount;
		item.ResetPurchaseCount();
		using (new HoldChanges(this))
		{
			// The count has dropped to zero, so this removes the upgrade of each level that had
			// been bought.
			NotifyPurchaseCountChanged(item, oldpcount, item.PurchaseCount, isNewPurchase: true);
		}
	}

	public virtual void NotifyPurchased(TechItem item, IUpgradeIntercept intercept = null)
	{
		Require();
		if (_intercept_item == item && intercept == null)
		{
			intercept = _intercept_intercept;
		}
		int oldpcount = item.PurchaseCount;
		item.NotifyPurchased();
		using (new HoldChanges(this))
		{
			NotifyPurchaseCountChanged(item, oldpcount, item.PurchaseCount, isNewPurchase: true, intercept);
		}
		NotifyUpgradesChanged();
	}

	/// <summary>
	/// Parent items come first. With itemList, items are appended to it and null is returned;
	/// otherwise an array is returned, which is this tree's own Items array when no parent is
	/// included.
	/// </summary>
	public TechItem[] GetItems(bool includeInherited, List<TechItem> itemList = null)
	{
		if (includeInherited && Inherit != null)
		{
			TechItem[] items = Inherit.GetItems(includeInherited: true, itemList);
			if (itemList != null)
			{
				for (int i = 0; i < Items.Length; i++)
				{
					itemList.Add(Items[i]);
				}
				return null;
			}
			int total = items.Length + Items.Length;
			TechItem[] combined = new TechItem[total];
			Array.Copy(items, 0, combined, 0, items.Length);
			Array.Copy(Items, 0, combined, items.Length, Items.Length);
			return combined;
		}
		if (itemList != null)
		{
			for (int j = 0; j < Items.Length; j++)
			{
				itemList.Add(Items[j]);
			}
			return null;
		}
		return Items;
	}

	/// <summary>
	/// Matches by GameObject name in this tree, then up the parent chain if asked; a miss logs an
	/// error and returns null.
	/// </summary>
	public TechItem GetItem(string name, bool includeInherited = false)
	{
		for (int i = 0; i < Items.Length; i++)
		{
			if (Items[i].name == name)
			{
				return Items[i];
			}
		}
		if (includeInherited && Inherit != null)
		{
			return Inherit.GetItem(name, includeInherited);
		}
		Debug.LogError("Failed to find tech " + name);
		return null;
	}

	[ContextMenu("Update state")]
	protected void NotifyUpgradesChanged()
	{
		if (holds > 0)
		{
			dirty = true;
			return;
		}
		// State is rebuilt from the parent's current State, or from identity at the root, never
		// from this tree's previous State.
		Upgrade.StateData state = Upgrade.StateData.Identity;
		if (Inherit != null)
		{
			Inherit.Require();
			state = Inherit.State;
		}
		dirty = false;
		state = ApplyUpgrades(activeUpgrades, state);
		State = state;
		UpdateId = ++_transactionId;
		// Cascades down so every descendant picks up the new base.
		for (int i = 0; i < children.Count; i++)
		{
			children[i].NotifyUpgradesChanged();
		}
	}

	public void MarkUpgradesDirty()
	{
		NotifyUpgradesChanged();
	}

	/// <summary>
	/// Groups equal Upgrades in order of first appearance and applies each group's copies back to
	/// back, so [A, B, A] applies A, A, B. ugItems is cleared afterwards for reuse.
	/// </summary>
	protected virtual Upgrade.StateData ApplyUpgrades(List<Upgrade> upgrades, Upgrade.StateData state)
	{
		for (int i = 0; i < upgrades.Count; i++)
		{
			Upgrade upgrade = upgrades[i];
			int j;
			for (j = 0; j < ugItems.Count && ugItems[j].Upgrade != upgrade; j++)
			{
			}
			if (j >= ugItems.Count)
			{
				ugItems.Add(new UpgradeItem
				{
					Upgrade = upgrade,
					Count = 0
				});
			}
			UpgradeItem item = ugItems[j];
			item.Count++;
			ugItems[j] = item;
		}
		for (int k = 0; k < ugItems.Count; k++)
		{
			UpgradeItem upgradeItem = ugItems[k];
			for (int l = 0; l < upgradeItem.Count; l++)
			{
				state = upgradeItem.Upgrade.Apply(state, 1f);
			}
		}
		ugItems.Clear();
		return state;
	}

	public bool HasAbility(int abilityId)
	{
		// Tests bit abilityId of the ability mask.
		return ((long)State.AbilityMask & (1L << abilityId)) != 0;
	}

	public static void Serialize(Serializer serializer, Technology tree)
	{
		using (new SerializerDebug(serializer, "Tech" + tree))
		{
			if (tree != null)
			{
				tree.Require();
			}
			using (SerializerNotable<TechItem> serializerNotable = new SerializerNotable<TechItem>(serializer, (tree != null) ? tree.Items : null))
			{
				// Loading many items under one hold recomputes State only once, at the end.
				using (new HoldChanges(tree))
				{
					for (int i = 0; i < serializerNotable.Count; i++)
					{
						TechItem techItem = serializerNotable.Get(i);
						int oldpcount = ((techItem != null) ? techItem.PurchaseCount : 0);
						TechItem.Serialize(serializer, techItem);
						int newpcount = ((techItem != null) ? techItem.PurchaseCount : 0);
						if (tree != null)
						{
							// Loaded levels add their upgrades without activation, because
							// isNewPurchase stays false.
							tree.NotifyPurchaseCountChanged(techItem, oldpcount, newpcount);
						}
					}
				}
			}
		}
	}

	private void NotifyPurchaseCountChanged(TechItem item, int oldpcount, int newpcount, bool isNewPurchase = false, IUpgradeIntercept intercept = null)
	{
		// An increase adds the upgrade of each new level, and a decrease removes each lost level's
		// upgrade; going from 1 to 3 adds levels 1 and 2.
		for (int i = oldpcount; i < newpcount; i++)
		{
			Upgrade upgrade = item.GetLevelData(i).Upgrade;
			Add(upgrade, isNewPurchase, intercept);
		}
		for (int j = newpcount; j < oldpcount; j++)
		{
			Upgrade upgrade = item.GetLevelData(j).Upgrade;
			Remove(upgrade);
		}
	}
}
