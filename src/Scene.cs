using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

#if UNITY_ANALYTICS
using UnityEngine.Analytics;
#endif

public class Scene : Singleton<Scene>
{
	public Canvas Canvas;
	public CameraManager CameraManager;
	public Game Game { get { return Game.Instance; } }
	public Camera UICamera { get { return Game.GameUI.UICamera; } }
	public Settings Settings;
	public AdvertManager AdvertManager;
	public AudioManager AudioManager;
	public Persistence Persistence;
	public PurchaseManager PurchaseManager;
	public string AndroidAppId, IOSAppId, WindowsAppId;


	public void NotifySaveAction()
	{
		Persistence.NotifySaveAction();
	}

	public string AppId
	{
		get
		{
			#if PLATFORM_ANDROID
			return AndroidAppId;
			#elif PLATFORM_IOS
			return IOSAppId;
			#elif PLATFORM_WINDOWS
			return WindowsAppId;
			#endif
		}
	}


	// Quality
	private const string UnityPlayerQualityKey = "UnityGraphicsQuality";

	public int LowQualitySHeight = 1100;
	public int MedQualitySHeight = 1600;

	public void Awake()
	{
		// Clear busy
		Busy.ClearBusy();

		int qualityLevel = Screen.height < LowQualitySHeight ? 0 : Screen.height < MedQualitySHeight ? 1 : 2;
		if (QualitySettings.GetQualityLevel() != qualityLevel)
		{
			int prevLevel = QualitySettings.GetQualityLevel();
			QualitySettings.SetQualityLevel(qualityLevel);
			PlayerPrefs.SetInt(UnityPlayerQualityKey, qualityLevel);
			PlayerPrefs.Save();
			Debug.Log("Setting quality setting from " + prevLevel + " to " + qualityLevel);
		}

		// Always uncap the framerate if we have limited by sync
		const int UncappedTargetFR = -1;
		Application.targetFrameRate = UncappedTargetFR;

		// This sorts out Awakes on this object and the Game, and EnableDisables
		Game.gameObject.SetActive(false);
		Game.Initialise();
		Game.gameObject.SetActive(true);
	}


	public void OnEnable()
	{
		Shader.EnableKeyword("UNITY_PLAYING");
	}



	public void OnDisable()
	{
		Shader.DisableKeyword("UNITY_PLAYING");
	}

	public const int BusyId_Wait = 2;
	public const int BusyId_Achievement = 5;
	public const int BusyId_Conversation = 10;
	public const int BusyId_AchievementBegin = 20;
	public const int BusyId_Overlay = 40;
	public const int BusyId_DlgBox = 50;
	public TimeQualityRange TimeQuality = new TimeQualityRange();

	public void LateUpdate()
	{
		if (!Settings.GetPowerSave())
		{
			// High performance mode
			if (QualitySettings.vSyncCount != 1)
			{
				QualitySettings.vSyncCount = 1;
			}
		}
		else
		{
			// Low performance mode
			if (QualitySettings.vSyncCount != 0)
			{
				QualitySettings.vSyncCount = 0;
			}

			int slowerBy = 1;
			if (!TimeQuality.Get())
			{
				// Minimum quality if nothing is going on
				slowerBy = 2;
			}
			else
			{
				// Minimal is 60FPS
				// Boosted is 20FPS
				int slowFPS = isSlow ? 30 : 20;
				if ((1 / Time.smoothDeltaTime) < slowFPS)
				{
					// We are dropping minimum frame rate. Start counting
					slowL = Mathf.Max(slowL + Time.deltaTime, 0);
				}
				else
				{
					// We are above the threshold. Start counting back down to zero
					slowL = Mathf.Min(slowL - Time.deltaTime, 0);
				}

				// Check thresholds
				if (slowL > 2)
				{
					isSlow = true;
				}
				else if (slowL < -6)
				{
					isSlow = false;
				}

				// Update slower coefficient
				slowerBy = isSlow ? 0 : 1;
			}
			Application.targetFrameRate = 60 / Mathf.Max(slowerBy, 1);
		}
	}

	private void DebugDecimal(double v)
	{
		var num = new Number(v);
		var dif = v - num.ValueD;

		var txt = v + " = " + num.ValueD + " = " + num;
		if (Math.Abs(dif / v) > 0.001f)
		{
			Debug.LogError(txt);
		}
		else
		{
			Debug.Log(txt);
		}
	}

	private float slowL;
	private bool isSlow;
	bool wasPaused;

	public void Start()
	{
		Persistence.StartGame(Game);
	}

	public void SaveGame()
	{
		Persistence.SaveGame();
	}

	public void RestartGame()
	{
		Persistence.Clear(Persistence.EnableCloudSave);
		UnityEngine.SceneManagement.SceneManager.LoadScene(0);
	}

	public void OnApplicationFocus(bool focus)
	{
		// Handle in OnApplicationPause instead. This one occurs at the same time
	}

	public void OnApplicationPause(bool paused)
	{
		wasPaused = paused;
		if (paused)
			NotifyIdleBegin();
		else
			NotifyResume();
	}

	public void OnApplicationQuit()
	{
	}

	void NotifyIdleBegin(bool forceLocal = false)
	{
		if (Game.IsLoaded())
		{
			// We want a cloud save
			// but only if there was actually something happening
			bool saveCloud = true;
			if (Persistence.ActionsSinceSave == 0)
			{
				// If no actions and already a save in the last 5 seconds, don't do it
				if (Persistence.TimeSinceSave <= TimeSpan.FromSeconds(5))
				{
					saveCloud = false;
				}

				// If saved this frame, no need to save
				// This clause to guard against pausing on window close etc.
				if (Persistence.FramesSinceSave < 10)
				{
					saveCloud = false;
				}
			}

			// Don't bother with in app local save
			// Android frame updates will no longer happen anyway
			// We will save when closed or paused!

			// Disable in app local save. Done on activity pause instead
			if (!saveCloud && !forceLocal)
			{
				// Resume clears the notifications, so each pause schedules them again
				SetNotifications();
				return;
			}

			// Save (cloud and local)
			Persistence.SaveGame(saveCloud);

			// Notifications
			SetNotifications();
		}
	}


	void NotifyResume()
	{
		// Clear Notifications
		ClearNotifications();

		if (Game.IsLoaded())
		{
			Game.UpdateTimePassed(true);
		}
	}

	public void SetNotifications()
	{
		if (Settings.GetNotifications())
		{
			var items = new List<NotifItem>();

			// Each notif a different name such that repeating items can be shown
			if (Game.Energy.IsDrilling)
			{
				items.Add(new NotifItem("DrillFinished", "Drill finished", _quipsDrillF, TimeSpanFromSeconds(Game.Energy.TimeTillDrillEnd)));
			}
			if (!Game.Energy.IsDrilling)
			{
				items.Add(new NotifItem("EnergyCap", "Energy Capped", _quipsEnergyC, TimeSpanFromSeconds(Game.Energy.TimeTillFill)));
			}
			items.Add(new NotifItem("Missions", "Mission complete", _quipMissionsDone, TimeSpanFromSeconds(Game.Insight.GetTimeTillAllComplete())));

			// Sort, cull, send

			// Sort
			items.Sort();

			// Cull
			while (items.Count > 0 && items[0].Delay <= TimeSpan.FromSeconds(10))
				items.RemoveAt(0);

			// Send
			for (int i = 0; i < items.Count; i++)
			{
				// Too far in future
				if (items[i].Delay > TimeSpan.FromDays(28))
					continue;

				// Send highest priority
				Notifications.SendNotification(i, items[i].Delay, items[i].Title, items[i].Quips.SelectRandom());
			}
		}
	}

	static readonly string[] _quipsDrillF = new string[] { "Drill has finished drilling", "Abyss discovered", };
	static readonly string[] _quipsEnergyC = new string[] { "Your energy is full", "Energy is at capacity", "Energy has reached capacity", "Your energy is full" };
	static readonly string[] _quipsConstructReady = new string[] { "You can afford a new floor", "Youve got lots of coins", "New floor ready", "Floor ready to build" };
	static readonly string[] _quipMissionsDone = new string[] { "Your missions have finished", "All missions done", "Food in from missions" };
	static readonly string[] _notifPriorities = new string[] { "DrillFinished" };


	struct NotifItem : IComparable<NotifItem>
	{
		public string Name;
		public string Title;
		public string[] Quips;
		public TimeSpan Delay;

		public NotifItem(string name, string title, string[] quips, TimeSpan delay)
		{
			Name = name;
			Title = title;
			Quips = quips;
			Delay = delay;
		}	

		#region IComparable implementation

		public int CompareTo(NotifItem other)
		{
			if (Delay < other.Delay) return -1;
			if (Delay > other.Delay) return 1;
			return 0;
		}

		#endregion
	}

	public void ClearNotifications()
	{
		Notifications.Clear();
	}


	TimeSpan TimeSpanFromSeconds(float timeSeconds)
	{
		const float DayL = 60 * 60 * 24;
		if (timeSeconds > DayL * 28)
		{
			return TimeSpan.MaxValue;
		}

		if (timeSeconds < 0)
		{
			return TimeSpan.Zero;
		}

		return TimeSpan.FromSeconds(timeSeconds);
	}

	public static Vector2 GetUIPosition(Vector3 pos, RectTransform relative = null)
	{
		pos = RayExt.ProjectTo(Camera.main.ScreenPointToRay(pos), Vector3.forward, 0);

		if (relative != null)
		{
			pos = relative.InverseTransformPoint(pos);
		}

		return pos.XY();
	}

	#region Busy

	public struct Busy : IDisposable
	{
		static List<int> currentBusyIds = new List<int>();
		static float busyChangeTime = -100;

		public int BusyId;

		public Busy(int id)
		{
			this.BusyId = id;
			int i = 0;

			// Find where to insert
			int lastBusyId = CurrentBusyId;
			for (; i < currentBusyIds.Count; i++)
			{
				if (currentBusyIds[i] >= id)
					break;
			}

			// Insert
			currentBusyIds.Insert(i, BusyId);

			if (CurrentBusyId != lastBusyId)
			{
				busyChangeTime = Time.time;
			}
		}

		public static int CurrentBusyId
		{
			get
			{
				return currentBusyIds.Count > 0 ? currentBusyIds[currentBusyIds.Count - 1] : 0;
			}
		}

		public static float TimeSinceBusyChanged
		{
			get
			{
				return Time.time - busyChangeTime;
			}
		}

		public bool IsValid { get { return BusyId > 0; } }

		public bool IsActive
		{
			get { return this.BusyId >= CurrentBusyId; }
		}

		public void Dispose()
		{
			if (this.BusyId > 0)
			{
				currentBusyIds.Remove(BusyId);
				BusyId = 0;
			}
		}

		public static void ClearBusy()
		{
			currentBusyIds.Clear();
		}
	}
	#endregion
}
