// The start: stands in for the Unity player, which loads the game's scene and runs it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game as the phone's player would: builds the scene, runs frames at a fixed step, and
/// takes a player's actions (taps on buttons, time passing, background and foreground, quit).
/// </summary>
public class GameRunner
{
	/// <summary>Game time per frame, in seconds.</summary>
	public const float Step = 1f / 30f;

	public SceneBuilder.SceneRefs Refs { get; private set; }

	/// <summary>Wall clock when the scene was built (the game reads DateTime.UtcNow for saves and idle time).</summary>
	DateTime startClock;

	/// <summary>The app is in the background: no frames run and no taps land until it comes back.</summary>
	bool suspended;

	public Game Game { get { return Refs != null ? Refs.Game : null; } }

	/// <summary>Builds the scene afresh and runs its first frame.</summary>
	public void Start()
	{
		suspended = false;
		EngineLoop.Reset();
		startClock = DateTime.UtcNow;
		Refs = SceneBuilder.Build();
		Frame();
	}

	/// <summary>One frame; a scene load asked for during it (Reset progress) builds the scene again.</summary>
	public void Frame()
	{
		EngineLoop.RunFrame(Step);
		if (EngineLoop.PendingSceneLoad != null)
		{
			Debug.Log("Loading scene " + EngineLoop.PendingSceneLoad);
			Start();
		}
	}

	/// <summary>
	/// Lets game time pass: frames of Step seconds until seconds have gone by. In the background
	/// no frames run: the wall clock passes (the host sleeps), as for a phone in a pocket.
	/// </summary>
	public void Wait(float seconds)
	{
		if (suspended)
		{
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
			return;
		}
		int frames = Mathf.Max(0, Mathf.RoundToInt(seconds / Step));
		for (int i = 0; i < frames; i++)
			Frame();
	}

	/// <summary>The app goes to the background (focus lost, then paused), as on a phone, and stops running.</summary>
	public void Background()
	{
		if (suspended)
			return;
		suspended = true;
		EngineLoop.SendApplicationFocus(false);
		EngineLoop.SendApplicationPause(true);
	}

	/// <summary>The app comes back (resumed, then focused) and runs a frame.</summary>
	public void Foreground()
	{
		if (!suspended)
			return;
		suspended = false;
		EngineLoop.SendApplicationPause(false);
		EngineLoop.SendApplicationFocus(true);
		Frame();
	}

	/// <summary>
	/// Quitting on a phone: the app is paused (and saves), then it quits. Frames run faster than the
	/// wall clock here, and the pause-time save skips an untouched game saved less than 5 s of
	/// wall-clock time ago; so the clock first catches up with the game time played (at most 6 s).
	/// </summary>
	public void Quit()
	{
		var persistence = Refs != null && Refs.Scene != null ? Refs.Scene.Persistence : null;
		if (persistence != null && persistence.ActionsSinceSave == 0 && !suspended)
		{
			double lag = Time.unscaledTime - (DateTime.UtcNow - startClock).TotalSeconds;
			double toSave = 5.1 - persistence.TimeSinceSave.TotalSeconds;
			double sleep = Math.Min(Math.Min(lag, toSave), 6);
			if (sleep > 0)
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(sleep));
		}
		Background();
		EngineLoop.SendApplicationQuit();
	}

	/// <summary>The device's back key, pressed for one frame.</summary>
	public void Back()
	{
		if (suspended)
			throw new ArgumentException("refused: the app is in the background");
		EngineLoop.PressKey(KeyCode.Escape);
		Frame();
	}

	/// <summary>
	/// A tap on the screen that calls target.method: finds the UI object under the canvas (by name
	/// or path), the component on it with that public method, and calls it with the argument
	/// converted to the parameter type (number, bool, text, enum, or the component of a named
	/// object on screen); a pointer handler (OnPointerDown, OnPointerClick) gets a tap. Where the scene has
	/// controls bound to that method, the tap lands on one that passes the argument, so it is refused
	/// while they are hidden or not interactable; a tap on a toggle or slider sets its value, and its
	/// value-changed event makes the call. Otherwise the object itself must be on screen, and the tap
	/// passes no argument. A refused tap throws ArgumentException and changes nothing.
	/// Returns the method's result; a frame runs afterwards as the tap's frame ends.
	/// </summary>
	public object Press(string objectPathOrName, string method, string arg = null)
	{
		if (suspended)
			throw new ArgumentException("refused: the app is in the background");
		var go = Find(objectPathOrName, Refs.Canvas);
		if (go == null)
			throw new ArgumentException("No object named " + objectPathOrName + " on the screen");

		foreach (var comp in go.GetComponents<Component>())
		{
			if (comp == null)
				continue;
			var candidates = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == method)
				.OrderBy(m => m.GetParameters().Length);
			foreach (var m in candidates)
			{
				object[] args;
				if (!TryBind(m, arg, out args))
					continue;
				var binding = CheckReach(go, comp, method, arg);
				var toggle = binding != null ? binding.GetComponent<Toggle>() : null;
				var slider = binding != null ? binding.GetComponent<Slider>() : null;
				object result = null;
				try
				{
					if (toggle != null)
						toggle.isOn = (bool)args[0];
					else if (slider != null)
						slider.value = (float)args[0];
					else
						result = m.Invoke(comp, args);
				}
				catch (TargetInvocationException ex)
				{
					// A tap's exception is logged and the frame goes on, as in Unity.
					Debug.LogException(ex.InnerException ?? ex);
					result = null;
				}
				Frame();
				return result;
			}
		}
		throw new ArgumentException("No component on " + objectPathOrName + " has a public method " + method
			+ (arg != null ? "(" + arg + ")" : "()"));
	}

	/// <summary>
	/// Throws unless a tap can reach comp.method(arg): through a shown, interactable control bound to
	/// it that passes arg, or, without an argument, on the object itself. Returns that control's
	/// binding, or null for a tap on the object.
	/// </summary>
	ButtonBinding CheckReach(GameObject go, Component comp, string method, string arg)
	{
		var bound = Refs.Canvas.GetComponentsInChildren<ButtonBinding>(true).Where(b => b.Target == comp && b.Method == method).ToList();
		var passing = bound.Where(b => Passes(b, arg)).ToList();
		var shown = passing.Where(b => b.gameObject.activeInHierarchy).ToList();
		var reached = shown.FirstOrDefault(b => b.GetComponent<Selectable>().interactable);
		string refusal = null;
		if (bound.Count == 0)
			refusal = arg != null ? "no control on the screen passes " + arg + " to " + method
				: go.activeInHierarchy ? null : go.name + " is not on the screen";
		else if (passing.Count == 0)
			refusal = "no control calls " + method + (arg != null ? " with " + arg : " without an argument");
		else if (shown.Count == 0)
			refusal = "the control for " + method + " is hidden";
		else if (reached == null)
			refusal = "the control for " + method + " is not interactable";
		if (refusal != null)
			throw new ArgumentException("refused: " + refusal);
		return reached;
	}

	/// <summary>What a bound control passes: its own argument, a toggle its new state, a slider a value from 0 to 1.</summary>
	bool Passes(ButtonBinding binding, string arg)
	{
		if (binding.Argument == arg)
			return true;
		object value;
		var toggle = binding.GetComponent<Toggle>();
		if (toggle != null)
			return TryConvert(arg, typeof(bool), out value) && (bool)value != toggle.isOn;
		return binding.GetComponent<Slider>() != null && TryConvert(arg, typeof(float), out value)
			&& (float)value >= 0f && (float)value <= 1f;
	}

	bool TryBind(MethodInfo m, string arg, out object[] args)
	{
		var ps = m.GetParameters();
		args = new object[ps.Length];
		int given = arg != null ? 1 : 0;
		if (ps.Length < given)
			return false;
		for (int i = 0; i < ps.Length; i++)
		{
			if (i < given)
			{
				object value;
				if (!TryConvert(arg, ps[i].ParameterType, out value))
					return false;
				args[i] = value;
			}
			else if (ps[i].HasDefaultValue)
				args[i] = ps[i].DefaultValue;
			else if (ps[i].ParameterType == typeof(UnityEngine.EventSystems.PointerEventData))
				args[i] = new UnityEngine.EventSystems.PointerEventData(null);	// a tap on the object
			else
				return false;
		}
		return true;
	}

	bool TryConvert(string text, Type type, out object value)
	{
		value = null;
		try
		{
			if (type == typeof(string))
				value = text;
			else if (type == typeof(bool))
				value = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase);
			else if (type.IsEnum)
				value = Enum.Parse(type, text, true);
			else if (type == typeof(int) || type == typeof(float) || type == typeof(double) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
				value = Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			else if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
			{
				// What a button passes is on the screen too.
				var go = Find(text, Refs.Canvas);
				if (go == null || !go.activeInHierarchy)
					return false;
				value = type == typeof(GameObject) ? go : (object)go.GetComponent(type);
				return value != null;
			}
			else
				return false;
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
		catch (OverflowException)
		{
			return false;
		}
	}

	/// <summary>
	/// The texts the screen shows under an object (the whole scene when empty): every active,
	/// enabled Text with something in it, one per line, in hierarchy order.
	/// </summary>
	public string Print(string objectPath = null)
	{
		var roots = new List<GameObject>();
		if (string.IsNullOrEmpty(objectPath))
			roots.AddRange(EngineLoop.GetRootObjects());
		else
		{
			var go = Find(objectPath);
			if (go == null)
				throw new ArgumentException("No object named " + objectPath);
			roots.Add(go);
		}
		var b = new StringBuilder();
		foreach (var root in roots)
		{
			if (!root.activeInHierarchy)
				continue;
			foreach (var text in root.GetComponentsInChildren<Text>())
			{
				if (!text.enabled || string.IsNullOrEmpty(text.text))
					continue;
				b.Append(text.text).Append('\n');
			}
		}
		return b.ToString();
	}

	/// <summary>
	/// A scene object by path ("Canvas/UIGame/TowerUI"; its first part may be any object's name)
	/// or by name, in the whole scene or under the object within. A clone answers to its prefab's
	/// name too ("Floor" finds "Floor(Clone)").
	/// Among several matches the first active one is taken, or with "#n" the n-th active one
	/// ("Floor#2"); an inactive object is found only when no active one matches.
	/// </summary>
	public static GameObject Find(string pathOrName, GameObject within = null)
	{
		if (string.IsNullOrEmpty(pathOrName))
			return null;
		int index;
		int hash = pathOrName.LastIndexOf('#');
		if (hash > 0 && int.TryParse(pathOrName.Substring(hash + 1), out index))
			pathOrName = pathOrName.Substring(0, hash);
		else
			index = 1;
		var parts = pathOrName.Split(new[] { '/' }, 2);
		var found = Resolve(parts, false, within);
		if (!found.Exists(go => go.activeInHierarchy))
		{
			var clones = Resolve(parts, true, within);
			if (found.Count == 0 || clones.Exists(go => go.activeInHierarchy))
				found = clones;
		}
		int seen = 0;
		foreach (var go in found)
			if (go.activeInHierarchy && ++seen == index)
				return go;
		return index == 1 && found.Count > 0 ? found[0] : null;
	}

	static List<GameObject> Resolve(string[] parts, bool clones, GameObject within)
	{
		var matches = new List<GameObject>();
		foreach (var root in within != null ? new[] { within } : EngineLoop.GetRootObjects())
			Collect(root.transform, parts[0], clones, matches);
		if (parts.Length == 1)
			return matches;
		var result = new List<GameObject>();
		foreach (var m in matches)
		{
			var t = m.transform.Find(parts[1]);
			if (t != null)
				result.Add(t.gameObject);
		}
		return result;
	}

	static void Collect(Transform t, string name, bool clones, List<GameObject> into)
	{
		var n = t.name;
		if (clones)
			while (n.EndsWith("(Clone)"))
				n = n.Substring(0, n.Length - "(Clone)".Length).TrimEnd();
		if (n == name)
			into.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++)
			Collect(t.GetChild(i), name, clones, into);
	}
}
