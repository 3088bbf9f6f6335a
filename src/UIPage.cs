using System;
using UnityEngine;

/// <summary>
/// A screen, tab, dialog or overlay opened and closed by its manager, the nearest GUIManager above
/// it in the hierarchy. Pages animate themselves from TimeSinceActivation and TimeSinceDeactivation.
/// </summary>
public class UIPage : MonoBehaviour
{
	/// <summary>
	/// Start value of both times, long ago, so a page never opened reads as long closed.
	/// </summary>
	private const float Never = -100000f;

	[NonSerialized]
	private float activationTime = Never;
	[NonSerialized]
	private float deactivationTime = Never;
	[NonSerialized]
	private bool isActive;
	[NonSerialized]
	private GUIManager manager;

	public bool IsActive
	{
		get { return isActive; }
	}

	/// <summary>
	/// Negative while a Delay holds the activation back.
	/// </summary>
	public float TimeSinceActivation
	{
		get { return Time.time - activationTime; }
	}

	public float TimeSinceDeactivation
	{
		get { return Time.time - deactivationTime; }
	}

	/// <summary>
	/// The nearest GUIManager above this page, found on first use.
	/// </summary>
	public GUIManager Manager
	{
		get
		{
			if (manager == null)
				manager = GUIManager.FindAbove(transform);
			return manager;
		}
	}

	public RectTransform rectTransform
	{
		get { return (RectTransform)transform; }
	}

	/// <summary>
	/// Nothing to set up here; the pages call it as base.Awake().
	/// </summary>
	public void Awake()
	{
	}

	public virtual void Activate()
	{
		isActive = true;
		activationTime = Time.time;
		gameObject.SetActive(true);
	}

	public virtual void Deactivate()
	{
		Deactivate_NoDisable();
		Disable();
	}

	/// <summary>
	/// Marks the page closed but leaves its GameObject on, so the closing animation can play.
	/// </summary>
	public void Deactivate_NoDisable()
	{
		isActive = false;
		deactivationTime = Time.time;
	}

	public virtual void Disable()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Starts the activation s seconds from now: TimeSinceActivation is negative until then.
	/// </summary>
	public void Delay(float s)
	{
		activationTime = Time.time + s;
	}

	/// <summary>
	/// 0 to 1: while open it ramps up over inDur after inDelay, once closed it ramps down over
	/// outDur after outDelay (the per-page form of GUITabManager.GetActivation). The default 0.2 s
	/// matches the energy tabs' slide (UITEnergy.cs), the bare caller.
	/// </summary>
	public float GetActivation(float inDur = 0.2f, float outDur = 0.2f, float inDelay = 0f, float outDelay = 0f)
	{
		var outTimer = IsActive ? 0 : Mathf.InverseLerp(outDur, 0, TimeSinceDeactivation - outDelay);
		var inTimer  = IsActive ? Mathf.InverseLerp(0, inDur, TimeSinceActivation - inDelay) : 0;

		return Mathf.Clamp01(inTimer + outTimer);
	}

	public void NavigateToSelf()
	{
		var man = Manager;
		if (man == null)
		{
			Debug.LogError("No GUIManager above page " + name);
			return;
		}

		man.Navigate(this);
	}

	/// <summary>
	/// Opens this page when it has a manager and is not open yet; pages without a manager are
	/// skipped quietly.
	/// </summary>
	public void AttemptNavigateToSelf()
	{
		if (!IsActive && Manager != null)
			NavigateToSelf();
	}

	public void ToggleSelf()
	{
		if (IsActive)
			SendBack();
		else
			NavigateToSelf();
	}

	/// <summary>
	/// Closes this page when it is its manager's active page: the manager goes back to its entry
	/// page, or to none when this is the entry page.
	/// </summary>
	public bool SendBack()
	{
		var man = Manager;
		if (man == null || man.Active != this)
			return false;

		man.Navigate(man.Entry == this ? null : man.Entry);
		return true;
	}
}
