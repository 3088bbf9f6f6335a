using UnityEngine;

/// <summary>
/// A gatherer walking across a mission stage; it stops while a discovery plays on it.
/// </summary>
public class UIIWorker : MonoBehaviour
{
	public Animator Animator;

	/// <summary>
	/// Walking speed in stage widths per second; 0.1 crosses the 1.1-wide track in about 11 s.
	/// </summary>
	public float Speed = 0.1f;

	private UIIDiscovery discovery;

	public bool IsGathering
	{
		get { return discovery != null; }
	}

	public void BeginDiscovery(UIIDiscovery _discovery)
	{
		discovery = _discovery;
	}

	public void EndDiscovery()
	{
		discovery = null;
	}
}
