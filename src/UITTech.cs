/*
 * Runs a tab that lists technology upgrades. Child items already placed under the tab are gathered
 * once as fixed items. Dynamic items come from Game.Technology; they are filtered by mask and
 * requirements, sorted, and refreshed as copies of ItemPrefab. Require does the first gathering
 * lazily and runs before any list is read. UpdateList regenerates the dynamic items when the tab
 * activates or when an item lookup misses. The tab holds the selection that each item reads every
 * frame, pushes the selected item's texts in Update, and routes purchases to Technology.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITTech : UITab
{
  [HideInInspector]
  public UIWorld GameUI;
  public UITechItem ItemPrefab;
  public DynamicTextSet DynamicText;
  public Game Game { get { return Singleton<Scene>.Instance.Game; } }

  public virtual Technology Technology                { get { return Game.Technology; } }
  private UITechItem selectedItem;
  public UITechItem SelectedItem { get { return selectedItem; } }
  public ParticleSystem PART_Charge;
  
  protected List<UITechItem> fixedItems = new List<UITechItem>();
  protected List<UITechItem> items = new List<UITechItem>();
  public int AutoRefreshListMask = 255; // Items are ignored unless they share at least one flag with this mask
  public bool AllowUnselect = true;
  
  private bool required;

  public void Awake()
  {
    base.Awake();
    DynamicText.Initialise();
    if (GameUI == null)
      GameUI = GetComponentInParent<UIWorld>();
  }

  public void Initialise(UIWorld gameUI)
  {
    GameUI = gameUI;
    UpdateList();
  }

  private void Require()
  {
    if (required) return;
    // The flag is set before any work, so the UpdateList call below, which calls Require again,
    // returns at once instead of recursing.
    required             = true;
    // Find fixed items
    foreach(var Item in GetComponentsInChildren<UITechItem>(true))
    {
      // Children with no TechItem assigned, or whose own object is inactive, are not treated as
      // fixed items.
      if (Item.Item == null || !Item.gameObject.activeSelf) continue;
      fixedItems.Add(Item);
    }
    for (int i = 0; i < fixedItems.Count; i++)
      fixedItems[i].NotifyShown();
    // Generate dynamic items
    UpdateList();
  }
  public override void Activate()
  {
    base.Activate();
    UpdateList();
  }
  public override void Deactivate()
  {
    // Each item records its current purchasability as seen, so items that are purchasable now stop
    // counting as notable unless they are free.
    for (int i = 0; i < fixedItems.Count; i++)
      fixedItems[i].NotifyShown();
    for (int i = 0; i < items.Count; i++)
      items[i].NotifyShown();
    base.Deactivate();
  }

  private static List<TechItem> _items = new List<TechItem>();
  protected static TIComparer comparer = new TIComparer();
  public class TIComparer : Comparer<TechItem>
  {
    public override int Compare(TechItem x, TechItem y)
    {
      // Lower OrderId sorts first; ties fall back to position in the hierarchy.
      if (x.OrderId != y.OrderId)
        return x.OrderId - y.OrderId;
      float                  a = 0;
      float                  b = 0;
      for (var p = x.transform; p != null; p = p.parent)
        a = (a/100) + p.GetSiblingIndex();
      for (var p = y.transform; p != null; p = p.parent)
        b = (b/100) + p.GetSiblingIndex();
      return                   a.CompareTo(b);
    }
  }

  private void UpdateList()
  {
    Require();
    var technology           = Technology;
    // A mask of 0 turns off regeneration and leaves the dynamic list as it was.
    if (technology != null
    && AutoRefreshListMask   != 0)
    {
      // Generate
      technology.GetItems(true, _items);
      FilterItems(_items);
      UIListItems.RefreshList(items, _items.ToArray(), ItemPrefab, null);
      _items.Clear();
    }
  }

  protected virtual void FilterItems(List<TechItem> items)
  {
    for (int i = 0; i < items.Count; ++i)
    {
      var item               = items[i];
      if ((AutoRefreshListMask & item.MaskId) == 0 || !IsUpgradeAvailable(item))
      {
        // Decrementing i re-checks the item that shifted into this slot after the removal.
        items.RemoveAt(i--);
        continue;
      }
    }
    items.Sort            (comparer);
  }

  public void Update()
  {
    // With nothing selected, a default LevelData is used, so the texts get its default field
    // values.
    var Lvl     = selectedItem != null ? selectedItem.Item.GetLevelData() : default(TechItem.LevelData);
      
    // Set the current item string set
    DynamicText.SetDynamic("ItemName"         , Lvl.Name);
    DynamicText.SetDynamic("ItemDescription"  , Lvl.Description);
    DynamicText.SetDynamic("ItemCost"         , Lvl.CostStr);
    DynamicText.SetDynamic("ItemUpgrade"      , Lvl.Upgrade + string.Empty);
    DynamicText.Push();

    base.Update();
  }

  private void UpdateItemStates(List<UITechItem> items)
  {
    // Update the (available/unavailable, affordable/unaffordable, selected/unselected) states of this item.
    for (int i = 0; i < items.Count; i++)
    {
      var                    Item  = items[i];
      if (Item.TRANS_States.Length == 0)
      {
        Item.gameObject.SetActive(IsUpgradeAvailable(Item.Item));
      }
    }
  }
  /// <summary>
  /// Retrieves the UI for any specific item, either in the fixed list, or in the dynamic list.
  /// It is highly unlikely that an item would require both.
  /// </summary>
  /// <param name="item">The item whose UI is to be retrieved.</param>
  /// <returns>The UI representing the item.</returns>
  public UITechItem GetItem(TechItem item)
  {
    // Fixed items are searched first. Dynamic items are regenerated only when the item is not a
    // fixed one. When neither list holds it, an error is logged and null is returned.
    Require();
    // Search fixed items
    for (int i = 0; i < fixedItems.Count; ++i)
    {
      if (fixedItems[i].Item == item)
        return fixedItems[i];
    }
    // Ensure all needed items are in the list
    UpdateList();
    // Search children items
    for (int i = 0; i < items.Count; ++i)
    {
      if (items[i].Item == item)
        return items[i];
    }
    Debug.LogError("Failed to find item " + item);
    return null;
  }
  /// <summary>
  /// Determines whether or not an item's upgrade becomes available to the player.
  /// </summary>
  public bool IsUpgradeAvailable(TechItem item)
  {
    // The item is rejected when it hides when maxed and is complete, or when it is disabled.
    // Otherwise only the first level's requirements decide, whatever the purchase count.
    if (item.HideWhenMaxed && item.IsComplete || !item.enabled)
      return false;
    TechItem.LevelData Lvl  = item.GetLevelData(0);
    return Game.RequirementsMet(Lvl.Requirements);
  }

  public void Select(UITechItem item)
  {
    if (AllowUnselect && selectedItem == item)
      selectedItem         = null;
    else
      selectedItem         = item;
  }
  public void BuySelected()
  {
    selectedItem.Purchase ();
  }
  public override int GetNotificationCount()
  {
    // Require makes sure the fixed items are gathered even if the tab was never activated.
    Require();
    int Cnt                = 0;
    for (int i = 0; i < fixedItems.Count; i++)
      if (fixedItems[i].GetIsNotable())
        Cnt++;
    for (int i = 0; i < items.Count; i++)
      if (items[i].GetIsNotable())
        Cnt++;
    return Cnt;
  }

  public virtual void Purchase(UITechItem item)
  {
    // The tab is passed as the purchase intercept; if it doesn't implement IUpgradeIntercept, the
    // cast gives null.
    this.Technology.Purchase(item.Item, this as IUpgradeIntercept);
  }
}
