/// <summary>
/// A list row T showing one source item S (UIListItems.RefreshList).
/// </summary>
public interface IUIItem<T, S>
{
	S Item { get; }

	void Initialise(S item);

	/// <summary>
	/// Makes a new row like this one, beside it.
	/// </summary>
	T Create();
}
