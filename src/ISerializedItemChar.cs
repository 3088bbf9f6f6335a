/// <summary>
/// An item saved under a one-character id, unique within its list.
/// </summary>
public interface ISerializedItemChar
{
	char FileId { get; }
}
