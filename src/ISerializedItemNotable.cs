/// <summary>
/// An item whose state is worth saving only when IsNotable (e.g. it has been bought).
/// </summary>
public interface ISerializedItemNotable
{
	bool IsNotable { get; }
}
