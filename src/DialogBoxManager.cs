/*
 * Dialog sub-manager that re-enables itself at every page transition and fades a dim panel tint
 * toward 0.7 alpha while a dialog is active. A tap calls SendBack when TapToExit is set, except
 * within 0.3 s of the active dialog opening.
 */
using PUI;
using UnityEngine;
using UnityEngine.EventSystems;


public class DialogBoxManager : GUISubManager, IPointerClickHandler
{
	public ColourStack DimPanel;
	ColourStack.Instance dimInstance;

	public bool TapToExit = true;

    public override void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
    {
        gameObject.SetActive(true);

        base.NotifyTransitionBegin(oldPage, newPage);
    }

	public void LateUpdate()
	{
		if (DimPanel != null && Active != null && dimInstance == null)
			dimInstance = DimPanel.AddInstance(Color.clear);

		// On the load frame the step is 1, so the tint snaps; after that it steps by 4 × deltaTime
		// per frame.
		if (dimInstance != null)
			dimInstance.Tint.a = Easing.ConstantRate(dimInstance.Tint.a, Active != null ? 0.7f : 0f, (Time.timeSinceLevelLoad == 0f) ? 1f : Time.deltaTime * 4);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (Active != null && Active.TimeSinceActivation < 0.3f)
			return;

		if (TapToExit)
			SendBack();
	}
}
