/*
 * Drives the insight world screen. LateUpdate makes a UI object for each Game.Insight stage
 * lacking one, hides stage content outside the visible band, pushes text and sets the drill button
 * from the drill state. BeginDrilling and ForceBeginDrill start a drill through Game.Energy and
 * move to the energy screen. BGUpdate and GetNotificationCount sum over the Stages list, the tabs
 * and the offer panel.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;



    public class UIWInsightPen : UIWorld
    {
		public DynamicTextSet DynamicText;
		public RectTransform Panel_Tutorial;
		public RectTransform Panel_NextArea;
		public RectTransform Panel_History;
        public UIOffer PANEL_Offer;
		public TechItem Offer_JourneyTech;
		public RectTransform RT_BonusActive;

		//Stages Scroll
		public ScrollRect StagesScroll;
		public List<UIInsightStage> Stages = new List<UIInsightStage>();
		public UIInsightStage[] StagePrefabs;
		public UIActionButton BTN_NewLocation;

		//Drill
		public RectTransform RT_Drill;
		public UIActionButton BTN_Drill;
		public Text TXT_DrillCue;

		//Tabbar
    	public GUITabManagerGat TabManager;

        public void Awake()
        {
            base.Awake();
			DynamicText.Initialise();
			// The drill panel starts hidden; LateUpdate decides when it shows.
			if(RT_Drill != null) RT_Drill.gameObject.SetActive(false);
        }

		/// <summary>
		/// Hides every stage prefab.
		/// </summary>
		public void Initialise()
		{
			for (int i = 0; i < StagePrefabs.Length; i++)
				StagePrefabs[i].gameObject.SetActive(false);
		}

        public override void Activate()
        {
            Game.SetWorld(Game.Insight);
            base.Activate();
        }

		public void LateUpdate()
		{
			//Update Display
			WInsightPen insight = Game.Insight;

			RectTransform scroll = (RectTransform)StagesScroll.transform;
			RectTransform panelRect = (RectTransform)transform.parent;

			Rect boundsScroll = scroll.rect;
			Rect boundsPanel = panelRect.rect;
			// The visible band is the overlap of the parent panel and the scroll view in world Y,
			// inset by 0.5 on each side.
			float boundMaxY = Mathf.Min(panelRect.TransformPoint(boundsPanel.max).y, scroll.TransformPoint(boundsScroll.max).y) - 0.5f;
			float boundMinY = Mathf.Max(panelRect.TransformPoint(boundsPanel.min).y, scroll.TransformPoint(boundsScroll.min).y) + 0.5f;

			for (int i = 0; i < insight.Stages.Count; i++)
			{
				InsightStage iStage = insight.Stages[i];

				//Create game object to show this
				if (iStage.UIStage == null)
				{
					// The stage object is cloned from its mission's prefab under that prefab's
					// parent. It is linked back to the stage so later frames skip creation.
					WInsightPen.MissionData mission = insight.GetMission(iStage.Mission.MissionId);

					UIInsightStage prefab = mission.StagePrefab;
					UIInsightStage obj = UnityExt.Instantiate(prefab, prefab.transform.parent, true, true);
					// Sibling index 1 keeps the new stage just after the tab bar.
					obj.transform.SetSiblingIndex(1); // After tabbar

					obj.Initialise(this, iStage);
					iStage.UIStage = obj;
				}

				//Displacement mods
				if(iStage.UIStage != null)
				{
					RectTransform t = iStage.UIStage.Panel_Content;
					// Content is active only while it is not clipped by the band.
					bool clip = UIWSlimeTower2.GetNotClipped(t, boundMaxY, boundMinY);
					t.gameObject.SetActive(clip);
				}
			}

			// Income is shown per minute.
			DynamicText.SetDynamic("HistoryIncome", UIGame.StringifyValue(insight.HistoryIncome * 60, false, 4));
			
			DynamicText.SetDynamic("DrillCost", UIGame.StringifyValue(Game.Energy.Cost_LevelNexus().Amount, false, 4));
			DynamicText.SetDynamic("DrillCue", Game.Stats.PrestigeCount == 0 ? "Inspect" : "Power Up");

			DynamicText.Push();

			//Drilling
			if(RT_Drill != null)
			{
				if (Game.Energy.IsDrilling)
				{
					// While drilling, the panel shrinks from 1 to 0.8 between 0.1s and 0.5s, then
					// hides from 0.5s on.
					float time = Game.Energy.TimeSinceDrill;
					RT_Drill.gameObject.SetActive(time < 0.5f);
					RT_Drill.localScale = Vector3.one * Easing.PowerIn(1f, 0.8f, 3f, Mathf.InverseLerp(0.1f, 0.5f, time));
				}
				else if (Game.Energy.IsDrillDone)
					RT_Drill.gameObject.SetActive(false);
				else
				{
					// Outside drilling and drill-done, the panel shows only when the drill is
					// ready.
					bool drillReady = Game.Energy.IsDrillReady;
					RT_Drill.gameObject.SetActive(drillReady); //Bring back for visual appeal
					if(drillReady) BTN_Drill.SetData(drillReady ? Number.One : Number.Zero);
				}
			}

			if(RT_BonusActive != null)
				RT_BonusActive.gameObject.SetActive(Game.Technology.HasBonuses(Currency.Food));

			//Visual

			if (PANEL_Offer.IsAvailable)
                PANEL_Offer.SetVisible(!Game.Energy.IsDrillReady);
		}

		/// <summary>
		/// Before the first prestige the drill dialog opens first; afterwards the drill starts at
		/// once.
		/// </summary>
		public void BeginDrilling()
		{
			if(Game.Stats.PrestigeCount == 0)
				Game.ShowDrillDlg();
			else
				ForceBeginDrill();
		}

		public void ForceBeginDrill()
		{
			// On success the screen moves to the energy UI unless the coordinator intercepts. On
			// failure the coordinator is told which resource is needed only if the level cost is
			// unaffordable.
			if (Game.Energy.BeginDrill())
			{
				if(!Game.Coordinator.InterceptDrillStart())
					Game.GameUI.EnergyUI.AttemptNavigateToSelf();
			}
			else
			{
				ResourceSet Cost = Game.Energy.Cost_LevelNexus();
				if(!Game.CanAfford(Cost))
					Game.Coordinator.NotifyResourceRequired(Cost.ResourceId);
			}
		}

		public override Currency GetDesiredResource(int resourceId)
		{
			// Slot 0 maps to Food, slot 1 to PrestigeActive, and any other slot to None.
			return resourceId == 0 ? Currency.Food : resourceId == 1 ? Currency.PrestigeActive : Currency.None;
		}

		public override void BGUpdate()
		{
			for (int i = 0; i < Stages.Count; i++)
				Stages[i].BGUpdate();
			
			for (int i = 0; i < TabManager.Tabs.Count; i++)
				TabManager.Tabs[i].BGUpdate();

			if(Button != null)
				Button.gameObject.SetActive(Game.Insight.IsUnlocked);

			if(PANEL_Offer != null)
                PANEL_Offer.Initialise(Scene.Instance.AdvertManager.GetItem(this));

			base.BGUpdate();
		}

		public override int GetNotificationCount()
		{
			//Missions + the done bonus
			int count = base.GetNotificationCount();

			if (PANEL_Offer.IsNotable)
                count++;

			for (int i = 0; i < Stages.Count; i++)
				count += Stages[i].GetNotificationCount();

			// Each of the first three mission slots adds one when its cost is affordable.
			for (int i = 0; i < 3; i++)
			{
				int missionId = Game.Insight.GetMissionId(i);
				WInsightPen.MissionData mission = Game.Insight.GetMission(missionId);
				if(Game.CanAfford(mission.Cost))
					count ++;
			}

			if(Game.Energy.IsDrillReady)
			{
				// dismissedNotifC is capped to the count before the drill-ready extra is added.
				dismissedNotifC = Mathf.Min(dismissedNotifC, count);
				count ++;
			}

			return count;
		}

		public UITabGather GetActiveTab()
		{
			return TabManager.Active;
		}

		public override TechItem GetOffer()
		{
			// The journey tech offer is returned only once Larvae level reaches 3.
			return Game.Larvae.Level < 3 ? null : Offer_JourneyTech;
		}
    }
