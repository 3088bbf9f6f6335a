/*
 * Shows a message box tied to a target component. Taking the action hides the box and navigates to
 * that target, but only if the target is a UIPage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DLG_ActionBox : DLG_MessageBox
{
	public Text TXT_Cue;
	public MonoBehaviour Target;

	public void Initialise(string title, string text, string cue, MonoBehaviour target, Sprite icon = null)
	{
		Target = target;
		Initialise(title, text, icon, "OK");
		if (TXT_Cue != null)
			TXT_Cue.text = cue;
	}

	public void ShowAction()
	{
		Hide();
		ShowAction(Target);
	}

	public static void ShowAction(MonoBehaviour Target)
	{
		if (Target is UIPage)
		{
			var pages = new List<UIPage>();
			pages.Add((UIPage)Target);

			for (var x = pages[0].transform.parent; x != null; x = x.transform.parent)
			{
				var page = x.GetComponent<UIPage>();
				if (page != null)
					pages.Add(page);
			}

			// Pages were gathered nearest-first up the parent chain, so walking backwards
			// navigates the outermost page first and ends on the target itself.
			for (int i = pages.Count - 1; i >= 0; i--)
			{
				pages[i].AttemptNavigateToSelf();
			}
		}
		else Debug.LogError($"Unable to perform action {Target}");
	}
}
