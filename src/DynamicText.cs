using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One key of a DynamicTextSet: its pending value and the Text components showing it.
/// </summary>
public class DynamicText
{
	private readonly DynamicTextSet set;

	internal readonly List<Text> TextItems = new List<Text>();
	internal string Value;
	internal bool Dirty;

	internal DynamicText(DynamicTextSet set)
	{
		this.set = set;
	}

	/// <summary>
	/// Stores the value; the set's Push writes it into the texts.
	/// </summary>
	public void SetValue(string value)
	{
		if (Value == value)
			return;

		Value = value;
		Dirty = true;
		set.MarkDirty();
	}

	public void SetColor(Color color)
	{
		for (int i = 0; i < TextItems.Count; i++)
			TextItems[i].color = color;
	}

	public void SetEnabledGO(bool enabled)
	{
		for (int i = 0; i < TextItems.Count; i++)
			TextItems[i].gameObject.SetActive(enabled);
	}

	public List<Text> GetTextItems()
	{
		return TextItems;
	}
}
