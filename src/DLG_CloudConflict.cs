/*
 * Dialog that shows the premium and standard resource totals of a local save and a cloud save,
 * then reports the player's choice through OnResult.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DLG_CloudConflict : DialogBox
{
	public Text LocalStats;
	public Text CloudStats;

	public Action<Results> OnResult;

	public enum Results
	{
		Cancel, Local, Cloud
	}

	public void Initialise(GameMeta local, GameMeta cloud)
	{
		LocalStats.text = StringifyStats(local);
		CloudStats.text = StringifyStats(cloud);
		Show();
	}

	public void Show(Action<Results> onResult)
	{
		OnResult = onResult;
	}

	string StringifyStats(GameMeta game)
	{
		return $"{UIGame.StringifyValue(game.Resource_Premium, false, 4)} Cores\n{UIGame.StringifyValue(game.Resource_Standard, false, 4)} Melons";
	}

	public override void Hide()
	{
		// Closing without a choice reports Cancel. ConfirmLocal and ConfirmCloud call base.Hide
		// directly so they don't also report Cancel after their own result.
		OnResult?.Invoke(DLG_CloudConflict.Results.Cancel);
		base.Hide();
	}

	public void ConfirmLocal()
	{
		OnResult?.Invoke(DLG_CloudConflict.Results.Local);
		base.Hide();
	}

	public void ConfirmCloud()
	{
		OnResult?.Invoke(DLG_CloudConflict.Results.Cloud);
		base.Hide();
	}
}
