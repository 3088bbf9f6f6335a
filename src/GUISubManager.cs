/// <summary>
/// A manager nested under another one (tabs, dialogs, overlays). It is told when its active page
/// changes, and its parent manager passes the back action to it first.
/// </summary>
public class GUISubManager : GUIManager
{
	/// <summary>
	/// Called before the old page is deactivated.
	/// </summary>
	public virtual void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
	{
	}

	/// <summary>
	/// Called once the new page is active.
	/// </summary>
	public virtual void NotifyTransition(UIPage oldPage, UIPage newPage)
	{
	}
}
