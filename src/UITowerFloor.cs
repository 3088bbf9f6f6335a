/*
 * Runs one floor of the slime tower UI. Initialise must precede Update, since Update reads Meta
 * and Tower every frame. Each frame, Update prices a bulk spawn for the button and pushes text
 * values to DynamicText, then colours the build button and wobbles the frog icon. It also rebuilds
 * the water heightmap, eases the layout height toward the largest registered requirement, floats
 * purchased bonuses on the water and refreshes the upgrade notification. Spawn and TapMoney are
 * the tap handlers; Spawn buys the same bulk count that Update displays. The bonuses panel and the
 * income popups are created lazily on first use and then reused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITowerFloor : UIBehaviour {
    public DynamicTextSet DynamicText;
    [System.NonSerialized]
    public UIWSlimeTower2 Tower;
    [System.NonSerialized]
    public SlimeMeta Meta;

    [Header("Graphics")]
    public SlimesRenderer Slimes;
    public Water Water;
    public UITSlime Slime; public CoinBounce CoinBounce;

    [System.NonSerialized]
    public UITFloorBonuses BonusesUI;
    public RectTransform BTN_Bonuses, BTN_BonusesImg;
    public RectTransform BonusAreaBackground;
    public RectTransform[] BonusAreas;
    [System.NonSerialized]
    public TFloorBonus[] Bonuses;
    public Graphic ICO_Frog;
    public LayoutElement LayoutElement;
    public Graphic[] ColorGraphics;
    public Color BuildBtnNA = Color.white;
    public Graphic[] BuildBtnGraphics;
    public UINotificationIcon NOTIF_Upgrades;
    public AudioSourceRandomizer Sound_Ready;

    public UITowerFloor.Button BTN_Spawn;
    private SliceAnimation anim;

    /// <summary>
    /// The sign encodes state: a non-negative value is when building became affordable, a negative
    /// value is minus the time it stopped being affordable. The initial -100 means unaffordable.
    /// </summary>
    private float buildAffordTime = -100f;
    /// <summary>
    /// Holds every height requested through RegisterHeightReq, plus the layout's authored height.
    /// Duplicates are allowed, and a removal drops only one matching copy.
    /// </summary>
    private List<float> requiredHeights = new List<float>();
    private float reqHeightTime = -1f;

    //----------//

    public int FloorId { get { return Meta.FloorId; } }
    public ResourceItem SlimeCount { get { return Meta.SlimeCount; } }
    public int Level { get { return Meta.HatchLevel; } }

    //----------//

    public void Initialise(UIWSlimeTower2 tower, SlimeMeta meta) {
        Tower = tower;
        Meta = meta;

        DynamicText.Require();
        DynamicText.SetDynamic("FloorId", FloorId);
        DynamicText.SetDynamic("Name", meta.name);

        if (Water != null) { Water.Initialise(Meta); }
        if (Slimes != null) { Slimes.Initialise(Meta); }
        if (Slime != null) { Slime.Initialise(this); }
        // The authored preferred height is added once and never removed, so it acts as a permanent
        // minimum.
        if (LayoutElement != null) { requiredHeights.Add(LayoutElement.preferredHeight); }

        for (int i = 0; i < ColorGraphics.Length; i++) {
            ColorGraphics[i].color = ColorGraphics[i].color.ShiftRed(meta.Color);
        }

        // Slots start null and are filled in Update as each bonus is purchased.
        Bonuses = new TFloorBonus[Meta.Bonuses.Length];
    }

    /// <summary>
    /// Each direct child is activated only when it lies between the screen bounds. Children already
    /// in the right state are skipped, and the running slice animation is never deactivated by
    /// clipping.
    /// </summary>
    public void SetClipping(float screenTop, float screenBot) {
        for (int i = 0; i < this.transform.childCount; i++) {
            RectTransform childT = (RectTransform)this.transform.GetChild(i);
            bool childEnable = UIWSlimeTower2.GetNotClipped(childT, screenTop, screenBot);
            if (childEnable == childT.gameObject.activeSelf) { continue; }
            if (!childEnable && anim != null && anim.transform == childT) { continue; }
            childT.gameObject.SetActive(childEnable);
        }
    }

    /// <summary>
    /// Any previous animation goes back to the pool first, so at most one is held. A new one is
    /// created only while this component is active and enabled.
    /// </summary>
    public void CreateAnimation(SliceAnimation animPrefab, float delay = 0f) {
        if (anim != null) {
            Tower.SliceAnimPool.Return(anim);
            anim = null;
        }
        if (isActiveAndEnabled) {
            anim = Tower.SliceAnimPool.Create(transform, animPrefab);
            anim.OpenIn(delay);
        }
    }

    public new void OnDisable() {
        base.OnDisable();
    }

    private void BeforeDisabled() {
        if (anim != null) {
            Tower.SliceAnimPool.Return(anim);
            anim = null;
        }
    }

    /// <summary>
    /// Finds the largest power of ten v for which cost0*v + incr0/2*v² stays within half the paying
    /// floor's count. It first tries jumps of 1e9, then steps of 10, and v never drops below 1. For
    /// example, with cost 10, increment 0 and 1000 held: 1e9 fails, 10 costs 100 (allowed), and 100
    /// costs 1000 &gt; 500, so the result is 10.
    /// </summary>
    private Number GetSpawnCount(SliceCost cost, Number incr) {
        var parentFloor = Tower.GetFloor(cost.FloorId);
        double pcost = parentFloor.SlimeCount.Amount.ValueD;
        double cost0 = cost.Amount.ValueD;
        double incr0 = incr.ValueD;

        double v = 1;
        for (int i = 0; i < 10; i++) {
            double v2 = v * 1e9;
            if ((cost0 + incr0/2 * v2) * v2 > pcost * 0.5) { break; }
            v = v2;
        }
        for (int i = 0; i < 10; i++) {
            double v2 = v * 10;
            if ((cost0 + incr0/2 * v2) * v2 > pcost * 0.5) { break; }
            v = v2;
        }
        return (Number)v;
    }

    public void RegisterHeightReq(float height, bool enable = true) {
        if (enable) {
            requiredHeights.Add(height);
        } else {
            requiredHeights.Remove(height);
        }
        // Restarts the height easing so the change animates from now.
        reqHeightTime = Time.time;
    }

    public void Update() {
        var game = Game.Instance;

        // Floor 0 has no spawn pricing, so all button and cost text is skipped for it.
        if (Meta.FloorId > 0) {
            var costProp = Meta.Cost_Room();
            var costAfford = Tower.GetConsumeN(costProp, false);
            // This is the same bulk count that Spawn uses, so the displayed price matches what a
            // tap buys.
            var spawnCount = Number.Max(Number.One, GetSpawnCount(costProp, Meta.Cost_RoomInc()));
            var cost = Meta.Cost_Room(spawnCount);

            if (BTN_Spawn.IMG_Cost != null) { BTN_Spawn.IMG_Cost.sprite = Tower.GetSlimeMeta(costProp.FloorId).Sprite; }
            if (BTN_Spawn.BTN_Invoke != null) { BTN_Spawn.BTN_Invoke.SetData(costAfford); }
            if (BTN_Spawn.RT_Multiplier != null) { BTN_Spawn.RT_Multiplier.gameObject.SetActive(spawnCount >= Number.Two); }

            DynamicText.SetDynamic("UCost", UIGame.StringifyValue(costProp.Amount));
            DynamicText.SetDynamic("UCostM", UIGame.StringifyValue(cost.Amount));
            DynamicText.SetDynamic("BRRent", UIGame.StringifyValue(Meta.GetUnitIncomePerSecond()*spawnCount*Number.Sixty));
            DynamicText.SetDynamic("Mul", UIGame.StringifyValue(spawnCount));
            // The plural suffix is empty only for exactly one.
            DynamicText.SetDynamic("Ms", spawnCount == Number.One ? string.Empty : "s");
            DynamicText.SetDynamic("Count", UIGame.StringifyValue((Number)Meta.SlimeCount, false));
            DynamicText.SetDynamic("Cs", (Number)Meta.SlimeCount == Number.One ? string.Empty : "s");

            // Rent
            var incomeSec = Meta.GetIncomePerSecond();
            // For 0.3 s after the floor was last activated, the freshly added units' income is
            // faded in. At 0.15 s, half of it is still subtracted.
            float lastActiveTimeSince = Mathf.InverseLerp(0, 0.3f, Meta.LastActive.TimeSince);
            if (lastActiveTimeSince < 1) {
                incomeSec -= Meta.GetUnitIncomePerSecond() * Meta.LastActive.Amount * (Number)(1 - lastActiveTimeSince);
            }
            DynamicText.SetDynamic("FIncome", UIGame.StringifyValue(incomeSec*Number.Sixty, false, 3));

            bool canBuild = (costAfford >= Number.One);
            // This runs only when affordability flips, so the timestamp and the ready sound fire
            // once per change.
            if (canBuild != (buildAffordTime >= 0)) {
                buildAffordTime = !canBuild ? -Time.time : Time.time;
                if (canBuild && Tower.GetShouldFlash(this)) { Sound_Ready.PlayOrNull(); }
            }

            var buildColor = BuildBtnNA; float buildLerpSpeed = 0.1f;
            if (canBuild) {
                if (Tower.GetShouldFlash(this)) {
                    // When the floor should flash, the colour eases from white to the floor colour
                    // over 0.6 s after it became affordable.
                    buildColor = Color.Lerp(
                        Color.white, Meta.Color,
                        Easing.PowerOut(0.3f, 1, 2, Mathf.InverseLerp(0, 0.6f, Time.time - buildAffordTime))
                    );
                } else {
                    buildColor = Meta.Color;
                    buildLerpSpeed = 0.4f;
                }
            }
            for (int i = 0; i < BuildBtnGraphics.Length; i++) {
                var btnGraphic = BuildBtnGraphics[i];
                // The blend factor depends on time since the last affordability change, so colours
                // settle smoothly rather than snapping.
                btnGraphic.color = Color.Lerp(
                    btnGraphic.color, buildColor,
                    Easing.StatefulPowerInOut(Time.time - buildAffordTime, Time.deltaTime, buildLerpSpeed, 2f)
                );
            }
        }

        DynamicText.Push(); // Only after we haveset all DynamicText SetDynamic calls!

        // Frog
        if (ICO_Frog != null) {
            // The frog shows only on floors up to the highest id that larvae can spawn.
            ICO_Frog.gameObject.SetActive(FloorId <= game.Larvae.GetMaxSpawnId());
            float frogAnimTime = Meta.LastPassive.TimeSince;
            // For 0.5 s after the last passive event, the icon wobbles by up to 15% at 20 rad/s,
            // fading out linearly.
            ICO_Frog.transform.localScale = Vector3.one 
                * (frogAnimTime > 0.5f ? 1f : 1 + 0.15f * Mathf.Sin(frogAnimTime * 20) * Mathf.InverseLerp(0.5f, 0f, frogAnimTime));
        }

        // This must run before the water updates, because it rewrites TargetHeightmap that they
        // consume.
        UpdateBlobs();
        if (Water != null) {
            Water.UpdateHeightmap();
            Water.UpdateMesh();
        }

        if (LayoutElement != null) {
            float reqLayoutHeight = 0;
            // Uses the largest requirement; an empty list gives 0.
            for (int i = 0; i < requiredHeights.Count; i++) { reqLayoutHeight = Mathf.Max(reqLayoutHeight, requiredHeights[i]); }
            LayoutElement.preferredHeight = Mathf.Lerp(
                LayoutElement.preferredHeight, reqLayoutHeight,
                Easing.StatefulPowerInOut(Time.time - reqHeightTime, Time.deltaTime, 0.4f, 3)
            );

            // Direct because parent trasform isn't affected by this
            var thisRT = (RectTransform)this.transform;
            // The top edge is placed preferredHeight above the bottom edge.
            thisRT.offsetMax = thisRT.offsetMax.Y(thisRT.offsetMin.y + LayoutElement.preferredHeight);
        }

        // Upgrade bonuses?
        if (BTN_BonusesImg != null && BonusesUI != null) {
            // The arrow turns toward -90° while the panel is open and +90° while it is closed.
            BTN_BonusesImg.rotation = Quaternion.Lerp(
                BTN_BonusesImg.rotation, Quaternion.AngleAxis(BonusesUI.IsActive ? -90 : 90, Vector3.forward),
                Easing.StatefulPowerInOut(BonusesUI.TimeSinceActive, Time.deltaTime, 0.4f, 3)
            );
        }

        // Instanytiate bonuses
        for (int i = 0; i < Meta.Bonuses.Length; i++) {
            // A purchased bonus is instantiated once, into the area named by its data, and kept in
            // Bonuses.
            if (Meta.IsBonusPurchased(i)) {
                var bodata = Meta.Bonuses[i];
                if (Bonuses[i] == null) {
                    Bonuses[i] = UnityExt.Instantiate(bodata, BonusAreas[bodata.AreaIndex], true, true);
                    Bonuses[i].Initialise(this);
                }
            }

            var bo = Bonuses[i];
            if (bo != null && bo.IsFloating) {
                var boT = (RectTransform)bo.transform;
                var bat = BonusAreas[bo.AreaIndex];

                var boUIP = bat.InverseTransformPoint(boT.position); // In UI item space
                var boLerp = bat.rect.InverseLerp(boUIP); // In std float

                // Water is sampled 0.1 either side of the bonus. The average sets its height and
                // the difference sets its tilt, at 50 degrees per unit of height difference.
                float boP1 = GetWaterHeightAt(boLerp.x - 0.1f);
                float boP2 = GetWaterHeightAt(boLerp.x + 0.1f);
                float boP = (boP1+boP2) / 2;

                boT.anchorMin = boT.anchorMin.OY(boP); boT.anchorMax = boT.anchorMax.OY(boP);
                boT.rotation = Quaternion.AngleAxis((boP2-boP1)*50, Vector3.forward);
            }
        }

        // Upgrade notif
        if (NOTIF_Upgrades != null) {
            if (BonusesUI != null && BonusesUI.IsActive) {
                NOTIF_Upgrades.gameObject.SetActive(false);

            } else {
                int total = 0, affordable = 0;
                var countV = (Number)SlimeCount;

                // Only bonus slots 0 to 7 are checked. A slot counts when it is unpurchased and
                // the floor's slime count meets its level requirement.
                for (int i = 0; i < 8; i++) {
                    if (!Meta.IsBonusPurchased(i) && countV >= Meta.BonusLvlReq(i)) {
                        total++;
                        if (game.CanAfford(Meta.Cost_Bonus(i))) { affordable++; }
                    }
                }
                // If some slots are unlocked but none is affordable, the icon keeps its current
                // state.
                if (total == 0) {
                    NOTIF_Upgrades.gameObject.SetActive(false);

                } else if (affordable > 0) {
                    NOTIF_Upgrades.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Takes x normalised to 0..1 and scales it to a heightmap index, then interpolates linearly
    /// between the two neighbouring samples, clamped at the ends. With 10 samples, x=0.25 gives
    /// index 2.5, the midpoint of samples 2 and 3; x=1 clamps to sample 9.
    /// </summary>
    public float GetWaterHeightAt(float x) {
        x *= Water.TargetHeightmap.Length;
        int x0 = Mathf.FloorToInt(x);
        float xp = x - x0;
        return Mathf.Lerp(
            Water.TargetHeightmap[Mathf.Clamp(x0 + 0, 0, Water.TargetHeightmap.Length - 1)],
            Water.TargetHeightmap[Mathf.Clamp(x0 + 1, 0, Water.TargetHeightmap.Length - 1)],
            xp
        );
    }

    private void UpdateBlobs() {
        if (Water == null) { return; }

        Rect localRect = Water.rectTransform.rect;
        // Every sample starts at the floor's base height. Optional waves add a travelling sine of
        // amplitude 0.07.
        float yBase = Meta.GetHeight();

        for (int i = 0; i < Water.TargetHeightmap.Length; i++) {
            float wh = yBase;
            if (Meta.WaterWaves) { wh += 0.07f * Mathf.Sin(0.9f * Time.time + 9f * i / Water.TargetHeightmap.Length); }
            Water.TargetHeightmap[i] = wh;
        }

        if (Slimes != null) {
            int numHMPts = Water.TargetHeightmap.Length;
            for (int i = 0; i < Slimes.Blobs.Count; i++) {
                var blob = Slimes.Blobs[i];
                float blobR = blob.Radius;
                // A blob's effect shrinks to nothing over its last 0.3 s before DeathTime.
                blobR *= Mathf.Clamp01((blob.DeathTime - Time.time)/0.3f);

                // Converts the blob's centre, and twice its radius, into heightmap index units.
                float blobHMPos = (numHMPts - 1) * (blob.Position.x - localRect.x) / localRect.width;
                float blobHMR = (numHMPts - 1) * blobR / localRect.width * 2;
                int hmBlobStart = Mathf.Max(Mathf.CeilToInt(blobHMPos - blobHMR), 0);
                int hmBlobEnd = Mathf.Min(Mathf.FloorToInt(blobHMPos + blobHMR), numHMPts - 1);
                for (int j = hmBlobStart; j <= hmBlobEnd; j++) {
                    var dist = Mathf.Abs(blobHMPos - j) / blobHMR; // 0-1
                    // The dip is 0.8*(1-d²), so the target height is the blob's y plus 0.8r at its
                    // centre, tapering to its y at its edge.
                    var dip = (1-dist*dist) * 0.8f;
                    var blobHeight = localRect.InverseLerpY(blob.Position.y + dip*blobR);
    
                    // Samples are raised, never lowered. At the blob centre the sample moves
                    // halfway toward the target; at the edge it stays unchanged.
                    Water.TargetHeightmap[j] = Mathf.Lerp(
                        Mathf.Max(Water.TargetHeightmap[j], blobHeight),
                        Water.TargetHeightmap[j],
                        Mathf.Lerp(dist*dist, 1, 0.5f)
                    );
                }
            }
        }
    }

    //----------//

    public void Spawn() {
        // Records whether the floor was empty before this tap; the coordinator receives it.
        var before = Meta.SlimeCount.Amount.IsZero();

        var costProp = Meta.Cost_Room();
        var spawnCount = Number.Max(Number.One, GetSpawnCount(costProp, Meta.Cost_RoomInc()));
        bool didSpawn = Meta.Spawn(spawnCount, showHint: true);

        BTN_Spawn.BTN_Invoke.NotifyUse(didSpawn);
        Tower.NotifyHideBonuses();

        var inputPos = Input.mousePosition.XY();
        // A zero mouse position skips the popup, but the spawn itself still counts.
        if (didSpawn && inputPos != Vector2.zero) {
            if (incomeDisplay == null) {
                // The popup is created on the first spawn and reused after that.
                incomeDisplay = UnityExt.Instantiate(Tower.SpawnDisplay, this.transform, true, true);
            }
            if (incomeDisplay != null) {
                incomeDisplay.transform.position = Scene.GetUIPosition(inputPos);
                incomeDisplay.AddAmount(spawnCount);
            }
        }
        Tower.NotifyTap(this);

        if (didSpawn) {
            if (CoinBounce != null) { CoinBounce.Begin(); }
            Game.Instance.Coordinator.NotifyBuildRoom(FloorId, before);
            Game.Instance.Stats.NotifyTapSpawn();
        }
    }

    [ContextMenu("Multi coin")]
    public void MultiCoin() {
        TapMoney(); TapMoney(); TapMoney();
    }

    private IncomeDisplay incomeDisplay, incomeDisplay2;
    public void TapMoney() {
        var inputPos = Scene.GetUIPosition(Input.mousePosition);
        // The payout is 3^(floors-1), floored, times the technology tap factor. For example, 3
        // floors give 9 × factor.
        Number coinAmount = Number.Floor(Number.Pow(3, Game.Instance.Slime.GetFloorCount() - 1))
            * Game.Instance.Technology.State.Income_CoinTapFactor;

        if (incomeDisplay2 == null) {
            incomeDisplay2 = UnityExt.Instantiate(Tower.CoinIncome, this.transform.parent.parent, true, true);
        }
        if (incomeDisplay2 != null) {
            incomeDisplay2.transform.position = inputPos;
            incomeDisplay2.AddAmount(coinAmount);
        }

        ShowCoinIncome(inputPos);

        var game = Game.Instance;
        // Coins are delivered after 0.5, the same delay used for the deliver sound.
        game.Deliver(new Game.ResourceDelivery(new ResourceSet(Currency.Coins, coinAmount), 0.5f));

        Game.Instance.Stats.NotifyTapCoin();
        Game.Instance.Coordinator.BreadCrumbs.NotifyPress(this);
    }

    public void ShowCoinIncome() {
        var localRT = (RectTransform)transform;
        // Picks a random point within the middle 60% of the floor's rect in each axis.
        ShowCoinIncome(transform.TransformPoint(localRT.rect.Lerp(Mathf.Lerp(0.2f, 0.8f, Random.value), Mathf.Lerp(0.2f, 0.8f, Random.value))));
    }
    public void ShowCoinIncome(Vector2 clickPos) {
        // Converted to local space because FromArea is a 20×20 square centred on the click in this
        // transform's space.
        clickPos = transform.InverseTransformPoint(clickPos);

        var gameUI = Game.Instance.GameUI;
        var game = Game.Instance;
        Transform moneyTarget = gameUI.TowerUI.Button.transform;
        var resCoin = game.GetResource(Currency.Coins);

        resCoin.Sound_Collect.PlayOrNull();
        resCoin.Sound_Deliver.PlayDelayedOrNull(0.5f);

        gameUI.ResourceZoomerUI.AddInstance(new UIResourceZoomer.InstanceData(this.transform, moneyTarget, resCoin.Icon, 0, 0.5f, 0.3f, 0.3f) {
            FromArea = new Rect(clickPos.x - 10, clickPos.y - 10, 20, 20),
            SpreadArea = new Rect(-150, -50, 100, 200),
            SpreadPower = 2,
            ZoomStayPower = 1,
            ZoomPower = 1.5f,
            SizeMin = 60,
            SizeMax = 60
        });
    }

    public void ToggleBonuses() {
        if (BonusesUI == null) {
            // The panel is created on first toggle and given the button's sibling index, so it
            // takes the button's place in the layout.
            BonusesUI = UnityExt.Instantiate(Tower.BonusPrefab, BTN_Bonuses.transform.parent, true, true);
            BonusesUI.transform.SetSiblingIndex(BTN_Bonuses.GetSiblingIndex());
            BonusesUI.Initialise(this);
        }
        // Before opening, the tower hides any other floor's open panel.
        if (!BonusesUI.IsActive) {
            Tower.NotifyHideBonuses();
        }
        BonusesUI.Toggle();
    }

    public bool GetIsBonusesUIActive() {
        return BonusesUI != null && BonusesUI.IsActive;
    }

    public void ShowInformation() {
        Tower.ShowInformation(this);
    }

    [System.Serializable]
    public struct Button {
        public UIActionButton BTN_Invoke;
        public Image IMG_Cost;
        public RectTransform RT_Multiplier;
    }
}
