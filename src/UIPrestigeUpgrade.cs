/*
 * Row for one prestige upgrade. Every frame, Update rewrites the cost, bonus and effect texts from
 * Upgrade, passes the affordable count to the purchase button, and plays a short wobble after
 * NotifyUnlock. Initialise binds an upgrade to the row, and Create clones the row under the same
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPrestigeUpgrade : MonoBehaviour, IUIItem<UIPrestigeUpgrade, PrestigeUpgrade> {
    public Image Icon;
    public DynamicTextSet DynamicText;
    public UIActionButton BTN_Purchase;
    public Image IMG_CostIcon;
    public Graphic Background;
    
    public PrestigeUpgrade Upgrade;

    public PrestigeUpgrade Item { get { return Upgrade; } }

    public float TimeSinceUpgrade { get { return Time.time - upgradeTime; } }
    private float upgradeTime;

    public void Awake() {
        DynamicText.Initialise();
    }
    public void Update() {
        ResourceSet cost = Upgrade.Cost_Upgrade();

        Number stat_oldValue = Upgrade.GetBonusAmount();
        // Amount shows the gain from the next level: a current bonus of 1.25 and a next bonus of
        // 1.30 give "+5%".
        Number stat_newValue = Upgrade.GetBonusAmount(Upgrade.Level + 1);
        // The effect is the current bonus measured against 1, so 1.25 reads "Increased by 25%" and
        // 0.9 reads "Decreased by 10%".
        Number stat_diff = stat_oldValue - Number.One;

        DynamicText.SetDynamic("Cost", UIGame.StringifyValue(cost.Amount, false, 2));
        DynamicText.SetDynamic("CostCur", cost.ResourceName);
        DynamicText.SetDynamic("Amount", (stat_newValue > stat_oldValue ? "+" : string.Empty) + UIGame.StringifyValue((stat_newValue - stat_oldValue) * Number.OneHundred, false, 4) + "%");
        DynamicText.SetDynamic("Name", Upgrade.Metadata.Name);
        DynamicText.SetDynamic("Description", Upgrade.Metadata.Description);
        DynamicText dTE_Effect = DynamicText.GetDynamic("Effect");
        dTE_Effect.SetValue((stat_diff < Number.Zero
            ? "Decreased by "
            : "Increased by "
        ) + UIGame.StringifyValue(Number.OneHundred * Number.Abs(stat_diff), false, 4) + "%");

        if (Icon != null) {
            Icon.sprite = Upgrade.Metadata.Icon;
        }
        DynamicText.Push();

        ResourceItem costCurrency = Game.Instance.GetResource(cost.ResourceId);

        if (BTN_Purchase != null) {
            BTN_Purchase.SetData(Game.Instance.GetConsumeN(cost, true));
        }
        if (IMG_CostIcon != null) {
            IMG_CostIcon.sprite = costCurrency.Icon;
        }

        // Falls from 1 at the moment of NotifyUnlock to 0 after half a second, damping a wobble of
        // up to 10% in scale.
        float toAnimation = Mathf.InverseLerp(0.5f, 0f, TimeSinceUpgrade);
        transform.localScale = Vector3.one
            * (
                toAnimation <= 0
                ? 1
                : (1 + 0.1f * Mathf.Sin(TimeSinceUpgrade * 50) * toAnimation));
    }
    public void Purchase() {
        bool didUpgrade = Upgrade.Upgrade(false);

        if (BTN_Purchase != null) {
            BTN_Purchase.NotifyUse(didUpgrade);
        }
    }
    
    public void NotifyUnlock() {
        upgradeTime = Time.time;
    }
    public void Initialise(PrestigeUpgrade item) {
        Upgrade = item;
        // Shows the background only on even sibling indices, striping alternate rows.
        if (Background != null) {
            Background.gameObject.SetActive(transform.GetSiblingIndex() % 2 == 0);
        }
    }
    public UIPrestigeUpgrade Create() {
        return UnityExt.Instantiate(this, transform.parent, true, true);
    }
}
