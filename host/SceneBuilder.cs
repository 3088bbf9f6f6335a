// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the game's scene in code, as Unity would load it: the objects the scripts reference,
/// their serialized fields wired, prefabs kept as inactive objects, then the lifecycle woken.
/// </summary>
public static partial class SceneBuilder
{
	/// <summary>What the scene holds at the top; Build returns it.</summary>
	public class SceneRefs
	{
		public Scene Scene;
		public Game Game;
		public UIGame UIGame;
		public GameObject Canvas;
	}

	static Sprite blankSprite;
	static Texture2D blankTexture;
	static AudioClip blankClip;
	static readonly Assembly gameAssembly = typeof(Game).Assembly;

	/// <summary>
	/// Builds the whole scene between EngineLoop.BeginSceneLoad and EndSceneLoad: Scene first
	/// (its Awake initialises Game while Game's object is inactive), then the game, then the UI.
	/// </summary>
	public static SceneRefs Build()
	{
		EngineLoop.BeginSceneLoad();
		blankTexture = null;
		blankSprite = null;
		blankClip = null;

		var refs = new SceneRefs();
		BuildScene(refs);
		Make<GPGames>("GPGames", null);
		BuildGame(refs);
		BuildUI(refs);
		WireScene(refs);

		// What Unity's serializer fills (arrays, strings, serializable classes) and the UI leaves
		// the fields still point at.
		foreach (var root in EngineLoop.GetRootObjects())
			CompleteHierarchy(root);
		BindButtons(refs.Canvas);

		EngineLoop.EndSceneLoad();
		return refs;
	}

	#region Object helpers

	/// <summary>A new GameObject under parent (null for a root), active or not.</summary>
	public static GameObject Obj(string name, Component parent, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		if (!active)
			go.SetActive(false);
		return go;
	}

	/// <summary>A new GameObject carrying one component T.</summary>
	public static T Make<T>(string name, Component parent, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	/// <summary>An empty UI element under parent: its RectTransform.</summary>
	public static RectTransform Panel(string name, Component parent)
	{
		return (RectTransform)Obj(name, parent).transform;
	}

	/// <summary>Stretches a container over its parent (anchors at the corners, no extra size).</summary>
	public static T Fill<T>(T c) where T : Component
	{
		var rt = (RectTransform)c.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		return c;
	}

	/// <summary>A text element showing text (which may hold {Key} placeholders).</summary>
	public static Text Label(Component parent, string name, string text)
	{
		var t = Make<Text>(name, parent);
		t.text = text;
		return t;
	}

	public static Texture2D BlankTexture()
	{
		if (blankTexture == null)
			blankTexture = new Texture2D(4, 4);
		return blankTexture;
	}

	/// <summary>The placeholder for art: a blank 4x4 sprite.</summary>
	public static Sprite BlankSprite()
	{
		if (blankSprite == null)
		{
			blankSprite = Sprite.Create(BlankTexture(), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			blankSprite.name = "Blank";
		}
		return blankSprite;
	}

	/// <summary>The placeholder for sound: a silent one-sample clip.</summary>
	public static AudioClip BlankClip()
	{
		if (blankClip == null)
			blankClip = AudioClip.Create("Blank", 1, 1, 44100, false);
		return blankClip;
	}

	/// <summary>A straight curve from 0 to 1.</summary>
	public static AnimationCurve Curve()
	{
		return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	}

	/// <summary>A sound: an AudioSourceRandomizer with one source playing a blank clip.</summary>
	public static AudioSourceRandomizer Sound(string name, Component parent)
	{
		var r = Make<AudioSourceRandomizer>(name, parent);
		var src = r.gameObject.AddComponent<AudioSource>();
		src.clip = BlankClip();
		return r;
	}

	#endregion

	#region Completing the hierarchy

	/// <summary>
	/// Walks every object under root (active or not) and, for each of the game's components, fills
	/// what Unity's serializer fills (empty arrays, lists and strings, serializable classes) and
	/// gives each still-empty UI leaf field an element of its own, as the scene's designer did.
	/// </summary>
	static void CompleteHierarchy(GameObject root)
	{
		foreach (var c in root.GetComponents<Component>())
		{
			if (c == null || c.GetType().Assembly != gameAssembly)
				continue;
			FillDefaults(c, c.GetType(), 0);
			WireLeaves(c, c, c.GetType(), 0);
		}
		// Children, including the ones just added.
		for (int i = 0; i < root.transform.childCount; i++)
			CompleteHierarchy(root.transform.GetChild(i).gameObject);
	}

	static bool IsSerialized(FieldInfo f)
	{
		if (f.IsStatic || f.IsInitOnly || f.IsLiteral)
			return false;
		if (f.IsDefined(typeof(NonSerializedAttribute), false))
			return false;
		return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
	}

	static IEnumerable<FieldInfo> SerializedFields(Type type)
	{
		var list = new List<FieldInfo>();
		for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
		{
			if (t.Assembly != gameAssembly)
				break;
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (IsSerialized(f))
					list.Add(f);
		}
		return list;
	}

	static bool IsGameSerializable(Type t)
	{
		return t.Assembly == gameAssembly && !typeof(Object).IsAssignableFrom(t)
			&& t.IsDefined(typeof(SerializableAttribute), false) && !t.IsEnum && !t.IsPrimitive
			&& !t.IsGenericType;
	}

	static bool CanCreate(Type t)
	{
		// A layout snapshot is taken by the code itself when it is missing.
		if (t.Name == "RectTransformInfo")
			return false;
		return !t.IsAbstract && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null);
	}

	/// <summary>Unity's serializer never leaves a serialized array, list, string or serializable class null.</summary>
	static object FillDefaults(object obj, Type type, int depth)
	{
		if (depth > 7)
			return obj;
		foreach (var f in SerializedFields(type))
		{
			var ft = f.FieldType;
			var val = f.GetValue(obj);
			if (ft == typeof(string))
			{
				if (val == null)
					f.SetValue(obj, string.Empty);
			}
			else if (ft.IsArray && ft.GetArrayRank() == 1)
			{
				var elem = ft.GetElementType();
				if (val == null)
					f.SetValue(obj, Array.CreateInstance(elem, 0));
				else if (IsGameSerializable(elem))
				{
					var arr = (Array)val;
					for (int i = 0; i < arr.Length; i++)
					{
						var e = arr.GetValue(i);
						if (e == null && CanCreate(elem))
							e = Activator.CreateInstance(elem);
						if (e != null)
							arr.SetValue(FillDefaults(e, elem, depth + 1), i);
					}
				}
			}
			else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (val == null)
					f.SetValue(obj, Activator.CreateInstance(ft));
			}
			else if (ft == typeof(AnimationCurve) || ft == typeof(Gradient))
			{
				if (val == null)
					f.SetValue(obj, Activator.CreateInstance(ft));
			}
			else if (IsGameSerializable(ft))
			{
				if (val == null && CanCreate(ft))
					val = Activator.CreateInstance(ft);
				if (val != null)
					f.SetValue(obj, FillDefaults(val, ft, depth + 1));
			}
		}
		return obj;
	}

	/// <summary>
	/// Gives each null UI leaf field (a text, image, button, slider, panel, particle system...)
	/// a child element named after the field. Fields inside serializable structs are included.
	/// Arrays and references to the game's own parts are left to the explicit wiring.
	/// </summary>
	static object WireLeaves(Component owner, object obj, Type type, int depth)
	{
		if (depth > 3)
			return obj;
		foreach (var f in SerializedFields(type))
		{
			var ft = f.FieldType;
			if (IsGameSerializable(ft) && (ft.IsValueType || f.GetValue(obj) != null))
			{
				var val = f.GetValue(obj);
				if (val != null)
					f.SetValue(obj, WireLeaves(owner, val, ft, depth + 1));
				continue;
			}
			if (!typeof(Object).IsAssignableFrom(ft))
				continue;
			var cur = f.GetValue(obj) as Object;
			// A debug read-out is left unset, as in a released scene.
			if (cur != null || f.Name == "TXT_Debug")
				continue;
			var leaf = CreateLeaf(ft, f.Name, owner);
			if (leaf != null)
				f.SetValue(obj, leaf);
		}
		return obj;
	}

	static readonly HashSet<string> gameLeafTypes = new HashSet<string> {
		"UIActionButton", "UINotificationIcon", "CoinBounce", "RoundedRectangle", "ColourStack",
		"PanelAnimation", "ImageSkewed", "DynamicTextSet",
	};

	/// <summary>The element a designer would have dropped on a UI field of this type, or null.</summary>
	static Object CreateLeaf(Type ft, string name, Component owner)
	{
		if (ft == typeof(Sprite))
			return BlankSprite();
		if (ft == typeof(Texture2D) || ft == typeof(Texture))
			return BlankTexture();
		if (ft == typeof(AudioClip))
			return BlankClip();
		if (ft == typeof(GameObject))
			return Obj(name, owner);
		if (ft == typeof(Transform) || ft == typeof(RectTransform))
			return Obj(name, owner).transform;
		if (ft == typeof(Text))
			return Make<Text>(name, owner);
		if (ft == typeof(Image) || ft == typeof(Graphic) || ft == typeof(MaskableGraphic))
			return Make<Image>(name, owner);
		if (ft == typeof(RawImage))
			return Make<RawImage>(name, owner);
		if (ft == typeof(Button))
			return MakeButton(name, owner);
		if (ft == typeof(Toggle))
		{
			// A toggle starts on, as the editor creates it.
			var toggle = Make<Toggle>(name, owner);
			toggle.isOn = true;
			return toggle;
		}
		if (ft == typeof(Slider))
			return MakeSlider(name, owner);
		if (ft == typeof(ScrollRect))
			return MakeScroll(name, owner);
		if (ft == typeof(CanvasGroup) || ft == typeof(LayoutElement) || ft == typeof(RectMask2D)
			|| ft == typeof(ParticleSystem) || ft == typeof(Animator) || ft == typeof(AudioSource))
			return Obj(name, owner).AddComponent(ft);
		if (ft.Assembly == gameAssembly && gameLeafTypes.Contains(ft.Name))
		{
			if (ft.Name == "DynamicTextSet")
			{
				// The set belongs to its owner: the texts under the owner are its texts.
				var existing = owner.GetComponent(ft);
				return existing != null ? existing : owner.gameObject.AddComponent(ft);
			}
			var go = Obj(name, owner);
			if (ft.Name == "ColourStack")
				go.AddComponent<Image>();
			return go.AddComponent(ft);
		}
		return null;
	}

	public static Button MakeButton(string name, Component parent, string caption = null)
	{
		var img = Make<Image>(name, parent);
		var b = img.gameObject.AddComponent<Button>();
		b.targetGraphic = img;
		if (caption != null)
			Label(b, "Caption", caption);
		return b;
	}

	/// <summary>
	/// Binds a tap on button to target's method (with the argument the button passes), as the
	/// button's on-click list does in the scene. An action button sits on a Button. A toggle or a
	/// slider calls the method with its new value whenever its value changes, as its value-changed
	/// list does.
	/// </summary>
	public static Button Bind(Component button, Component target, string method, string argument = null)
	{
		var control = button.GetComponent<Selectable>() ?? button.gameObject.AddComponent<Button>();
		var binding = control.gameObject.AddComponent<ButtonBinding>();
		binding.Target = target;
		binding.Method = method;
		binding.Argument = argument;
		var toggle = control as Toggle;
		if (toggle != null)
			toggle.onValueChanged.AddListener(on => binding.Call(on));
		var slider = control as Slider;
		if (slider != null)
			slider.onValueChanged.AddListener(value => binding.Call(value));
		return control as Button;
	}

	/// <summary>
	/// The methods a tap on each of the game's button fields calls ("Type.Field": "Method [argument]",
	/// several separated by commas); a toggle or slider passes its value.
	/// </summary>
	static readonly Dictionary<string, string> buttonActions = new Dictionary<string, string> {
		{ "DLG_Slimeopedia.BTN_Previous", "Delta -1" }, { "DLG_Slimeopedia.BTN_Next", "Delta 1" },
		{ "DLG_UIItem.BTN_Select", "Select" }, { "UIAbilityItem.BTN_Invoke", "Invoke" },
		{ "UIAchievements.BTN_LevelUp", "LevelUp" }, { "UIEmployee.BTN_Hire", "Hire" },
		{ "UIInfoBar.BTN_Show", "ShowPointer" }, { "UIPrestigeUpgrade.BTN_Purchase", "Purchase" },
		{ "UIScaffolding.BTN_Build", "Build" }, { "UIWEnergy.BTN_LevelUp", "LevelUp" },
		{ "UIWInsightPen.BTN_Drill", "BeginDrilling" }, { "UIWLarvae.BTN_Evolve", "Evolve" },
		{ "UIWLarvae.BTN_Level", "LevelUp, LevelAll, EvolveOrLevel" }, { "UIWPrestige.BTN_Prestige", "ClickPrestige" },
		{ "UIWPrestige.BTN_BuyUpgrade", "BuyUpgrade" }, { "UIWSlimeTower2.BTN_Shop", "ToggleStore" },
		{ "UISettings.SLD_MusicVolume", "MusicVolume_Changed" }, { "UISettings.SLD_SoundVolume", "SoundVolume_Changed" },
		{ "UISettings.TGL_Music", "MusicOn_Changed" }, { "UISettings.TGL_Sound", "SoundOn_Changed" },
		{ "UISettings.TGL_ScreenShake", "ScreenShake_Changed" }, { "UISettings.TGL_PowerSave", "PowerSave_Changed" },
		{ "UISettings.TGL_Notifications", "Notifications_Changed" }, { "UISettings.TGL_BannerAds", "BannerAds_Changed" },
	};

	/// <summary>Binds the game's button fields under the canvas (templates included) to their actions.</summary>
	static void BindButtons(GameObject canvas)
	{
		foreach (var c in canvas.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (c.GetType().Assembly != gameAssembly)
				continue;
			foreach (var f in SerializedFields(c.GetType()))
			{
				string action;
				var button = f.GetValue(c) as Component;
				if (button != null && buttonActions.TryGetValue(f.DeclaringType.Name + "." + f.Name, out action))
					foreach (var call in action.Split(new[] { ", " }, StringSplitOptions.None))
					{
						var parts = call.Split(' ');
						Bind(button, c, parts[0], parts.Length > 1 ? parts[1] : null);
					}
			}
		}
	}

	public static Slider MakeSlider(string name, Component parent)
	{
		var s = Make<Slider>(name, parent);
		var fill = Make<Image>("Fill", s);
		s.fillRect = fill.rectTransform;
		return s;
	}

	public static ScrollRect MakeScroll(string name, Component parent)
	{
		var s = Fill(Make<ScrollRect>(name, parent));
		var viewport = Fill(Panel("Viewport", s));
		s.content = Fill(Panel("Content", viewport));
		return s;
	}

	#endregion
}
