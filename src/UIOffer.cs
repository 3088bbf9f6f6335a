using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The timed ad-offer panel of a world page. The page hands it its AdvertManager offer every
/// BGUpdate; while one is running, Content grows in (scaled by SetVisible/SetVisibleL) and Toggle
/// opens the offer in DLG_Offer, its icon flying out of Icon.
/// </summary>
public class UIOffer : MonoBehaviour
{
	/// <summary>
	/// The panel shown while an offer runs.
	/// </summary>
	public RectTransform Content;
	/// <summary>
	/// Shows the offered item's icon.
	/// </summary>
	public Image Icon;

	private AdvertManager.AdItem adItem;
	private AdvertManager.AdItem openedItem;
	private bool visible = true;
	private float visibleL = 1f;
	private float shown;

	public TechItem Item
	{
		get { return IsAvailable ? adItem.Tech : null; }
	}

	public bool IsAvailable
	{
		get { return adItem != null && !adItem.Expired; }
	}

	/// <summary>
	/// Available and not opened yet: counts on the page's notification badge.
	/// </summary>
	public bool IsNotable
	{
		get { return IsAvailable && openedItem != adItem; }
	}

	public void Initialise(AdvertManager.AdItem itemOrNull)
	{
		if (adItem == itemOrNull)
			return;

		adItem = itemOrNull;
		if (Icon != null && adItem != null && adItem.Tech != null)
			Icon.sprite = adItem.Tech.GetLevelData().Icon;
	}

	public void SetVisible(bool visible)
	{
		this.visible = visible;
	}

	/// <summary>
	/// How far the panel has moved in, 0 to 1.
	/// </summary>
	public void SetVisibleL(float l)
	{
		visibleL = Mathf.Clamp01(l);
	}

	public void Toggle()
	{
		var dlg = Game.Instance.GameUI.DLG_Offer;
		if (dlg.IsActive)
		{
			dlg.Hide();
			return;
		}

		if (!IsAvailable)
			return;

		openedItem = adItem;
		dlg.Initialise(Icon, adItem.Tech);
		dlg.Show();
	}

	public void Update()
	{
		// Grows in or out over a quarter second.
		shown = Easing.ConstantRate(shown, IsAvailable && visible ? 1f : 0f, Time.deltaTime * 4);

		if (Content != null)
		{
			var amount = shown * visibleL;
			Content.gameObject.SetActive(amount > 0);
			Content.localScale = Vector3.one * Easing.PowerOut(0, 1, 2, amount);
		}
	}
}
