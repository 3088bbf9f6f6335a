/*
 * Message dialog that fills in an optional title, body, icon and OK-button text. When an Animator
 * is assigned, it plays the In and Out states in place of DialogBox's scale animation and disables
 * itself 0.2 s after closing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DLG_MessageBox : DialogBox
{
	public Text TXT_Title;
	public Text TXT_Text;
	public Image ICO_Icon;
	public Text TXT_OkButton;
	public Animator Animator;

	public void Initialise(string title, string text, Sprite icon = null, string okBtnTxt = "OK")
	{
		if (TXT_Title != null && title != null)
			TXT_Title.text = title;

		if (TXT_Text != null && text != null)
			TXT_Text.text = text;

		if (ICO_Icon != null)
		{
			// The icon object is hidden when no sprite is given, so layouts don't show an empty
			// image.
			ICO_Icon.gameObject.SetActive(icon != null);
			ICO_Icon.sprite = icon;
		}

		if (TXT_OkButton != null)
			TXT_OkButton.text = okBtnTxt;
	}

	public override void Activate()
	{
		base.Activate();

		if (Animator != null)
		{
			// Before any time has passed since level load, In starts at normalized time 1, so a
			// dialog open at load appears without animating.
			Animator.Play("In", 0, Time.timeSinceLevelLoad > 0f ? 0 : 1);
		}
	}

	public override void Deactivate()
	{
		if (Animator != null)
		{
			Animator.Play("Out");
		}

		base.Deactivate();
	}

	public override void UpdateAnimation(float delay)
	{
		if (Animator != null)
		{
			if (!IsActive && TimeSinceDeactivation > 0.2f)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			base.UpdateAnimation(delay);
		}
	}
}
