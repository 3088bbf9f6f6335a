/*
 * Shows the frog and larvae tab. Each frame, Update reads the larvae level, cost and evolution
 * from Game. It resizes the evolution charge icons and production icons to match, animates buttons
 * and a worker queue, and pushes text values to DynamicText. LevelUp, LevelAll and Evolve carry
 * out the player's actions. Evolve opens the evolution overlay, and while that overlay is active
 * UpdateWorkers holds the worker cycle still. cache_Level is reset on Activate so the level texts
 * rebuild on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using UnityEngine.Analytics;

public class UIWLarvae : UIWorld
{
	public DynamicTextSet DynamicText;
	public UIEmployee[] Employees;
	public Button BTN_Explore;
	public RectTransform RT_Production;
	public UIActionButton BTN_Evolve;
	public UIActionButton BTN_Level;

	public RectMask2D ContentMask;

	public IncomeDisplay IncomeDisplay;
	public UIOffer PANEL_Offer;
	public TechItem Offer_BuffetTech;
	public Image OImg_Buffet;
	
	public AnimationCurve ANIM_WorkerQueue;
	public AnimationCurve ANIM_WorkerOut;
	public FrogAnim FrogAnim;
	public Sprite[] WorkerResources;
	public UILWorker WorkerPrefab;
	public FrogAnim.FrogLevel[] FrogLevels;

	[Header("Evo charges")]
	public Image ChargePrefab;
	public Sprite ChargeFilling, ChargeFull;
	public Color ChargeTransBColor = Color.white, ChargeTransColor = Color.white;

	[Header("Production queue")]
	public Image ProductionPrefab;

	/// <summary>
	/// Starting above 1.5 makes the first non-evolving UpdateWorkers trim the workers and restart
	/// the cycle at once.
	/// </summary>
	private float workerTimer = 1000;
	private List<UILWorker> workers = new List<UILWorker>();
	private List<Image> charges = new List<Image>(), productions = new List<Image>();
	
	/// <summary>
	/// Key of the last text refresh; -1 matches no key, so the next frame always refreshes.
	/// </summary>
	private int cache_Level = -1;
	/// <summary>
	/// Smoothed queue length. It moves one unit per second toward the level clamped to 0..3.
	/// </summary>
	private float queueSize = 1;

	public int Evolution
	{
		get { return Game.Instance.Larvae.Evolution; }
	}

	[ContextMenu("SendToFrog")]
	public void SendToFrog()
	{
		FrogAnim.FrogLevels = FrogLevels;
	}

	/// <summary>
	/// The prefabs are hidden because they only serve as templates for clones under the same
	/// parent.
	/// </summary>
	public void Awake()
	{
		base.Awake();

		DynamicText.Initialise();
		WorkerPrefab.gameObject.SetActive(false);
		ChargePrefab.gameObject.SetActive(false);
		ProductionPrefab.gameObject.SetActive(false);

		for(var i = 0; i < Employees.Length; i++)
		{
			Employees[i].Initialise(i);
		}
	}

	public override void Activate()
	{
		Game.SetWorld(Game.Larvae);
		base.Activate();

		cache_Level = -1;

		// new animation is not backwards compatible
		if(Evolution != WLarvaeFrog.GetEvolutionId())
		{
			Evolve();
		}
	}

	public void Update()
	{
		base.Update();

		var noSecondTimer = false;
		var cost = Game.Larvae.Cost_Level();
		// When the level already belongs to a later evolution than the stored one, the stored
		// evolution is shown with every segment filled. Example: 5 segments gives evoLevel 5.
		var evoId = WLarvaeFrog.GetEvolutionId(Game.Larvae.Level, out var evoLevel);
		var rollback = evoId != Evolution;
		if(rollback)
		{
			evoId = Evolution;
			evoLevel = WLarvaeFrog.GetSegmentCount(evoId);
		}

		var evoCount = WLarvaeFrog.GetSegmentCount(evoId);
		// Texts wait 0.2 s after a level-up, the same delay the newest charge waits before
		// filling.
		if (Game.Larvae.TimeSinceLevelUp > 0.2f)
		{
			// Adding 63 makes the key differ between rollback and normal display at the same
			// level. Example: level 10 gives key 73 in rollback and 10 after evolving, so the
			// texts refresh.
			var cacheLevel = Game.Larvae.Level + (rollback ? 63 : 0);
			if (cache_Level != cacheLevel)
			{
				cache_Level = cacheLevel;

				var costAmount = cost.Amount;
				var textCost = DynamicText.GetDynamic("LevelCost");
				textCost.SetValue(UIGame.StringifyValue(costAmount, false, 4));
				textCost.SetEnabledGO(!rollback);
				DynamicText.SetDynamic("LevelCur", cost.ResourceName);
				DynamicText.SetDynamic("EvoId", evoId + 1);
				DynamicText.SetDynamic("EvoP", rollback ? "Ready!" : (evoLevel + " / " + evoCount));
			}
		}

		var prodC = Game.Larvae.GetSpawnPerSecond();
		// Rates below ten are shown per minute. Example: 0.5 per second becomes "30" with "min".
		var displayIsTime = prodC < Number.Ten;
		DynamicText.SetDynamic("ProdC", UIGame.StringifyValue(prodC * (displayIsTime ? Number.Sixty : Number.One), false, 4));
		DynamicText.SetDynamic("ProdT", displayIsTime ? "min" : "sec");

		while (charges.Count < evoCount)
		{
			charges.Add(UnityExt.Instantiate(ChargePrefab, ChargePrefab.transform.parent, true, true));
		}
		while(charges.Count > evoCount)
		{
			Destroy(charges[charges.Count - 1].gameObject);
			charges.RemoveAt(charges.Count - 1);
		}

		for (var i = 0; i < charges.Count; i++)
		{
			var charge = charges[i];
			
			// t of 0 means a full charge, -1 an empty one, and values in (0,1] a filling one. The
			// newest charge stays empty for 0.2 s, then t falls from 1 to 0 over 0.5 s.
			var t = i < evoLevel ? 0f : -1f;
			if(i == evoLevel - 1)
			{
				if (Game.Larvae.TimeSinceLevelUp < 0.2f)
				{
					t = -1;
				}
				else if(Game.Larvae.TimeSinceLevelUp < 0.7f)
				{
					t = 1f - Mathf.InverseLerp(0f, 0.5f, Game.Larvae.TimeSinceLevelUp - 0.2f);
				}
			}

			if(rollback)
			{
				// In rollback every charge ramps toward 1, staggered by 0.05 s per index. Charge 0
				// ramps 0.6–0.9 s after the level-up and charge 2 ramps 0.7–1.0 s.
				t = Mathf.Lerp(t, 1, Mathf.InverseLerp(0.4f, 0.7f, Game.Larvae.TimeSinceLevelUp - (i * 0.05f) - 0.2f));
			}
			
			if (t > 0)
			{
				charge.sprite = ChargeFilling;
				charge.color = Color.Lerp(ChargeTransColor, Color.Lerp(Color.white, ChargeTransBColor, Mathf.InverseLerp(0.7f, 1f, t)), Easing.PowerOut(0f, 1f, 2, Mathf.InverseLerp(0, 0.8f, t)));
			}
			else
			{
				// Negative t restores the prefab's original, empty sprite.
				charge.sprite = t >= 0 ? ChargeFull : ChargePrefab.sprite;
				charge.color = Color.white;
			}
		}

		UpdateProductionQueue();
		for(var i = 0; i < productions.Count; i++)
		{
			var prod = productions[i];
			// Slime ids start at 1, so icon i shows slime i+1. Locked slimes are drawn black.
			var meta = Game.Slime.GetSlimeMeta(i + 1);
			prod.color = meta.Unlocked ? Color.white : Color.black;
			var scale = Vector3.one;

			var ts = meta.LastPassive.TimeSince;
			if(ts < 0.5f)
			{
				// A passive tick pulses the icon by up to 20% at sin(ts*20), fading to nothing at
				// 0.5 s. The blink sprite shows for the first 0.3 s.
				scale *= 1f + 0.2f * Mathf.Sin(ts * 20) * Mathf.InverseLerp(0.5f, 0, ts);
			}

			prod.sprite = ts < 0.3f ? meta.SpriteBlink : meta.Sprite;
			prod.transform.localScale = scale;
		}

		// calculate how many times we can level while spending the exact resource
		Number maxLevel = Number.Zero;
		// Each level cost is added to the container after being measured against the costs before
		// it. The loop ends at the first cumulative total the game cannot afford, or after 99
		// levels.
		var container = new ResourceContainer();
		for (var i = 0; i < 99; i++)
		{
			var tcost = Game.Larvae.Cost_Level(Game.Larvae.Level + i);
			maxLevel += Number.Clamp01(container.GetConsumeN(Game, tcost));
			container.Add(tcost);
			if (container.CanAfford(Game) == false)
			{
				break;
			}
		}

		var tm = Game.EstimateTimer(cost, Time.time - Game.Larvae.TimeSinceLevelUp);
		// Floors the clamped fraction to a whole percent. Example: 0.437 gives "43".
		var percS = Mathf.FloorToInt(Number.Clamp01F(Game.GetConsumeN(cost, true)) * 100f).ToString("0");
		DynamicText.SetDynamic("LevelPerc", percS);
		// With two or more levels affordable this shows a multiplier such as "x3"; otherwise it
		// shows the percentage.
		DynamicText.SetDynamic("LevelPercOrM", maxLevel >= Number.Two ? "x" + Number.Floor(maxLevel).ToString(2) : (percS + "%"));
		// The last slot of a segment (evoLevel == evoCount - 1) is labelled "Evolve".
		DynamicText.SetDynamic("LevelCue", evoLevel < evoCount - 1 ? "Level up" : "Evolve");

		UpdateWorkers();
		var btnAppear = 0.5f;
		var tmLarvae = Game.Larvae.TimeSinceLevel(1);
		var tmEvolve = Game.Larvae.TimeSinceLevel(Employees.Length);
		// Mode 0 lasts for 1.5 s after reaching the level equal to the employee count. Mode 1
		// shows Explore until the Insight mission is complete. Mode 2 shows the Evolve and Level
		// buttons.
		var btnMode = tmEvolve < 1.5f ? 0 : (!Game.Insight.HasCompletedMission ? 1 : 2);
		if(RT_Production != null)
		{
			// Raises the employee pivot from 0.5 to 0.7 as tmLarvae goes from 1.3 to 2 s.
			btnAppear += Easing.PowerInOut(0.2f, 0f, 4f, Mathf.InverseLerp(1.3f, 2f, tmLarvae));
			var pivAppear = Mathf.InverseLerp(1.7f, 2.2f, tmLarvae);
			RT_Production.gameObject.SetActive(pivAppear > 0);
			// The panel drops in 1.7–2.2 s after level 1, and the second factor collapses its
			// pivot to 0 between 1.5 and 2 s after the evolve level.
			RT_Production.pivot = new Vector2(0.5f, Easing.PowerOut(1.4f, 0.25f, 2f, pivAppear) * Easing.PowerInOut(1, 0f, 2f, Mathf.InverseLerp(1.5f, 2f, tmEvolve)));
			// During transitions, RequireFrame keeps frames coming and the content mask is
			// enabled.
			noSecondTimer |= pivAppear > 0 && pivAppear < 1;
		}
		for(var i = 0; i < Employees.Length; i++)
		{
			// Employees slide out with a 0.1 s stagger and hide once btnDis reaches 1, at 1.4 s +
			// 0.1·i.
			var btnDis = Mathf.InverseLerp(1f, 1.4f, tmEvolve - i * 0.1f);
			Employees[i].gameObject.SetActive(btnDis < 1);
			var tm0 = (RectTransform)Employees[i].transform;
			tm0.pivot = new Vector2(0.5f, btnAppear + Easing.PowerIn(0, -1f, 2f, btnDis));
		}
		if(BTN_Explore != null)
		{
			var btnExplDis = Mathf.InverseLerp(1.5f, 2f, tmEvolve);
			BTN_Explore.gameObject.SetActive(btnExplDis > 0 && btnMode == 1);
			var tm0 = (RectTransform)BTN_Explore.transform;
			tm0.pivot = new Vector2(0.5f, 0.5f + 2f * Easing.PowerOut(1f, 0, 2f, btnExplDis));
		}
		if(BTN_Evolve != null)
		{
			BTN_Evolve.gameObject.SetActive(btnMode == 2);
		}
		if (BTN_Level != null)
		{
			BTN_Level.gameObject.SetActive(btnMode == 2);
		}
		noSecondTimer |= tmEvolve > 0 && tmEvolve < 2;
		
		// refresh rate
		if (noSecondTimer)
		{
			Singleton<Scene>.Instance.TimeQuality.RequireFrame();
		}

		// The Evolve button is full when at least one level is affordable; otherwise it shows
		// segment progress. Example: 3 of 5 gives 0.6.
		if (BTN_Evolve != null) BTN_Evolve.SetData(maxLevel >= Number.One ? Number.One : (Number)((float)evoLevel / evoCount));
		if (BTN_Level != null) BTN_Level.SetData(rollback ? Number.Zero : Number.Clamp01(maxLevel));

		DynamicText.SetDynamic("EvolveMult", UIGame.StringifyValue(maxLevel, false, 4));

		DynamicText.Push();

		if (ContentMask != null)
		{
			ContentMask.enabled = noSecondTimer;
		}
	}

	/// <summary>
	/// A negative max spawn id is treated as 0. Each new icon takes the sprite of its 1-based slime
	/// id.
	/// </summary>
	private void UpdateProductionQueue()
	{
		var desired = Mathf.Max(0, Game.Larvae.GetMaxSpawnId());
		while (productions.Count < desired)
		{
			var prod = UnityExt.Instantiate(ProductionPrefab, ProductionPrefab.transform.parent, true, true);
			prod.sprite = Game.Slime.GetSlimeMeta(productions.Count + 1).Sprite;
			productions.Add(prod);
		}
		while (productions.Count > desired)
		{
			Destroy(productions[productions.Count - 1].gameObject);
			productions.RemoveAt(productions.Count - 1);
		}
	}

	/// <summary>
	/// floorId is 1-based. The queue is synced first so that ids from 1 to the max spawn id are
	/// valid.
	/// </summary>
	public Image GetProductionIcon(int floorId)
	{
		UpdateProductionQueue();
		return productions[floorId - 1];
	}

	public void NotifySpawn(int floorId, SlimeMeta.SpawnInfo data)
	{
		if (!IsActive) return;

		var img = GetProductionIcon(floorId);
		// we make sure the image is inside the content mask
		var msk = (RectTransform)img.transform.parent.parent; // should be the mask
		var mskRect = msk.rect;
		var mskLeft = msk.TransformPoint(mskRect.min).x;
		var mskRight = msk.TransformPoint(mskRect.max).x;
		var imgPos = img.transform.position;
		if(imgPos.x < mskLeft || imgPos.x > mskRight)
		{
			return;
		}


		var dsp = UnityExt.Instantiate(IncomeDisplay, transform, true, true);
		// The popup sits 30 units below the icon in the icon's local space.
		dsp.transform.position = img.transform.TransformPoint(Vector3.down * 30);
		dsp.AddAmount(data.Amount);
	}

	private void UpdateWorkers()
	{
		// prepare variables
		var isEvolving = Game.GameUI.Overlay_EvoFrog.IsActive;
		// While evolving, a timer below 0.5 stops at 0.5; otherwise it runs on to 1.5 and holds
		// there.
		if (isEvolving)
		{
			if(workerTimer < 0.5f)
			{
				workerTimer = Mathf.MoveTowards(workerTimer, 0.5f, Time.deltaTime);
			}
			else
			{
				workerTimer = Mathf.MoveTowards(workerTimer, 1.5f, Time.deltaTime);
			}
		}
		else
		{
			workerTimer += Time.deltaTime;
		}

		queueSize = Mathf.MoveTowards(queueSize, Mathf.Clamp(Game.Larvae.Level, 0, 3), Time.deltaTime);
		// At level 0, -10 makes the trim loop remove every worker and the add loop add none.
		var desiredCount = Game.Larvae.Level > 0 ? Mathf.CeilToInt(queueSize) : -10;

		// adjust count
		if (!isEvolving)
		{
			if (workerTimer >= 1.5)
			{
				// desiredCount queued workers plus one leaving worker are kept; the extras are
				// removed from the end.
				while (workers.Count > 0 && workers.Count >= desiredCount + 1)
				{
					Destroy(workers[workers.Count - 1].gameObject);
					workers.RemoveAt(workers.Count - 1);
				}

				workerTimer = 0f;
			}

			// add the final action for working (animate)
			const float ANIM_WORKER_AT = 0.9f;
			const float ANIM_WORKER_LENGTH = 0.667f;
			// The eat action plays while workerTimer is between 0.9 and about 1.567.
			var t = (workerTimer - ANIM_WORKER_AT) / ANIM_WORKER_LENGTH;
			if(t >= 0 && t < 1 && workers.Count > 0 && FrogAnim != null)
			{
				FrogAnim.PlayAction("eat", t);
			}

			if(desiredCount > 0)
			{
				while (workers.Count < desiredCount + 1)
				{
					var w = UnityExt.Instantiate(WorkerPrefab, WorkerPrefab.transform.parent, true, true);
					w.Resource.sprite = ArrayExt.SelectRandom(WorkerResources, 0, int.MaxValue);
					workers.Insert(0, w);
					// Since the timer was just reset below 100, one worker is inserted at the
					// front per cycle.
					if (workerTimer < 100)
					{
						break;
					}
				}
			}
		}

		// move path
		for (int i = 0; i < workers.Count; i++)
		{
			var w = workers[i];
			var tm = (RectTransform)w.transform;
			var pos = tm.anchorMin;
			if (i < desiredCount)
			{
				// Worker desiredCount-1 is the front of the queue. Example: queueSize 3 and
				// desiredCount 3 give posARange 1 (centre 0.5) for i=2 and 1/3 for i=0.
				var posARange = (i + 1 + (queueSize - desiredCount)) / queueSize;
				var posCenter = Mathf.Lerp(-0.1f, 0.5f, posARange);
				var posQueue = Mathf.Lerp(0.3f, 0, posARange);
				var visRange = Mathf.Lerp(1f, 0.7f, posARange);

				float posT;
				// Maps workerTimer 0.5–1.5 to 0–1. posT then rescales that between the worker's
				// queue offset and its visible range.
				float visT = Mathf2.UnlerpUnclamped(0.5f, 1.5f, workerTimer);

				posT = Mathf2.UnlerpUnclamped(posQueue, visRange, visT);

				w.gameObject.SetActive(true);
				w.SetWalker(posT >= 0 && posT < 0.8f);
				// Each worker steps forward by 0.6/queueSize toward its slot, shaped by the queue
				// curve.
				pos.x = Mathf.LerpUnclamped(posCenter - 0.6f / queueSize, posCenter, ANIM_WorkerQueue.Evaluate(Mathf.Clamp01(posT)));
			}
			else
			{
				const float ANIM_VISIBLE = 1f;
				var v = Mathf.InverseLerp(0, ANIM_VISIBLE, workerTimer);
				// The leaving worker walks off over the first second of the cycle and is hidden
				// once x reaches 1.1.
				pos.x = 0.5f + ANIM_WorkerOut.Evaluate(v);
				if(pos.x < 1.1f)
				{
					w.gameObject.SetActive(true);
					w.SetWalker(true);
				}
				else
				{
					w.gameObject.SetActive(false);
				}
			}
			tm.anchorMin = tm.anchorMax = pos;

			var en = i < desiredCount;
			if (i == desiredCount - 1)
			{
				// The front worker's load is reset from the prefab each frame. Between 1.2 and 1.5
				// s it shrinks to 0.1 scale and moves toward a point 50 units above the frog.
				var tmSrc = WorkerPrefab.Resource.rectTransform;
				var tmDst = w.Resource.rectTransform;
				var tA = Mathf.InverseLerp(1.2f, 1.5f, workerTimer);
				tmDst.localScale = tmSrc.localScale * Easing.PowerIn(1f, 0.1f, 2f, tA);
				tmDst.localPosition = tmSrc.localPosition;
				var move = tmDst.position;
				var towards = FrogAnim.transform.TransformPoint(0, 50, 0);

				move = Vector3.Lerp(move.XY(), towards.XY(), Easing.PowerInOut(0f, 1, 3f, tA)).Z(move.z);
				tmDst.position = move;
			}

			if (w.Resource.gameObject.activeSelf != en) w.Resource.gameObject.SetActive(en);
		}
	}

	public void MakeCoinDelivery(float delay, float flyDur, float duration)
	{
		if (charges.Count <= 0 || !IsActive) return;

		var g = Game;
		var ui = g.GameUI;
		var tg = ui.TowerUI.Button.transform;
		var resItem = g.GetResource(global::Currency.Coins);
		// Index of the newest charge in the current evolution. Example: starting level 10 and
		// level 13 give index 2, clamped to the existing charges.
		var charge = g.Larvae.Level - WLarvaeFrog.GetStartingLevel(g.Larvae.Evolution) - 1;
		var img = charges[Mathf.Clamp(charge, 0, charges.Count - 1)];
		var raw = transform.InverseTransformPoint(img.transform.position);

		// Five coins fly from an 80×200 area around that charge to the tower button, starting at
		// delay minus flyDur.
		ui.ResourceZoomerUI.AddInstance(new UIResourceZoomer.InstanceData(transform, tg, resItem.Icon, delay - flyDur, flyDur, 0.2f, duration)
		{
			FromArea = new Rect(raw.x - 40, raw.y - 100, 80, 200),
			SpreadArea = new Rect(-100, 50f, 200, 150f),
			SpreadPower = 2,
			Count = 5,

			ZoomStayPower = 1,
			ZoomPower = 1.5f,

			SizeMin = 60,
			SizeMax = 60,
		});
	}

	public void LevelUp(bool autoEvolve = false)
	{
		var levelledUp = Game.Larvae.LevelUp(!PANEL_Offer.IsAvailable);

		if (BTN_Level != null)
		{
			BTN_Level.NotifyUse(levelledUp);
		}

		// A failed level-up opens the offer panel if one is available and no overlay is showing.
		// Otherwise autoEvolve starts an evolution that is due.
		if(levelledUp == false && PANEL_Offer.IsAvailable && !UIOverlay.IsAnyActive)
		{
			PANEL_Offer.Toggle();
		}
		else if(autoEvolve && Evolution != WLarvaeFrog.GetEvolutionId())
		{
			Evolve();
		}
	}

	public void LevelAll()
	{
		int i = 0;
		// Stops after 100 levels or at the first unaffordable cost. The button is told whether any
		// level was attempted.
		for (; i < 100; i++)
		{
			if (!Game.CanAfford(Game.Larvae.Cost_Level())) break;
			Game.Larvae.LevelUp(true);
		}

		if (BTN_Level != null)
		{
			BTN_Level.NotifyUse(i > 0);
		}
	}

	public void Evolve()
	{
		bool did = false;
		// Runs only when the stored evolution differs from the one the current level calls for.
		if (Evolution != WLarvaeFrog.GetEvolutionId())
		{
			var g = Game.Instance;
			try
			{ // plausible crash
				// Analytics failures are swallowed so the overlay still opens.
				UnityEngine.Analytics.Analytics.CustomEvent("frogevo", new Dictionary<string, object>
				{
					{ "flevel", g.Larvae.Level },
					{ "fevo", g.Larvae.Evolution },
					{ "atimeh", (float)g.Stats.ActiveGameTime.TotalHours },
					{ "ptimeh", (float)g.Stats.TimeSincePrestige.TotalHours },
				});
			}
			catch { }

			// animate someshit
			var overlay = Game.GameUI.Overlay_EvoFrog;
			overlay.Initialise(FrogAnim);
			overlay.NavigateToSelf();
			overlay.Delay(1.3f);
			did = true;
		}

		if(BTN_Evolve != null)
		{
			BTN_Evolve.NotifyUse(did);
		}
	}

	public void EvolveOrLevel()
	{
		LevelUp(true);
	}

	public void ShowInfo()
	{
		Game.ShowMessage("Hatchery", "Rooms for these slimes are being built automatically!\n\nLevelling up frog will build more rooms per minute. Evolving frog builds higher level hotel rooms! Floor to add a room to is random!", null, null, "OK");
	}

	public override void BGUpdate()
	{
		if(PANEL_Offer != null)
		{
			PANEL_Offer.Initialise(Singleton<Scene>.Instance.AdvertManager.GetItem(this));
			if(OImg_Buffet != null)
			{
				// The buffet image shows only for the buffet offer while the next level is
				// unaffordable.
				OImg_Buffet.enabled = PANEL_Offer.Item == Offer_BuffetTech && !Game.CanAfford(Game.Larvae.Cost_Level());
            }
		}

		base.BGUpdate();
	}

	public override Currency GetDesiredResource(int resourceId)
	{
		// Unlike the base class, slot 0 is coins and slot 1 larvae. Other ids return the enum's
		// zero value.
		return resourceId == 0 ? global::Currency.Coins : resourceId == 1 ? global::Currency.Larvae : 0;
	}

	public override int GetNotificationCount()
	{
		var i = base.GetNotificationCount();
		// One extra notification each for a notable offer and for an affordable next level.
		if (PANEL_Offer.IsNotable)
		{
			i++;
		}
		if (Game.CanAfford(Game.Larvae.Cost_Level()))
		{
			i++;
        }
		return i;
	}

	public override TechItem GetOffer()
	{
		// The buffet offer appears only from level 3.
		return Game.Larvae.Level >= 3 ? Offer_BuffetTech : null;
	}
}
