/*
 * Slide-out bonus panel for one tower floor, usable only after Initialise sets Floor. Toggle flips
 * the active flag and stamps the time; LateUpdate eases Content's pivot from that stamp and sets
 * each floor bonus's visibility. While active, it creates one item per metadata bonus and animates
 * the detail drawer, the pop scale and the marker from selectTime. Select remembers the previous
 * selection so a fresh pick animates differently from a switch. PurchaseSelected spends resources
 * and records the bonus on the floor metadata.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITFloorBonuses : MonoBehaviour
{
    public DynamicTextSet DynamicText;
    public RectTransform Content;
    public RectTransform SelectedInfo;
    public RectTransform SelectedMarker;
    public RectTransform RT_Scroll;
    public RectMask2D ScrollMask;
    public Graphic[] SelectedBG;
    public RectTransform[] SelectedItems;
    public Graphic BTN_Buy;
    public AudioSourceRandomizer Sound_Select;
    public Color Col_SelUnavailable = Color.white;
    public Color Col_SelAvailable = Color.white;
    public Color Col_SelPurchased = Color.white;

    public UITBonusItem ItemPrefab;
    bool isActive;
    float activeTime;
    UITBonusItem selection;
    UITBonusItem previousSel;

    [HideInInspector]
    public UITowerFloor Floor;

    List<UITBonusItem> items = new List<UITBonusItem>();
    /// <summary>
    /// This stays -1 until the first real selection, because Select(null) with nothing selected
    /// returns early.
    /// </summary>
    float selectTime = -1f;

    public bool IsActive
    {
        get
        {
            return isActive;
        }
    }

    public float TimeSinceActive
    {
        get
        {
            return Time.time - activeTime;
        }
    }

    public UITBonusItem Selected
    {
        get
        {
            return selection;
        }
    }

    public float TimeSinceSelect
    {
        get
        {
            return Time.time - selectTime;
        }
    }

    public void Initialise(UITowerFloor floor)
    {
        Floor = floor;

        ItemPrefab.gameObject.SetActive(false);

        // Pivot x 0 means closed, which matches isActive starting false.
        Content.pivot = Content.pivot.OX(0f);
        this.DynamicText.Require();

        Select(null);
    }
    
    public void LateUpdate()
    {
        var pivot = Content.pivot;
        pivot.x = Mathf.Lerp(pivot.x, isActive ? 1 : 0, 
            Easing.StatefulPowerInOut(TimeSinceActive, Time.deltaTime, 0.4f, 3f));
        Content.pivot = pivot;
        Content.gameObject.SetActive(pivot.x > 0f);

        for(int i = 0; i < Floor.Bonuses.Length; ++i)
        {
            var bonus = Floor.Bonuses[i];
            if (bonus == null)
                continue;

            // Bonuses show fully while an overlay or the floor's bonus UI is active; otherwise
            // they fade with the panel's slide.
            bonus.SetVisibility(Game.Instance.Coordinator.IsOverlayActive || 
                Floor.GetIsBonusesUIActive() ? 1f : pivot.x);
        }

        if (IsActive)
        {
            // Items are only ever added, and each takes the current count as its index, which
            // matches the metadata bonus order.
            while(items.Count < Floor.Meta.Bonuses.Length)
            {
                var instance = ItemPrefab.Instantiate(ItemPrefab.transform.parent, true);
                instance.Initialise(this, items.Count);
                items.Add(instance);
            }

            // The detail refresh is skipped only for the first 0.05s after switching from one item
            // to another.
            bool dirty = TimeSinceSelect > 0.05f || previousSel == null; 

            if(selection!=null && dirty)
            {
                var t = selection.Bonus;

                string effectDesc = string.Empty;
                switch (t.Effect)
                {
                    case TFloorBonus.Effects.Double:
                        effectDesc = "This floor 2x income";
                        break;
                    case TFloorBonus.Effects.FivePercent:
                        effectDesc = "All floors +5% income";
                        break;
                }

                DynamicText.SetDynamic("SDescription", selection.Unlocked ? t.Description : "Need more rooms!");
                DynamicText.SetDynamic("SEffect", selection.Unlocked ? effectDesc : UIGame.StringifyValue(selection.RequiredLevel, false, 4) + " required");
                DynamicText.SetDynamic("SCost", selection.Purchased ? "Owned" : UIGame.StringifyValue(selection.Cost.Amount));

                Color ci = GetItemColour(selection);
                // From no previous selection the colours snap; otherwise they ease toward the new
                // colour over 0.2s.
                float cl = previousSel == null ? 1f : Easing.StatefulPowerInOut(TimeSinceSelect, Time.deltaTime, .2f, 2f);
                for (int i = 0; i < SelectedBG.Length; ++i)
                    SelectedBG[i].color = Color.Lerp(SelectedBG[i].color, ci.Dim(.8f), cl);

                var cost = selection.Cost;
                // An unaffordable cost switches the button to the unavailable colour at once.
                BTN_Buy.color = Game.Instance.CanAfford(cost) ? 
                    Color.Lerp(BTN_Buy.color, ci, cl):
                    Col_SelUnavailable;
                BTN_Buy.gameObject.SetActive(!selection.Purchased);
            }

            float selT = Mathf.InverseLerp(0f, 1f, TimeSinceSelect);
            float scale = 
            selection == null ? 1f : 1f + 0.2f * Mathf.Sin(selT * 34f) * Mathf.Pow(1f - selT, 5f);
            for (int i = 0; i < SelectedItems.Length; ++i)
                SelectedItems[i].localScale = Vector3.one * scale;

            if(SelectedInfo!=null)
            {
                // After a deselect the drawer stays visible for 0.5s so it can slide away.
                SelectedInfo.gameObject.SetActive(selection != null || TimeSinceSelect < 0.5f);

                var pr = SelectedInfo.pivot;
                pr.y = Mathf.Lerp(pr.y, selection!=null ? 0 : 1, 
                    Easing.StatefulPowerOut(TimeSinceSelect, Time.deltaTime, 
                    selection != null ? 0.2f : 0.3f, 3f));
                SelectedInfo.pivot = pr;

                if(RT_Scroll!=null)
                {
                    // Pivot y 0 shows the drawer and 1 hides it, so the scroll's bottom offset
                    // runs from 70 when shown to 0 when hidden.
                    RT_Scroll.offsetMin = RT_Scroll.offsetMin.OY(Mathf.Lerp(70f, 0f, pr.y));
                }
            }

            if(SelectedMarker!=null)
            {
                SelectedMarker.gameObject.SetActive(selection != null);
                if(selection!=null)
                {
                    var pos = SelectedMarker.transform.position;
                    var sel = selection.transform.position;
                    // dist eases from 10 to 0 over 0.3s.
                    float dist = Easing.PowerOut(10f, 0f, 3f, Mathf.InverseLerp(0f, .3f, TimeSinceSelect));
                    // A fresh pick drops the marker in from below; a switch slides it in along x
                    // from the side it was on.
                    if(previousSel==null || selection==null)
                    {
                        pos.x = sel.x;
                        pos.y = sel.y + -1f * dist;
                    } else 
                        pos.x = sel.x + Mathf.Sign(pos.x - sel.x) * dist;

                    SelectedMarker.transform.position = pos;
                }
            }
            
            DynamicText.Push();

            if (ScrollMask != null)
                ScrollMask.enabled = TimeSinceActive < .4f;
        }
    }

    public Color GetItemColour(UITBonusItem item)
    {
        var ci = item == null ? Color.white : (!item.Unlocked ?
            Col_SelUnavailable : (item.Purchased ?
            Col_SelPurchased :
            Col_SelAvailable));

        return ci;
    }

    public void Hide()
    {
        if (isActive)
            Toggle();
    }

    public void Toggle()
    {
        isActive = !isActive;
        activeTime = Time.time;

        // The panel asks for 400 units of height, passing whether it is now open.
        Floor.RegisterHeightReq(400f, isActive);

        // Opening always starts with nothing selected.
        if (isActive)
            Select(null);

        Singleton<Scene>.Instance.TimeQuality.Require(1f);
    }

    public void Select(UITBonusItem item)
    {
        // Picking the same item again does nothing, so the sound and timers do not restart.
        if (selection == item)
            return;

        previousSel = selection;
        selection = item;
        selectTime = Time.time;

        if (selection != null)
            Sound_Select.PlayOrNull();
    }

    public void PurchaseSelected()
    {
        if(selection!=null && !selection.Purchased)
        {
            // A bonus can be bought only if it is selected, unpurchased and unlocked.
            if (!selection.Unlocked)
                return;

            var cost = selection.Cost;

            if (Game.Instance.Consume(cost, 0.4f))
            {
                Floor.Meta.PurchaseBonus(selection.Index);
            } else
            {
                // If Consume fails, the coordinator is told which resource was lacking.
                Game.Instance.Coordinator.NotifyResourceRequired(cost.ResourceId);
            }
        }
    }
}
