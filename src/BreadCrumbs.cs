/*
 * Guides the player through a chain of buttons by flashing a pointing hand over the furthest one
 * that is currently active. Items are given in order. The hand moves forward only when a later
 * item becomes active. It hides 3 seconds after each step, and the chain ends after 10 seconds,
 * when a dialog box opens, or when the last item is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreadCrumbs : MonoBehaviour
{
	private MonoBehaviour[] flashBreadcrumbs = null;
	private int flashItem = 0;
	private float flashTime = 0;

	private HandPointer pointer = null;
	private CoordinatorUtil.DoPressAnim pressAnim;

	private ConversationInstance tuckerRichQuip;

	public void FlashButton(params MonoBehaviour[] items)
	{
		// -1 lets the first active item, even index 0, count as progress.
		flashItem = -1;
		flashBreadcrumbs = items;
		flashTime = Time.time;
	}

	public void DelayFlash(float delay)
	{
		// Pushes back both the next step and the 3- and 10-second timeouts.
		flashTime += delay;
	}

	public void Update()
	{
		if (flashBreadcrumbs != null)
		{
			int nextItemIndex = -1;
			if (Time.time >= flashTime)
			{
				// Grab next index
				nextItemIndex = flashBreadcrumbs.Length - 1;
				for (; nextItemIndex >= 0; nextItemIndex--)
				{
					MonoBehaviour item = flashBreadcrumbs[nextItemIndex];
					if (item != null && item.isActiveAndEnabled)
						break;
				}
			}

			// Create new flash
			if (nextItemIndex > flashItem)
			{
				flashItem = nextItemIndex;
				// Every step after the first waits 0.35 seconds before the timers start counting.
				flashTime = Time.time + (nextItemIndex > 0 ? 0.35f : 0f);

				if (pressAnim.Hand != null)
					pressAnim.Dispose();

				Component item = flashItem >= 0 && flashBreadcrumbs != null ? flashBreadcrumbs[flashItem] : null;
				float rotation = 0f;
				
				// Tech items point the hand at their own pointer
				if (item is UITechItem)
				{
					RectTransform arrow = ((UITechItem) item).RECT_Pointer;
					item = arrow;
					// Turns the hand to match the arrow, e.g. an up vector of (1, 0) gives
					// atan2(-1, 0) = -90 degrees.
					rotation = Mathf.Atan2(-arrow.up.x, arrow.up.y) * Mathf.Rad2Deg;
				}

				pressAnim = new CoordinatorUtil.DoPressAnim(Game.Instance.Coordinator.RequireHand(), item);
				pressAnim.SetRotation(rotation);
			}
			
			// Dispose old flash
			if (pressAnim.Hand != null && Time.time - flashTime > 3f)
				pressAnim.Dispose();

			DialogBoxManager dmanager = Game.Instance.Coordinator.DialogBoxManager;
			if (Time.time - flashTime > 10f || (dmanager != null && dmanager.Active != null))
				FlashButton(null);
		}
		else if (pressAnim.Hand != null)
			pressAnim.Dispose();
	}

	public void NotifyPress(Component item)
	{
		if (flashBreadcrumbs != null && flashBreadcrumbs.Length > 0 && flashBreadcrumbs[flashBreadcrumbs.Length - 1] == item)
			FlashButton(null);
	}
}
