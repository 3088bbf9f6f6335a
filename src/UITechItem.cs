/*
 * Renders one technology upgrade entry each frame from its TechItem. It drives an unlock slide-in,
 * a row of up to ten charge pips, text values pushed through DynamicText, and a timed highlight
 * flash. It also sets the cost icon and text, state-driven objects and sprites, and a notification
 * badge, and collapses an item that hides when maxed once it completes. Awake finds the owning
 * UITTech, whose selection, availability check and Purchase the item relies on. The badge rests on
 * lastSeenAvailable, which Initialise, NotifyShown, Purchase and Update each adjust.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITechItem : MonoBehaviour, IUIItem<UITechItem, TechItem>
{
  public UITTech     TechUI;
  public DynamicTextSet DynamicText;
  public Image       ICO_Icon;
  public UINotificationIcon ICO_Notification;
  public Graphic     IMG_Flash;
  public Image       IMG_Cost;
  public Text        TXT_Cost;
  public Text        TXT_Maxed;
  public RectTransform RECT_Pointer;

  public ChargesData Charges;
  public TransformStates[] TRANS_States;              // Enable/disable components conditionally based on the input flags
  public SpriteStateData[] SpriteStates;              // Adjust image sprites based on the current item state

  public ToolAvailData ToolAvail;
  public BonusData   Bonus;

  public Game Game { get { return Singleton<Scene>.Instance.Game; } }

  [System.Serializable] public struct ChargesData
  {
    public Transform Prefab;
    public Sprite    SPR_ChargeOff;
    public Sprite    SPR_ChargeOn;
    public Sprite    SPR_ChargeOnAlt;
    /// <summary>
    /// Rebuilt at runtime by Update whenever the pip count changes.
    /// </summary>
    [System.NonSerialized] public Image[] ChargeImages;
  }
  [System.Serializable] public struct TransformStates
  {
    public enum Modes                                 { Ignore,  ForceOn,   ForceOff };
    public Modes                                         Available, Affordable,  Selected;
    public Transform                                  Transform;
  }
  [System.Serializable] public struct SpriteStateData
  {
    public Image                                      Item;
    public Sprite                                        Unavailable, Unaffordable, Affordable, Maxxed;
  }
  [System.Serializable] public struct BonusData
  {
    public Transform                                  Container;
  }
  [System.Serializable] public struct ToolAvailData
  {
    public RectTransform                              RT_Unavailable, RT_Available;
    public CanvasGroup                                Group_Available;
  }

  public Color       AvailableColor = Color.blue, UnavailableColor = Color.red;

  TechItem IUIItem<UITechItem, TechItem>.Item { get { return Item; } }
  public TechItem Item;

  public void Awake()
  {
    TechUI               = GetComponentInParent<UITTech>();
    DynamicText.Initialise();
    // The prefab serves only as a template, so it is hidden; Update clones pips from it.
    if (Charges.Prefab != null)
      Charges.Prefab.gameObject.SetActive(false);
  }
  public void Initialise(TechItem upgrade)
  {
    Item                 = upgrade;
    // Do not flash when the item was unavailable at the start of the game
    // This handles the case where you unlock things byu playing, and prevents that appearing as an instant flash
    if (GetIsAvailable())
    {
      var                  Lvl = Item.GetLevelData();
      // The seen flag is cleared when the level is an IAP or costs a non-free resource; otherwise
      // it keeps its value.
      if (Lvl.IAP.IsValid || (Lvl.Cost.ResourceId >= 0 && !Lvl.Cost.IsFree))
        lastSeenAvailable  = false; // Show notification the first time they see the item
    }
  }
  [System.NonSerialized]
  private bool lastSeenAvailable;
  /// <summary>
  /// Start time of the highlight flash; a negative value means no flash is running.
  /// </summary>
  [System.NonSerialized]
  private float flashTime                  = -1f;
  public void Flash (float delay)
  {
    // Update pulses the highlight during the last second before the start and fades it over the
    // second after.
    flashTime                              = Time.time + delay;
  }
  public void Update()
  {
    // Nothing is drawn before Initialise assigns an item.
    if (Item == null) return;

    if (ToolAvail.Group_Available != null)
    {
      // Toolhighlight display
      var              Lvl                 = Item.GetLevelData();
      TechItem         Par                 = Lvl.Requirements.Parent;
      // With no parent requirement, or a parent bought more than once, the item counts as long
      // unlocked. An unbought parent counts as locked. A parent bought exactly once gives the time
      // since that purchase.
      float            TimeSinceUnlocked   = Par == null || Par.PurchaseCount > 1 ? float.MaxValue
                                                                                 : Par.PurchaseCount == 0 ? 0f
                                                                                                          : Par.TimeSincePurchase;
      // Progress runs over the first 0.3 seconds after unlocking; for example, 0.15 s gives 0.5.
      float            UnlockProg          = Mathf.InverseLerp(0f, 0.3f, TimeSinceUnlocked);
      // The two thresholds differ, so both overlays show during the transition, and the
      // unavailable one drops out near its end.
      ToolAvail.RT_Unavailable.gameObject.SetActive(UnlockProg < 0.95f);
      ToolAvail.RT_Available  .gameObject.SetActive(UnlockProg > 0f);
      if (UnlockProg > 0f)
      {
        var            O                   = ToolAvail.RT_Available.offsetMax;
        // The available overlay slides its right edge from -300 to 0 with a bounce while fading
        // in.
        O.x                                = Mathf.Lerp(-300f, 0f, Easing.Bounce(0f, 1f, UnlockProg));
        ToolAvail.RT_Available.offsetMax   = O;
        ToolAvail.Group_Available.alpha    = Easing.PowerOut(0f, 1f, 2f, UnlockProg);
      }
    }

    // For repeatable items (PurchaseCount is > than Charges.Prefab), display the children nested.
    // This block (re-)assigns the charges.
    int AvailLevels                        = Item.ComputeAvailableLevels();
    if (Charges.Prefab != null)
    {
      int              LocalPurch          = Item.BaseLevel + Item.PurchaseCount;
      // Pips count the base level plus purchases. At most 10 are shown, so higher levels wrap onto
      // the same row.
      int              ChargeCount         = Mathf.Min(Item.BaseLevel + AvailLevels, 10);
      // On a count change, existing pips keep their slots, surplus ones are destroyed, and missing
      // ones are cloned from the prefab.
      if (Charges.ChargeImages == null || ChargeCount != Charges.ChargeImages.Length)
      {
        // Expand if necessary by creating a new template and removing old if it's full.
        Image[]        Old                 = new Image[ChargeCount];
        if (Charges.ChargeImages != null)
        {
          for (int i = 0; i < Mathf.Min(ChargeCount, Charges.ChargeImages.Length); ++i)
            Old[i]                         = Charges.ChargeImages[i]; // Copy pre-existing (no change in visual position)
          for (int i = ChargeCount; i < Charges.ChargeImages.Length; ++i)
            Destroy(Charges.ChargeImages[i].gameObject);             // Destroy now unused ones
        }
        Charges.ChargeImages           = Old;
        for (int i = 0; i < Charges.ChargeImages.Length; ++i)
        {
          if (Charges.ChargeImages[i] != null)
            continue;
          Transform        NewCharge   = UnityExt.Instantiate(Charges.Prefab, Charges.Prefab.transform.parent, true, true);
          NewCharge.SetSiblingIndex(0);                              // This gets the correct left-right (not inverse) layering for visual effect
          Charges.ChargeImages[i]    = NewCharge.GetComponentInChildren<Image>();
        }
      }

      for (int i = 0; i < Charges.ChargeImages.Length; ++i)
      {
        // Each pip gets one per full ten levels, plus one if it lies within the remainder. With 13
        // levels, pips 0 to 2 get 2 (alt sprite) and the rest get 1 (on sprite).
        int              ChargeLevel =  i < LocalPurch % 10 ? 1 : 0;
        ChargeLevel                 +=  LocalPurch / 10;
        // Values from 3 up alternate between 1 and 2: 3 gives 1, 4 gives 2, and 5 gives 1.
        if (ChargeLevel >= 3) // 3rd state for nth 10-complete plate is either blank or (for primary darker for alt) alt.
          ChargeLevel                = (ChargeLevel - 1) % 2 + 1;
        Charges.ChargeImages[i].sprite = ChargeLevel == 0 ? Charges.SPR_ChargeOff
                                       : ChargeLevel == 1 ? Charges.SPR_ChargeOn
                                       :                    Charges.SPR_ChargeOnAlt;
      }
      // Emphasise newly added marker if there's a particle system
      if (TechUI.PART_Charge != null && LocalPurch > 0)
      {
        float          TimeStep          = Item.TimeSincePurchase - Time.deltaTime - 0.0001f; // Subtract an epsilon to force at least 1 emission change when low framerate
        float          TimeNow           = Item.TimeSincePurchase;
        // True only while the time since purchase is positive but no more than this frame's delta
        // plus the epsilon, so the effect plays about once per purchase.
        if (TimeStep <= 0f && TimeNow   > 0f)
        {
          ParticleSystem PS              = TechUI.PART_Charge;
          // The effect is placed on the newest pip; 13 levels puts it on pip 2.
          PS.transform .position         = Charges.ChargeImages[(LocalPurch - 1) % 10].transform.position;
          PS.Play();
        }
      }
    }

    // Main update
    var                Level               = Item.GetLevelData();
    var                PrevLvl             = Item.GetLevelData(Item.PurchaseCount - 1);
    bool               Completed           = Item.IsComplete;
    // Once every available level is bought, the item counts as complete and shows the last bought
    // level, since no next level remains.
    if (Item.PurchaseCount >= AvailLevels && Item.PurchaseCount > 0)
    {
      Completed                            = true;
      Level                                = Item.GetLevelData(Item.PurchaseCount - 1);
    }
    // Items that hide when maxed never show the complete look; they collapse away further below
    // instead.
    if (Item.HideWhenMaxed)
      Completed                            = false;
    if (ICO_Icon != null)
    {
      ICO_Icon       .sprite               = Level.Icon;
    }

    // Collate text values
    string             CostValue           = Level.IAP.IsValid                    ? Level.IAP.CostStr
                                           : Level.Cost.ResourceId == Currency.Facebook   ? "Like"
                                           : Level.Cost.ResourceId == Currency.Twitter    ? "Follow"
                                           : Level.Cost.ResourceId == Currency.Review     ? "Rate"
                                           : Level.Cost.ResourceId == Currency.MoreGames  ? "More"
                                           : Level.Cost.IsFree                            ? "Free"
                                           : Level.Cost.ToString();
    var                Cost                = Level.Cost;
    var                Bonus               = Level.Bonus.GetBonusData();

    // Assign text values
    DynamicText.SetDynamic("Name"           , Item.name);
    DynamicText.SetDynamic("Title"          , Level.Name);
    DynamicText.SetDynamic("TitlePrev"      , PrevLvl.Name);
    DynamicText.SetDynamic("Title&Complete" , Level.Name + (Completed ? " (Complete)" : string.Empty));
    DynamicText.SetDynamic("Description"    , Level.Description);
    DynamicText.SetDynamic("Cost"           , CostValue);
    DynamicText.SetDynamic("PurchaseCue"    , Item.PurchaseCount == 0 ? string.Empty : Completed ? "Complete" : (Item.PurchaseCount + " Purchases"));
    DynamicText.SetDynamic("LevelCue"       , Item.PurchaseCount == 0 ? string.Empty : "Level " + Item.PurchaseCount);
    DynamicText.SetDynamic("Level"          , (Item.BaseLevel + Item.PurchaseCount).ToString());
    DynamicText.SetDynamic("NLevel"         , (Item.BaseLevel + Item.PurchaseCount + 1).ToString());
    // More than 10000 available levels is shown as infinite.
    DynamicText.SetDynamic("MaxLevel"       , AvailLevels > 10000 ? "infinite" : (Item.BaseLevel + AvailLevels).ToString());
    DynamicText.SetDynamic("BuyCue"         , Completed ? "Complete" : "Buy " + CostValue);
    DynamicText.SetDynamic("BuyCost"        , Completed ? string.Empty : CostValue);
    DynamicText.SetDynamic("CostOrComplete" , Completed ? "Complete" : CostValue);
    DynamicText.SetDynamic("CostOrMAX"      , Completed ? "MAX" : CostValue);
    DynamicText.SetDynamic("BuyResource"    , Completed ? "Complete" : Cost.ResourceName);
    // A factor of 1.25 reads "+25%"; a factor of exactly 1, or negative hours, shows a dash.
    DynamicText.SetDynamic("BonusFactor"    , Bonus.Factor  == 1    ? "-" : "+" + ((int)(Bonus.Factor * 100 - 100)) + "%");
    DynamicText.SetDynamic("BonusTimeRem"   , Bonus.HoursLeft  < 0  ? "-" : Bonus.HoursLeft.ToString());
    DynamicText.Push();

    if (this.Bonus.Container != null)
      this.Bonus.Container.gameObject.SetActive(Bonus.IsActive);

    // Highlight flashing
    if (IMG_Flash != null)
    {
      // Seconds since the flash start; this is negative while the delay is still running.
      float            ColSpan           = Time.time - flashTime;
      // One second after starting, the flash ends and the image is hidden.
      if (flashTime >= 0 && ColSpan > 1f)
      {
        flashTime                        = -1f;
      }
      IMG_Flash.gameObject.SetActive     (flashTime >= 0f);

      if (flashTime >= 0f)
      {
        // After the start, alpha fades from 1 to 0 over a second. In the last second before the
        // start, it pulses every half second; for example, -0.3 gives (0.2 + 0.3) / 0.7 ≈ 0.71.
        // Earlier than that it is 0, though the image is active.
        float          Alpha             =  ColSpan  > 0f
                                          ?  1f - Mathf.InverseLerp(0f, 1f, ColSpan)
                                          :  ColSpan > -1f ? (0.2f + -ColSpan % 0.5f) / 0.7f
                                                           : 0f;

        IMG_Flash.color                  = IMG_Flash.color.SetA(Alpha);
      }
    }

    bool               CostIsIcon          = false;
    if (IMG_Cost != null)
    {
      IMG_Cost  .sprite                    = Completed || Level.Cost.IsFree
                                           ? null
                                           : this.Game.GetResourceIcon(Level.Cost.ResourceId);
      IMG_Cost.gameObject.SetActive        (IMG_Cost.sprite != null);
      // True when there is no cost icon and a maxed text exists; it then swaps the cost text for
      // the maxed text. It stays false when IMG_Cost is missing.
      CostIsIcon                           = IMG_Cost.sprite == null && TXT_Maxed != null;
    }
    if (TXT_Cost  != null)
    {
      TXT_Cost.color                       = Game.CanPurchase(Level) ? AvailableColor : UnavailableColor;
      TXT_Cost.gameObject.SetActive        (!CostIsIcon);
    }
    if (TXT_Maxed != null)
    {
      TXT_Maxed.gameObject.SetActive       (CostIsIcon);
    }

    // Update the (available/unavailable, affordable/unaffordable, selected/unselected) states of this item.
    bool               Selected            = TechUI.SelectedItem == this;
    // This is the tab's requirements check, not GetIsAvailable, which tests Game.CanPurchase.
    bool               Available           = TechUI.IsUpgradeAvailable(Item);
    bool               Affordable          = Game.CanPurchase(Level);
    for (int i = 0; i < TRANS_States.Length; i++)
    {
      var              Ite                 = TRANS_States[i];
      // The first mode that isn't Ignore decides, checked in the order Available, Selected,
      // Affordable. ForceOn shows the object when that state is true and ForceOff when it is
      // false; if all are Ignore, the object is hidden.
      Ite.Transform.gameObject.SetActive   (Ite.Available != TransformStates.Modes.Ignore ? Available == (Ite.Available == TransformStates.Modes.ForceOn) :
                                            Ite.Selected  != TransformStates.Modes.Ignore ? Selected  == (Ite.Selected  == TransformStates.Modes.ForceOn) :
                                            Ite.Affordable!= TransformStates.Modes.Ignore ? Affordable== (Ite.Affordable== TransformStates.Modes.ForceOn) :
                                            false);
    }

    for (int i = 0; i < SpriteStates.Length; i++)
    {
      var              Ite                 = SpriteStates[i];
      // Completed wins over unavailable, then unaffordable, then affordable.
      Ite.Item.sprite                      = Completed   ? Ite.Maxxed     :
                                             !Available  ? Ite.Unavailable:
                                             !Affordable ? Ite.Unaffordable :
                                                           Ite.Affordable;
    }

    // Notification state
    if (!Available) lastSeenAvailable      = true; // They can't view this item, don't fire notification
    // An item marked seen while unavailable gets no badge later, until Initialise or NotifyShown
    // resets the flag.
    if (ICO_Notification != null)
      ICO_Notification.gameObject.SetActive(GetIsNotable());

    if (Item.IsComplete && Item.HideWhenMaxed)
    {
      float T = Item.TimeSincePurchase;
      // Half a second after purchase, the height starts scaling from 1 to 0 with an ease-in,
      // reaching 0 at one second.
      float S = Easing.PowerIn(1f, 0f, 3f, Mathf.InverseLerp(0.5f, 1f, T));
      // From the one-second mark, a stateful easing moves the offsets toward 0 and -10 each frame,
      // and the object is deactivated once it reaches 1.
      float I = Easing.StatefulPowerInOut(T - 1f, Time.deltaTime, 0.5f, 3f);
      RectTransform R = (RectTransform)transform;
      var        Min = R.offsetMin;
      var        Max = R.offsetMax;
      Min.y          = Mathf.Lerp(Min.y, 0f , I);
      Max.y          = Mathf.Lerp(Max.y, -10f, I);
      R.offsetMin    = Min;
      R.offsetMax    = Max;
      transform.localScale = new Vector3(1f, S, 1f);
      if (I >= 1f)
        gameObject.SetActive(false);
    }
  }
  public void Select      ()
  {
    TechUI.                 Select(this);
  }
  public void Purchase    ()
  {
    // When the item is not purchasable, unmet requirements return silently. IAP levels show a
    // connection message, and unaffordable costs offer more of the resource. Any other reason
    // returns silently.
    if (!this.Game.CanPurchase(Item))
    {
      var              Lvl                 = Item.GetLevelData();
      if (!this.Game.RequirementsMet(Lvl.Requirements)) return;
      if (Lvl.IAP.IsValid)
        this.Game.ShowMessage("Connection", "Trouble connecting to servers.", null, null, "OK");
      else if (!this.Game.CanAfford(Lvl.Cost))
        this.Game.ShowMessage_InsufficientCost(Lvl.Cost, "You need more " + Lvl.Cost.ResourceName + "!\nGet some now?");
      return;
    }
    TechUI.                 Purchase(this);
    Singleton<Scene>.Instance.AudioManager.PurchaseItem.PlayOrNull();
    // Marks the item as seen, so the purchase clears its badge.
    lastSeenAvailable      = true;
  }
  public void ShowHelp    ()
  {
    var                Lvl                 = Item.GetLevelData();
    int                AvailLevels         = Item.ComputeAvailableLevels();
    // Complete items get only the description and a completion line. Others add a purchase count
    // for IAP, or their level out of the available levels, and then the cost; 2 of 5 reads "Level:
    // 2 / 5".
    string             Msg                 = Lvl.Description
                                           + (Item.PurchaseCount == AvailLevels
                                             ? "\n\nUpgrade complete!"
                                             : (Lvl.IAP.IsValid ? "\n" + Item.PurchaseCount + " Purchases"
                                                               : "\nLevel: " + Item.PurchaseCount + " / " + AvailLevels)
                                             + "\nCost: " + Lvl.CostStr);
    Game.ShowMessage(Lvl.Name, Msg, Lvl.Icon, null, "Back");
  }
  public void NotifyShown ()
  {
    // The tab calls this for fixed items when they are first gathered, and for all items on
    // deactivate.
    lastSeenAvailable      = GetIsAvailable();
  }
  public bool GetIsNotable()
  {
    // IAP items never notify and free ones always do; others notify while purchasable and not yet
    // seen.
    TechItem.LevelData Lvl = Item.GetLevelData();
    if (Lvl.IAP.IsValid)
      return false;
    if (Lvl.Cost.IsFree)
      return true;
    return GetIsAvailable() && !lastSeenAvailable;
  }
  public bool GetIsAvailable()
  {
    return Game.CanPurchase(Item);
  }

  public UITechItem Create()
  {
    return UnityExt.Instantiate(this, transform.parent, true, true);
  }
}
