// Convention: a Text under this set's GameObject whose text holds "{Key}" placeholders shows key "Key"
// (a Text belongs to the nearest DynamicTextSet above it). Initialise records each such text as its
// template; SetDynamic stores values and Push rewrites the texts, each placeholder replaced by its value.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Named text values shared by the Text components under this object.
/// </summary>
public class DynamicTextSet : MonoBehaviour
{
	private static readonly Regex Placeholder = new Regex(@"\{(\w+)\}");

	/// <summary>
	/// A bound Text and its template. Serialized so a clone made after Initialise keeps the
	/// templates (its texts already show values).
	/// </summary>
	[Serializable]
	public class Binding
	{
		public Text Text;
		public string Template;
	}

	[SerializeField]
	private List<Binding> bindings = new List<Binding>();

	[NonSerialized]
	private Dictionary<string, DynamicText> dynamics;
	[NonSerialized]
	private bool dirty;

	/// <summary>
	/// Binds the placeholder texts not bound yet and maps every key to its texts.
	/// </summary>
	public void Initialise()
	{
		var texts = GetComponentsInChildren<Text>(true);
		for (int i = 0; i < texts.Length; i++)
		{
			var text = texts[i];
			if (IsBound(text) || text.text == null || !Placeholder.IsMatch(text.text) || FindSetAbove(text.transform) != this)
				continue;

			bindings.Add(new Binding { Text = text, Template = text.text });
		}

		var old = dynamics;
		dynamics = new Dictionary<string, DynamicText>();
		for (int i = 0; i < bindings.Count; i++)
		{
			foreach (Match m in Placeholder.Matches(bindings[i].Template))
			{
				var dt = GetOrAdd(m.Groups[1].Value, old);
				if (!dt.TextItems.Contains(bindings[i].Text))
					dt.TextItems.Add(bindings[i].Text);
			}
		}

		// Keys set before this call (and DynamicTexts handed out) are kept.
		if (old != null)
		{
			foreach (var pair in old)
			{
				if (!dynamics.ContainsKey(pair.Key))
					dynamics.Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// Initialises once.
	/// </summary>
	public void Require()
	{
		if (dynamics == null)
			Initialise();
	}

	public void SetDynamic(string key, string value)
	{
		GetDynamic(key).SetValue(value);
	}

	/// <summary>
	/// Plain number form: whole numbers without decimals (3 shows "3").
	/// </summary>
	public void SetDynamic(string key, double value)
	{
		GetDynamic(key).SetValue(value.ToString());
	}

	public DynamicText GetDynamic(string key)
	{
		Require();
		return GetOrAdd(key, null);
	}

	/// <summary>
	/// Rewrites the texts showing a key whose value changed since the last Push.
	/// </summary>
	public void Push()
	{
		Require();
		if (!dirty)
			return;

		dirty = false;
		for (int i = 0; i < bindings.Count; i++)
		{
			var binding = bindings[i];
			if (binding.Text == null || !HasDirtyKey(binding.Template))
				continue;

			binding.Text.text = Placeholder.Replace(binding.Template, m =>
			{
				DynamicText dt;
				return dynamics.TryGetValue(m.Groups[1].Value, out dt) && dt.Value != null ? dt.Value : string.Empty;
			});
		}

		foreach (var dt in dynamics.Values)
			dt.Dirty = false;
	}

	internal void MarkDirty()
	{
		dirty = true;
	}

	private bool HasDirtyKey(string template)
	{
		foreach (Match m in Placeholder.Matches(template))
		{
			DynamicText dt;
			if (dynamics.TryGetValue(m.Groups[1].Value, out dt) && dt.Dirty)
				return true;
		}

		return false;
	}

	private DynamicText GetOrAdd(string key, Dictionary<string, DynamicText> old)
	{
		DynamicText dt;
		if (dynamics.TryGetValue(key, out dt))
			return dt;

		if (old == null || !old.TryGetValue(key, out dt))
			dt = new DynamicText(this);
		else
			dt.TextItems.Clear();

		dynamics.Add(key, dt);
		return dt;
	}

	private bool IsBound(Text text)
	{
		for (int i = 0; i < bindings.Count; i++)
		{
			if (bindings[i].Text == text)
				return true;
		}

		return false;
	}

	private static DynamicTextSet FindSetAbove(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			var set = t.GetComponent<DynamicTextSet>();
			if (set != null)
				return set;
		}

		return null;
	}
}
