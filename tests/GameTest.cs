using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the tests: each one is a fresh install (its own data folder for PlayerPrefs and the
/// cloud save, the process-wide store, ad and overlay state as at a process start), with the scene built
/// and started by the host's GameRunner; what is logged meanwhile is collected, errors and
/// exceptions apart.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly GameRunner Runner = new GameRunner();
	protected readonly List<string> Errors = new List<string>();
	protected readonly List<string> Logs = new List<string>();
	protected readonly string DataPath;

	protected Game Game { get { return Runner.Game; } }
	protected Scene Scene { get { return Runner.Refs.Scene; } }
	protected UIGame UI { get { return Runner.Refs.UIGame; } }

	protected GameTest(bool start = true)
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(PurchaseManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Heyzap.HZIncentivizedAd.ReportIncomplete = false;
		Notifications.Clear();
		UIOverlay.activeOverlays.Clear();
		Application.logMessageReceived += OnLog;
		if (start)
			Runner.Start();
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		Logs.Add(condition);
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
			Errors.Add(condition);
	}

	/// <summary>The tutorial's progress stands at step id, as in a save that got that far.</summary>
	protected void SetTutorialStep(short id)
	{
		typeof(Coordinator).GetField("tutorialId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game.Coordinator, id);
	}

	/// <summary>The app is started again (as after a quit), on the same data.</summary>
	protected void Restart()
	{
		Runner.Start();
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		EngineLoop.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
