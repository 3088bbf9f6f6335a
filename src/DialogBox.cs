/*
 * Base dialog page. Show navigates to it and Hide sends it back. While active, it holds a
 * Scene.Busy token and requires a higher time quality. Each LateUpdate scales Content (or the
 * whole transform) in from activation or out from deactivation, then disables the page 0.4 s after
 * closing.
 */
using UnityEngine;

public class DialogBox : UIPage
{
	public RectTransform Content;
	Scene.Busy busy;

	public virtual void Show() => NavigateToSelf();
	public virtual void Hide()
	{
		if (IsActive)
			SendBack();
	}

	public override void Activate()
	{
		Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
		busy = new Scene.Busy(50);
		base.Activate();
	}

	public override void Deactivate()
	{
		// Deactivate_NoDisable leaves the object enabled so the scale-out can play before
		// UpdateAnimation calls Disable.
		Deactivate_NoDisable();
		busy.Dispose();
		Singleton<Scene>.Instance.TimeQuality.Require(0.4f);
	}

	public void LateUpdate()
	{
		UpdateAnimation();
	}

	public void DlgAnim(bool active, float time)
	{
		var target = Content != null ? Content : transform;
		target.localScale = Vector3.one * (active ?
			Easing.PowerInOut(Easing.PowerOut(0f, 1f, 12f, Mathf2.Unlerp(0f, 0.4f, time)) + Easing.PowerOut(0f, 0.05f, 2f, Mathf2.Unlerp(0f, 0.4f, time)), 1f, 2f, Mathf2.Unlerp(0.3f, 0.65f, time)) :
			Easing.PowerIn(1f, 0f, 3, Mathf2.Unlerp(0f, 0.25f, time)));
	}

	public virtual void UpdateAnimation(float delay = 0f)
	{
		DlgAnim(IsActive, (IsActive ? TimeSinceActivation : TimeSinceDeactivation) - delay);

		if (!IsActive && TimeSinceDeactivation > delay + 0.4f)
			Disable();
	}
}
