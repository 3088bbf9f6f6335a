// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The UI: the canvas with its main manager, UIGame with the world pages and tab strip, the
/// overlays, dialogs, menu and settings. Texts that show values use {Key} placeholders.
/// </summary>
public static partial class SceneBuilder
{
	/// <summary>
	/// Builds the canvas and everything under it into refs, and the order of steps matters.
	/// main.MenuUI must exist before the settings button is added to it, and refs.Canvas must be
	/// set before BuildDialogs, which finds the GUIManagerST there to add the stats button to the
	/// menu. BuildDialogs also fills game.DialogBoxes, which WireScene reads afterwards.
	/// CompleteHierarchy later gives elements to fields left null here, and BindButtons binds the
	/// button fields listed in buttonActions.
	/// </summary>
	static void BuildUI(SceneRefs refs)
	{
		var game = refs.Game;
		var canvas = Make<Canvas>("Canvas", null);
		refs.Canvas = canvas.gameObject;
		((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		refs.Scene.Canvas = canvas;
		canvas.worldCamera = refs.Scene.CameraManager.UICamera;
		var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
		// The scaler works from a portrait reference of 1080 by 1920.
		scaler.referenceResolution = new Vector2(1080, 1920);
		// GUIManagerST sits on the canvas object itself, which is how BuildDialogs finds it again
		// through refs.Canvas.
		var main = canvas.gameObject.AddComponent<GUIManagerST>();
		main.Scaler = scaler;

		// From here on UIGame is reachable three ways: through refs, through game.GameUI, and as
		// the main manager's entry page.
		var ui = BuildUIGame(canvas.transform, game);
		refs.UIGame = ui;
		game.GameUI = ui;
		ui.UICamera = refs.Scene.CameraManager.UICamera;
		main.Entry = ui;

		main.MenuUI = BuildMenu(canvas.transform);
		// The settings page is built inactive, and the menu button below only navigates to it.
		// CompleteHierarchy creates its sliders and toggles, and the UISettings entries in
		// buttonActions give them their value-changed handlers.
		var settings = Fill(Make<UISettings>("SettingsUI", canvas, false));
		// MakeButton returns a Button, so Bind uses it as the control and adds a ButtonBinding
		// that calls the settings page's NavigateToSelf.
		Bind(MakeButton("BTN_Settings", main.MenuUI, "Settings"), settings, "NavigateToSelf");
		BuildOverlays(canvas.transform, ui);
		BuildDialogs(canvas.transform, refs);
		// The dialog manager is handed the game's coordinator.
		main.DialogManager = BuildDialogManager(canvas.transform, game.Coordinator);
	}

	/// <summary>Cross references between the scene's parts, set once everything exists.</summary>
	static void WireScene(SceneRefs refs)
	{
		var game = refs.Game;
		var ui = refs.UIGame;
		// The advert manager gets four of the six world pages; the prestige and achievements pages
		// are not in its list.
		refs.Scene.AdvertManager.WorldPages = new UIWorld[] { ui.TowerUI, ui.HatcheryUI, ui.FoodUI, ui.EnergyUI };
		refs.Scene.PurchaseManager.Technologies = new Technology[] { game.Technology };
		// game.DialogBoxes is set in BuildDialogs, so this needs BuildUI to have run first. The
		// manager is the Dialogs object on the canvas.
		game.Coordinator.DialogBoxManager = game.DialogBoxes.Manager;
	}

	#region UIGame

	static UIGame BuildUIGame(Transform canvas, Game game)
	{
		var ui = Fill(Make<UIGame>("UIGame", canvas));

		// Top bar: the five resources (UIGame sets these keys) and the frog and energy summaries.
		var top = Obj("TopBar", ui).transform;
		Label(top, "Coins", "{CoinsName}: {Coins}");
		Label(top, "Eggs", "{EggsName}: {Eggs}");
		Label(top, "Food", "{FoodName}: {Food}");
		Label(top, "Energy", "{EnergyName}: {Energy} ({EnergyD})");
		Label(top, "Insight", "{PrestigeActiveName}: {PrestigeActive}");
		Label(top, "Frog", "Frog level {EggL}, evolution {EggE}");

		// Resource slots that follow the active world.
		var slots = Obj("Resources", ui).transform;
		// Exactly two slots; each gets its icon and label from ResourceSlot.
		ui.Resources = new[] { ResourceSlot(slots, "Resource1"), ResourceSlot(slots, "Resource2") };

		// World pages under their tab manager; the tab buttons sit in a strip outside the pages.
		var worlds = Fill(Make<GUITabManager>("Worlds", ui));
		// The tab manager becomes UIGame's sub-manager, so the six world pages below are navigated
		// through it.
		ui.SubManager = worlds;
		var tabBar = Obj("TabBar", ui).transform;

		// Only the tower page is built active; the other five are built inactive, which matches
		// worlds.Entry set below.
		ui.TowerUI = BuildTowerUI(worlds.transform, game);
		ui.HatcheryUI = BuildHatcheryUI(worlds.transform, game);
		ui.FoodUI = BuildFoodUI(worlds.transform, game);
		ui.PrestigeUI = BuildPrestigeUI(worlds.transform, game);
		ui.EnergyUI = BuildEnergyUI(worlds.transform, game);
		ui.AchievementsUI = BuildAchievementsUI(worlds.transform);
		// Each tab button is stored on its page but bound to a navigation method on UIGame, not on
		// the page. The Missions tab opens the page held in FoodUI.
		ui.TowerUI.Button = Bind(MakeButton("TowerTab", tabBar, "Tower"), ui, "NavigateToTower");
		ui.HatcheryUI.Button = Bind(MakeButton("HatcheryTab", tabBar, "Hatchery"), ui, "NavigateToHatchery");
		ui.FoodUI.Button = Bind(MakeButton("MissionsTab", tabBar, "Missions"), ui, "NavigateToFood");
		ui.PrestigeUI.Button = Bind(MakeButton("PrestigeTab", tabBar, "Prestige"), ui, "NavigateToPrestige");
		ui.EnergyUI.Button = Bind(MakeButton("EnergyTab", tabBar, "Energy"), ui, "NavigateToEnergy");
		ui.AchievementsUI.Button = Bind(MakeButton("AchievementsTab", tabBar, "Achievements"), ui, "NavigateAchievements");
		// The Tabs order is the order the pages were built in, tower first and achievements last.
		worlds.Tabs = new UITab[] { ui.TowerUI, ui.HatcheryUI, ui.FoodUI, ui.PrestigeUI, ui.EnergyUI, ui.AchievementsUI };
		worlds.Entry = ui.TowerUI;

		// Only the title and text are made here; CompleteHierarchy fills any other null element
		// fields of the info bar after the scene is built.
		ui.InfoBarUI = Make<UIInfoBar>("InfoBar", ui);
		ui.InfoBarUI.TXT_Title = Make<Text>("Title", ui.InfoBarUI);
		ui.InfoBarUI.TXT_Text = Make<Text>("Text", ui.InfoBarUI);

		// The achievement bar starts inactive, and its star is a child kept as the prefab.
		var bar = Make<UIAchieveBar>("AchievementBar", ui, false);
		Label(bar, "Text", "Achievement: {Title} - {Description}");
		bar.StarPrefab = Make<Image>("Star", bar);
		ui.AchievementBarUI = bar;

		ui.ResourceZoomerUI = Make<UIResourceZoomer>("ResourceZoomer", ui);
		return ui;
	}

	static UIResource ResourceSlot(Transform parent, string name)
	{
		var r = Make<UIResource>(name, parent);
		// The CanvasGroup goes on the slot's own object rather than on a child.
		r.gameObject.AddComponent<CanvasGroup>();
		r.Icon = Make<Image>("Icon", r);
		Label(r, "Text", "{RTitle} {RAmount}");
		return r;
	}

	/// <summary>A world page (inactive unless it is the first one shown) with its title.</summary>
	static T World<T>(string name, string title, Transform parent, bool active) where T : UIWorld
	{
		// Fill stretches the page over the Worlds container, and the active flag decides whether
		// the page is visible from the start.
		var page = Fill(Make<T>(name, parent, active));
		page.DialogPivot = Panel("DialogPivot", page);
		page.ResourceDisplay = Panel("ResourceDisplay", page);
		page.Title = Label(page, "Title", title);
		return page;
	}

	/// <summary>
	/// Each page that calls this gets its own PANEL_Offer child; the tower, hatchery, missions and
	/// energy pages do.
	/// </summary>
	static UIOffer Offer(Component page)
	{
		return Make<UIOffer>("PANEL_Offer", page);
	}

	static IncomeDisplay IncomePrefab(Component parent, string name)
	{
		// Built inactive, so it serves as a template. The text sits under a separate Pivot object,
		// and every shown value gets a plus sign in front.
		var d = Make<IncomeDisplay>(name, parent, false);
		d.TextPivot = Obj("Pivot", d).transform;
		d.TextMesh = Make<Text>("Text", d.TextPivot);
		d.Prefix = "+";
		return d;
	}

	#endregion

	#region Tower

	static UIWSlimeTower2 BuildTowerUI(Transform parent, Game game)
	{
		// The only world page built active (last argument true), titled Hotel.
		var tower = World<UIWSlimeTower2>("TowerUI", "Hotel", parent, true);

		tower.Scroll_Tower = MakeScroll("Scroll_Tower", tower);
		// content is the Content panel inside the scroll's Viewport; everything the tower stacks
		// goes under it, in the order it is made.
		var content = tower.Scroll_Tower.content;

		// Top to bottom: tutorial buffer, stars, scaffolding, the floor template, floor 0.
		var buffer = Make<UITTutBuffer>("TutBuffer", content);
		// The LayoutElement is added here and stored on the buffer, and the coordinator keeps a
		// reference to the same buffer.
		buffer.LayoutElement = buffer.gameObject.AddComponent<LayoutElement>();
		game.Coordinator.TutBuffer = buffer;

		tower.Stars = BuildStars(content);
		tower.Scaffolding = BuildScaffolding(content);

		// The template is built inactive inside the same content as the live floors, right after
		// the scaffolding. Floor 0 follows it and is the only entry in Floors at first.
		tower.TowerSlicePrefab = BuildFloor(content, "Floor", true);
		var floor0 = BuildFloor(content, "Floor0", false);
		tower.Floors = new List<UITowerFloor> { floor0 };

		tower.PANEL_Offer = Offer(tower);
		tower.Offer_DoubleRent = Item(game, "AdRent");
		tower.Shop_DoubleRent = Item(game, "DoubleRent");
		// The shop sells store products only (DLG_Offer buys nothing else); social items are on TAB_Store.
		tower.ShopItems = new[] { Item(game, "DoubleRent"), Item(game, "RentRush") };
		// MakeButton only creates the button. BindButtons later binds it to ToggleStore through
		// the UIWSlimeTower2.BTN_Shop entry, whose key uses the type that declares the field.
		tower.BTN_Shop = MakeButton("BTN_Shop", tower, "Shop");

		tower.CoinIncome = IncomePrefab(tower, "CoinIncome");
		tower.SpawnDisplay = IncomePrefab(tower, "SpawnDisplay");

		var pool = Make<SliceAnimPool>("SliceAnimPool", tower);
		// The door animation is an inactive template with its own Animator, held by the pool.
		var door = Make<SliceAnimation>("DoorOpen", pool, false);
		door.Animator = door.gameObject.AddComponent<Animator>();
		pool.DoorOpen = door;
		tower.SliceAnimPool = pool;

		tower.BonusPrefab = BuildFloorBonuses(tower);

		// The two technology tabs slide in from the side, and out again when closed.
		var tech = Fill(Make<GUITabManager>("Upgrades", tower));
		// An offset of (1, 0) makes the tabs slide horizontally.
		tech.OffsetSlide = new Vector2(1f, 0f);
		// The two tabs differ only in name and mask: TAB_Tech lists mask 1 and TAB_Store lists
		// mask 2.
		tech.Tabs = new UITab[] { BuildTechTab(tech.transform), BuildTechTab(tech.transform, "TAB_Store", 2) };
		// Both buttons sit on the tower page, outside the Upgrades manager, and each navigates
		// straight to its own tab.
		Bind(MakeButton("BTN_Upgrades", tower, "Upgrades"), tech.Tabs[0], "NavigateToSelf");
		// The store tab: the items bought outside the game's economy (in-app and social).
		Bind(MakeButton("BTN_Store", tower, "Store"), tech.Tabs[1], "NavigateToSelf");

		// The hotel's sign, lit once the second floor opens: lights run round its frame.
		var sign = Make<UITSign>("Sign", tower);
		sign.Contents = Panel("Contents", sign);
		sign.Title = Label(sign.Contents, "Title", "HOTEL");
		var frame = Panel("Lights", sign.Contents);
		// The lights' frame is 400 by 100, and one Light image serves as the prefab.
		frame.sizeDelta = new Vector2(400f, 100f);
		sign.LightPrefabs = new[] { Make<Image>("Light", frame) };
		// Both sign curves are the plain 0 to 1 line from Curve.
		sign.OnCurve = Curve();
		sign.GlowCurve = Curve();
		return tower;
	}

	static UITStars BuildStars(Transform parent)
	{
		var stars = Make<UITStars>("Stars", parent);
		stars.StarPrefab = Make<Image>("Star", stars);
		// BlankSprite caches a single sprite, so all three states are the same object.
		stars.StarStates = new[] { BlankSprite(), BlankSprite(), BlankSprite() };
		var social = Make<UISocialBar>("SocialBar", stars);
		social.ReviewItemPrefab = Make<Text>("Review", social);
		// The groups are read last to first: the last one is for the fewest stars.
		social.Asset = new TextAsset(
			"The best hotel in the galaxy!\n\n" +
			"Lovely rooms, friendly frogs.\n\n" +
			"A decent hotel for a slime.\n\n" +
			"Not great, but the rooms were cheap.\n\n" +
			"Dreadful. The slime got everywhere.\n");
		stars.SocialBar = social;
		return stars;
	}

	static UIScaffolding BuildScaffolding(Transform parent)
	{
		var s = Make<UIScaffolding>("Scaffolding", parent);
		s.Contents = Panel("Contents", s);
		Label(s.Contents, "Text", "Build the {Name} floor for {SpawnCost}");
		// BTN_Build is an action button. When BindButtons binds it to Build and Bind finds no
		// Selectable on it, Bind adds a Button to the same object.
		s.BTN_Build = Make<UIActionButton>("BTN_Build", s.Contents);
		return s;
	}

	/// <summary>A tower floor: the scene's floor 0, or the inactive template the tower clones.</summary>
	static UITowerFloor BuildFloor(Transform parent, string name, bool template)
	{
		// active is !template, so the template is inactive and floor 0 is active.
		var f = Make<UITowerFloor>(name, parent, !template);
		if (template)
		{
			Label(f, "Info", "Floor {FloorId} {Name}: {Count} room{Cs}, rent {FIncome}/min");
			var spawn = Make<UIActionButton>("BTN_Spawn", f);
			Label(spawn, "Caption", "Add {Mul} room{Ms} for {UCostM}");
			// The spawn action button is wrapped in a UITowerFloor.Button and bound directly to
			// this floor's Spawn method.
			f.BTN_Spawn = new UITowerFloor.Button { BTN_Invoke = spawn };
			Bind(spawn, f, "Spawn");
		}
		else
			Label(f, "Info", "Lobby: tap for {Name}");
		// Both kinds of floor get water, a slime with its own Image, and two bonus areas.
		f.Water = Make<Water>("Water", f);
		f.Slime = Make<UITSlime>("Slime", f);
		f.Slime.Image = f.Slime.gameObject.AddComponent<Image>();
		f.BonusAreas = new[] { Panel("BonusArea1", f), Panel("BonusArea2", f) };
		return f;
	}

	static UITFloorBonuses BuildFloorBonuses(Component parent)
	{
		// The bonuses panel is an inactive template.
		var b = Make<UITFloorBonuses>("FloorBonuses", parent, false);
		b.Content = Panel("Content", b);
		b.SelectedInfo = Panel("SelectedInfo", b.Content);
		Label(b.SelectedInfo, "Selected", "{SDescription} {SEffect} {SCost}");
		// BTN_Buy is a plain Image. Image is not a Selectable, so Bind adds a Button to its object
		// to carry the PurchaseSelected binding.
		b.BTN_Buy = Make<Image>("BTN_Buy", b.SelectedInfo);
		Bind(b.BTN_Buy, b, "PurchaseSelected");
		// The bonus row template is inactive under Content.
		var item = Make<UITBonusItem>("BonusItem", b.Content, false);
		// A row shows its name (a locked one its requirement); the selected panel shows the description.
		Label(item, "Name", "{Name}");
		b.ItemPrefab = item;
		return b;
	}

	/// <summary>A technology tab under the Upgrades sub-manager, listing the items of its mask (1: the upgrades).</summary>
	static UITTech BuildTechTab(Transform parent, string name = "TAB_Tech", int mask = 1)
	{
		// Built inactive; it shows only when its button navigates to it.
		var tab = Make<UITTech>(name, parent, false);
		Label(tab, "Selected", "{ItemName} {ItemDescription} {ItemCost}");
		tab.AutoRefreshListMask = mask;
		var item = Make<UITechItem>("TechItem", tab, false);
		Label(item, "Text", "{Title} (level {Level}): {Description} - {CostOrMAX}");
		// The selected row shows the tab's Buy button.
		var buy = Bind(MakeButton("BTN_Buy", item, "{BuyCue}"), tab, "BuySelected");
		// One transform state: the buy button is forced on while its row is selected.
		item.TRANS_States = new[] { new UITechItem.TransformStates { Selected = UITechItem.TransformStates.Modes.ForceOn, Transform = buy.transform } };
		// The level marker the item repeats once per level: an image.
		item.Charges.Prefab = Make<Image>("Charge", item).transform;
		tab.ItemPrefab = item;
		return tab;
	}

	#endregion

	#region Hatchery

	static UIWLarvae BuildHatcheryUI(Transform parent, Game game)
	{
		var h = World<UIWLarvae>("HatcheryUI", "Hatchery", parent, false);
		Label(h, "Level", "Frog {LevelCue}: {LevelPercOrM}, evolution {EvoId} {EvoP}");
		Label(h, "LevelCost", "Costs {LevelCost} {LevelCur}");
		Label(h, "Production", "Builds {ProdC} rooms/{ProdT}");

		var employees = new List<UIEmployee>();
		// Three helpers, named Employee1 to Employee3. BindButtons later binds each hire button to
		// Hire through the UIEmployee.BTN_Hire entry.
		for (int i = 0; i < 3; i++)
		{
			var e = Make<UIEmployee>("Employee" + (i + 1), h);
			e.BTN_Hire = MakeButton("BTN_Hire", e, "Hire helper {Id} for {Cost}");
			e.RT_Hired = Panel("RT_Hired", e);
			Label(e.RT_Hired, "Text", "Helper {Id} hired");
			employees.Add(e);
		}
		h.Employees = employees.ToArray();

		h.PANEL_Offer = Offer(h);
		h.Offer_BuffetTech = Item(game, "AdFrog");
		h.IncomeDisplay = IncomePrefab(h, "IncomeDisplay");
		h.ANIM_WorkerQueue = Curve();
		h.ANIM_WorkerOut = Curve();

		var frog = Make<FrogAnim>("Frog", h);
		frog.Animator = frog.gameObject.AddComponent<Animator>();
		var levels = new List<FrogAnim.FrogLevel>();
		for (int i = 0; i < 3; i++)
			levels.Add(new FrogAnim.FrogLevel { Transforms = new Transform[] { Obj("Evo" + (i + 1), frog).transform }, Colour = new Color(0f, 1f, 0f) });
		frog.FrogLevels = levels.ToArray();
		h.FrogAnim = frog;
		// h.FrogLevels and frog.FrogLevels are the same array, so a change made through either
		// shows in both.
		h.FrogLevels = frog.FrogLevels;

		h.WorkerResources = new[] { BlankSprite() };
		var worker = Make<UILWorker>("Worker", h);
		worker.Resource = Make<Image>("Resource", worker);
		worker.Animator = worker.gameObject.AddComponent<Animator>();
		h.WorkerPrefab = worker;
		h.ChargePrefab = Make<Image>("Charge", Obj("Charges", h).transform);
		// A production icon's parent's parent is the mask NotifySpawn measures against.
		h.ProductionPrefab = Make<Image>("Production", Obj("Queue", Obj("ProductionMask", h).transform).transform);
		return h;
	}

	#endregion

	#region Missions

	static UIWInsightPen BuildFoodUI(Transform parent, Game game)
	{
		// The missions page lives in the FoodUI field and is created inactive.
		var f = World<UIWInsightPen>("FoodUI", "Missions", parent, false);
		Label(f, "History", "Missions bring {HistoryIncome} food/min");
		f.PANEL_Offer = Offer(f);
		f.Offer_JourneyTech = Item(game, "AdJourney");
		f.StagesScroll = MakeScroll("StagesScroll", f);
		f.RT_Drill = Panel("RT_Drill", f);
		// BindButtons binds BTN_Drill to BeginDrilling through the UIWInsightPen.BTN_Drill entry.
		f.BTN_Drill = Make<UIActionButton>("BTN_Drill", f.RT_Drill);
		Label(f.RT_Drill, "Text", "{DrillCue} the drill: {DrillCost}");

		var stages = new List<UIInsightStage>();
		// Three stage templates, Forest, Swamp and Cave, all inactive inside the stages scroll.
		foreach (var name in new[] { "Forest", "Swamp", "Cave" })
			stages.Add(StagePrefab(f.StagesScroll.content, name));
		f.StagePrefabs = stages.ToArray();

		var tabs = Make<GUITabManagerGat>("MissionTabs", f);
		// MissionTab is an inactive template under the tab manager.
		var tab = Make<UITabGather>("MissionTab", tabs, false);
		tab.Panel_Title = Panel("Panel_Title", tab);
		tab.Panel_Content = Panel("Panel_Content", tab);
		Label(tab.Panel_Title, "Text", "{Rank} {Name}");
		Label(tab.Panel_Content, "Text", "{Reward} food in {Duration} for {Cost}");
		// Bind returns the Button made by MakeButton, and the field keeps the Image on the same
		// object, which MakeButton set as the button's target graphic. A tap calls the tab's
		// Invoke.
		tab.BTN_Deploy = Bind(MakeButton("BTN_Deploy", tab.Panel_Content, "Deploy"), tab, "Invoke").GetComponent<Image>();
		tabs.TabPrefab = tab;
		f.TabManager = tabs;
		return f;
	}

	static UIInsightStage StagePrefab(Transform parent, string name)
	{
		// Inactive stage template; its worker and discovery children are inactive templates too.
		var s = Make<UIInsightStage>(name, parent, false);
		s.Panel_Content = Panel("Panel_Content", s);
		Label(s.Panel_Content, "Text", "{Name}: {WName} x{Production}, {TotalFood} food, {Timer}");
		s.WorkerName = "Gatherer";
		s.Resources = new[] { BlankSprite() };
		s.WorkerPrefab = Make<UIIWorker>("Worker", s, false);
		s.DiscoveryPrefab = Make<UIIDiscovery>("Discovery", s, false);
		return s;
	}

	#endregion

	#region Prestige

	static UIWPrestige BuildPrestigeUI(Transform parent, Game game)
	{
		// The prestige page is built inactive.
		var p = World<UIWPrestige>("PrestigeUI", "Prestige", parent, false);
		Label(p, "Fuel", "Fuel {FuelPerc}% ({FuelCur} of {FuelReq}), {RDigits} digits");
		Label(p, "Bonus", "Unspent insight: +{BonusRentP}% rent");
		Label(p, "Upgrade", "Next upgrade: {UpgradeCost} {UpgradeCostCur}");
		p.ShopItems = new[] { Item(game, "InsightPack") };

		// The planet prefab is created active, unlike most templates here.
		var planet = Make<UIPlanet>("Planet", p);
		Label(planet, "Name", "{Name}");
		p.PlanetPrefab = planet;

		var up = Make<UIPrestigeUpgrade>("Upgrade", p);
		Label(up, "Text", "{Name}: {Description} ({Effect}) - {Cost} {CostCur}");
		p.Upgrades = up;

		// Two inactive tabs, Tab_Active and Tab_Upgrades, sit under the prestige sub-manager.
		var sub = Make<GUISubManager>("PrestigeTabs", p);
		p.SubManager = sub;
		p.Tab_Active = Make<UITab>("Tab_Active", sub, false);
		p.Tab_Upgrades = Make<UITab>("Tab_Upgrades", sub, false);
		p.Ship = Make<UIPShip>("Ship", p);
		return p;
	}

	#endregion

	#region Energy

	static UIWEnergy BuildEnergyUI(Transform parent, Game game)
	{
		var e = World<UIWEnergy>("EnergyUI", "Energy", parent, false);
		Label(e, "Energy", "Energy {EnergyCur} / {EnergyCap} ({EnergyPerc}%), +{EnergyGen}/min");
		// The hydra's level and its level-up button show while not drilling; the drill's timer while drilling.
		e.PANEL_Background = Panel("PANEL_Background", e);
		Label(e.PANEL_Background, "Hydra", "Hydra level {Level}");
		e.TRANS_LevelUp = Panel("TRANS_LevelUp", e.PANEL_Background);
		// BindButtons later binds BTN_LevelUp to LevelUp through the UIWEnergy.BTN_LevelUp entry.
		e.BTN_LevelUp = Make<UIActionButton>("BTN_LevelUp", e.TRANS_LevelUp);
		Label(e.BTN_LevelUp, "Caption", "Level up: {LevelPerc}% of {LevelCost} {LevelCur}, {LevelTimer}");
		e.TRANS_MaxLevel = Panel("TRANS_MaxLevel", e.PANEL_Background);
		Label(e.TRANS_MaxLevel, "Text", "Max level");
		e.PANEL_Drill = Panel("PANEL_Drill", e);
		Label(e.PANEL_Drill, "Drill", "Drill: {Timer}");
		e.PANEL_Driller = Panel("PANEL_Driller", e.PANEL_Drill);
		// The button that finishes the drill with an ad, shown after the first prestige.
		e.RT_DrillCompleteBtn = (RectTransform)Bind(Panel("RT_DrillCompleteBtn", e.PANEL_Drill), e, "ForceComplete").transform;
		e.SLD_Energy = new[] { MakeSlider("SLD_Energy", e) };
		e.PANEL_Offer = Offer(e);
		e.Offer_EnergySml = Item(game, "AdEnergy");
		e.Offer_EnergyLrg = Item(game, "AdEnergyBig");
		// These two Item calls make the packs that the shop buttons below are built from.
		e.ShopItems = new[] { Item(game, "EnergySmall"), Item(game, "EnergyLarge") };
		// The page's shop: a button for each pack it sells, and one that opens the store.
		var shop = Obj("Shop", e).transform;
		foreach (var pack in e.ShopItems)
			Bind(MakeButton("BTN_" + pack.name, shop, pack.Default.Name), e, "BuyEnergy", pack.name);
		Bind(MakeButton("BTN_Shop", shop, "Shop"), e, "ToggleStore");
		e.HydraTextures = new[] { BlankTexture() };

		var heads = new List<HydraAnim>();
		for (int i = 0; i < 3; i++)
		{
			// Three inactive heads, Head1 to Head3, each with an Animator next to its HydraAnim.
			var head = Obj("Head" + (i + 1), e, false);
			head.AddComponent<Animator>();
			heads.Add(head.AddComponent<HydraAnim>());
		}
		e.HydraHeads = heads.ToArray();

		var abilities = Obj("Abilities", e).transform;
		// Six abilities. CloneE and CloneG share the cue Clone and differ only in name and in what
		// they add.
		e.Abilities = new[] {
			Ability(abilities, "Coins", "Rush", "Coins"),
			Ability(abilities, "Eggs", "Feed", "Eggs"),
			Ability(abilities, "Food", "Double", "Food"),
			Ability(abilities, "CloneE", "Clone", "Eggs"),
			Ability(abilities, "CloneG", "Clone", "Gatherers"),
			Ability(abilities, "Warp", "Warp", "Hours"),
		};
		var upgrades = Obj("EnergyUpgrades", e).transform;
		// The three upgrades share the cue Upgrade and differ in what they raise.
		e.Upgrades = new[] {
			Ability(upgrades, "Cap", "Upgrade", "Capacity"),
			Ability(upgrades, "Gen", "Upgrade", "Generation"),
			Ability(upgrades, "Abil", "Upgrade", "Abilities"),
		};

		// Two inactive tabs sit under the energy sub-manager.
		var sub = Make<GUISubManager>("EnergyTabs", e);
		e.SubManager = sub;
		e.TAB_Energy = Make<UITEnergy>("TAB_Energy", sub, false);
		e.TAB_Drill = Make<UITEnergySub>("TAB_Drill", sub, false);
		return e;
	}

	/// <summary>An energy ability or upgrade button; its name selects what it does.</summary>
	static UIAbilityItem Ability(Transform parent, string name, string cue, string what)
	{
		// The label's keys Name, Cue and AmountCur match the three Meta values set here; the other
		// Meta values keep their defaults.
		var a = Make<UIAbilityItem>(name, parent);
		Label(a, "Text", "{Name}: {Cue} +{Amount} {AmountCur} for {Cost} {CostCur}");
		a.Meta.Name = name;
		a.Meta.Cue = cue;
		a.Meta.AmountCur = what;
		return a;
	}

	#endregion

	#region Achievements

	static UIAchievements BuildAchievementsUI(Transform parent)
	{
		var a = World<UIAchievements>("AchievementsUI", "Achievements", parent, false);
		Label(a, "Count", "Achievements {AchieveCount} / {AchieveTotal}, rent bonus {AchieveBonus}");
		Label(a, "Level", "{LevelCue}: {LevelCost} {LevelCostCur}");
		// The achievement row is an inactive template with title, description and points labels.
		var item = Make<UIAchievementItem>("Achievement", a, false);
		Label(item, "Title", "{Title}");
		Label(item, "Description", "{Description}");
		Label(item, "Points", "{Points} points");
		a.AchievementPrefab = item;
		return a;
	}

	#endregion

	#region Menu, settings, overlays, dialogs

	static UIMenu BuildMenu(Transform canvas)
	{
		// The menu is built inactive and stretched over the canvas. BuildUI and BuildDialogs add
		// its Settings and Stats buttons afterwards.
		var m = Fill(Make<UIMenu>("Menu", canvas, false));
		m.RateReviewUI = Make<UIRateReview>("RateReview", m);
		m.RateReviewUI.BtnPivX = Curve();
		m.RateReviewUI.BtnRotX = Curve();
		m.RateReviewUI.StarRot = Curve();
		// The menu's toy: an abacus whose beads the player drags along its rail.
		var abacus = Make<UIAbacus>("Abacus", m);
		// Five beads, Bead0 to Bead4, made as plain objects under the abacus.
		abacus.WoodItems = new Transform[5];
		for (int i = 0; i < abacus.WoodItems.Length; i++)
			abacus.WoodItems[i] = Obj("Bead" + i, abacus).transform;
		return m;
	}

	static void BuildOverlays(Transform canvas, UIGame ui)
	{
		// The overlay manager is stretched over the canvas. Each of the four overlays is inactive,
		// stretched over it and stored on UIGame.
		var overlays = Fill(Make<GUIOverlayManager>("Overlays", canvas));
		ui.Overlay_NewSlime2 = Fill(Make<UIONewSlime2>("Overlay_NewSlime2", overlays, false));
		ui.Overlay_EvoFrog = Fill(Make<UIOEvoFrog>("Overlay_EvoFrog", overlays, false));
		ui.Overlay_NewStar = Fill(Make<UIONewStar>("Overlay_NewStar", overlays, false));
		ui.Overlay_TimeWarp = Fill(Make<UIOTimeWarp>("Overlay_TimeWarp", overlays, false));
	}

	static void BuildDialogs(Transform canvas, SceneRefs refs)
	{
		var game = refs.Game;
		var ui = refs.UIGame;
		// All dialogs sit under this manager, which is also stored as DialogBoxPrefabs.Manager and
		// handed to the coordinator in WireScene.
		var dlgs = Fill(Make<DialogBoxManager>("Dialogs", canvas));
		// Six of the dialogs come from Message and share its Content, Title, Text and OK layout.
		// The prestige dialog is a DLG_Confirm like the generic confirms.
		game.DialogBoxes = new Game.DialogBoxPrefabs {
			DLG_GenericMessage = Message<DLG_MessageBox>("DLG_GenericMessage", dlgs),
			DLG_GenericMessageImg = Message<DLG_MessageBox>("DLG_GenericMessageImg", dlgs),
			DLG_GenericAction = Message<DLG_ActionBox>("DLG_GenericAction", dlgs),
			DLG_GenericConfirm = Message<DLG_Confirm>("DLG_GenericConfirm", dlgs),
			DLG_GenericConfirmImg = Message<DLG_Confirm>("DLG_GenericConfirmImg", dlgs),
			DLG_Prestige = Message<DLG_Confirm>("DLG_Prestige", dlgs),
			DLG_IdleIncome = IdleIncome(dlgs),
			DLG_Drill = Make<DLG_Drill>("DLG_Drill", dlgs, false),
			Manager = dlgs,
		};
		// The drill dialog is made with Make alone, not Message, so this label is its only text.
		Label(game.DialogBoxes.DLG_Drill, "Text", "Start the drill? It digs for energy.");

		// BindButtons binds its BTN_Previous and BTN_Next to Delta with arguments -1 and 1.
		var slimeopedia = Message<DLG_Slimeopedia>("DLG_Slimeopedia", dlgs);
		Label(slimeopedia, "Info", "{Name}: {Description} {Count} rooms, {PIncome}\n{Text}");
		ui.TowerUI.DLG_Slimeopedia = slimeopedia;

		// The offer and shop dialogs are built the same way and differ only by name.
		ui.DLG_Offer = OfferDialog("DLG_Offer", dlgs);
		ui.DLG_Shop = OfferDialog("DLG_Shop", dlgs);

		refs.Scene.Persistence.DLG_CloudConflict = Make<DLG_CloudConflict>("DLG_CloudConflict", dlgs, false);

		var stats = Make<DLG_Stats>("DLG_Stats", dlgs, false);
		// This reads the menu through the GUIManagerST on refs.Canvas, so BuildMenu must have run
		// and refs.Canvas must be set before this point.
		Bind(MakeButton("BTN_Stats", refs.Canvas.GetComponent<GUIManagerST>().MenuUI, "Stats"), stats, "Show");
		Label(stats, "Run", "Run {PCount}, time {PFastest}");
		Label(stats, "Best", "Best insight {BPrestige}");
		Label(stats, "Tower", "Highest tower {MaxTower}, taps {CoinTaps} for coins, {SpawnTaps} for rooms, play time {AGameTime}");
	}

	static T Message<T>(string name, Component parent) where T : DLG_MessageBox
	{
		// The constraint lets any DLG_MessageBox kind share this layout. Each dialog is built
		// inactive and stretched over the Dialogs manager.
		var d = Fill(Make<T>(name, parent, false));
		d.Content = Panel("Content", d);
		d.TXT_Title = Make<Text>("Title", d.Content);
		d.TXT_Text = Make<Text>("Text", d.Content);
		d.TXT_OkButton = Make<Text>("OK", d.Content);
		return d;
	}

	static DLG_IdleIncome IdleIncome(Component parent)
	{
		var d = Fill(Make<DLG_IdleIncome>("DLG_IdleIncome", parent, false));
		Label(d, "Text", "While you were away you earned {Amount}");
		return d;
	}

	static DLG_Offer OfferDialog(string name, Component parent)
	{
		var d = Fill(Make<DLG_Offer>(name, parent, false));
		Label(d, "Text", "{Title}: {Description} {Amnt} {AmntT} - {CostStr} {Timer}");
		// The item template is inactive. Once its BTN_Select exists, BindButtons binds it to
		// Select through the DLG_UIItem.BTN_Select entry.
		var item = Make<DLG_UIItem>("Item", d, false);
		item.TXT_Name = Make<Text>("Name", item);
		item.TXT_Cost = Make<Text>("Cost", item);
		d.ItemPrefab = item;
		return d;
	}

	#endregion
}
