using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checks for the one-character save ids.
/// </summary>
public static class ISerializdExt
{
	/// <summary>
	/// Logs an error for each FileId used by more than one item; such items would load each
	/// other's state.
	/// </summary>
	public static void CheckDuplicatesChar<T>(T[] items) where T : ISerializedItemChar
	{
		if (items == null)
			return;
		var seen = new Dictionary<char, T>();
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] == null)
				continue;
			char id = items[i].FileId;
			T other;
			if (seen.TryGetValue(id, out other))
				Debug.LogError("Duplicate file id '" + id + "': " + other + " and " + items[i]);
			else
				seen.Add(id, items[i]);
		}
	}
}
