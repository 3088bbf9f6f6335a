/*
 * Base tab for world screens. It exposes the Game singleton, default resource slots and
 * clear-colour handling, and offers no tech by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWorld : UITab
{
	public RectTransform DialogPivot;
    public RectTransform ResourceDisplay;
    public Color ClearColor, AccentColour = Color.white;
	public Graphic[] ClearDisable;
    public AudioClip Sound_Ambient;

	public Game Game
	{
		get { return Game.Instance; }
	}

    public virtual Currency GetDesiredResource(int resourceId) 
	{
		// Default slots: 0 is frogs, 1 is coins, any other id gives None.
		return resourceId == 0 ? Currency.Frogs : (resourceId == 1 ? Currency.Coins : Currency.None);
	}

	/// <summary>
	/// The listed graphics are hidden when the given colour equals ClearColor and shown for any
	/// other colour.
	/// </summary>
	public void NotifyClearColour(Color color)
	{
		var visible = color != ClearColor;
		for (var i = 0; i < ClearDisable.Length; i++)
		{
			ClearDisable[i].enabled = visible;
		}
	}

	public virtual TechItem GetOffer()
	{
		return null;
	}
}
