/*
 * Plays a 3.2 s discovery effect over a worker, driven by LateUpdate from the time Begin was
 * called. An exclamation icon pops in during the first second. The worker gathers from 1 s and
 * idles again after 2 s. From 1.7 s a resource icon rises, grows, and from 2.6 s arcs to the
 * stage's production panel. At 3 s SoftEnd releases the worker to walk, and at 3.2 s End hides the
 * object and returns it to the stage. Initialise must set the stage before End runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIDiscovery : MonoBehaviour
{
	public UnityEngine.UI.Image NotificationIcon;
	public UnityEngine.UI.Image ResourceIcon;
	private Vector3 resourcePos;
	private UIInsightStage stage;
	private UIIWorker worker;

	private float beginTime = -1;
	public float TimeSinceBegin { get { return Time.time - beginTime; } }

	public void Awake()
	{
		// Stores the icon's rest position, which each Begin restores after the previous run moved
		// it.
		this.resourcePos = this.ResourceIcon.transform.localPosition;
	}

	public void Initialise(UIInsightStage _stage)
	{
		this.stage = _stage;
	}

	public void Begin(UIIWorker _worker, Sprite resource)
	{
		this.worker = _worker;
		this.beginTime = Time.time;
		this.ResourceIcon.sprite = resource;
		this.transform.position = this.worker.transform.position;
		// The worker is handed this effect before its animator crossfades to idle.
		this.worker.BeginDiscovery(this);

		if (this.worker.Animator != null && this.worker.Animator.isActiveAndEnabled)
			this.worker.Animator.CrossFade("idle", 0.1f, 0);
		
		this.ResourceIcon.transform.localPosition = resourcePos;
		this.gameObject.SetActive(true);
	}

	public void SoftEnd()
	{
		this.worker.EndDiscovery();

		if (this.worker.Animator != null && this.worker.Animator.isActiveAndEnabled)
			this.worker.Animator.Play("walk", 0);
		this.worker = null;
	}

	public void End()
	{
		this.gameObject.SetActive(false);
		this.stage.Return(this);
	}

	public void LateUpdate()
	{
		// The worker check makes SoftEnd run once, since it clears worker.
		if (this.TimeSinceBegin > 3 && this.worker != null) {
			SoftEnd();
		}
		if (this.TimeSinceBegin > 3.2f) {
			End();
			return;
		}
		this.NotificationIcon.gameObject.SetActive(TimeSinceBegin < 1);
		if (TimeSinceBegin < 1) {
			this.NotificationIcon.transform.localScale = Vector3.one * Easing.BubbleEase2(0, 1, 0.5f, 5, Mathf.InverseLerp(0, 1, TimeSinceBegin));
		}
		this.ResourceIcon.gameObject.SetActive(TimeSinceBegin > 1.7f);
		if (TimeSinceBegin > 1.7f) {
			this.ResourceIcon.transform.localPosition = resourcePos + Vector3.up * Easing.BubbleEase2(-50, 0, 1, 3, Mathf.InverseLerp(1.7f, 3, TimeSinceBegin));
			this.ResourceIcon.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(1.7f, 2f, TimeSinceBegin));
			float f = Mathf.InverseLerp(2.6f, 3.2f, TimeSinceBegin);
			// The icon moves from its current position each frame, so it converges on the panel.
			// The added term bends the path, with an offset of 25 units sideways at f = 0.5 and
			// zero at both ends.
			this.ResourceIcon.transform.position = Vector3.Lerp(ResourceIcon.transform.position, this.stage.Panel_Production.position, Easing.PowerInOut(0, 1, 3, f)) + 100 * new Vector3(1, Mathf.Lerp(1, -1, f), 0) * (f * (1 - f));
		}
		if (this.worker != null && this.worker.Animator != null && this.worker.Animator.isActiveAndEnabled) {
			var info = worker.Animator.GetCurrentAnimatorStateInfo(0);
			if (TimeSinceBegin > 2) {
				if (info.IsName("gather"))
					worker.Animator.Play("idle", 0);
			} else if (TimeSinceBegin > 1 && info.IsName("idle")) {
				worker.Animator.Play("gather", 0);
			}
		}
	}
}
