// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>The Scene object with its services, and the Game object with its worlds and content.</summary>
public static partial class SceneBuilder
{
	/// <summary>
	/// BuildScene uses this one id for the Android, iOS and Windows app ids alike.
	/// </summary>
	public const string AndroidAppId = "com.example.idlehotel";

	/// <summary>
	/// Floor names by index, with 0 the coin pseudo-floor. BuildTower makes one SlimeMeta per
	/// entry, so this array's length sets the floor count. floorColours is read with the same index
	/// and must be at least as long, or BuildTower throws IndexOutOfRangeException.
	/// </summary>
	static readonly string[] floorNames = {
		"Coins", "Slimey", "Gloop", "Bubbles", "Jelly", "Ooze", "Goo", "Blob", "Drip", "Squish", "Splat", "Wobble",
	};

	/// <summary>
	/// Twelve colours, one per floor name. Index 0 is yellow, the same colour BuildTower gives the
	/// Coins resource.
	/// </summary>
	static readonly Color[] floorColours = {
		Color.yellow, new Color(0f, 1f, 0f), new Color(0f, 1f, 1f), Color.blue, new Color(1f, 0f, 1f), Color.red,
		new Color(1f, 0.5f, 0f), Color.gray, new Color(0.5f, 1f, 0.5f), new Color(0.5f, 0.5f, 1f), Color.white, Color.black,
	};

	#region Scene and services

	/// <summary>
	/// The Scene root is made with no parent, as Game is in BuildGame, and the services hang below
	/// it. Settings is created before the mixer is assigned to it.
	/// </summary>
	static void BuildScene(SceneRefs refs)
	{
		var scene = Make<Scene>("Scene", null);
		refs.Scene = scene;
		scene.AndroidAppId = AndroidAppId;
		scene.IOSAppId = AndroidAppId;
		scene.WindowsAppId = AndroidAppId;

		scene.Settings = Make<Settings>("Settings", scene);
		// The mixer is an asset in Unity; here a bare instance.
		var mixer = (AudioMixer)Activator.CreateInstance(typeof(AudioMixer), true);
		// The true argument above lets Activator use a non-public constructor. The name is then
		// set by hand.
		mixer.name = "MasterMixer";
		scene.Settings.MasterMixer = mixer;

		scene.AdvertManager = Make<AdvertManager>("AdvertManager", scene);
		scene.AudioManager = BuildAudioManager(scene);
		scene.Persistence = Make<Persistence>("Persistence", scene);
		scene.PurchaseManager = Make<PurchaseManager>("PurchaseManager", scene);
		scene.CameraManager = BuildCameras(scene);
	}

	/// <summary>
	/// Each sound is its own child object, named after its field. The music source and the menu
	/// ambient get blank clips, and two separate ambient sources are made.
	/// </summary>
	static AudioManager BuildAudioManager(Scene scene)
	{
		var am = Make<AudioManager>("AudioManager", scene);
		am.DLGBeep = Sound("DLGBeep", am);
		am.DLGShow = Sound("DLGShow", am);
		am.DLGHide = Sound("DLGHide", am);
		am.GenericConfirm = Sound("GenericConfirm", am);
		am.GenericCancel = Sound("GenericCancel", am);
		am.GenericError = Sound("GenericError", am);
		am.DLGBeepSpace = Sound("DLGBeepSpace", am);
		am.MenuWooshIn = Sound("MenuWooshIn", am);
		am.MenuWooshOut = Sound("MenuWooshOut", am);
		am.PurchaseItem = Sound("PurchaseItem", am);
		am.Achievement = Sound("Achievement", am);
		am.AchievementBling = Sound("AchievementBling", am);
		am.ResourceCollect = Sound("ResourceCollect", am);
		am.ButtonDown = Sound("ButtonDown", am);
		am.ButtonUp = Sound("ButtonUp", am);
		am.RingSound = Sound("RingSound", am);
		am.MusicSource = Make<AudioSource>("Music", am);
		am.MusicSource.clip = BlankClip();
		am.Sound_MenuAmbient = BlankClip();
		am.AmbientSources = new[] { Make<AudioSource>("Ambient1", am), Make<AudioSource>("Ambient2", am) };
		return am;
	}

	static CameraManager BuildCameras(Scene scene)
	{
		var cm = Make<CameraManager>("CameraManager", scene);
		cm.ClearCamera = Make<Camera>("ClearCamera", cm);
		cm.MainCamera = Make<Camera>("MainCamera", cm);
		// Camera.main looks up the MainCamera tag. The main and UI cameras both sit at z = -10, in
		// front of the z = 0 plane, and face +z by default.
		cm.MainCamera.gameObject.tag = "MainCamera";
		cm.MainCamera.transform.position = new Vector3(0, 0, -10);
		cm.UICamera = Make<Camera>("UICamera", cm);
		cm.UICamera.transform.position = new Vector3(0, 0, -10);
		// The overlay camera is the only camera here created with the false flag.
		cm.OverlayCamera = Make<Camera>("OverlayCamera", cm, false);
		return cm;
	}

	#endregion

	#region Game

	static void BuildGame(SceneRefs refs)
	{
		// Game is a second root with no parent, beside Scene.
		var game = Make<Game>("Game", null);
		refs.Game = game;

		game.Slime = BuildTower(game);
		game.Larvae = Make<WLarvaeFrog>("Larvae", game);
		game.Larvae.Larvae = Resource("Eggs", game.Larvae, Color.white);
		game.Insight = Make<WInsightPen>("Insight", game);
		game.Insight.Food = Resource("Food", game.Insight, new Color(0f, 1f, 0f));
		game.Prestige = BuildPrestige(game);
		game.Energy = Make<WEnergy>("Energy", game);
		// Energy and Total Energy are two separate counters on the same object, with the same
		// colour.
		game.Energy.Energy = Resource("Energy", game.Energy, new Color(0f, 1f, 1f));
		game.Energy.EnergyTotal = Resource("Total Energy", game.Energy, new Color(0f, 1f, 1f));

		// Technology must be built before Action, because Item searches game.Technology. If it
		// were still null, that lookup would throw NullReferenceException.
		game.Technology = BuildTechnology(game);
		game.Achievements = BuildAchievements(game);
		game.Coordinator = BuildCoordinator(game);
		game.Action = new Game.ActionData {
			Tech_IdleCollect = Item(game, "IdleCollect"),
			IMG_Drill = BlankSprite(),
		};
	}

	/// <summary>A currency counter: a ResourceItem with its name and icons.</summary>
	static ResourceItem Resource(string name, Component parent, Color colour)
	{
		// Makes a new child ResourceItem named after the resource, then fills it through the
		// overload below.
		return Resource(Make<ResourceItem>(name, parent), name, colour);
	}

	/// <summary>
	/// Fills an existing ResourceItem. This lets a floor keep its counter on its own object (see
	/// BuildTower) instead of on a child.
	/// </summary>
	static ResourceItem Resource(ResourceItem r, string name, Color colour)
	{
		r.Name = name;
		r.Icon = BlankSprite();
		r.IconWhite = BlankSprite();
		r.Color = colour;
		return r;
	}

	/// <summary>The tower: coins, and the floors (floor 0 is the coin pseudo-floor).</summary>
	static WSlimeTower BuildTower(Game game)
	{
		var tower = Make<WSlimeTower>("Slime", game);
		// Coins are made first, as a child of the tower, and are reused below as floor 0's count.
		tower.Slime = Resource("Coins", tower, Color.yellow);
		// One meta per floor name. Index i picks both the name and the colour.
		var metas = new SlimeMeta[floorNames.Length];
		for (int i = 0; i < metas.Length; i++)
		{
			var meta = Make<SlimeMeta>(floorNames[i], tower);
			// Floor 0 gets the coin text and the other floors are numbered. For example, i = 2
			// gives "Floor 2: the Gloop slimes live here."
			meta.Description = i == 0 ? "Coins pay for everything in the hotel." : "Floor " + i + ": the " + floorNames[i] + " slimes live here.";
			meta.Sprite = BlankSprite();
			meta.SpriteBlink = BlankSprite();
			meta.Color = floorColours[i];
			if (i == 0)
			{
				// Floor 0 shares the tower's coin counter instead of getting its own, and it has
				// no bonuses.
				meta.SlimeCount = tower.Slime;
				meta.Bonuses = new TFloorBonus[0];
			}
			else
			{
				// The other floors add their counter to the meta's own object, named after the
				// floor. Each gets its own Wifi, Minibar and Jacuzzi objects: Wifi and Jacuzzi use
				// area 0 and Minibar uses area 1.
				meta.SlimeCount = Resource(meta.gameObject.AddComponent<ResourceItem>(), floorNames[i], floorColours[i]);
				meta.Bonuses = new[] {
					FloorBonus(meta, "Wifi", TFloorBonus.Effects.FivePercent, "+5% rent for the whole hotel", 0),
					FloorBonus(meta, "Minibar", TFloorBonus.Effects.Double, "Double rent on this floor", 1),
					FloorBonus(meta, "Jacuzzi", TFloorBonus.Effects.Double, "Double rent on this floor", 0),
				};
			}
			metas[i] = meta;
		}
		tower.SlimeMetas = metas;
		return tower;
	}

	/// <summary>A floor bonus prefab (kept inactive; the floor clones it once bought).</summary>
	static TFloorBonus FloorBonus(SlimeMeta meta, string name, TFloorBonus.Effects effect, string description, int area)
	{
		// Made with the false flag, once per floor, as a child of that floor's meta. Its single
		// Image is its only graphic.
		var b = Make<TFloorBonus>(name, meta, false);
		b.Effect = effect;
		b.Description = description;
		b.Icon = BlankSprite();
		b.AreaIndex = area;
		b.Graphics = new UnityEngine.UI.Graphic[] { Make<UnityEngine.UI.Image>("Graphic", b) };
		return b;
	}

	static WPrestige BuildPrestige(Game game)
	{
		var p = Make<WPrestige>("Prestige", game);
		// Insight is the prestige currency. Each upgrade names the value it scales with a string.
		// SlimeFactor, CoinTapFactor and FoodFactor are the same strings the technology commands
		// use.
		p.Prestige = Resource("Insight", p, new Color(1f, 0f, 1f));
		// Rent, Taps and Food use Linear factors, and Energy and Drill use Capped ones. Base is 1
		// for every upgrade, while Argument differs.
		p.Upgrades = new[] {
			PUpgrade(p, "Rent", "More rent from every floor", "SlimeFactor", PrestigeUpgrade.FactorTypes.Linear, 0.5f),
			PUpgrade(p, "Taps", "More coins per tap", "CoinTapFactor", PrestigeUpgrade.FactorTypes.Linear, 1f),
			PUpgrade(p, "Food", "More food from missions", "FoodFactor", PrestigeUpgrade.FactorTypes.Linear, 0.25f),
			PUpgrade(p, "Energy", "More energy from the hydra", "EnergyFactor", PrestigeUpgrade.FactorTypes.Capped, 1f),
			PUpgrade(p, "Drill", "A faster drill", "AbilityProduce", PrestigeUpgrade.FactorTypes.Capped, 1f),
		};
		var planets = new List<Planet>();
		// Planets are stored in the order Earth, Mars, Neptune. Each object's name and its Name
		// are the same string.
		foreach (var name in new[] { "Earth", "Mars", "Neptune" })
		{
			var planet = Make<Planet>(name, p);
			planet.Name = name;
			planet.PlanetSprite = BlankSprite();
			planet.SlimeSprite = BlankSprite();
			planets.Add(planet);
		}
		p.Planets = planets.ToArray();
		return p;
	}

	static PrestigeUpgrade PUpgrade(Component parent, string name, string description, string resource, PrestigeUpgrade.FactorTypes type, float argument)
	{
		var u = Make<PrestigeUpgrade>(name, parent);
		// The metadata name repeats the object name.
		u.Metadata = new PrestigeUpgrade.MetadataInfo { Name = name, Description = description, Icon = BlankSprite() };
		u.Resource = resource;
		u.FactorType = type;
		u.Base = 1f;
		u.Argument = argument;
		return u;
	}

	#endregion

	#region Technologies and shop

	/// <summary>
	/// The technology tree: upgrades bought with resources (mask 1, listed by the tech tab), shop
	/// items sold through the store (mask 2), social items paid by a visit (mask 2) and ad offers
	/// (mask 4, free once the ad has played).
	/// </summary>
	static TechnologyGame BuildTechnology(Game game)
	{
		var tech = Make<TechnologyGame>("Technology", game);
		// The tree starts from the identity upgrade state.
		tech.State = Upgrade.StateData.Identity;
		var t = tech.transform;

		// Upgrades
		Tech(t, "RentBoost", 'a', "Rent x2", "Doubles the rent of every floor", new ResourceSet(Currency.Coins, 500), "", "SlimeFactor*=2", 5, 1);
		// After the cost come the impulse commands, the lasting commands, the level cap and the
		// mask. Every upgrade here uses lasting commands only and caps at 5 levels, except
		// FastDrill, which caps at 3.
		Tech(t, "TapBoost", 'b', "Tap x2", "Doubles the coins of each tap", new ResourceSet(Currency.Coins, 200), "", "CoinTapFactor*=2", 5, 1);
		Tech(t, "IdleCollect", 'c', "Longer idle", "Collects idle rent for an hour longer", new ResourceSet(Currency.Coins, 5000), "", "IdleCollectDuration+=60", 5, 1);
		Tech(t, "FoodBoost", 'd', "Food x1.5", "More food from every mission", new ResourceSet(Currency.Food, 100), "", "FoodFactor*=1.5", 5, 1);
		Tech(t, "EnergyCap", 'e', "Bigger battery", "Holds 1000 more energy", new ResourceSet(Currency.Energy, 1000), "", "EnergyCapacity+=1000", 5, 1);
		Tech(t, "FastDrill", 'f', "Faster drill", "The drill takes a fifth less time", new ResourceSet(Currency.Energy, 500), "", "DrillDuration*=0.8", 3, 1);

		// Store (in-app purchases)
		Iap(Tech(t, "DoubleRent", 'A', "Double rent forever", "All rent doubled, for good", ResourceSet.None, "", "SlimeFactor*=2", 1, 2), "rent_double", false);
		// Store items have no cost. DoubleRent and InsightPack cap at 1 level and are
		// non-consumable; the other three cap at 0 and are consumable. EnergyLarge carries both an
		// impulse command and a lasting command.
		Iap(Tech(t, "RentRush", 'B', "Rent rush", "Triple rent for two hours", ResourceSet.None, "CoinBonus2h=3", "", 0, 2), "rent_rush", true);
		Iap(Tech(t, "EnergySmall", 'C', "Energy refill", "Fills your energy", ResourceSet.None, "FillEnergy", "", 0, 2), "energy_small", true);
		Iap(Tech(t, "EnergyLarge", 'D', "Energy tank", "Fills your energy and adds 5000 capacity", ResourceSet.None, "FillEnergy", "EnergyCapacity+=5000", 0, 2), "energy_large", true);
		Iap(Tech(t, "InsightPack", 'E', "Insight boost", "Half again as much insight from each prestige", ResourceSet.None, "", "PrestigeFactor*=1.5", 1, 2), "insight_boost", false);

		// Social "payments"
		Tech(t, "Like", 'F', "Like us", "Like the studio for 10% more rent", new ResourceSet(Currency.Facebook, 1), "", "SlimeFactor*=1.1", 1, 2);
		// Each social item costs 1 unit of its own currency (Facebook, Twitter or Review) and caps
		// at 1 level. Like is on the line just above.
		Tech(t, "Follow", 'G', "Follow us", "Follow the studio for 10% more rent", new ResourceSet(Currency.Twitter, 1), "", "SlimeFactor*=1.1", 1, 2);
		Tech(t, "Rate", 'H', "Rate us", "Rate the game for 10% more rent", new ResourceSet(Currency.Review, 1), "", "SlimeFactor*=1.1", 1, 2);

		// Ad offers
		Tech(t, "AdRent", 'I', "Double rent", "Double rent for two hours", new ResourceSet(Currency.Free, 0), "CoinBonus2h=2", "", 0, 4);
		// Ad offers cost 0 of Currency.Free, carry only impulse commands, and have a level cap of
		// 0.
		Tech(t, "AdFrog", 'J', "Frog feast", "A free frog level", new ResourceSet(Currency.Free, 0), "FrogLvl", "", 0, 4);
		Tech(t, "AdJourney", 'K', "Free journey", "Starts the selected mission for free", new ResourceSet(Currency.Free, 0), "MissionStart", "", 0, 4);
		Tech(t, "AdEnergy", 'L', "Energy boost", "Fills your energy", new ResourceSet(Currency.Free, 0), "FillEnergy", "", 0, 4);
		Tech(t, "AdEnergyBig", 'M', "Energy feast", "Fills your energy", new ResourceSet(Currency.Free, 0), "FillEnergy", "", 0, 4);
		return tech;
	}

	/// <summary>A technology item with its upgrade (on the same object).</summary>
	static TechItem Tech(Transform parent, string name, char fileId, string title, string description,
		ResourceSet cost, string impulse, string commands, int maxLevels, int mask)
	{
		var item = Make<TechItem>(name, parent);
		// The Upgrade is added on the item's own object and is also referenced from the item's
		// default level data.
		var upgrade = item.gameObject.AddComponent<Upgrade>();
		upgrade.Name = title;
		upgrade.Description = description;
		upgrade.Icon = BlankSprite();
		upgrade.ImpulseCommands = impulse;
		upgrade.Commands = commands;
		item.FileId = fileId;
		item.MaxLevels = maxLevels;
		item.MaskId = mask;
		// OrderId reuses the FileId character, so its value is that character's code: 'A' is 65
		// and 'a' is 97. Every item in this tree has a different letter.
		item.OrderId = fileId;
		item.Default = new TechItem.LevelData {
			Name = title,
			Description = description,
			Upgrade = upgrade,
			Icon = BlankSprite(),
			Cost = cost,
		};
		return item;
	}

	static void Iap(TechItem item, string productId, bool consumable)
	{
		// The same product id fills both the generic field and the Google field.
		item.Default.IAP.ProductId = productId;
		item.Default.IAP.ProductIdGoogle = productId;
		item.Default.IAP.IsConsumable = consumable;
		// Only non-consumable purchases are marked to persist in PlayerPrefs.
		item.PersistInPlayerPrefs = !consumable;
	}

	/// <summary>The technology item of that name (the scene's references to shop and offer items).</summary>
	static TechItem Item(Game game, string name)
	{
		// Matches the object name, not the title, and includes inactive items. The first match is
		// returned, and a name not made in BuildTechnology gives null.
		foreach (var item in game.Technology.GetComponentsInChildren<TechItem>(true))
			if (item.name == name)
				return item;
		return null;
	}

	#endregion

	#region Achievements

	/// <summary>One achievement for each value the AchievementManager tracks.</summary>
	static AchievementManager BuildAchievements(Game game)
	{
		var am = Make<AchievementManager>("Achievements", game);
		// Each call takes a value name, a title, a description, points, and thresholds in rising
		// order. The number of thresholds varies: Five stars has five, Voyager three.
		am.Achievements = new[] {
			Achieve(am, "Slice[1]", "Slimey rooms", "Have {{Value}} rooms on floor 1", 1, 10, 50, 100, 500),
			Achieve(am, "Slice[2]", "Gloop rooms", "Have {{Value}} rooms on floor 2", 1, 10, 50, 100, 500),
			Achieve(am, "Slice[3]", "Bubbles rooms", "Have {{Value}} rooms on floor 3", 1, 10, 50, 100),
			Achieve(am, "Rent", "Landlord", "Earn {{Value}} coins a minute", 2, 100, 1000, 10000, 100000),
			Achieve(am, "THeight", "Skyscraper", "Build a tower {{Value}} floors high", 2, 3, 5, 8, 11),
			Achieve(am, "PrestigeC", "Voyager", "Prestige {{Value}} times", 3, 1, 3, 10),
			Achieve(am, "Stars", "Five stars", "Reach {{Value}} stars", 2, 1, 2, 3, 4, 5),
			Achieve(am, "HydraLvl", "Hydra tamer", "Level the hydra to {{Value}}", 2, 1, 3, 5),
		};
		return am;
	}

	static Achievement Achieve(AchievementManager am, string valueName, string title, string description, int points, params double[] values)
	{
		// The title also serves as the object name.
		var a = Make<Achievement>(title, am);
		a.Title = title;
		a.Description = description;
		a.Icon = BlankSprite();
		a.Points = points;
		// The platform id upper-cases the title and turns spaces into underscores, so "Five stars"
		// becomes "ACH_FIVE_STARS". The Android id reuses it.
		a.PlatformId = "ACH_" + title.Replace(" ", "_").ToUpperInvariant();
		a.PlatformIdAndroid = a.PlatformId;
		a.ValueName = valueName;
		// Each double threshold becomes a Number, in the order given.
		a.Values = Array.ConvertAll(values, v => new Number(v));
		return a;
	}

	#endregion
}
