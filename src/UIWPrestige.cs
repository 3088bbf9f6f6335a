/*
 * Drives the prestige screen: a vertical track of planets, a rocket flying between them, the
 * prestige upgrade list and cost texts. Update grows the planet list, advances a small state
 * machine held in prestigeTime, and refreshes texts and buttons every frame. ClickPrestige
 * confirms and calls BeginPrestige, which arms the timer. Update starts the clock once the active
 * tab is showing and nothing is busy, animates the rocket and the scroll, and after 3.5 s calls
 * ForcePrestige and switches to the upgrades tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIWPrestige : UIWorld {

    // ---- Parameters

    [Header("Objects")]

    public UIPlanet PlanetPrefab;
    public UIPrestigeUpgrade Upgrades;

    [Header("UI")]
    public DynamicTextSet DynamicText;
    public Slider SLD_EnergyReq;

    public TechItem[] ShopItems;

    public RectTransform PANEL_PrestigeEggIncome;
    public RectTransform PANEL_PrestigeCue;
    public UIActionButton BTN_Prestige;
    private RectTransformInfo btn_PrestigeInfo;

    public GUISubManager SubManager;
    public RectTransform PANEL_Space;
    public ScrollRect Scroll_Space;
    public UITab Tab_Active;
    public UITab Tab_Upgrades;

    public RectTransform PANEL_BuyUpgrade;
    public UIActionButton BTN_BuyUpgrade;

    public UIPShip Ship;

    // ---- Members

    // Refs
    private List<UIPlanet> planets = new List<UIPlanet>();
    private List<UIPrestigeUpgrade> upgrades = new List<UIPrestigeUpgrade>();
    /// <summary>
    /// -1 means idle, 0 means requested and waiting to start, and any value above 0 is the time the
    /// flight began.
    /// </summary>
    private float prestigeTime = -1f;
    private AudioManager.SilenceInstance musicSilence;

    // ---- OBJECT CALLS ----
    #region Unity Object Calls

    public void Awake() {
        base.Awake();
        // The prefab is a hidden template; planets are cloned beside it under the same parent.
        PlanetPrefab.gameObject.SetActive(false);

        DynamicText.Initialise();
        UIListItems.RefreshList<UIPrestigeUpgrade, PrestigeUpgrade>(upgrades, Game.Prestige.Upgrades, Upgrades);
    }

    #region Overrides

    public override void Activate() {
        Game.SetWorld(Game.Prestige);
        if (SubManager != null)
            SubManager.SendBack();
        base.Activate();

        // Music stays silenced for the whole visit; Deactivate ends the silence with a 0.5 s fade.
        musicSilence = Scene.Instance.AudioManager.BeginSilence(float.MaxValue, 0.3f, 1f);
    }

    public override void Deactivate() {
        Scene.Instance.AudioManager.EndSilence(ref musicSilence, 0.5f);
        base.Deactivate();
    }
    #endregion // Overrides

    public void Update() {
        // Regular Update
        base.Update();

        // Planets
        int requiredPlanetCount = Game.Stats.PrestigeCount + 1 + 1;
        requiredPlanetCount = Mathf.Min(requiredPlanetCount, 100);

        while (planets.Count < requiredPlanetCount) {
            int planetId = planets.Count;
            UIPlanet planet = PlanetPrefab.Instantiate(PlanetPrefab.transform.parent, true, true);
            planet.Initialise(planetId);

            RectTransform tx = (RectTransform) planet.transform;
            Vector2 s = tx.offsetMax - tx.offsetMin;
            // Planets zig-zag between x = -200 and 200 and climb 200 units per id. Planet 2
            // centres at (-200, 700), and the parent's top is moved to 200 above that centre, so
            // the scroll content reaches past the newest planet.
            tx.offsetMin = new Vector2(planetId % 2 == 0 ? -200 : 200, planetId * 200 + 300) - s / 2;
            tx.offsetMax = tx.offsetMin + s;

            planets.Add(planet);

            RectTransform prt = (RectTransform) tx.parent;
            prt.offsetMax = new Vector2(0, prt.offsetMin.y + (tx.offsetMin + tx.offsetMax).y/2 + 200);
        }

        for (int i = 0; i < upgrades.Count; i++) {
            UIPrestigeUpgrade cmp = upgrades[i];
            // The first three upgrades always show; later ones show only once their level is above
            // zero.
            cmp.gameObject.SetActive(i < 3 || cmp.Upgrade.Level > 0);
        }

        // The start is stamped here rather than in BeginPrestige, so the flight does not run while
        // the tab is hidden or a busy task is active.
        if (prestigeTime == 0 && Tab_Active.IsActive && Scene.Busy.CurrentBusyId <= 0)
            prestigeTime = Time.time;

        bool isPrestiging = Tab_Active.IsActive && prestigeTime > 0;
        float prestigeDuration = isPrestiging ? Time.time - prestigeTime : 0;

        // The rocket flies between 1 s and 3 s into the flight.
        UpdateRocketAnimation(Mathf.InverseLerp(1, 3, prestigeDuration));

        if (Tab_Active.IsActive) {
            if (isPrestiging)
                Scroll_Space.verticalNormalizedPosition = Mathf.Lerp(
                    Scroll_Space.verticalNormalizedPosition, 1, Easing.StatefulPowerInOut(prestigeDuration, 
                    Time.deltaTime, 0.5f, 2));

            if (prestigeDuration > 3.5f) {
                ForcePrestige();
                Tab_Upgrades.NavigateToSelf();
            }
        }

        int prestigeNum = Game.Instance.Stats.PrestigeCount;
        for (int i = 0; i < planets.Count; i++) {
            UIPlanet planet = planets[i];
            // Past planets are full, the current one fills between 0.3 s and 1 s of the flight,
            // and later ones are empty.
            planet.SetSlime(planet.PlanetId < prestigeNum ? 1 : planet.PlanetId == prestigeNum ? Mathf.InverseLerp(0.3f, 1, prestigeDuration) : 0);
        }

        // Dynamic Text
        ResourceSet requiredUpgradeResources = Game.Prestige.Cost_BuyUpgrade();

        ResourceSet requiredPrestigeResources = Game.Prestige.Cost_Prestige();
        DynamicText.SetDynamic("FuelCur", UIGame.StringifyValue(Game.Slime.Slime, false, 2));
        DynamicText.SetDynamic("FuelReq", UIGame.StringifyValue(requiredPrestigeResources.Amount, false, 1));
        DynamicText.SetDynamic("FuelPerc", UIGame.StringifyValue(Game.GetConsumeN(requiredPrestigeResources, true) * Number.OneHundred, false, 4));

        DynamicText.SetDynamic("UpgradeCost", UIGame.StringifyValue(requiredUpgradeResources.Amount, false, 4));
        DynamicText.SetDynamic("UpgradeCostCur", requiredUpgradeResources.ResourceName);

        int curDigits = Game.Prestige.GetCurrentDigits();
        int reqDigits = Game.Prestige.GetRequiredDigits();
        // Shows "cur / req" while short of the requirement, for example "3 / 5", and "+cur" once
        // it is met.
        DynamicText.SetDynamic("RDigits", curDigits < reqDigits ? curDigits + " / " + reqDigits : "+" + curDigits);

        DynamicText dBonusRent = DynamicText.GetDynamic("BonusRentP");
        dBonusRent.SetEnabledGO(Game.Prestige.GetUnspentRentBonusFactor() > Number.One);
        // Shown as a percentage above the base: a factor of 1.25 displays 25.
        dBonusRent.SetValue(UIGame.StringifyValue(Number.OneHundred * Game.Prestige.GetUnspentRentBonusFactor() - Number.OneHundred, false, 4));

        DynamicText.Push();

        // Prestige UI
        if (PANEL_PrestigeCue != null)
            PANEL_PrestigeCue.gameObject.SetActive(Game.CanAfford(requiredPrestigeResources));

        if (PANEL_BuyUpgrade != null)
            PANEL_BuyUpgrade.gameObject.SetActive(!requiredUpgradeResources.IsNone);
        if (BTN_BuyUpgrade != null)
            BTN_BuyUpgrade.SetData(Game.GetConsumeN(requiredUpgradeResources, true));

        if (SLD_EnergyReq != null)
            SLD_EnergyReq.value = 0;

        if (BTN_Prestige != null)
            BTN_Prestige.SetData(Game.GetConsumeN(Game.Prestige.Cost_Prestige(), true));
    }

    public void LateUpdate() {
        GUIManager man = Tab_Active.Manager;
        if (man != null) {
            RectTransform manTx = (RectTransform) man.transform;
            Vector2 v = PANEL_Space.offsetMin;
            // The space panel's bottom offset follows the manager's height, capped at 440.
            v.y = Mathf.Min(440, manTx.rect.height);
            // Adjust max height based on screen height
            PANEL_Space.offsetMin = v;
        }

        // Pins the scroll to the top for the first 0.5 s after activation.
        if (TimeSinceActivation < 0.5f)
            Scroll_Space.verticalNormalizedPosition = 1;
    }

    #endregion // OBJECT CALLS

    // ---- FUNCTIONAL ----
    #region Functions

    // ---- Animation

    private void UpdateRocketAnimation(float time) {
        time = Mathf.Clamp01(time);
        ushort prestigeCount = Game.Stats.PrestigeCount;
        // Indices are clamped into the list, which Update fills before calling this; past the
        // 100-planet cap the rocket stays at the last planet.
        RectTransform curPlanetPos = planets[Mathf.Clamp(prestigeCount, 0, planets.Count - 1)].rectTransform;
        RectTransform nextPlanetPos = planets[Mathf.Clamp(prestigeCount + 1, 0, planets.Count - 1)].rectTransform;
        Vector2 curPos = (curPlanetPos.offsetMin + curPlanetPos.offsetMax) / 2;
        Vector2 nextPos = (nextPlanetPos.offsetMin + nextPlanetPos.offsetMax) / 2;

        RectTransform rocketTx = (RectTransform) Ship.transform;
        Vector2 shipSize = new Vector2(100, 100);

        Vector2 shipPc = GetShipPosition(time);
        // The ship rides 110 units above the line between the two planet centres and arcs up to
        // 200 units higher at mid-flight.
        Vector2 shipPos = Vector2.Lerp(curPos, nextPos, shipPc.x) + new Vector2(0, 110);
        shipPos = shipPos + Vector2.up * 200 * shipPc.y;

        rocketTx.offsetMin = shipPos - shipSize / 2;
        rocketTx.offsetMax = shipPos + shipSize / 2;

        // The flame shows only while the ship is moving.
        Ship.FireSprite.gameObject.SetActive(time > 0 && time < 1);
    }

    private Vector2 GetShipPosition(float time) {
        // y is 0 at t = 0 and t = 1 and reaches 1 at t = 0.5, because t(1 - t) / 0.25 peaks at 1
        // there.
        return new Vector2(Easing.PowerInOut(0, 1, 2, time),
            1 - Mathf.Pow(1 - time * (1 - time) / 0.25f, 3));
    }

    // ---- overrides ----
    #region Overrides

    // BG-World specific
    public override void BGUpdate() {
        // The world's button is visible only once prestige is unlocked.
        if (Button != null)
            Button.gameObject.SetActive(Game.Prestige.IsUnlocked);

        base.BGUpdate();
    }

    #endregion // Overrides

    // ---- User interaction ----
    #region UserAction

    public void ShowStore() {
        DLG_Offer dlg = Game.GameUI.DLG_Shop;
        dlg.Initialise(null, ShopItems);
        dlg.Show();
    }

    public void ClickPrestige() {
        ResourceSet cost = Game.Prestige.Cost_Prestige();
        // Without enough resources, the coordinator is told which resource is missing and no
        // dialog opens.
        if (!Game.CanAfford(cost)) {
            Game.Coordinator.NotifyResourceRequired(cost.ResourceId);
            return;
        }

        if (BTN_Prestige != null)
            BTN_Prestige.NotifyUse(true);

        DLG_Confirm dlg = Game.DialogBoxes.DLG_Prestige;
        dlg.Initialise("Warning!", "Prestiging will lose your progress on this planet!\n\nBut you'll gain insight to help you progress further.", null, "+" + Game.Prestige.GetCurrentDigits().ToString());
        dlg.Show(result => { 
            if (result)
                BeginPrestige(); 
        });
    }

    public void BeginPrestige() {
        // Navigating first shows the active tab, which Update waits for before stamping the start.
        Tab_Active.NavigateToSelf();
        prestigeTime = 0;
        Game.Coordinator.InterceptPrestige();
    }

    public void ForcePrestige() {
        // Reset before the game call, so Update does not trigger the prestige again next frame.
        prestigeTime = -1;
        Game.Prestige.BeginPrestige();
    }

    public void BuyUpgrade() {
        int nextUpgradeId = Game.Prestige.GetNextUpgrade();
        // The list item for the next upgrade is notified before the purchase is attempted, and
        // only when that id exists in the built list.
        if (nextUpgradeId < upgrades.Count)
            upgrades[nextUpgradeId].NotifyUnlock();

        bool result = Game.Prestige.BuyUpgrade();

        if (BTN_BuyUpgrade != null)
            BTN_BuyUpgrade.NotifyUse(result);
    }

    public override int GetNotificationCount() {
        int n = base.GetNotificationCount();
        // Adds one badge when a prestige is affordable.
        if (Game.CanAfford(Game.Prestige.Cost_Prestige())) {
            n += 1;
        }
        return n;
    }
    #endregion // UserAction
    #endregion // FUNCTIONAL

    public override Currency GetDesiredResource(int resourceId) {
        // Resource 0 maps to SlimeGold, 1 to SlimeCrystals, and anything else to the enum's zero
        // value.
        return resourceId == 0 ? Currency.SlimeGold : resourceId == 1 ? Currency.SlimeCrystals : 0;
    }

    public override void GetSlideOverride(ref SlideParameters slide) {
        // Replaces any incoming slide with an upward one lasting 0.35 s.
        slide = new SlideParameters {
            Direction = new Vector2(0, 1),
            Duration = 0.35f
        };
    }
}
