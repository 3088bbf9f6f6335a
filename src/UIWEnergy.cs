/*
 * Drives the energy world screen: each frame Update copies state from Game.Energy into dynamic
 * text, the slider fill, the drill tab and drill panel animation, the ability and upgrade rows and
 * the hydra heads. Player actions (LevelUp, ForceComplete, BuyEnergy, Invoke) call into
 * Game.Energy or Game.Technology and then react with an offer, a dialog or resource zoom effects.
 * BGUpdate refreshes the offer panel, the world button's visibility and the ambient clip before
 * deferring to the base class. Update depends on DynamicText and the ability items having been
 * initialised in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;



    public class UIWEnergy : UIWorld
    {
				public AudioClip Sound_Drill;
				public AudioClip Sound_ReadyAmbient;

				public DynamicTextSet DynamicText;
        public Slider[] SLD_Energy;
		public UIActionButton BTN_LevelUp;    //Prepare Drill
		public RectTransform TRANS_LevelUp;
		public RectTransform TRANS_MaxLevel;
		public UIActionButton BTN_Energy;
		/// <summary>
		/// Created lazily on the first UpdateBar call, which caches the energy button's
		/// RectTransform layout.
		/// </summary>
		private RectTransformInfo btn_EnergyInfo;

        public UIOffer PANEL_Offer;
		public TechItem Offer_EnergySml;
		public TechItem Offer_EnergyLrg;
		public TechItem[] ShopItems;
		public Image OImg_AdWatch; //show on buttons with ads if cant afford

		public HydraAnim[] HydraHeads;
		public UIAbilityItem[] Abilities;
		public UIAbilityItem[] Upgrades;
		public Material HydraMaterial;
		public Texture2D[] HydraTextures;
		public Button BTN_Upgrades;

		public GUISubManager SubManager;
		public UITab TAB_Energy;
		public UITab TAB_Drill;
		public RectTransform PANEL_Background;
		public RectTransform PANEL_Drill;
		public RectTransform PANEL_Driller;
		public RectTransform RT_DrillCompleteBtn;
		public CaveWalls CaveWalls;

		public Graphic PayGlowPrefab;

		public Text TXT_Title;

		/// <summary>
		/// Null entries in Abilities and Upgrades are skipped here and in Update. Both tabs start
		/// hidden; Activate and Update navigate to them later.
		/// </summary>
		public void Awake()
		{
			base.Awake();
			DynamicText.Initialise();

			for (int i = 0; i < Abilities.Length; i++)
				if(Abilities[i] != null) Abilities[i].Initialise(this);
			for (int i = 0; i < Upgrades.Length; i++)
				if(Upgrades[i] != null) Upgrades[i].Initialise(this);

			TAB_Energy.gameObject.SetActive(false);
			TAB_Drill.gameObject.SetActive(false);
		}

        /// <summary>
        /// The world is set before the tab choice so the drilling check reads the energy world. The
        /// hydra texture cycles with prestige count, e.g. 5 prestiges with 3 textures gives index
        /// 2.
        /// </summary>
        public override void Activate()
        {
            Game.SetWorld(Game.Energy);

			if(SubManager != null)
			{
				if(Game.Energy.IsDrilling)
					TAB_Drill.AttemptNavigateToSelf();
				else
					SubManager.SendBack();
			}

			if(HydraMaterial != null)
				HydraMaterial.mainTexture = HydraTextures[Game.Stats.PrestigeCount % HydraTextures.Length];

            base.Activate();
        }

		/// <summary>
		/// Shows the energy button only while a UITEnergySub is active. It then glides from the
		/// last active sub's ProgressRect to the current one's.
		/// </summary>
		public void UpdateBar()
		{
			// Must exist before Apply and the position write below.
			if(btn_EnergyInfo == null)
				btn_EnergyInfo = new RectTransformInfo((RectTransform)BTN_Energy.transform);

			UITEnergySub active = SubManager.Active as UITEnergySub;
			UITEnergySub lastActive = SubManager.LastActive as UITEnergySub;

			// Blend factor: the active sub's activation if there is one, else the fading last
			// sub's inverse activation, else 1.
			float allocAct = active != null ? active.GetActivation() : lastActive != null ? (1f - lastActive.GetActivation()) : 1f;

			btn_EnergyInfo.Transform.gameObject.SetActive(active != null);
			if (active != null)
			{
				btn_EnergyInfo.Apply(null);

				btn_EnergyInfo.Transform.localPosition = Vector3.Lerp(lastActive != null ? lastActive.ProgressRect.localPosition : btn_EnergyInfo.Transform.localPosition
					, active != null ? active.ProgressRect.localPosition : btn_EnergyInfo.Transform.localPosition, Easing.PowerInOut(0f, 1f, 3f, allocAct));
			}
		}

        public void Update()
        {
            base.Update();

			TXT_Title.text = Game.Energy.IsDrilling ? "Drilling" : "The Big Boss";

			ResourceSet Cost = Game.Energy.Cost_LevelNexus();

			//Main Dynamic
			TimeSpan timeTillLevel = Game.EstimateTimer(Cost);
			DynamicText.SetDynamic("EnergyCur", Stringify(Game.Energy.Energy.GetDisplayAmount(true)));
			DynamicText.SetDynamic("EnergyCap", Stringify(Game.Energy.GetCapacity()));
			// Not clamped, so energy above capacity shows over 100, e.g. 450 of 600 gives "75".
			DynamicText.SetDynamic("EnergyPerc", (((Number)Game.Energy.Energy / Game.Energy.GetCapacity()).ValueD * 100.0).ToString("0"));
			DynamicText.SetDynamic("EnergyGen", UIGame.StringifyValue(Game.Energy.GetIncomePerSecond() * 60, false, 4));

			DynamicText.SetDynamic("Level", UIGame.StringifyValue(Game.Energy.NexusLevel, false));
			// Clamped to 0..1 then floored, so 0.996 shows 99 and only a full cost shows 100.
			DynamicText.SetDynamic("LevelPerc", Mathf.FloorToInt(Game.GetConsumeN(Cost, true).Clamp01F() * 100).ToString());
			// A zero or negative estimate means the cost is already covered.
			DynamicText.SetDynamic("LevelTimer", timeTillLevel <= TimeSpan.Zero ? "Ready" : UIGame.StringifyTime(timeTillLevel));
			DynamicText.SetDynamic("LevelCost", UIGame.StringifyValue(Cost.Amount, false, 4));
			DynamicText.SetDynamic("LevelCur", Cost.ResourceName);

			// Anything under one second left shows "Ready" instead of a countdown.
			DynamicText.SetDynamic("Timer",  Game.Energy.TimeTillDrillEnd < 1f ? "Ready" : UIGame.StringifyTime(TimeSpan.FromSeconds(Game.Energy.TimeTillDrillEnd)));
            // Push runs only after every key has been set for this frame.
            DynamicText.Push();
			UpdateBar();

			bool isDrilling = Game.Energy.IsDrilling;
			// Navigation fires only when drilling and the tab state disagree, not every frame.
			if(isDrilling != TAB_Drill.IsActive)
			{
				if(isDrilling)
					TAB_Drill.NavigateToSelf();
				else
					TAB_Drill.SendBack();
			}

			//Drill show/hide
			float drillTime = Mathf.Min(TAB_Drill.TimeSinceActivation, Game.Energy.TimeSinceDrill);
			// drillTime takes the smaller of both clocks, so the animation restarts when either
			// resets. allocate ramps 0 to 1 between 0.7s and 1.1s, e.g. 0.9s gives 0.5.
			float allocate = Mathf.InverseLerp(0.7f, 0.7f + 0.4f, drillTime);

			if(PANEL_Background != null)
				PANEL_Background.gameObject.SetActive(!TAB_Drill.IsActive);

			if(PANEL_Drill != null)
			{
				PANEL_Drill.gameObject.SetActive(TAB_Drill.IsActive);

				if (TAB_Drill.IsActive)
				{
					RectTransform driller = PANEL_Driller;
					// Slides the driller up from y=1000 to 0 with an ease-out of power 1.5.
					driller.anchoredPosition = new Vector2(0f, Easing.PowerOut(1000f, 0f, 1.5f, allocate));

					{
						// After the slide ends, the driller wobbles up to 2 degrees on a sine at
						// 52 rad/s.
						if(drillTime > 0.7f + 0.4f)
							driller.localRotation = Quaternion.AngleAxis(2f * Mathf.Sin((drillTime - (0.7f + 0.4f)) * 52f), Vector3.forward);
					}
				}
			}

			// Uses the same allocate as the driller slide, so both move together.
			if (CaveWalls != null)
				CaveWalls.UpdateMesh(allocate);

			if(RT_DrillCompleteBtn != null)
				RT_DrillCompleteBtn.gameObject.SetActive(Game.Stats.PrestigeCount >= 1);

			//Abilities
			for (int i = 0; i < Abilities.Length; i++)
			{
				UIAbilityItem item = Abilities[i];
				if(item == null)
					continue;

				// Refreshes the meta from Game.Energy by ability name. Names not listed keep their
				// current meta.
				switch (item.Meta.Name)
				{
					case "Coins": item.SetMeta(Game.Energy.Meta_Coins()); break;
					case "Eggs": item.SetMeta(Game.Energy.Meta_FrogLvl()); break;
					case "Food": item.SetMeta(Game.Energy.Meta_DblFood(true)); break;
					case "CloneE": item.SetMeta(Game.Energy.Meta_CloneE(true)); break;
					case "CloneG": item.SetMeta(Game.Energy.Meta_CloneG(true)); break;
					case "Warp": item.SetMeta(Game.Energy.Meta_Warp()); break;
				}

				// Ability i shows once NexusLevel is at least i. Index 0 always shows and index 2
				// needs level 2.
				item.gameObject.SetActive(Game.Energy.NexusLevel > i - 1);
			}

			//Upgrades
			int abilsActive = 0;
			for (int i = 0; i < Upgrades.Length; i++)
			{
				UIAbilityItem item = Upgrades[i];
				if(item == null)
					continue;

				switch (item.Meta.Name)
				{
					case "Cap": item.SetMeta(Game.Energy.Meta_UCapacity()); break;
					case "Gen": item.SetMeta(Game.Energy.Meta_UGeneration()); break;
					case "Abil": item.SetMeta(Game.Energy.Meta_UAbilities()); break;
				}

				// Upgrade i needs NexusLevel of at least i+3, so the first appears at level 3. The
				// upgrades button hides while none are visible.
				item.gameObject.SetActive(Game.Energy.NexusLevel > i + 2);
				if(item.gameObject.activeSelf) abilsActive ++;
			}
			BTN_Upgrades.gameObject.SetActive(abilsActive > 0);

			//Fill bar
			float val = (Game.Energy.Energy.GetDisplayAmount(false) / Game.Energy.GetCapacity()).Clamp01F();
			// Uses GetDisplayAmount(false), unlike the text's true. It is clamped to 0..1 and
			// written to every slider.
			for (int i = 0; i < SLD_Energy.Length; i++)
				SLD_Energy[i].value = val;

			Cost = Game.Energy.Cost_LevelNexus();
			if(BTN_LevelUp != null)
				BTN_LevelUp.SetData(Game.GetConsumeCount(Cost));

			// A none cost marks max level, which swaps the level-up panel for the max-level panel.
			if(TRANS_LevelUp != null)
				TRANS_LevelUp.gameObject.SetActive(!Cost.IsNone);
			if(TRANS_MaxLevel != null)
				TRANS_MaxLevel.gameObject.SetActive(Cost.IsNone);

			// Head i shows once NexusLevel exceeds i. The spawn animation plays only on the frame
			// a head turns on.
			for (int i = 0; i < HydraHeads.Length; i++)
			{
				bool active = HydraHeads[i].gameObject.activeSelf;
				bool targetActive = Game.Energy.NexusLevel > i;

				if (active != targetActive)
				{
					HydraHeads[i].gameObject.SetActive(targetActive);
					if (targetActive)
						HydraHeads[i].PlaySpawn();
				}
			}
		}

		private string Stringify(Number value)
		{
			double valD = value.ValueD;
			// Below one billion the value shows as a whole number, e.g. "12345"; above that it
			// uses the shortened four-digit form.
			return valD < 1000000000 ? valD.ToString("0") : UIGame.StringifyValue(value, false, 4);
		}

		/// <summary>
		/// The success flag goes to the button. On failure the offer panel toggles if available,
		/// else an info dialog shows with the energy icon.
		/// </summary>
		public void LevelUp()
		{
			bool success = Game.Energy.LevelNexus();

			if(BTN_LevelUp != null)
				BTN_LevelUp.NotifyUse(success);

			if(!success)
			{
                if (PANEL_Offer.IsAvailable)
                    PANEL_Offer.Toggle();
                else
                {
                    ResourceItem resource = global::Game.Instance.GetResource(Currency.Energy);
                    Game.ShowInformation("Insufficient Energy", "You dont have enough energy for this!", Currency.None, resource.Icon);
                }
			}
		}

		/// <summary>
		/// Only acts while drilling. Declining the confirm or not earning the ad reward leaves the
		/// drill unchanged; a reward sets DrillTimer one second short of DrillDuration.
		/// </summary>
		public void ForceComplete()
		{
			if(Game.Energy.IsDrilling)
				Game.ShowConfirm("Drill Faster!", "Watch an ad to complete the drill now", (result) =>
					{
						if(!result)
							return;

						Scene.Instance.AdvertManager.ShowRewardedAd(delegate(bool adReward)
							{
								if(!adReward)
									return;

								Game.Energy.DrillTimer = Game.Energy.DrillDuration - 1f;
							}
						);
					}, Game.Action.IMG_Drill
				);
		}

		public void ToggleStore()
		{
			DLG_Offer offer = Game.GameUI.DLG_Shop;
			// The shared shop dialog is re-initialised with this world's ShopItems on every open.
			offer.Initialise(null, ShopItems);
			offer.Show();
		}

		public void BuyEnergy(string name)
		{
			TechnologyGame tech = Game.Technology;
			// Looks the item up by name and hands it to Purchase; this method adds no checks.
			TechItem item = tech.GetItem(name);
			tech.Purchase(item);
		}

		/// <summary>
		/// Routes the ability or upgrade by meta name to the matching Game.Energy call. Unknown
		/// names leave meta None, so nothing plays and false is returned.
		/// </summary>
		public bool Invoke(UIAbilityItem item)
        {
			string itemName = item.Meta.Name; //This is the type of ability
			WEnergy.AbilityMetaData meta = WEnergy.AbilityMetaData.None;

			switch (itemName)
			{
				case "Coins": meta = Game.Energy.InvokeCoins(); break;
				case "Eggs": meta = Game.Energy.InvokeFrogLvl(); break;
				case "Food": meta = Game.Energy.InvokeDblFood(); break;
				case "CloneE": meta = Game.Energy.InvokeCloneE(); break;
				case "CloneG": meta = Game.Energy.InvokeCloneG(); break;
				case "Warp": meta = Game.Energy.InvokeWarp(); break;

				case "Cap": meta = Game.Energy.UpgradeCapacity(); break;
				case "Gen": meta = Game.Energy.UpgradeGeneration(); break;
				case "Abil": meta = Game.Energy.UpgradeAbilities(); break;
			}

			//Notify
			if(!meta.IsNone)
			{
				// Head 0 is the fallback. Each later active head i replaces the pick with chance
				// 1/(i+1), e.g. head 2 wins with 1/3 if active.
				int animIndex = 0;
				for (int i = 1; i < HydraHeads.Length; i++)
					if(HydraHeads[i].gameObject.activeSelf && Random.Range(0, i + 1) == 0)
						animIndex = i;
				HydraHeads[animIndex].PlayAction("action");

				//Display bit
				var zoomer = Game.GameUI.ResourceZoomerUI;
				ResourceItem costR = Game.GetResource(meta.Cost.ResourceId);
				if(costR != null)
				{
					// The cost shows as a pending drop over 0.3s while 10 icons fly from the
					// energy button to the invoke button.
					costR.CreateDisplayModifier(-meta.Cost.Amount, 0.3f);
					Transform fromT = Game.GameUI.EnergyUI.Button.transform;
					Transform toT = item.BTN_Invoke.transform;
					zoomer.AddInstance(new UIResourceZoomer.InstanceData(fromT, toT, costR.Icon, 0f, 0.8f, 0.1f, 0.25f)
						{
							FromArea = new Rect(-20f, -20f, 40f, 40f),
							ToArea = ((RectTransform)toT).rect,
							Count = 10,
							SizeMin = 30f,
							SizeMax = 40f,
							SpreadArea = new Rect(-150f, 50f, 100f, 100f),
							ToGlowPrefab = PayGlowPrefab,
						}
					);
				}

				// The reward shows as a pending gain while 15 icons fly to the button of the UI
				// owning that currency. The flight is skipped if there is no such UI.
				ResourceItem resourceR = Game.GetResource(meta.Amount.ResourceId);
				if(resourceR != null)
				{
					resourceR.CreateDisplayModifier(meta.Amount.Amount, 1.5f, 1f);
					Transform fromT = item.BTN_Invoke.transform;
					UIWorld ui = Game.Coordinator.GetUIForCurrency(meta.Amount.ResourceId);
					Transform toT = ui != null ? ui.Button.transform : null;
					if(toT != null)
					{
						zoomer.AddInstance(new UIResourceZoomer.InstanceData(fromT, toT, resourceR.Icon, 1f, 1.5f, 0.5f, 1f)
							{
								FromArea = ((RectTransform)fromT).rect,
								ToArea = new Rect(-20f, -20f, 40f, 40f),
								Count = 15,
								SpreadArea = new Rect(-50f, 150f, 100f, 100f),
								ZoomStayPower = 1f,
								ZoomPower = 2f
							}
						);
					}
				}
			}

			return !meta.IsNone;
		}

		/// <summary>
		/// The ad image appears only when the offer has an item and the level cost is unaffordable.
		/// The world button shows while drilling or once NexusLevel is above 0. The ambient clip is
		/// set before base.BGUpdate.
		/// </summary>
		public override void BGUpdate()
		{
            if (PANEL_Offer != null)
            {
                PANEL_Offer.Initialise(Scene.Instance.AdvertManager.GetItem(this));

                if (OImg_AdWatch != null)
                    OImg_AdWatch.enabled = PANEL_Offer.Item != null && !Game.CanAfford(Game.Energy.Cost_LevelNexus()); //Only if cant afford and has item
            }

			if(Button != null)
				Button.gameObject.SetActive(Game.Energy.IsDrilling || Game.Energy.NexusLevel > 0);

			Sound_Ambient = Game.Energy.IsDrilling ? Sound_Drill : Sound_ReadyAmbient;

            base.BGUpdate();
		}

		/// <summary>
		/// Adds one for a notable offer and one when not drilling and the level cost is affordable.
		/// </summary>
		public override int GetNotificationCount()
		{
			var count = base.GetNotificationCount();

			if (PANEL_Offer.IsNotable)
                count++;

			//Add notification for if energy is ready to increase level
            if (!Game.Energy.IsDrilling && Game.CanAfford(Game.Energy.Cost_LevelNexus()))
                count++;

			return count;
		}

        public override Currency GetDesiredResource(int resourceId)
        {
            // Only resource slot 0 is used and maps to Energy; any other slot maps to None.
            return resourceId == 0 ? Currency.Energy : Currency.None;
        }

        public override void GetSlideOverride(ref SlideParameters slide)
        {
            // Slides in upward over 0.35s.
            slide = new SlideParameters
            {
                Direction = new Vector2(0f, 1f),
                Duration = 0.35f
            };
        }

        public override TechItem GetOffer()
        {
            // No offer before the first level. After that it picks large with 20% chance,
            // otherwise small.
            if (Game.Energy.NexusLevel <= 0)
                return null;

			return Random.value < 0.2f ? Offer_EnergyLrg : Offer_EnergySml;
        }
    }
