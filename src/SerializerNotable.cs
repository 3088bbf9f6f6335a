using System;
using System.Collections.Generic;

/// <summary>
/// Saves only the notable items of an array: a ushort count, then each item's FileId (as a
/// ushort). The caller then serializes Get(0) .. Get(Count - 1) in order. On read, an id that
/// matches no item (or a null array) gives null, so the caller still steps over its data.
/// </summary>
public class SerializerNotable<T> : IDisposable where T : class, ISerializedItemChar, ISerializedItemNotable
{
	private readonly List<T> items = new List<T>();

	public SerializerNotable(Serializer serializer, T[] itemsOrNull)
	{
		if (serializer.IsWriting && itemsOrNull != null)
		{
			for (int i = 0; i < itemsOrNull.Length; i++)
				if (itemsOrNull[i] != null && itemsOrNull[i].IsNotable)
					items.Add(itemsOrNull[i]);
		}

		ushort count = (ushort)items.Count;
		serializer.Serialize(ref count);

		for (int i = 0; i < count; i++)
		{
			ushort id = serializer.IsWriting ? items[i].FileId : (ushort)0;
			serializer.Serialize(ref id);
			if (serializer.IsReading)
				items.Add(Find(itemsOrNull, (char)id));
		}
	}

	public int Count { get { return items.Count; } }

	public T Get(int i)
	{
		return items[i];
	}

	static T Find(T[] array, char id)
	{
		if (array == null)
			return null;
		for (int i = 0; i < array.Length; i++)
			if (array[i] != null && array[i].FileId == id)
				return array[i];
		return null;
	}

	public void Dispose()
	{
	}
}
