/*
 * Shows a purchase offer for one or more tech items, where the purchase can go through a rewarded
 * advert. Initialise hides the source image, destroys any earlier item rows and selects the first
 * item. With several items it also clones one DLG_UIItem per item, and each clone calls back into
 * Select. Select records the previous item and the time, looks up an advert entry and recomputes
 * EnableBuy. Visuals refresh at once on the first selection, or from Update 0.3 s after a later
 * one, while UpdateAnimation plays the dialog out and back in around that swap. Invoke buys
 * directly or after a successful ad, then hides and disables the dialog.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class DLG_Offer : DialogBox
{
    public RectTransform RT_Icon;
    public Image Icon;
    public Text TXT_Title;
    public Text TXT_Content;
    public RectTransform RT_Amount;

    public Graphic BTN_BuyBg;
    public Color BTN_BuyBgNA = Color.gray;
    public Color BTN_BuyBgAv = Color.white;

    public DynamicTextSet DynamicText;

    public Image[] GlowRays;
    public Image GlowRadial;

    /// <summary>
    /// Created from RT_Icon on the first UpdateAnimation call and applied at the start of every
    /// later call, before the icon is moved between Source and its own layout.
    /// </summary>
    private RectTransformInfo iconRTI;

    /// <summary>
    /// Image the offer grows out of: hidden while the dialog is open, shown again by Disable, and
    /// used as the starting rectangle of the icon animation.
    /// </summary>
    [System.NonSerialized]
    public Image Source;

    /// <summary>
    /// Set by Select and cleared by Update once the deferred refresh has run; Initialise clears it
    /// so the first Select refreshes immediately.
    /// </summary>
    [System.NonSerialized]
    public TechItem PreviousItem;
    [System.NonSerialized]
    public TechItem Item;
    private float selectTime;

    /// <summary>
    /// Recomputed by every Select; Invoke does nothing while it is false, and UpdateVisuals picks
    /// the buy button colour from it.
    /// </summary>
    [System.NonSerialized]
    public bool EnableBuy = true;

    /// <summary>
    /// Advert entry for the current item, or null; while set, buying goes through a rewarded ad, a
    /// countdown is shown, and the dialog closes itself once the entry expires.
    /// </summary>
    public AdvertManager.AdItem adItem;

    public float TimeSinceSelect => UnityEngine.Time.time - selectTime;


    public void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Resets the dialog for a new offer and clears both selections, so the next Select counts as
    /// the first and refreshes visuals at once.
    /// </summary>
    private void Initialise(Image source)
    {
        Source = source;
        if (Source != null)
            Source.gameObject.SetActive(false);

        DynamicText.Require();

        // The prefab stays inactive; only its clones are shown.
        if (ItemPrefab != null) ItemPrefab.gameObject.SetActive(false);
        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();
        Item = null;
        PreviousItem = null;
    }
    public void Initialise(Image source, TechItem techItem)
    {
        Initialise(source);
        Select(techItem);
    }
    public DLG_UIItem ItemPrefab;
    private List<DLG_UIItem> items = new List<DLG_UIItem>();
    public void Initialise(Image source, TechItem[] techItems)
    {
        // A single item takes the plain path, so one-item offers get no selector rows.
        if (techItems.Length == 1)
        {
            Initialise(source, techItems[0]);
            return;
        }

        Initialise(source);
        Select(techItems[0]);

        if (ItemPrefab != null)
        {
            for (int i = 0; i < techItems.Length; i++)
            {
                // Clones go under the prefab's parent, next to it.
                DLG_UIItem item = UnityExt.Instantiate(ItemPrefab, ItemPrefab.transform.parent, true, true);
                item.Initialise(this, techItems[i]);
                items.Add(item);
            }
        }
    }

    public void Select(DLG_UIItem item)
    {
        Select(item.Item);
    }
    public void Select(TechItem item)
    {
        PreviousItem = Item;
        Item = item;
        selectTime = UnityEngine.Time.time;

        adItem = Singleton<Scene>.Instance.AdvertManager.GetItem(Item);

        TechItem.LevelData LD = Item.GetLevelData();
        EnableBuy = true;
        // An offer with an advert is always buyable. Otherwise the item must be purchasable; if it
        // is an upgrade whose only effect is an impulse starting with "Energy+=", the missing
        // energy must also exceed the amount granted. For example, capacity 100, energy 90 and a
        // grant of 20 leaves 10, which is not above 20, so buying is disabled.
        if (Item != null && adItem == null)
        {
            EnableBuy &= adItem != null || LD.IAP.IsPurchasable;

            Upgrade Upgr = LD.Upgrade;
            if (Upgr != null && (Upgr.ImpulseCommands.StartsWith("Energy+=")) && string.IsNullOrEmpty(Upgr.Commands))
            {
                string currencyName, amntSiFixed;
                Upgr.GuessAmount(out currencyName, out amntSiFixed);

                WEnergy E = Game.Instance.Energy;
                Number consumable = E.GetCapacity() - E.Energy;
                // Parsed with the invariant culture so a "." decimal point reads the same on every
                // device locale.
                EnableBuy &= consumable.ValueD > float.Parse(amntSiFixed, CultureInfo.InvariantCulture);
            }
        }


        // On a reselection the refresh waits for Update, so the old content stays while the dialog
        // plays out.
        if (PreviousItem == null)
            UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        TechItem.LevelData LD = Item.GetLevelData();

        Icon.sprite = LD.Icon;

        DynamicText.SetDynamic("Title", LD.Name);
        DynamicText.SetDynamic("Description", LD.Description);
        // Items that are not purchasable show the label "Purchase" instead of a price.
        DynamicText.SetDynamic("CostStr", LD.IAP.IsPurchasable ? LD.CostStr : "Purchase");

        Upgrade Upgr = LD.Upgrade;
        string currencyName = null, amntSiFixed = null;
        if (Upgr != null)
            Upgr.GuessAmount(out currencyName, out amntSiFixed);
        // The currency name PrestigeA is displayed as Insight.
        if (currencyName == "PrestigeA")
            currencyName = "Insight";

        if (RT_Amount != null)
        {
            // The amount row appears only when GuessAmount produced a currency name.
            RT_Amount.gameObject.SetActive(!string.IsNullOrEmpty(currencyName));
            DynamicText.SetDynamic("Amnt", amntSiFixed);
            DynamicText.SetDynamic("AmntT", currencyName);
        }

        if (BTN_BuyBg != null)
            BTN_BuyBg.color = EnableBuy ? BTN_BuyBgAv : BTN_BuyBgNA;

        DynamicText.Push();
    }



    public override void Disable()
    {
        if (Source != null)
            Source.gameObject.SetActive(true);

        Source = null;
        Item = null;
        base.Disable();
    }


    public void Update()
    {
        // An expired advert offer closes the dialog instead of being refreshed.
        if (adItem != null && adItem.Expired)
        {
            SendBack();
            return;
        }

        // Deferred refresh after a reselection: at 0.3 s the content is swapped, and clearing
        // PreviousItem stops it from running again.
        if (PreviousItem != null && TimeSinceSelect > 0.3f)
        {
            UpdateVisuals();
            PreviousItem = null;
        }
    }
    public void LateUpdate()
    {
        base.LateUpdate();

        for (int i = 0; i < GlowRays.Length; i++)
        {
            Image glowImage = GlowRays[i];
            RectTransform RT_Glow = glowImage.rectTransform;
            // Each ray grows in with a 0.05 s stagger, then its x and y scale wobble by up to 40%
            // and 30% with per-ray phases, while it spins at 100 degrees per second, offset 70
            // degrees per ray.
            Vector3 size = Vector3.one * GetActivation(0.3f, 0.2f, i * 0.05f, 0f);
            size.x *= 1f + 0.4f * Mathf.Sin(TimeSinceActivation * 1f - i * 4.1f);
            size.y *= 1f + 0.3f * Mathf.Sin(TimeSinceActivation * 2f - i * 2.1f);
            RT_Glow.localScale = size;
            RT_Glow.localRotation = Quaternion.AngleAxis(100f * TimeSinceActivation + 3f * Mathf.Sin(TimeSinceActivation * 2f + i * 2) - i * 70, Vector3.forward);
        }
        // Radial glow alpha pulses between 0.13 and 0.27, scaled by its own activation curve.
        GlowRadial.color = GlowRadial.color.SetA((Mathf.Sin(Time.time * 2f) * 0.07f + 0.2f) * GetActivation(0.5f, 0.2f, 0f, 0f));

        if (adItem != null)
            DynamicText.SetDynamic("Timer", UIGame.StringifyTime(System.TimeSpan.FromSeconds(adItem.EndTime - Time.time)));
        DynamicText.Push();

        // Item rows pop in with a back-out ease from 0.6 s after activation, 0.1 s apart, and
        // shrink away 0.05 s apart on deactivation.
        for (int i = 0; i < items.Count; i++)
        {
            items[i].transform.localScale = Vector3.one * (IsActive
                ? Easing.BackOut(0f, 1f, 0.2f, Mathf.InverseLerp(0f, 0.5f, TimeSinceActivation - 0.6f - i * 0.1f))
                : Easing.PowerIn(1f, 0f, 3f, Mathf.InverseLerp(0f, 0.2f, TimeSinceDeactivation - i * 0.05f)));
        }
    }

    public override void UpdateAnimation(float delay)
    {
        bool act = IsActive;
        float actTime = IsActive ? TimeSinceActivation : TimeSinceDeactivation;

        // A selection newer than the activation means the content is being swapped. For its first
        // 0.3 s the dialog plays as deactivating from the select time, then as activating with
        // time counted from the 0.3 s mark.
        if (IsActive && TimeSinceSelect < TimeSinceActivation)
        {
            act = TimeSinceSelect > 0.3f;
            actTime = TimeSinceSelect + (act ? -0.3f : 0f);
        }


        float optDelay = delay + (act ? 0.3f : 0f);
        DlgAnim(act, actTime - optDelay);


        if (iconRTI == null)
            iconRTI = new RectTransformInfo(RT_Icon);
        iconRTI.Apply(null);


        // moveAnim runs from 0 to 1 over the first 0.3 s of activation, and from 1 back to 0 over
        // 0.3 s of deactivation.
        float moveAnim = Mathf.InverseLerp(0f, 0.3f, act ? actTime : 0.3f - actTime);
        if (Source != null)
        {
            RectTransform RT_S = Source.rectTransform;


            float anim = Easing.PowerInOut(0f, 1f, 2f, moveAnim);

            Vector3 prevPos = RT_Icon.position;

            // The icon's target size lies 60% of the way from the content's current scale to full
            // size.
            float targetScale = Mathf.Lerp(Content.localScale.x, 1f, 0.6f);

            // The icon starts on the source image's rectangle and position, then eases to its own
            // layout scaled by targetScale.
            RT_Icon.offsetMin = Vector2.Lerp(RT_S.offsetMin, RT_Icon.offsetMin * targetScale, anim);
            RT_Icon.offsetMax = Vector2.Lerp(RT_S.offsetMax, RT_Icon.offsetMax * targetScale, anim);
            RT_Icon.position = Vector2.Lerp(RT_S.position, prevPos, anim);
        }
        else RT_Icon.localScale = Vector3.one * Mathf.Lerp(Content.localScale.x, 1f, 0.6f) * Easing.PowerInOut(0f, 1f, 2f, moveAnim);



        // Once the closing animation has run 0.3 s past delay, the dialog disables itself.
        if (!IsActive && TimeSinceDeactivation > delay + 0.3f)
            Disable();
    }

    public void Invoke()
    {
        if (!EnableBuy)
            return;

        // Kept in a local because the Disable call below clears Item before the ad callback can
        // run.
        TechItem buyItem = Item;
        if (adItem != null)
        {
            AdvertManager manager = Scene.Instance.AdvertManager;
            // The advert entry is removed before the ad plays; the purchase happens only if the
            // callback reports success.
            manager.RemoveItem(adItem);
            manager.ShowRewardedAd((result) => 
            {
                if (result)
                    Scene.Instance.Game.Technology.Purchase(buyItem);
            });
        }
        else Scene.Instance.Game.Technology.Purchase(buyItem);

        Hide();
        Disable();
    }
}
