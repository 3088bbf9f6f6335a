using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// Slimeopedia: Overall UI of the tower page
/// 
/// ============
/// 
/// Discussion
/// 
/// The Tower:
/// 
/// The Slimeopedia tower is split into different UITowerFloors. Each floor is just bits and bobs vertically
/// stacked, and it is clipped by the floors above/below it. These floors run in parallel too, so their
/// stuff is being animated constantly even if it's not visible.
/// 
/// Scaffolding is part of the next floor, where it has a lot of subcomponents.
/// </summary>
public class UIWSlimeTower2 : UIWorld {

	#region commons
	/// <summary>
	/// The floors in the tower
	/// </summary>
	public List<UITowerFloor> Floors = new List<UITowerFloor>();
	/// <summary>
	/// Dynamic text helper
	/// </summary>
	public DynamicTextSet DynamicText;
	/// <summary>
	/// The scrollView containing the scaffolding and floors
	/// </summary>
	public ScrollRect Scroll_Tower;

	public UIScaffolding Scaffolding;
	/// <summary>
	/// The black hole at the bottom of tower
	/// </summary>
	public Image Background;
	/// <summary>
	/// The sky at the bottom of tower
	/// </summary>
	public UIGradient Sky;

	/// <summary>
	/// Our stars (progress counter)
	/// </summary>
	public UITStars Stars;

	/// <summary>
	/// Particles that appear near the bottom
	/// </summary>
	public ParticleSystem ZzzParticles;
	/// <summary>
	/// The sticky glue offer panel
	/// </summary>
	public UIOffer PANEL_Offer;
	#endregion

	#region store
	/// <summary>
	/// The coin boost offer item
	/// </summary>
	public TechItem Offer_DoubleRent;
	/// <summary>
	/// The boost active image
	/// </summary>
	public RectTransform RT_BonusActive;
	/// <summary>
	/// The offer itself
	/// </summary>
	public TechItem Shop_DoubleRent;
	/// <summary>
	/// The boost active image that appears in the store
	/// </summary>
	public RectTransform RT_BonusShopActive;
	/// <summary>
	/// All items that can be remade
	/// </summary>
	public TechItem[] ShopItems;

	/// <summary>
	/// The store button
	/// </summary>
	public Button BTN_Shop;
	/// <summary>
	/// The double rent card on the special offer image thing
	/// </summary>
	public Image OImg_Double;
	#endregion

	#region dialogue 
	/// <summary>
	/// The dialogue box that pops up when you click on an abstract slime
	/// </summary>
	public DLG_Slimeopedia DLG_Slimeopedia;
	#endregion

	#region income
	/// <summary>
	/// The coin income panel
	/// </summary>
	public IncomeDisplay CoinIncome;
	/// <summary>
	/// Slimeopedia's spawning material display
	/// </summary>
	public IncomeDisplay SpawnDisplay;
	#endregion

	#region slice seperation
	/// <summary>
	/// The pool for animating seperate slices in one animation-shot
	/// </summary>
	public SliceAnimPool SliceAnimPool;
	#endregion

	#region templates
	/// <summary>
	/// Prefab for creating the tower bonus view thing
	/// </summary>
	public UITFloorBonuses BonusPrefab;
	/// <summary>
	/// The slime tower
	/// </summary>
	public UITowerFloor TowerSlicePrefab;
	#endregion

	public void Awake() {

		base.Awake();

		DynamicText.Initialise();

		TowerSlicePrefab.gameObject.SetActive(false);

		//initialise floors
		for (int i = 0; i < Floors.Count; i++) {
			// Floors placed in the scene get their meta by index, so their order must match the
			// slime meta order.
			Floors[i].Initialise(this, Game.Slime.GetSlimeMeta(i));
		}
	}

	public override void Activate() {
		Game.SetWorld(Game.Slime);
		base.Activate();
	}

	private float autoScrollTime = 0f;
	public void Update() {
		base.Update();

		if (IsActive) {
			Scaffolding.TUpdate();

			//when a new slime is unlocked, create its floor
			for (int i = 0; i < Game.Slime.SlimeMetaCount; i++) {
				var meta = Game.Slime.GetSlimeMeta(i);
				// A positive TimeSinceUnlock means the unlock has already happened; floors are
				// only added after that point.
				if (meta.Unlocked && meta.TimeSinceUnlock > 0f) {
					RequireFloor(i);
				}
			}

			//destroy overlimit floors
			while (Floors.Count > 0 && Floors[Floors.Count - 1].Meta.Unlocked == false) {
				Destroy(Floors[Floors.Count - 1].gameObject);
				Floors.RemoveAt(Floors.Count - 1);
			}

			//scroll to top

			if (!Scroll_Tower.enabled) {
				autoScrollTime = -1f;
			}
			if (autoScrollTime >= 0f) {
				var pos = Scroll_Tower.normalizedPosition;
				pos.y = Mathf.Lerp(pos.y, 1f, Easing.StatefulPowerInOut(Time.time - autoScrollTime, Time.deltaTime, 4, 2f));
				Scroll_Tower.normalizedPosition = pos;

				// Stops when exactly at the top; the eased Lerp reaches 1 only once the easing
				// weight reaches 1.
				if (pos.y == 1f) {
					autoScrollTime = -1f;
				}
			}
		}

		//bonus active for store
		if (RT_BonusActive != null) {
			RT_BonusActive.gameObject.SetActive(Game.Technology.HasBonuses(Currency.Coins));
		}
		if (RT_BonusShopActive != null) {
			RT_BonusShopActive.gameObject.SetActive(Shop_DoubleRent.PurchaseCount > 0);
		}

		if(BTN_Shop != null) {
			bool isAny = false;
			for (int i = 0; i < ShopItems.Length; i++) {
				if (!ShopItems[i].IsComplete)
					isAny = true;
			}
			BTN_Shop.gameObject.SetActive(isAny);
		}
	}

	public void LateUpdate() {
		if (IsActive) {

			var root = rectTransform;
			var room = (RectTransform)transform.parent;

			//force layout ok
			LayoutRebuilder.ForceRebuildLayoutImmediate(room);

			var rootRect = root.rect;
			var roomRect = room.rect;
			// The visible band is where the room and this root overlap, shrunk by half a unit at
			// each edge.
			var max_world = Mathf.Min(room.TransformPoint(roomRect.max).y, root.TransformPoint(rootRect.max).y) - 0.5f; //max of both containers
			var min_world = Mathf.Max(room.TransformPoint(roomRect.min).y, root.TransformPoint(rootRect.min).y) + 0.5f;

			for (int i = 0; i < Floors.Count; i++) {
				var floor = Floors[i];

				floor.SetClipping(max_world, min_world);
			}

			Scaffolding.Contents.gameObject.SetActive(Scaffolding.IsInitialised && GetNotClipped((RectTransform)Scaffolding.transform, max_world, min_world));

			if (Background != null)
				Background.enabled = Background.rectTransform.position.y > min_world;

			if (Sky != null)
				Sky.LateUpdate();

			if (PANEL_Offer != null) {
				//cool move in
				PANEL_Offer.SetVisible(Stars.GetOffsetY() >= 100f);
				PANEL_Offer.SetVisibleL(Stars.GetOffsetY() / 100f);
			}



			ZzzParticles.gameObject.SetActive(!Game.Coordinator.IsOverlayActive); //yucky for performance
		}
	}

	[ContextMenu("Auto Scroll")]
	public void AutoScroll() {
		BeginAutoScroll();
	}
	public void BeginAutoScroll(float delay = 0f) {
		// A delay sets the start time in the future; the stateful easing gets a negative elapsed
		// time until then.
		autoScrollTime = Time.time + delay;
	}

	public static bool GetNotClipped(RectTransform srt, float screenTop, float screenBot) {
		var rect = srt.rect;
		var max = srt.TransformPoint(new Vector3(0f, rect.yMax, 0f));
		var min = srt.TransformPoint(new Vector3(0f, rect.yMin, 0f));

		// True if any part of the rect's vertical span overlaps the band between screenBot and
		// screenTop.
		return max.y > screenBot && min.y < screenTop;
	}

	#region api
	/// <summary>
	/// Requires that the tower has slime up until floorId. 
	/// </summary>
	/// <returns>The floor.</returns>
	/// <param name="floorId">Floor identifier.</param>
	public UITowerFloor RequireFloor(int floorId) {
		// Builds every missing floor up to floorId; if meta runs out first, Floors[floorId] below
		// is out of range.
		while (floorId >= Floors.Count) {
			var meta = Game.Slime.GetSlimeMeta(floorId);

			//no more floors to make
			if (meta == null)
				break;

			//instantiate a floor. insert it at position of the template
			var floor = TowerSlicePrefab.Instantiate(TowerSlicePrefab.transform.parent, false);
			// New floors take the template's sibling index, pushing earlier floors and the
			// template below them.
			floor.transform.SetSiblingIndex(TowerSlicePrefab.transform.GetSiblingIndex());
			floor.gameObject.SetActive(true);

			floor.Initialise(this, meta);
			Floors.Add(floor);
		}

		return Floors[floorId];
	}
	/// <summary>
	/// Gets a floor based on floor-id. Will throw null ref if that floor doesnt exist
	/// </summary>
	/// <returns>The floor.</returns>
	/// <param name="floorId">Floor identifier.</param>
	public UITowerFloor GetFloor(int floorId) {
		if (floorId < 0)
			Debug.LogError("Attempted to get floor " + floorId);
		return floorId < Floors.Count ? Floors[floorId] : null;
	}
	/// <summary>
	/// Returns the top most floor in the game
	/// </summary>
	/// <returns>The top floor.</returns>
	public UITowerFloor GetTopFloor() {
		return Floors[Floors.Count - 1];
	}

	/// <summary>
	/// Gets stuff about a given slime come floor-id, using the game-singleton instance
	/// </summary>
	/// <returns>The slime meta.</returns>
	/// <param name="floorId">Floor identifier.</param>
	public SlimeMeta GetSlimeMeta(int floorId) {
		return global::Game.Instance.Slime.GetSlimeMeta(floorId);
	}

	public bool CanAfford(SliceCost cost) {
		return global::Game.Instance.Slime.CanAfford(cost);
	}

	public Number GetConsumeN(SliceCost cost, bool cap = true) {
		return global::Game.Instance.Slime.GetConsumeN(cost, cap);
	}
	#endregion

	#region bonus info UI
	/// <summary>
	/// Notifies that we tapped the hide bonus button anywhere
	/// </summary>
	public void NotifyHideBonuses() {
		for (int i = 0; i < Floors.Count; i++) {
			var floor = Floors[i];

			// Compares a floor to the tower itself, so no floor is ever skipped here.
			if (floor == this) continue; //obviously dont include this one

			var bonusUI = floor.BonusesUI;
			if (bonusUI == null) continue;

			bonusUI.Hide();
		}
	}
	/// <summary>
	/// If the canvas is being tapped, an item fired this event. Flashing needs to stop on that item
	/// </summary>
	private UITowerFloor lastTapped;
	/// <summary>
	/// The time of last tap
	/// </summary>
	private float lastTappedTime;
	/// <summary>
	/// Notifies that we want the floor to not be flashing for now
	/// </summary>
	/// <param name="floor">Floor.</param>
	public void NotifyTap(UITowerFloor floor) {
		lastTapped = floor;
		lastTappedTime = Time.time;
	}

	/// <summary>
	/// True if the given floor should be flashing to show bonuses
	/// </summary>
	/// <returns><c>true</c>, if should flash was gotten, <c>false</c> otherwise.</returns>
	/// <param name="floor">Floor.</param>
	public bool GetShouldFlash(UITowerFloor floor) {
		// No flashing in the first 0.1s after activation.
		if (!IsActive || TimeSinceActivation < 0.1f) return false;

		//if tapped in the last 2 sec, make sure dont show bonus popups
		return floor != lastTapped || Time.time - lastTappedTime > 2f;
	}
	#endregion

	public void ShowInformation(UITowerFloor floor) {
		DLG_Slimeopedia.Initialise(floor.FloorId);
		DLG_Slimeopedia.NavigateToSelf();
	}

	#region world activation-deactivation updates
	public override void BGUpdate() {
		if (PANEL_Offer != null) {
			PANEL_Offer.Initialise(Scene.Instance.AdvertManager.GetItem(this));

			if (OImg_Double != null) {
				// The double-rent card shows only while that offer is displayed and the next floor
				// can't be afforded.
				OImg_Double.enabled = PANEL_Offer.Item == Offer_DoubleRent
					&& !Game.Slime.CanAfford(Scaffolding.Cost_Build());
			}
		}
		base.BGUpdate();
	}
	#endregion

	#region stats notifications

	public override int GetNotificationCount() {
		int sum = base.GetNotificationCount();

		//show-able
		if (PANEL_Offer != null && PANEL_Offer.IsNotable)
			sum++;

		//show-able
		if (Scaffolding.CanAffordNextFloor())
			sum++;

		return sum;
	}
	#endregion

	#region buttons
	public void ToggleStore() {
		var shop = Game.GameUI.DLG_Shop;
		shop.Initialise(null, ShopItems);
		shop.Show();
	}
	#endregion

	public override TechItem GetOffer() {
		// No offer until the fifth slime has been unlocked for 10 seconds; TimeSinceUnlock must be
		// negative or small before then.
		if (Game.Slime.GetSlimeMeta(4).TimeSinceUnlock < 10f) return null; //let them see shit first, otherwise confusing t b h

		if (Game.Technology.Bonuses.Count == 0)
			return Offer_DoubleRent;
		else
			return null;
	}
}
