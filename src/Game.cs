/*
 * Drives the game's simulation and resources. Each frame, Update turns the wall-clock time since
 * UpdateTime into a SimTime span and hands it to SimUpdate, which advances the five world
 * subsystems and the technology tree in a fixed order. Long absences are split into an income span
 * and a no-income span and simulated in growing slices. Resources are looked up by Currency
 * through GetResource, which backs delivery, payment, affordability and time estimates.
 * ResourceContainer groups up to three costs, and Serialize reads or writes the whole game state
 * in one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A span of simulated time from OldTime to NewTime, in seconds, with the mode that sets how much
/// income it earns.
/// </summary>
public struct SimTime
{
    public enum Modes
    {
        Game,
        IdleIncome,
        IdleNoInc,
    }
    public World World;
    public Modes Mode;
    public double OldTime;
    public double NewTime;

    public SimTime(World world, Modes mode)
    {
        World = world;
        Mode = mode;
        OldTime = 0;
        NewTime = 0;
    }

    public double DT
    {
        get { return NewTime - OldTime; }
    }

    public bool IsIncome
    {
        get
        {
            return Mode != Modes.IdleNoInc;
        }
    }

    /// <summary>
    /// Game mode earns full income, IdleIncome earns the technology's idle factor, and IdleNoInc
    /// earns nothing.
    /// </summary>
    public Number IncomeFactor
    {
        get
        {
            switch (Mode)
            {
                case Modes.Game:
                    return Number.One;
                case Modes.IdleIncome:
                    return Game.Instance.Technology.State.IdleCollectFactor;
                case Modes.IdleNoInc:
                    return Number.Zero;
            }
            return Number.Zero;
        }
    }

    public SimTime Slice(float maxDuration)
    {
        return Slice(maxDuration, Mode);
    }

    /// <summary>
    /// Cuts up to maxDuration off the front of this span and shrinks this span to match. Called on
    /// a variable, it changes that variable. Example: a span of 100–1000 sliced by 60 returns
    /// 100–160 and leaves 160–1000.
    /// </summary>
    public SimTime Slice(float maxDuration, Modes mode)
    {
        double dt = Math.Min(DT, maxDuration);
        double ot = OldTime;
        OldTime += dt;
        return new SimTime(World, mode) { OldTime = ot, NewTime = OldTime };
    }

    /// <summary>
    /// Lets a SimTime be used directly as its length in seconds.
    /// </summary>
    public static implicit operator double (SimTime t)
    {
        return t.DT;
    }
}

/// <summary>
/// Holds up to three costs, one slot per currency. A slot whose ResourceId is default(Currency) is
/// empty.
/// </summary>
public struct ResourceContainer
{
    public ResourceSet R1;
    public ResourceSet R2;
    public ResourceSet R3;

    /// <summary>
    /// Adds to the slot that already has this currency, or else to the first empty slot. A fourth
    /// distinct currency throws.
    /// </summary>
    public void Add(ResourceSet resource)
    {
        if (AttemptConcat(ref R1, resource))
        {
            return;
        }
        if (AttemptConcat(ref R2, resource))
        {
            return;
        }
        if (AttemptConcat(ref R3, resource))
        {
            return;
        }
        throw new Exception("No space for resource " + resource);
    }

    bool AttemptConcat(ref ResourceSet set, ResourceSet resource)
    {
        if (set.ResourceId != default(Currency) && set.ResourceId != resource.ResourceId)
        {
            return false;
        }
        set.ResourceId = resource.ResourceId;
        set.Amount += resource.Amount;
        return true;
    }

    /// <summary>
    /// Gives how many times resource can be paid after setting aside what this container already
    /// holds of the same currency. The result is a ratio, not floored or capped. Example: stock
    /// 100, a slot holding 40, cost 20 gives (100-40)/20 = 3. A currency not in the container falls
    /// back to Game.GetConsumeN, which is capped at 1.
    /// </summary>
    public Number GetConsumeN(Game game, ResourceSet resource)
    {
        var stock = game.GetResource(resource.ResourceId);
        if (R1.ResourceId == resource.ResourceId)
        {
            return GetConsumeN(resource.Amount, stock.Amount - R1.Amount);
        }
        if (R2.ResourceId == resource.ResourceId)
        {
            return GetConsumeN(resource.Amount, stock.Amount - R2.Amount);
        }
        if (R3.ResourceId == resource.ResourceId)
        {
            return GetConsumeN(resource.Amount, stock.Amount - R3.Amount);
        }
        return game.GetConsumeN(resource, true);
    }

    public Number GetConsumeN(Number cost, Number stockpile)
    {
        return stockpile / cost;
    }

    /// <summary>
    /// Checks each filled slot on its own. The slots already hold the summed amount per currency,
    /// so a shared stock is not counted twice.
    /// </summary>
    public bool CanAfford(Game game)
    {
        if (R1.ResourceId != default(Currency) && !game.CanAfford(R1))
        {
            return false;
        }
        if (R2.ResourceId != default(Currency) && !game.CanAfford(R2))
        {
            return false;
        }
        if (R3.ResourceId != default(Currency) && !game.CanAfford(R3))
        {
            return false;
        }
        return true;
    }
}

public class Game : MonoBehaviour
{
    [System.Serializable]
    public struct DialogBoxPrefabs
    {
        public DLG_MessageBox DLG_GenericMessage;
        public DLG_MessageBox DLG_GenericMessageImg;
        public DLG_ActionBox DLG_GenericAction;
        public DLG_Confirm DLG_GenericConfirmImg;
        public DLG_Confirm DLG_GenericConfirm;

        public DLG_Confirm DLG_Prestige;
        public DLG_IdleIncome DLG_IdleIncome;
        public DLG_Drill DLG_Drill;
        public DialogBoxManager Manager;
    }

    [System.Serializable]
    public struct ActionData
    {
        public TechItem Tech_IdleCollect;
        public Sprite IMG_Drill;
    }

    public static readonly Number N1_2 = 1.2f;
    public static readonly Number N5 = 5f;

    /// <summary>
    /// The five world subsystems are updated, reset on prestige and serialized in the same order
    /// throughout this class.
    /// </summary>
    public GameStats Stats = new GameStats();
    public WSlimeTower Slime;
    public WLarvaeFrog Larvae;
    public WInsightPen Insight;
    public WPrestige Prestige;
    public WEnergy Energy;

    [NonSerialized]
    public World ActiveWorld;
    private float activeWorldTime;

    public UIGame GameUI;

    public Coordinator Coordinator;
    public TechnologyGame Technology;
    public AchievementManager Achievements;

    public DialogBoxPrefabs DialogBoxes;
    public ActionData Action;

    /// <summary>
    /// DateTime.MinValue means no save has been loaded and no fresh start has happened. IsLoaded
    /// and Update depend on this.
    /// </summary>
    public DateTime UpdateTime = DateTime.MinValue;

    /// <summary>
    /// Simulation clock in seconds. SimUpdate sets it to the end of each span it runs.
    /// </summary>
    private double worldTime;

    public float TimeSinceActiveWorld
    {
        get { return Time.time - activeWorldTime; }
    }

    public TimeSpan TimeSinceUpdate
    {
        get { return DateTime.UtcNow - UpdateTime; }
    }
    public double dtime
    {
        get { return worldTime; }
    }
    public float time
    {
        get { return (float)worldTime; }
    }

    public bool IsLoading { get; protected set; }
    public static Game Instance { get; private set; }
    /// <summary>
    /// Set when the component is constructed, so the most recently created Game is the one
    /// reachable through Instance.
    /// </summary>
    public Game()
    {
        Instance = this;
    }

    /// <summary>
    /// IsLoading is true only while the subsystems and stats initialise, so code they call can tell
    /// setup apart from play.
    /// </summary>
    public void Initialise()
    {
        IsLoading = true;
        Slime.Initialise();
        Larvae.Initialise();
        Insight.Initialise();
        Prestige.Initialise();
        Energy.Initialise();

        Stats.Initialise(this);

        IsLoading = false;
        Input.gyro.enabled = true;
    }

    /// <summary>
    /// Starting the clock now marks the game as loaded and makes the first frame count no offline
    /// time.
    /// </summary>
    public void NotifyGameFreshStart()
    {
        UpdateTime = DateTime.UtcNow;
    }

    public void NotifyGameStart()
    {
        Coordinator.StartTutorial();
        Achievements.NotifyLoad();
    }

    public bool IsLoaded()
    {
        return UpdateTime != DateTime.MinValue;
    }

    public void ShowDrillDlg()
    {
        DialogBoxes.DLG_Drill.Show();
    }

    public void ShowInformation(string title, string text, Currency currency, Sprite sprite)
    {
        GameUI.InfoBarUI.Show(title, text, currency, sprite);
    }

    public void ShowInformation(string title, string text, Currency currency = Currency.None)
    {
        GameUI.InfoBarUI.Show(title, text, currency);
    }

    /// <summary>
    /// The image variant of the generic box is chosen only when a sprite is given and no box is
    /// passed.
    /// </summary>
    public DialogBox ShowMessage(string title, string msg, Sprite sprite = null, DLG_MessageBox dlgBox = null, string okTxt = "OK")
    {
        if (dlgBox == null)
        {
            dlgBox = sprite != null ? DialogBoxes.DLG_GenericMessageImg : DialogBoxes.DLG_GenericMessage;
        }
        dlgBox.Initialise(title, msg, sprite, okTxt);
        dlgBox.Show();
        return dlgBox;
    }

    public DialogBox ShowAction(string title, string msg, Sprite sprite = null, 
        MonoBehaviour target = null, DLG_ActionBox dlgBox = null, string okTxt = "OK")
    {
        if (dlgBox == null)
        {
            dlgBox = DialogBoxes.DLG_GenericAction;
        }
        dlgBox.Initialise(title, msg, okTxt, target, sprite);
        dlgBox.Show();
        return dlgBox;
    }

    public void ShowConfirm(string title, string msg, Action<bool> onResult, 
        Sprite sprite = null, DLG_Confirm dlgBox = null)
    {
        if (dlgBox == null)
        {
            dlgBox = sprite != null ? DialogBoxes.DLG_GenericConfirmImg : DialogBoxes.DLG_GenericConfirm;
        }
        dlgBox.Initialise(title, msg, sprite, "OK");
        dlgBox.Show(onResult);
    }

    public void ShowMessage_InsufficientCost(ResourceSet cost, string msg)
    {
        // Asks to get more; yes gives the hint that points to where the resource is earned.
        var resource = GetResource(cost.ResourceId);
        ShowConfirm("Insufficient " + cost.ResourceName, msg, yes => { if (yes) Coordinator.NotifyResourceRequired(cost.ResourceId); }, resource != null ? resource.Icon : null);
    }

    /// <summary>
    /// Setting the same world again does nothing. Otherwise the old world is told it is inactive
    /// before the new one becomes active, and TimeSinceActiveWorld restarts.
    /// </summary>
    public void SetWorld(World world)
    {
        if (ActiveWorld == world)
        {
            return;
        }
        if (ActiveWorld != null)
        {
            ActiveWorld.NotifyActive(false);
        }
        ActiveWorld = world;
        activeWorldTime = Time.time;
        if (ActiveWorld != null)
        {
            ActiveWorld.NotifyActive(true);
        }
    }

    /// <summary>
    /// No simulation or autosave runs until IsLoaded. The background UI updates every frame
    /// regardless.
    /// </summary>
    public void Update()
    {
        if (IsLoaded())
        {
            UpdateTimePassed(false);
            var persistence = Singleton<Scene>.Instance.Persistence;
            if (persistence.TimeSinceSave > Persistence.AutosaveInterval)
            {
                persistence.SaveGame(false);
            }
        }

        GameUI.BGUpdate();
    }

    public void LateUpdate()
    {
        var cmgr = Singleton<Scene>.Instance.CameraManager;
        if (cmgr != null)
        {
            cmgr.UpdateCamera();
        }
    }

    /// <summary>
    /// dt is the wall-clock seconds since UpdateTime, clamped to 0–864000. UpdateTime only moves
    /// forward, so a clock set back produces no negative time and is not rewound. With idle false,
    /// this handles a normal frame; with idle true, it handles time spent away.
    /// </summary>
    public void UpdateTimePassed(bool idle)
    {
        var now = DateTime.UtcNow;
        double dt = (now - UpdateTime).TotalSeconds;
        if (now.Ticks > UpdateTime.Ticks)
        {
            UpdateTime = now;
        }
        dt = Math.Max(dt, 0);
        dt = Math.Min(dt, 864000);

        // Two calls within the same clock tick give dt 0, so the frame's deltaTime is used
        // instead.
        if (!idle && dt == 0)
        {
            dt = Time.deltaTime;
        }

        // Idle time under 90 seconds is simulated as ordinary play, with full income and no
        // dialog.
        if (idle && dt < 90){
            idle = false;
        }

        if (!idle)
        {
            dt *= Time.timeScale;
            // Wall time within 0.15 seconds of the frame time is replaced by the frame time.
            // Example: 0.0170 against a deltaTime of 0.0167 becomes 0.0167.
            if (Math.Abs(dt - Time.deltaTime) < .15f)
            {
                dt = Time.deltaTime;
            }
        }

        SimTime tc = new SimTime(Slime, SimTime.Modes.Game)
        {
            OldTime = dtime,
            NewTime = dtime + dt
        };

        if (idle)
        {
            var coins = GetResource(Currency.Coins);
            var oldCoins = coins.Amount;

            // IdleCollectDuration is in minutes; this converts it to seconds.
            float maxInc = Technology.State.IdleCollectDuration * 60;

            // The Slice calls change tc, so after them tc holds nothing and the full-game
            // SimUpdate below skips the idle span. The first IdleCollectDuration minutes earn
            // IdleCollectFactor of the income and the rest earn nothing.
            var ts = tc.Slice(maxInc, SimTime.Modes.IdleIncome);
            var tns = tc.Slice(float.MaxValue, SimTime.Modes.IdleNoInc);

            // Three passes of up to ten slices each, at 6, 60 and 600 seconds, draw from the
            // income span until it is used up and then from the no-income span. Whatever is left
            // of each span then runs in one update. Example: 2 hours away with 3600 income
            // seconds: 10×6 s and 10×60 s come from income, then four 600 s slices and one 540 s
            // slice finish it, five 600 s slices come from no-income, and a final 600 s no-income
            // update follows.
            for (int j = 0; j < 3; j++)
            {
                int slice = j == 0 ? 6 : j == 1 ? 60 : 600;

                for (int i = 0; i < 10; i++)
                {
                    bool income = ts.DT > 0;
                    var tmp = income ? ts.Slice(slice) : tns.Slice(slice);

                    if (tmp.DT <= 0)
                    {
                        break;
                    }
                    SimUpdate(ref tmp);
                }
            }

            if (ts.DT > 0)
            {
                SimUpdate(ref ts);
            }
            if (tns.DT > 0)
            {
                SimUpdate(ref tns);
            }

            // Only coin gains from the idle span are reported to the player.
            if (coins.Amount > oldCoins)
            {
                DLG_IdleIncome d = DialogBoxes.DLG_IdleIncome;
                d.Initialise(coins.Amount - oldCoins);
                d.Show();
            }
        }

        if (tc.DT > 0)
        {
            SimUpdate(ref tc);
        }
        // Stats receive the full clamped wall time, not the simulated slices.
        Stats.NotifyTimePassed(TimeSpan.FromSeconds(dt), idle);
    }

    /// <summary>
    /// worldTime is set before the subsystems run, so they see the end of the span as the current
    /// time. They take dt by reference, and Technology receives whatever value they leave in it.
    /// </summary>
    public void SimUpdate(ref SimTime dt)
    {
        worldTime = dt.NewTime;
        this.Slime.SimUpdate(ref dt);
        this.Larvae.SimUpdate(ref dt);
        this.Insight.SimUpdate(ref dt);
        this.Prestige.SimUpdate(ref dt);
        this.Energy.SimUpdate(ref dt);
        Technology.SimUpdate(dt);
    }

    public void PerformPrestige()
    {
        // Read before any NotifyPrestige call; this value is both reported and delivered as the
        // prestige reward.
        int prestige = Prestige.GetCurrentDigits();
        try
        {
            var eventName = "prestige";
            var options = new Dictionary<string, object>();
            options.Add("insight", prestige);
            options.Add("flevel", Larvae.Level);
            options.Add("tower", Slime.GetFloorCount());
            options.Add("atimeh", (float)Stats.ActiveGameTime.TotalHours);
            options.Add("ptimeh", (float)Stats.TimeSincePrestige.TotalHours);
            // Errors from analytics are swallowed so they cannot stop the prestige itself.
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, options);
        }
        catch (Exception)
        {
        }

        Slime.NotifyPrestige();
        Larvae.NotifyPrestige();
        Insight.NotifyPrestige();
        Prestige.NotifyPrestige();
        Energy.NotifyPrestige();

        Stats.NotifyPrestige(prestige);

        // Delivered after the subsystems and stats are reset.
        Deliver(new ResourceSet(Currency.PrestigeActive, prestige));
        Technology.MarkUpgradesDirty();
        Coordinator.NotifyPrestige();
    }

    /// <summary>
    /// Returns null for PrestigeInactive and any unmapped currency, so callers must handle null.
    /// </summary>
    public ResourceItem GetResource(Currency currency)
    {
        switch (currency)
        {
            case Currency.Frog:
                return Larvae.Larvae;
            case Currency.Food:
                return Insight.Food;
            case Currency.Coins:
                return Slime.Slime;
            case Currency.Energy:
                return Energy.Energy;
            case Currency.EnergyTotal:
                return Energy.EnergyTotal;
            case Currency.PrestigeInactive:
                return null;
            case Currency.PrestigeActive:
                return Prestige.Prestige;
            default:
                return null;
        }
    }

    public Sprite GetResourceIcon(Currency currency)
    {
        // A payment or in-app cost has no resource and so no icon (UITechItem then hides it).
        var resource = GetResource(currency);
        return resource != null ? resource.Icon : null;
    }

    /// <summary>
    /// Describes one resource payout and where its visual effect starts. The setters change the
    /// variable they are called on and return a copy, so calls can be chained.
    /// </summary>
    public struct ResourceDelivery
    {
        public ResourceSet Income;
        public float Delay;
        public float Duration;
        public Transform Source;
        public Vector3 SourcePosition;

        public Vector3 BounceSpread;
        public Vector3 BounceOffset;

        public ResourceDelivery(ResourceSet income, float delay = -1, float duration = 0)
        {
            Income = income;
            Delay = delay;
            Duration = duration;
            Source = null;
            SourcePosition = Vector3.zero;

            BounceSpread = Vector3.zero;
            BounceOffset = Vector3.zero;
        }

        public ResourceDelivery SetSource(Transform source)
        {
            return SetSource(source, Vector3.zero);
        }

        public ResourceDelivery SetSource(Vector3 pos)
        {
            return SetSource(null, pos);
        }

        public ResourceDelivery SetSourceMainCam(Vector3 pos)
        {
            return SetSourceAbs(Singleton<Scene>.Instance.CameraManager.MainCamera.transform, pos);
        }

        public ResourceDelivery SetSourceWorld(Vector3 pos)
        {
            return SetSourceAbs(Game.Instance.transform, pos);
        }

        /// <summary>
        /// Converts a world-space point into the source transform's local space, which SetSource
        /// stores as the offset.
        /// </summary>
        ResourceDelivery SetSourceAbs(Transform source, Vector3 pos) 
        { 
            return SetSource(source, source.InverseTransformPoint(pos));
        }

        public ResourceDelivery SetSource(Transform source, Vector3 offset)
        {
            Source = source;
            SourcePosition = offset;
            return this;
        }

        public ResourceDelivery MakeAnimated()
        {
            Delay = 0.5f;
            Duration = 0.5f;
            Debug.LogError("Resources cannot be animated yet");
            return this;
        }

        public ResourceDelivery MakeBounce(Vector3 spread, Vector3 offset)
        {
            BounceSpread = spread;
            BounceOffset = offset;
            return this;
        }

        /// <summary>
        /// Lets a plain ResourceSet be delivered with no delay, no duration and no source.
        /// </summary>
        public static implicit operator ResourceDelivery (ResourceSet set)
        {
            return new ResourceDelivery(set, -1, 0);
        }
    }

    /// <summary>
    /// Unknown currencies are logged and dropped. The zoom effect runs only when the resource
    /// returns a display modifier and has a Zoomer.
    /// </summary>
    public void Deliver(ResourceDelivery delivery)
    {
        var set = delivery.Income;
        var resource = GetResource(set.ResourceId);
        if (resource == null)
        {
            Debug.LogError("Resource " + set.ResourceId + " not found");
            return;
        }
        var modifier = resource.Deliver(set.Amount, delivery.Duration, delivery.Delay);
        Stats.NotifyDeliverResource(set);

        if (modifier != null && resource.Zoomer != null)
        {
            var camMgr = Singleton<Scene>.Instance.CameraManager;
            ResourceZoomer.ZoomInitData zoomData;
         
            // A source transform is followed on the main camera. A bare position is moved from
            // main-camera to UI-camera space. With neither, the effect starts at the UI origin; a
            // position of exactly Vector3.zero therefore counts as no source.
            if (delivery.Source != null)
            {
                zoomData = new ResourceZoomer.ZoomInitData(camMgr.MainCamera, delivery.Source, delivery.SourcePosition);
            }
            else if (delivery.SourcePosition != Vector3.zero)
            {
                zoomData = new ResourceZoomer.ZoomInitData(camMgr.UICamera, camMgr.MainToUI(delivery.SourcePosition, 10f));
            }
            else 
            {
                zoomData = new ResourceZoomer.ZoomInitData(camMgr.UICamera, Vector3.zero);
            }
            zoomData.SetBounce(delivery.BounceSpread, delivery.BounceOffset);

            resource.Zoomer.AddInstance(zoomData.SetModifier(modifier));
        }
    }

    /// <summary>
    /// Free costs and currencies with no resource count as affordable.
    /// </summary>
    public bool CanAfford(ResourceSet cost)
    {
        if (cost.ResourceId == Currency.Free)
        {
            return true;
        }
        var resource = GetResource(cost.ResourceId);
        if (resource == null)
        {
            return true;
        }
        return resource.CanAfford(cost.Amount);
    }
    
    /// <summary>
    /// Free costs succeed without stats or display. A currency with no resource fails, unlike
    /// CanAfford. The amount is taken only if TakeWhole accepts the whole cost, and the display
    /// modifier appears only when duration plus delay is positive.
    /// </summary>
    public bool Consume(ResourceSet cost, float duration = 0.4f, float delay = 0)
    {
        if (cost.ResourceId == Currency.Free)
        {
            return true;
        }
        var resource = GetResource(cost.ResourceId);
        if (resource == null || !resource.TakeWhole(cost.Amount))
        {
            return false;
        }

        if (duration + delay > 0)
        {
            resource.CreateDisplayModifier(-cost.Amount, duration, delay);
        }

        Stats.NotifyConsumeResource(cost);
        GameUI.DisplayPenalty(cost);
        return true;
    }

    /// <summary>
    /// Gives the fraction of the cost that the stock covers. Example: stock 50 against cost 200
    /// gives 0.25, and stock 500 gives 1 with cap or 2.5 without.
    /// </summary>
    public Number GetConsumeN(ResourceSet cost, bool cap = true)
    {
        var resource = GetResource(cost.ResourceId);
        if (resource == null)
        {
            return Number.Zero;
        }
        if (cap && resource.Amount >= cost.Amount)
        {
            return Number.One;
        }
        return resource.Amount / cost.Amount;
    }

    /// <summary>
    /// Gives how many whole times the cost fits in the stock, unless doFloor is false.
    /// </summary>
    public Number GetConsumeCount(ResourceSet cost, bool doFloor=true)
    {
        var resource = GetResource(cost.ResourceId);
        if (resource == null)
        {
            return Number.Zero;
        }
        var count = resource.Amount / cost.Amount;
        if (doFloor)
        {
            count = Number.Floor(count);
        }
        return count;
    }

    /// <summary>
    /// Maps a payment type to the link it opens; other types give null. An "M_" prefix tells
    /// InvokeURL to open the rest as an Android intent.
    /// </summary>
    public static string GetPaymentURL(ResourceSet set)
    {
        return GetPaymentURL(ResourceSet.GetPaymentType(set.ResourceId));
    }

    public static string GetPaymentURL(ResourceSet.PaymentTypes ptype)
    {
        switch (ptype)
        {
            case ResourceSet.PaymentTypes.Facebook:
                return "https://www.facebook.com/examplestudio/";
            case ResourceSet.PaymentTypes.Twitter:
                return "https://twitter.com/examplestudio";
            case ResourceSet.PaymentTypes.Review:
                return "market://details?id=" + Singleton<Scene>.Instance.AppId;
            case ResourceSet.PaymentTypes.MoreGames:
                return "M_https://play.google.com/store/apps/dev?id=DEVELOPER_ID";
            case ResourceSet.PaymentTypes.SharkJump:
                return "http://studio.example/";
        }
        return null;
    }

    /// <summary>
    /// Builds an Android ACTION_VIEW intent for the parsed URI and starts it from Unity's current
    /// activity through the Java bridge, so it only works on Android.
    /// </summary>
    private static bool LaunchIntent(string marketURL)
    {
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"));
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", marketURL);
        intentObject.Call<AndroidJavaObject>("setData", uriObject);
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
        return false;
    }

    /// <summary>
    /// "M_" links lose the prefix and go through an intent, links starting with "market" go through
    /// an intent as they are, and everything else goes to Application.OpenURL.
    /// </summary>
    public static void InvokeURL(string url)
    {
        if (url.StartsWith("M_"))
        {
            LaunchIntent(url.Substring(2));
        }
        else if (url.StartsWith("market"))
        {
            LaunchIntent(url);
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    public bool IsAvailable(TechItem item)
    {
        return IsAvailable(item.GetLevelData());
    }
    public bool IsAvailable(TechItem.LevelData data)
    {
        return RequirementsMet(data.Requirements);
    }

    public bool CanPurchase(TechItem item)
    {
        return CanPurchase(item.GetLevelData());
    }

    /// <summary>
    /// In-app purchase items depend only on the store's purchasable flag, never on a resource cost.
    /// </summary>
    public bool CanPurchase(TechItem.LevelData data)
    {
        return data.IAP.IsValid ? data.IAP.IsPurchasable : CanAfford(data.Cost);
    }

    public void NotifyPurchase(TechItem techItem)
    {
    }

    public Number GetIncomePerSecond(Currency desCur)
    {
        switch (desCur)
        {
            case Currency.Coins:
                return Slime.GetIncomePerSecond();
            case Currency.Frog:
                return Larvae.GetIncomePerSecond();
            case Currency.Food:
                return Insight.GetIncomePerSecond();
            case Currency.Energy:
                return Energy.GetIncomePerSecond();
        }
        return Number.Zero;
    }

    /// <summary>
    /// Reading and writing both run through this single sequence of calls, and game may be null, in
    /// which case only meta is filled. HoldChanges wraps the whole pass, and upgrades are marked
    /// dirty only after it ends.
    /// </summary>
    public static void Serialize(Serializer serializer, Game game, ref GameMeta meta)
    {
        using (var hold = new Technology.HoldChanges(game != null ? game.Technology : null))
        {
            var updateTime = game != null ? game.UpdateTime : DateTime.MinValue;
            serializer.SerializeLQ(ref updateTime);
            if (game != null)
            {
                game.UpdateTime = updateTime;
            }

            // When writing, the current device name is stored. When reading, the field is cleared
            // and then filled from the data.
            meta.DeviceName = serializer.IsWriting ? UnityEngine.SystemInfo.deviceName : null;
            serializer.Serialize(ref meta.DeviceName);

            if (game != null)
            {
                meta.Resource_Standard = game.Slime.Slime.Amount;
                meta.Resource_Premium= game.Prestige.Prestige.Amount;
            }

            meta.UpdateTime = updateTime;

            global::Coordinator.Serialize(serializer, game != null ? game.Coordinator : null);
            GameStats.Serialize(serializer, game != null ? game.Stats : null, ref meta);
            TechnologyGame.Serialize(serializer, game != null ? game.Technology : null);
            WSlimeTower.Serialize(serializer, game != null ? game.Slime : null);
            WLarvaeFrog.Serialize(serializer, game != null ? game.Larvae : null);
            WInsightPen.Serialize(serializer, game != null ? game.Insight : null);
            WPrestige.Serialize(serializer, game != null ? game.Prestige : null);
            WEnergy.Serialize(serializer, game != null ? game.Energy : null);
            AchievementManager.Serialize(serializer, game != null ? game.Achievements : null);
        }
        if (game != null)
        {
            game.Technology.MarkUpgradesDirty();
        }
    }

    private static void Serialize(Serializer serializer, Game game, ResourceItem resource)
    {
        ResourceItem.Serialize(serializer, resource);
    }

    /// <summary>
    /// Parent purchase, coordinator progress and every listed state must all be met first. A
    /// required prestige above the current count fails, and one below it passes without the tower
    /// check. Only at an equal count must TowerId not exceed MaxTowerLevel. Example: PrestiegeId 1
    /// with a count of 2 passes regardless of TowerId.
    /// </summary>
    public bool RequirementsMet(TechItem.RequirementData requirements)
    {
        if (requirements.Parent != null && requirements.Parent.PurchaseCount == 0)
        {
            return false;
        }
        if (!Coordinator.HasPassed(requirements.CoordinatorId))
        {
            return false;
        }

        if (requirements.RequiredStates != null)
        {
            for (int i = 0; i < requirements.RequiredStates.Length; i++)
            {
                if (!Coordinator.HasState(requirements.RequiredStates[i]))
                {
                    return false;
                }
            }
        }

        if (requirements.PrestiegeId > Stats.PrestigeCount)
        {
            return false;
        }
        if (requirements.PrestiegeId < Stats.PrestigeCount)
        {
            return true;
        }
        if (requirements.TowerId > Stats.MaxTowerLevel)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Estimates seconds until the displayed amount reaches the cost at the current income rate. No
    /// income gives TimeSpan.MaxValue, and an already covered cost gives zero. Example: cost 1000,
    /// displayed 400 and income 20 per second give 30 seconds.
    /// </summary>
    public TimeSpan EstimateTimer(ResourceSet cost, float timeCutoff = 0)
    {
        if (cost.IsNone || cost.IsFree)
        {
            return TimeSpan.Zero;
        }

        var resource = GetResource(cost.ResourceId);
        var income = GetIncomePerSecond(cost.ResourceId);

        if (income.ValueD <= float.Epsilon)
        {
            return TimeSpan.MaxValue;
        }

        var totalRequired = ((cost.Amount - resource.GetDisplayAmount(false, timeCutoff)) / income).ValueD;
        // Results at or above this many seconds are reported as TimeSpan.MaxValue.
        if (totalRequired >= 3075840000d)
        {
            return TimeSpan.MaxValue;
        }

        var ret = TimeSpan.FromSeconds(Math.Max(totalRequired, 0));
        return ret;
    }
}
