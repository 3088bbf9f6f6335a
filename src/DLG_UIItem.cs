/*
 * One selectable row in a multi-item offer: it shows the item's icon, name and cost, and passes a
 * click back to its DLG_Offer, which selects that row's item.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_UIItem : MonoBehaviour
{
    [System.NonSerialized]
    public DLG_Offer Offer;
    [System.NonSerialized]
    public TechItem Item;

    public Image IMG_Icon;
    public Text TXT_Name;
    public Text TXT_Cost;

    public Button BTN_Select;

    public void Initialise(DLG_Offer offer, TechItem item)
    {
        Offer = offer;
        Item = item;

        TechItem.LevelData LD = Item.GetLevelData();

        IMG_Icon.sprite = LD.Icon;
        TXT_Name.text = LD.Name;
        TXT_Cost.text = LD.CostStr;
    }

    public void Update()
    {
        // The row of the item already selected cannot be clicked.
        BTN_Select.interactable = Offer.Item != Item;
    }

    public void Select()
    {
        Offer.Select(this);
    }
}
