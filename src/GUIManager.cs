using System;
using UnityEngine;

/// <summary>
/// Keeps one active page among the pages below it (a page belongs to the nearest manager above it).
/// Entry is opened at Start and is where the back action returns to; back goes first to the live
/// sub-managers below, topmost first.
/// </summary>
public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Page opened at Start and returned to by SendBack; null means back closes to no page.
	/// </summary>
	public UIPage Entry;

	[NonSerialized]
	private UIPage active;
	[NonSerialized]
	private UIPage lastActive;

	public UIPage Active
	{
		get { return active; }
	}

	/// <summary>
	/// The page open before the last change (null when opened from nothing).
	/// </summary>
	public UIPage LastActive
	{
		get { return lastActive; }
	}

	public void Awake()
	{
	}

	public void Start()
	{
		if (active == null && Entry != null)
			Entry.NavigateToSelf();
	}

	/// <summary>
	/// The root manager takes the device's back key (Android's back arrives as Escape) and sends
	/// it back once per press.
	/// </summary>
	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && FindAbove(transform) == null)
			SendBack();
	}

	/// <summary>
	/// Makes page the active one (null closes the active page): NotifyTransitionBegin, Active and
	/// LastActive updated, the old page's Deactivate, the new page's Activate, then NotifyTransition.
	/// </summary>
	public void Navigate(UIPage page)
	{
		var oldPage = active;
		if (oldPage == page)
			return;

		var sub = this as GUISubManager;
		if (sub != null)
			sub.NotifyTransitionBegin(oldPage, page);

		// Active is already the new page when the old one deactivates (UITab.Deactivate reads it).
		lastActive = oldPage;
		active = page;

		if (oldPage != null)
			oldPage.Deactivate();

		if (page != null)
			page.Activate();

		if (sub != null)
			sub.NotifyTransition(oldPage, page);
	}

	/// <summary>
	/// Returns to the entry page, or closes the active page when there is none.
	/// </summary>
	public void RevertToEntry()
	{
		Navigate(Entry);
	}

	/// <summary>
	/// True when something was closed or went back.
	/// </summary>
	public virtual bool SendBack()
	{
		var subs = GetComponentsInChildren<GUISubManager>(true);
		for (int i = subs.Length - 1; i >= 0; i--)
		{
			var sub = subs[i];
			if (sub != this && FindAbove(sub.transform) == this && IsLive(sub) && sub.SendBack())
				return true;
		}

		if (active != null && active != Entry)
		{
			Navigate(Entry);
			return true;
		}

		return false;
	}

	/// <summary>
	/// A sub-manager takes the back action only while it is shown and every page between it and
	/// this manager is open.
	/// </summary>
	private bool IsLive(GUIManager sub)
	{
		if (!sub.gameObject.activeInHierarchy)
			return false;

		for (var t = sub.transform; t != null && t != transform; t = t.parent)
		{
			var page = t.GetComponent<UIPage>();
			if (page != null && !page.IsActive)
				return false;
		}

		return true;
	}

	/// <summary>
	/// The nearest GUIManager above t (not on t itself), active or not.
	/// </summary>
	public static GUIManager FindAbove(Transform t)
	{
		for (var p = t.parent; p != null; p = p.parent)
		{
			var man = p.GetComponent<GUIManager>();
			if (man != null)
				return man;
		}

		return null;
	}
}
