/*
 * Offers the next tower floor for building through a scaffolding panel. LateUpdate shows the next
 * floor reported by the slime tower when it lies between AutoShowLevel and LimitAtLevel, and hides
 * the panel once that floor stops being the next one. It also runs a staggered drop-in of the
 * Animatables and tracks affordability. Build either finishes at once before any prestige or sets
 * the PanelAnimation target to 2, after which TUpdate completes the floor when the timer reaches
 * 2. A floorId of -1 means nothing is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScaffolding : MonoBehaviour {
    public RectTransform Contents;
    public RectMask2D Mask;
    public DynamicTextSet DynamicText;
    public UIActionButton BTN_Build;
    public PanelAnimation PanelAnimation;
    public LayoutElement LayoutElement;
    public UINotificationIcon Notif_Ready;
    public Graphic GlowPulse;

    public RectTransform[] Animatables;
    private RectTransformInfo[] animatableInfos;
    private bool animDone;

    public AudioSourceRandomizer Sound_Construct;
    public AudioSourceRandomizer Sound_Ready;

    public int AutoShowLevel = 1;
    public int LimitAtLevel = 100;

    public Game Game { get { return Game.Instance; } }
    public UIWSlimeTower2 TowerUI { get { return Game.GameUI.TowerUI; } }
    public WSlimeTower Tower { get { return Game.Slime; } }

    private int floorId = -1;
    public int FloorId { get { return floorId; } }
    
    private float activeTime = -1f;
    private float deactiveTime = -1f;
    public float TimeSinceActivation { get { return Time.time - activeTime; } }
    public float TimeSinceDeactivation { get { return Time.time - deactiveTime; } }

    private float readyTime = -1f;
    public float TimeSinceReady { get { return Time.time - readyTime; } }
    public bool IsReady { get { return readyTime >= 0f; } }

    public bool Visible { get { return floorId >= 0; } }
    public bool IsInitialised { get { return floorId >= 0; } }

    public bool IsBuilding { get { return this.PanelAnimation.GetTarget() >= 2; } }

    public void Awake() {
        DynamicText.Initialise();

        animatableInfos = new RectTransformInfo[Animatables.Length];
        for (int i = 0; i < Animatables.Length; i++) {
            animatableInfos[i] = new RectTransformInfo(Animatables[i]);
        }

        if (floorId == -1) {
            Deinitialise();
        }
    }
    
    private int GetNextFloor() {
        return this.Game.Slime.GetNextFloor();
    }

    /**
      * Return true if the player should be able to afford the next floor scaffolding.
      * This does not take into account whether the player is currently constructing
      * another floor.
      */
    public bool CanAffordNextFloor() {
        int nextFloor = GetNextFloor();
        // A result of -1 from GetNextFloor means there is no floor left to build.
        if (nextFloor == -1) return false;

        return Game.Instance.Slime.CanAfford(Cost_Build(nextFloor));
    }

    public SliceCost Cost_Build() {
        return FloorId >= 0 ? Cost_Build(FloorId) : new SliceCost(-1, Number.Zero);
    }

    public SliceCost Cost_Build(int floorId) {
        return Game.Instance.Slime.GetSlimeMeta(floorId).Cost_BuildFloor();
    }

    public void Initialise() {
        Initialise(GetNextFloor());
    }

    /// <summary>
    /// Ignores -1. Resetting activeTime and animDone restarts the drop-in in LateUpdate, and the
    /// PanelAnimation timer restarts at 0, heading to 1.
    /// </summary>
    public void Initialise(int _floorId) {
        if (_floorId == -1) return;
        
        floorId = _floorId;
        activeTime = Time.time;

        animDone = false;

        Scene.Instance.TimeQuality.RequireFrame();

        Contents.gameObject.SetActive(true);

        Game game = this.Game;
        SlimeMeta slime = game.Slime.GetSlimeMeta(floorId);
        SliceCost cost = Cost_Build(floorId);
        
        DynamicText.Require();
        DynamicText.SetDynamic("Name", slime.Name);
        DynamicText.SetDynamic("SpawnCost",
            UIGame.StringifyValue(cost.Amount, false, 3));
        DynamicText.Push();

        if (BTN_Build.IMG_CostIcon != null) {
            BTN_Build.IMG_CostIcon.sprite = this.Tower.GetSlimeMeta(cost.FloorId).Sprite;
        }

        PanelAnimation.SetTimer(0);
        PanelAnimation.SetTarget(1);
    }

    private void Deinitialise() {
        floorId = -1;
        deactiveTime = Time.time;
        Contents.gameObject.SetActive(false);
    }

    public void TUpdate() {
        Game game = Game.Instance;

        if (PanelAnimation.GetTimer() != PanelAnimation.GetTarget()) {
            Scene.Instance.TimeQuality.RequireFrame();
        }
        // A timer of 2 means a build begun by Build has finished. The floor is unlocked, its cost
        // consumed only when the cost's FloorId is 0, one slime added and the door animation
        // played. The panel is then reset and hidden, so LateUpdate can offer the next floor.
        if (PanelAnimation.GetTimer() >= 2) {
            // Building floor completed!
            if (BTN_Build != null) {
                BTN_Build.NotifyUse(true);
            }
            SlimeMeta slime = Game.Slime.GetSlimeMeta(floorId);
            slime.NotifyUnlocked();
            
            SliceCost cost = slime.Cost_BuildFloor();

            if (cost.FloorId == 0) {
                Tower.Consume(cost);
            }

            slime.SlimeCount.Amount += Number.One;

            UIWSlimeTower2 towerUI = this.TowerUI;

            UITowerFloor builtFloor = towerUI.RequireFloor(floorId);
            if (builtFloor != null) {
                builtFloor.CreateAnimation(towerUI.SliceAnimPool.DoorOpen, 0.5f);
            }

            PanelAnimation.Reset();
            PanelAnimation.UpdateMesh();

            game.Coordinator.NotifyBuildFloor(floorId);
            Deinitialise();
        }
        
        if (LayoutElement != null) {
            // The panel takes no height until the build nears its end. As the timer goes from 1.75
            // to 2, the height eases from 0 to 280; a timer of 1.875 gives an easing input of 0.5.
            // With no floor, the height stays 0.
            LayoutElement.preferredHeight = Easing.PowerInOut(0, 280, 2, floorId < 0 ? 0 : Mathf.InverseLerp(1.75f, 2, PanelAnimation.GetTimer()));
            RectTransform rT = (RectTransform) this.transform;
            rT.offsetMax = rT.offsetMax.Y(rT.offsetMin.y + LayoutElement.preferredHeight);
        }
    }
    
    public void LateUpdate() {
        bool deselect = false;
        int nextFloor = GetNextFloor();

        // The shown floor is no longer the next one. It is hidden unless it is unlocked with
        // TimeSinceUnlock still 0 or less; in that case it stays shown, with its ready marker
        // turned off.
        if (Visible && floorId != nextFloor) {
            SlimeMeta meta = Game.Slime.GetSlimeMeta(floorId);
            if (meta.Unlocked == false || meta.TimeSinceUnlock > 0) {
                Deinitialise();
            } else {
                deselect = true;
            }
        }
        // With the defaults of 1 and 100, floor 0 and floors above 100 are never shown
        // automatically.
        if (!Visible && nextFloor >= 0
            && nextFloor >= AutoShowLevel
            && nextFloor <= LimitAtLevel
        ) {
            Initialise(nextFloor);
        }
        
        if (floorId == -1) return;
        
        if (!animDone) {
            float time = TimeSinceActivation;
            for (int i = 0; i < animatableInfos.Length; i++) {
                // Each animatable starts 0.1 seconds after the previous one. For i = 2 at time
                // 0.6, t = InverseLerp(0.3, 0.7, 0.4) = 0.25, and each one stays hidden while t is
                // 0.
                float t = Mathf.InverseLerp(0.3f, 0.7f, time - i * 0.1f);

                Vector2 offsetAnim = animatableInfos[i].Offset;
                offsetAnim.y = 400 * PanelAnimation.YCurve.Evaluate(t);
                animatableInfos[i].Offset = offsetAnim;

                animatableInfos[i].Transform.gameObject.SetActive(t > 0);
            }

            if (Mask != null) {
                Mask.enabled = (time > 0.3f && time < 1f);
            }

            if (time > 1.5f) {
                animDone = true;
            }

            Scene.Instance.TimeQuality.RequireFrame();
        }

        if (deselect) {
            Notif_Ready.gameObject.SetActive(false);
        } else {
            Game game = Game.Instance;
            Number n = game.Slime.GetConsumeN(Cost_Build(floorId), false);

            if (BTN_Build != null) {
                BTN_Build.SetData(n);
            }

            // readyTime is stamped only when the affordable count first reaches 1, so the ready
            // sound plays once per transition. Dropping below 1 clears it.
            if (n >= Number.One) {
                if (readyTime == -1) {
                    readyTime = Time.time;
                    Sound_Ready.PlayOrNull();
                }
            } else {
                readyTime = -1;
            }
            Notif_Ready.gameObject.SetActive(readyTime >= 0f);
        }

        if (readyTime >= 0) {
            // Over the half second after becoming ready, the glow grows to 1.2 by 1.5 and fades
            // from opaque to clear. It is deactivated once its alpha reaches 0.
            GlowPulse.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(1.2f, 1.5f, 1f),
                Easing.PowerIn(0, 1, 3, Mathf.InverseLerp(0f, 0.5f, TimeSinceReady))
            );
            GlowPulse.color = GlowPulse.color.SetA(
                Easing.PowerOut(1, 0, 2, Mathf.InverseLerp(0f, 0.5f, TimeSinceReady))
            );
        }
        GlowPulse.gameObject.SetActive(readyTime >= 0f && GlowPulse.color.a > 0);
    }

    public void Build() {
        if (PanelAnimation.GetTarget() > 1f) return;

        Game game = Game.Instance;
        SlimeMeta meta = game.Slime.GetSlimeMeta(floorId);

        if (meta.Unlocked) return;

        SliceCost cost = meta.Cost_BuildFloor();

        // When the cost can't be met, this opens the offer panel if it is available, otherwise
        // points at the slimes of the floor below, and reports a failed use to the button.
        if (!game.Slime.CanAfford(cost)) {
            if (TowerUI.PANEL_Offer.IsAvailable) {
                TowerUI.PANEL_Offer.Toggle();
            } else {
                game.Coordinator.ShowSlimesPointer(FloorId - 1);
            }
            if (BTN_Build != null) {
                BTN_Build.NotifyUse(false);
            }
            return;
        }
        
        // Repeats TUpdate's completion steps at once, including consuming the cost only for
        // FloorId 0, and then opens the new-slime overlay.
        if (Game.Stats.PrestigeCount == 0) {
            meta.NotifyUnlocked(1.5f);
            meta.SlimeCount.Amount += Number.One;

            if (cost.FloorId == 0) {
                Tower.Consume(cost);
            }                        
            game.Coordinator.NotifyBuildFloor(floorId);


            UIONewSlime2 overlayNewSlime2 = Game.GameUI.Overlay_NewSlime2;
            overlayNewSlime2.Initialise(meta);
            overlayNewSlime2.NavigateToSelf();
        } else {
            PanelAnimation.SetTarget(2);
        }
        

        TowerUI.BeginAutoScroll(1);
        Sound_Construct.PlayOrNull();
    }
}
