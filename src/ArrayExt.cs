using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Array helpers.
/// </summary>
public static class ArrayExt
{
	/// <summary>Index of the first element equal to value, or -1.</summary>
	public static int IndexOf<T>(T[] array, T value)
	{
		if (array == null)
			return -1;
		var cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < array.Length; i++)
			if (cmp.Equals(array[i], value))
				return i;
		return -1;
	}

	/// <summary>
	/// A random element with index in [min, max) (max capped at the length); default for an
	/// empty range.
	/// </summary>
	public static T SelectRandom<T>(this T[] array, int min = 0, int max = int.MaxValue)
	{
		if (array == null)
			return default(T);
		min = Mathf.Max(0, min);
		max = Mathf.Min(max, array.Length);
		if (max <= min)
			return default(T);
		return array[Random.Range(min, max)];
	}
}
