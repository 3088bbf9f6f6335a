using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a single ability (such as 'sticky glue'). Also implements the invoke button
/// </summary>
public class UIAbilityItem : MonoBehaviour {

	#region base
	/// <summary>
	/// The button that will call invoke. Grey out the contents if disabled
	/// </summary>
	public UIActionButton BTN_Invoke;
	/// <summary>
	/// A grey image to highlight alternating rows
	/// </summary>
	public Graphic Background;
	/// <summary>
	/// The dynamic text part of this shit
	/// </summary>
	public DynamicTextSet DynamicText;
	/// <summary>
	/// Panel that shows when the ability is maxed. Controlled by the meta data
	/// </summary>
	public RectTransform PANEL_Max;
	/// <summary>
	/// The ability's icon (ie accurired resource icon)
	/// </summary>
	public Image Icon;
	/// <summary>
	/// The cost icon (if any)
	/// </summary>
	public Image CostIcon;

	/// <summary>
	/// Quick data struct for giving this class some settings
	/// </summary>
	[System.Serializable]
	public struct MetaData {
		public string Name;
		public string Cue;
		public ResourceSet Cost;
		public Number CurAmount;
		public Number Amount;
		public string AmountCur;
	}
	public MetaData Meta;

	/// <summary>
	/// The energy object we belong to
	/// </summary>
	[System.NonSerialized]
	public UIWEnergy Energy;
	#endregion

	public void Awake() {
		DynamicText.Initialise();
	}

	public void Initialise(UIWEnergy energy) {
		Energy = energy;

		//bg on alternating rows
		if (Background != null) {
			// Background on even sibling indices only, so rows alternate; it depends on sibling
			// order when Initialise runs.
			Background.gameObject.SetActive(transform.GetSiblingIndex() % 2 == 0);
		}
	}

	#region updates
	public void Update() {
		DynamicText.SetDynamic("Name", Meta.Name);
		DynamicText.SetDynamic("Cue", Meta.Cue);

		// CurAmount is shown less 100, as an offset from a base of 100.
		DynamicText.SetDynamic("CurAmount", UIGame.StringifyValue(Meta.CurAmount.ValueD - 100d, false));
		DynamicText.SetDynamic("Amount", UIGame.StringifyValue(Meta.Amount, false, 4));
		DynamicText.SetDynamic("AmountCur", Meta.AmountCur);

		DynamicText.SetDynamic("Cost", UIGame.StringifyValue(Meta.Cost.Amount, false, 4));
		DynamicText.SetDynamic("CostCur", Meta.Cost.ResourceName);

		// Pushed before reading text items below, so their visibility is set on the updated
		// objects.
		DynamicText.Push();

		//show or hide cost thing
		var costDynamic = DynamicText.GetDynamic("Cost");
		var costChildren = costDynamic.GetTextItems();
		for (int i = 0; i < costChildren.Count; i++) {
			// Cost text hides for abilities with no cost currency.
			costChildren[i].gameObject.SetActive(Meta.Cost.ResourceId != Currency.None);
		}


		//display invoke button and consume cost
		if (BTN_Invoke != null) {
			// An ability with no cost is treated as maxed: the invoke button hides and PANEL_Max
			// shows.
			BTN_Invoke.gameObject.SetActive(!Meta.Cost.IsNone);
			BTN_Invoke.SetData(Game.Instance.GetConsumeCount(Meta.Cost, false));
		}

		//max disp
		if (PANEL_Max != null) {
			PANEL_Max.gameObject.SetActive(Meta.Cost.IsNone);
		}
	}
	#endregion

	#region api
	/// <summary>
	/// Loads info into the thingo
	/// </summary>
	public void SetMeta(WEnergy.AbilityMetaData meta) {
		Meta.Cost = meta.Cost;
		Meta.CurAmount = meta.CurAmount;
		Meta.Amount = meta.Amount.Amount;

		//set up icon for it
		var amountResource = Game.Instance.GetResource(meta.Amount.ResourceId);
		var costResource = Game.Instance.GetResource(meta.Cost.ResourceId);
		var energy = Game.Instance.Energy.Energy;

		if (Icon != null) {
			// Falls back to the general energy icon when the gained resource isn't found.
			Icon.sprite = amountResource != null ? amountResource.Icon : energy != null ? energy.Icon : null; //resource acq or general energy icon
		}
		if (CostIcon != null && costResource != null) {
			CostIcon.sprite = costResource.Icon;
		}
	}

	public void Invoke() {
		bool activated = Energy.Invoke(this);

		if (BTN_Invoke != null) {
			// The button is told whether Energy accepted the invoke, so it can show success or
			// refusal.
			BTN_Invoke.NotifyUse(activated);
		}
	}
	#endregion
}
