/*
 * Runs the main game page. Each Update slides the page vertically on activation or deactivation,
 * writes resource amounts and energy figures into DynamicText, tints amounts toward PenaltyColor,
 * and copies the visible world tab's clear colour to the UI camera. It also reassigns the
 * Resources slots with a slide animation when the active world wants different currencies. Static
 * helpers shorten numbers with k/m/b/t/q suffixes or exponents and format TimeSpans as up to
 * MaxItems units using TimeFormat. The navigation helpers hide the info bar and open a page unless
 * the prestige page's active tab is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

public partial class UIGame : UIPage
{
	#region Static
	/// <summary>
	/// Describes per unit, years through seconds, whether it may appear, plus the label style,
	/// separator and how many units to print at most.
	/// </summary>
	public struct TimeFormat
	{
		public enum ItemVis { Always, OptionalPlus, Optional, Never }
		public enum LabelFormats { Tiny, Small, Normal }
		public struct StringFormat
		{
			public string DigitFmt;
			public string Tiny, Short, Normal;
			public StringFormat(string dgtFmt, string tiny, string shrt, string nrm) {
				this.DigitFmt = dgtFmt;
				this.Tiny = tiny;
				this.Short = shrt;
				this.Normal = nrm;
			}
		}
		/// <summary>
		/// Because TimeFormat is a struct, each setter changes and returns a copy. Setters must be
		/// chained or their result assigned, as these presets do.
		/// </summary>
		public static readonly TimeFormat TinySecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(UIGame.TimeFormat.LabelFormats.Tiny, " ").SetItems(2);
		public static readonly TimeFormat SmallSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(UIGame.TimeFormat.LabelFormats.Small, " ");
		public static readonly TimeFormat NormalSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(UIGame.TimeFormat.LabelFormats.Normal, " ");

		/// <summary>
		/// Indexed like Get: 0 years, 1 days, 2 hours, 3 minutes, 4 seconds. Each entry holds a
		/// digit format and the tiny, short and normal suffixes.
		/// </summary>
		public static StringFormat[] StringFormats = new StringFormat[] {
			new StringFormat("0", "y", " yrs", " years"), new StringFormat("0", "d", " days", " days"),
			new StringFormat("0", "h", " hrs", " hours"), new StringFormat("00", "m", " min", " minutes"), new StringFormat("00", "s", " sec", " seconds")
		};

		public ItemVis Seconds, Minutes, Hours, Days, Years;
		public int MaxItems;
		public LabelFormats LabelFormat;
		public string Separator;

		/// <summary>
		/// The minutes setting is reused for hours, days and years.
		/// </summary>
		public TimeFormat(ItemVis seconds, ItemVis minutes) : this(seconds, minutes, minutes, minutes, minutes) { }
		public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours) : this(seconds, minutes, hours, hours, hours) { }
		public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours, ItemVis days, ItemVis years) {
			this.LabelFormat = LabelFormats.Normal;
			this.Separator = " ";
			this.Seconds = seconds;
			this.Minutes = minutes;
			this.Hours = hours;
			this.Days = days;
			this.Years = years;
			this.MaxItems = 3;
		}
		public TimeFormat SetLabel(LabelFormats label, string separator) {
			this.LabelFormat = label;
			this.Separator = separator;
			return this;
		}
		public TimeFormat SetItems(int count) {
			this.MaxItems = count;
			return this;
		}
		public TimeFormat SetVisibility(ItemVis vis) {
			this.Seconds = this.Minutes = this.Hours = this.Days = this.Years = vis;
			return this;
		}

		/// <summary>
		/// Maps a unit index to its visibility in the same order as t_timeSpans and StringFormats.
		/// Any index outside 0 to 4 throws.
		/// </summary>
		public ItemVis Get(int i)
		{
			switch (i) {
			case 0: return this.Years;
			case 1: return this.Days;
			case 2: return this.Hours;
			case 3: return this.Minutes;
			case 4: return this.Seconds;
			default:throw new System.ArgumentOutOfRangeException("i");
			}
		}
	}
	#endregion

	#region Members
	public UIWSlimeTower2 TowerUI;
	public UIWLarvae HatcheryUI;
	public UIWInsightPen FoodUI;
	public UIWPrestige PrestigeUI;
	public UIWEnergy EnergyUI;
	public UIAchievements AchievementsUI;

	public UIAchieveBar AchievementBarUI;
	public UIInfoBar InfoBarUI;

	public UIONewSlime2 Overlay_NewSlime2;
	public UIOEvoFrog Overlay_EvoFrog;
	public UIONewStar Overlay_NewStar;
	public UIOTimeWarp Overlay_TimeWarp;
	public UIResourceZoomer ResourceZoomerUI;

	public DLG_Offer DLG_Offer;
	public DLG_Offer DLG_Shop;
	public DynamicTextSet DynamicText;

	public UIResource[] Resources;
	public IncomeDisplay PenaltyDisplay;
	public Color PenaltyColor = new Color(1f, 0.3f, 0.3f, 1f);

	public Camera UICamera;
	private UIWorld clearWorld;
	public ClearItem[] ClearItems;

	[System.Serializable]
	public struct ClearItem
	{
		public Graphic[] Items;
		public Color Color;
	}

	public GUITabManager SubManager;
	#endregion

	[NonSerialized]
	private ResourceDT[] resourcesDT;

	/// <summary>
	/// Caches, per header resource, its DynamicText slot and the last amount written.
	/// </summary>
	private struct ResourceDT {
		public ResourceItem Resource;
		public DynamicText DynamicText;
		public Number Cache;
	}

	#region Methods
	public UIWorld WorldUI
	{
		get { return SubManager.Active as UIWorld; }
	}

	/// <summary>
	/// Initialises the dynamic text set and the food panel once the base page has woken.
	/// </summary>
	public new void Awake()
	{
		base.Awake();
		DynamicText.Initialise();
		FoodUI.Initialise();
	}

	/// <summary>
	/// The object stays enabled so Update can play the slide-out and then disable it 0.2 s after
	/// deactivation.
	/// </summary>
	public override void Deactivate()
	{
		Deactivate_NoDisable();
	}

	public void Update()
	{
		if (!IsActive && TimeSinceDeactivation > 0.2f)
			this.gameObject.SetActive(false);
		RectTransform trans = (RectTransform)this.transform;
		// lerp is the vertical anchor offset as a fraction of the parent. When active, it is -0.3
		// until 0.2 s, eases to 0 by 0.4 s, then stays 0. When inactive, it eases from 0 to -0.3
		// over 0.2 s.
		float lerp = IsActive ? (TimeSinceActivation > 0.4f ? 0 : Easing.PowerOut(-0.3f, 0, 2, Mathf.InverseLerp(0.2f, 0.4f, TimeSinceActivation))) : Easing.PowerIn(0, -0.3f, 2, Mathf.InverseLerp(0, 0.2f, TimeSinceDeactivation));
		if (trans.anchorMin.y != lerp) {
			// Raising anchorMax by the same amount keeps the page's height while shifting it.
			trans.anchorMin = trans.anchorMin.OY(lerp);
			trans.anchorMax = trans.anchorMax.OY(1 + lerp);
		}
		Game game = Game.Instance;

		// Built lazily on the first Update, and again whenever the NonSerialized array is null.
		// The two arrays pair by index, so each currency gets a "<name>Name" label and a "<name>"
		// value slot.
		if (resourcesDT == null) {
			var resourceIDs = new []{Currency.Coins, Currency.Frog, Currency.Food, Currency.Energy, Currency.PrestigeActive};
			var resourceNames = new[] {"Coins", "Eggs", "Food", "Energy", "PrestigeActive"};
			resourcesDT = new ResourceDT[resourceIDs.Length];
			for (int i = 0; i < resourcesDT.Length; i++) {
				var res = game.GetResource(resourceIDs[i]);
				DynamicText.SetDynamic(resourceNames[i] + "Name", res.Name);
				resourcesDT[i] = new ResourceDT() {
					Resource = res,
					DynamicText = DynamicText.GetDynamic(resourceNames[i]),
					Cache = Number.NegativeOne
				};
			}
		}

		for (int i = 0; i < resourcesDT.Length; i++) {
			var sc = resourcesDT[i];
			var val = sc.Resource.GetDisplayAmount(true);
			if (sc.Cache != val) {
				sc.Cache = val;
				sc.DynamicText.SetValue(UIGame.StringifyValue(val));
			}
			
			var texts = sc.DynamicText.GetTextItems();
			// GetNegativeL is used as the blend factor from white to PenaltyColor for every text
			// item showing this resource.
			var f = sc.Resource.GetNegativeL();
			for (int j = 0; j < texts.Count; j++)
				texts[j].color = Color.Lerp(Color.white, PenaltyColor, f);
		}

		DynamicText.SetDynamic("EggL", game.Larvae.Level);
		// Evolution is shown one-based.
		DynamicText.SetDynamic("EggE", (double)game.Larvae.Evolution+1);
		var perc = UIGame.StringifyValue((double)(game.Energy.EnergyPercent * 100));
		DynamicText.SetDynamic("EnergyP", perc);
		// While drilling, EnergyD shows the time until the drill ends. Otherwise it shows the
		// energy percentage.
		DynamicText.SetDynamic("EnergyD", game.Energy.IsDrilling ?  UIGame.StringifyTime(TimeSpan.FromSeconds(game.Energy.TimeTillDrillEnd)) : perc + "%");
		DynamicText.Push();

		UIWorld tab = SubManager.GetVisibleTab() as UIWorld;
		// Runs only when the visible tab is a world that differs from the last one handled. Both
		// the outgoing and the incoming world are told the new clear colour.
		if (UICamera != null && tab != null && this.clearWorld != tab) {
			this.UICamera.backgroundColor = (tab != null ? tab.ClearColor : Color.black);
			if (clearWorld != null)
				clearWorld.NotifyClearColour(this.UICamera.backgroundColor);
			this.clearWorld = tab;
			if (clearWorld != null)
				clearWorld.NotifyClearColour(this.UICamera.backgroundColor);

			for (int i = 0; i < ClearItems.Length; i++) {
				var item = ClearItems[i];
				// A ClearItem's graphics are hidden when their colour equals the camera
				// background, where they would not show against it.
				bool match = item.Color == this.UICamera.backgroundColor;
				for (int j = 0; j < item.Items.Length; j++)
					item.Items[j].enabled = !match;
			}
		}
		UIWorld world = this.WorldUI;
		bool change = false;
		for (int i = 0; i < Resources.Length; i++) {
			// With no active world every slot wants Currency.None.
			var curr = world == null ? Currency.None : world.GetDesiredResource(i);
			if (Resources[i].DesiredCurrency != curr)
				change = true;
		}
		// A first pass only detects a difference, so the slide parameters are fetched once. Then
		// only the slots whose currency changed animate, opposite to the tab slide's direction
		// times its sign.
		if (change) {
			SlideParameters slide = SubManager.GetSlideParameters();
			float mult = SubManager.GetSlideDirection();
			for (int i = 0; i < Resources.Length; i++) {
				UIResource res = Resources[i];
				var curr = world == null ? Currency.None : world.GetDesiredResource(i);
				if (res.DesiredCurrency != curr) {
					res.AnimateDirection(slide.Direction * -mult, slide.Duration);
					res.SetDesiredCurrency(curr);
				}
			}
		}
	}
	/// <summary>
	/// Spawns PenaltyDisplay under the panel that shows the cost's currency and gives it the
	/// amount. Frog and Food both map to the food panel. Other currencies, or a missing prefab,
	/// show nothing.
	/// </summary>
	public void DisplayPenalty(ResourceSet cost)
	{
		if (this.PenaltyDisplay != null) {
			RectTransform tf = null;
			switch (cost.ResourceId) {
			case Currency.Coins: tf = TowerUI.ResourceDisplay; break;
			case Currency.Frog: tf = FoodUI.ResourceDisplay; break;
			case Currency.Food: tf = FoodUI.ResourceDisplay; break;
			case Currency.Energy: tf = EnergyUI.ResourceDisplay; break;
			case Currency.Prestige: tf = PrestigeUI.ResourceDisplay; break;
			}
			if (tf != null) {
				var inst = UnityExt.Instantiate(PenaltyDisplay, tf, usePrefabRect: true);
				inst.AddAmount(cost.Amount);
			}
		}
	}

	public void BGUpdate()
	{
		TowerUI.BGUpdate();
		HatcheryUI.BGUpdate();
		FoodUI.BGUpdate();
		PrestigeUI.BGUpdate();
		EnergyUI.BGUpdate();
		AchievementsUI.BGUpdate();
		
	}
	#endregion

	#region Static Stringifiers
	private static StringBuilder builder= new StringBuilder();
	/// <summary>
	/// Scales amnt down by magnitude and keeps fewer decimals as it grows. With 2 decimals, 1.234
	/// gives "1.23", 12.34 gives "12.3" and 123.4 gives "123".
	/// </summary>
	private static string StringifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
	{
		amnt /= magnitude;
		return ((maxDecimals >= 2 && amnt < 10) ? amnt.ToString("0.##") :
				(maxDecimals >= 1 && amnt < 100) ? amnt.ToString("0.#") :
				amnt.ToString("0")) + magnitudeSuffix;
	}
	/// <summary>
	/// Applies the same rounding as StringifyMagnitude but returns the number; magnitudeSuffix is
	/// ignored.
	/// </summary>
	private static double MinifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
	{
		amnt /= magnitude;
		return (maxDecimals >= 2 && amnt < 10) ? System.Math.Round(amnt * 100)/100 :
				(maxDecimals >= 1 && amnt < 100) ? System.Math.Round(amnt * 10) / 10 :
				System.Math.Round(amnt);
	}
	/// <summary>
	/// Values under 1000 are printed plainly, with one decimal when fraction is set. From 1000 up
	/// they use one-decimal scientific form, so 1500 gives "1.5e3".
	/// </summary>
	public static string StringifyValue(double amnt, bool fraction = false)
	{
		var logValue = Math.Floor(Math.Log10(amnt));
		if (logValue < 3)
			return StringifyMagnitude(amnt, 1, string.Empty, (fraction ? 1 : 0));
		return (amnt / Math.Pow(10, logValue)).ToString("0.0") + "e" + logValue;
	}
	/// <summary>
	/// Below one quintillion, and without fraction, the value goes through StringifyCount as a
	/// float. Otherwise Number formats itself with the given digit count.
	/// </summary>
	public static string StringifyValue(Number num, bool fraction = false, int digits = 4)
	{
		if (num < Number.OneQuintillion && !fraction)
			return StringifyCount((float)num.ValueD);
		return num.ToString(digits, fraction);
	}
	public static string StringifyValue(ResourceItem res, bool fraction = false)
	{
		return StringifyValue(res.GetDisplayAmount(true), fraction, 4);
	}
	/// <summary>
	/// 1234 gives "1.23k", 12345 gives "12.3k", and 999 gives "999".
	/// </summary>
	public static string StringifyCount(float count)
	{
		return count >= 1e15f ? StringifyMagnitude(count, 1e15f, "q", 2) :
			   count >= 1e12f ? StringifyMagnitude(count, 1e12f, "t", 2) :
			   count >= 1e9f ? StringifyMagnitude(count, 1e9, "b", 2) :
			   count >= 1e6f ? StringifyMagnitude(count, 1e6, "m", 2) :
			   count >= 1e3f ? StringifyMagnitude(count, 1e3, "k", 2) :
			   StringifyMagnitude(count, 1, string.Empty, 0);
	}

	public static bool ChangedValue(ref int dest, int amnt)
	{
		if (dest == amnt) return false;
		dest = amnt;
		return true;
	}
	/// <summary>
	/// Compares at display precision: dest stores the rounded mantissa. For example, 1234 and 1236
	/// both round to 1.2 in thousands, so the second call returns false.
	/// </summary>
	public static bool ChangedValue(ref float dest, float amnt, bool fraction = false)
	{
		var val = (float)(amnt >= 1e15f ? MinifyMagnitude(amnt, 1e15f, "q", 0) :
				  amnt >= 1e12f ? MinifyMagnitude(amnt, 1e12f, "t", 1) :
				  amnt >= 1e9f ? MinifyMagnitude(amnt, 1e9, "b", 1) :
				  amnt >= 1e6f ? MinifyMagnitude(amnt, 1e6, "m", 1) :
				  amnt >= 1e3f ? MinifyMagnitude(amnt, 1e3, "k", 1) :
				  MinifyMagnitude(amnt, 1, string.Empty, (fraction ? 1 : 0)));
		if (val == dest) return false;
		dest = val;
		return true;
	}
	
	#region StringifyTime
	/// <summary>
	/// Ticks per year, day, hour, minute and second, in the same order as TimeFormat.Get.
	/// </summary>
	static long[] t_timeSpans = { (long)365.25f * TimeSpan.TicksPerDay, TimeSpan.TicksPerDay, TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond };
	static bool[] t_include = new bool[8];

	public static string StringifyTime(System.TimeSpan time) { return StringifyTime(time, UIGame.TimeFormat.TinySecondsPlus); }
	/// <summary>
	/// Uses the static builder and t_include, so calls must not overlap. First, each unit's
	/// visibility is resolved into t_include while ShouldShow updates remainder and firstBig. Then
	/// units before firstBig + MaxItems are printed. For example, with firstBig at 2 and MaxItems
	/// 2, at most hours and minutes appear. The builder is emptied afterwards for the next call.
	/// </summary>
	public static string StringifyTime(System.TimeSpan time, UIGame.TimeFormat format)
	{
		if (time == TimeSpan.MaxValue) return "--";
		int firstBig = -1;
		TimeSpan remainder = time;
		for (int i = 0; i < t_timeSpans.Length; i++)
			t_include[i] = ShouldShow(format.Get(i), ref remainder, t_timeSpans[i], i, ref firstBig);

		int last = firstBig + format.MaxItems;
		for (int i = 0; i < t_timeSpans.Length; i++) {
			if (t_include[i] && last > i)
				StringifyTime_Item(builder, ref time, t_timeSpans[i], format, i);
		}
		
		string result = builder.ToString();
		builder.Length = 0;
		return result;
	}
	#endregion
	#endregion
	#region UINav helpers

	/// <summary>
	/// Navigation is blocked only while the prestige page and its active tab are both active.
	/// </summary>
	public bool CanNavigate()
	{
		return !(PrestigeUI.IsActive && PrestigeUI.Tab_Active.IsActive);
	}

	public void NavigateToTower()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			TowerUI.NavigateToSelf();
		}
	}
	public void NavigateToHatchery()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			HatcheryUI.NavigateToSelf();
		}
	}
	public void NavigateToFood()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			FoodUI.NavigateToSelf();
		}
	}
	public void NavigateToEnergy()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			EnergyUI.NavigateToSelf();
		}
	}
	public void NavigateToPrestige()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			PrestigeUI.NavigateToSelf();
		}
	}
	public void NavigateAchievements()
	{
		if (CanNavigate()) {
			this.InfoBarUI.Hide();
			// Achievements toggle rather than navigate, so a second call can close them.
			AchievementsUI.ToggleSelf();
		}
	}
	#endregion
}
