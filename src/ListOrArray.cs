using System.Collections.Generic;

/// <summary>
/// Read-only view of a List or an array, so list code takes either.
/// </summary>
public struct ListOrArray<T>
{
	private readonly IList<T> items;

	public ListOrArray(List<T> list)
	{
		items = list;
	}

	public ListOrArray(T[] array)
	{
		items = array;
	}

	public int Count
	{
		get { return items.Count; }
	}

	public T this[int index]
	{
		get { return items[index]; }
	}
}
