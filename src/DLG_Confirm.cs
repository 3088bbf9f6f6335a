/*
 * Message box that reports true on Confirm, or false on any other close, through the callback
 * given to Show.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DLG_Confirm : DLG_MessageBox
{
	public Action<bool> OnResult;

	public void Show(Action<bool> onResult)
	{
		OnResult = onResult;
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
		OnResult?.Invoke(false);
	}

	public void Confirm()
	{
		OnResult?.Invoke(true);
		base.Hide();
	}

	public void Cancel()
	{
		Hide();
	}
}
