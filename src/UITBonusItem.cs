/*
 * One entry in a floor's bonus list. Every property reads live data from the owning floor's
 * metadata by Index, so Initialise must set Bonuses and Index first. Each frame it shows a
 * requirement line until unlocked, toggles the lock, and colours itself from its purchase state
 * and the panel's colour rule.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UITBonusItem : MonoBehaviour
{
    public DynamicTextSet DynamicText;
    public Graphic IMG_Background;
    public Image IMG_Icon;
    public Graphic BTN_Label;
    public RectTransform Lock;
    public Color BG_Done = Color.white;

    [NonSerialized]
    public UITFloorBonuses Bonuses;

    [NonSerialized]
    public int Index;

    public ResourceSet Cost
    {
        get
        {
            return Bonuses.Floor.Meta.Cost_Bonus(Index);
        }
    }

    public Number RequiredLevel
    {
        get
        {
            return Bonuses.Floor.Meta.BonusLvlReq(Index);
        }
    }

    public Number RequiredRent
    {
        get
        {
            // 1 minute of RENT

            return Bonuses.Floor.Meta.GetUnitIncomePerSecond() * Number.Sixty * RequiredLevel;
        }
    }

    public bool Unlocked
    {
        get
        {
            // The comparison is strict: a slime count equal to the requirement still counts as
            // locked.
            return (Number)Bonuses.Floor.SlimeCount > RequiredLevel;
        }
    }

    public bool Purchased
    {
        get
        {
            return Bonuses.Floor.Meta.IsBonusPurchased(Index);
        }
    }

    public TFloorBonus Bonus
    {
        get
        {
            return Bonuses.Floor.Meta.Bonuses[Index];
        }
    }

    public string Name
    {
        get
        {
            return Bonus.Name;
        }
    }

    public string Description
    {
        get
        {
            return Bonus.Description;
        }
    }

    public void Initialise(UITFloorBonuses bonuses, int index)
    {
        Bonuses = bonuses;
        Index = index;

        IMG_Icon.sprite = Bonus.Icon;
        DynamicText.Require();
    }

    public void Update()
    {
        string shadowInfo = "Req " + UIGame.StringifyValue(RequiredLevel);

        // While locked, both lines show the same requirement text.
        DynamicText.SetDynamic("Name", Unlocked ? Name : shadowInfo);
        DynamicText.SetDynamic("Description", Unlocked ? Description : shadowInfo);
        DynamicText.Push();

        Lock.gameObject.SetActive(!Unlocked);
        IMG_Background.color = Purchased ? BG_Done : Bonuses.Floor.Meta.Color;
        BTN_Label.color = Bonuses.GetItemColour(this);
    }

    public void Select()
    {
        // Choosing the already selected item clears the selection.
        if (Bonuses.Selected == this)
            Bonuses.Select(null);
        else
            Bonuses.Select(this);
    }
}
