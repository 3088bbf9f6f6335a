/*
 * Dialog box that starts the food UI's drill whenever it deactivates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DLG_Drill : DialogBox
{
	public override void Deactivate()
	{
		Game.Instance.GameUI.FoodUI.ForceBeginDrill();
		base.Deactivate();
	}
}
