using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using Server = GPGames;

public class Persistence : MonoBehaviour
{
    public const string GameSaveKey = "GAME_Save";
    public const int SerialVersion = 3;
    public const int SaveKeeps = 4;

	public DLG_CloudConflict DLG_CloudConflict;
	[NonSerialized] public bool EnableCloudSave;
	int FailedCloudSaves;

	public static readonly TimeSpan AutosaveInterval = TimeSpan.FromMinutes(2f);
	public DateTime LastSaveTime = DateTime.MinValue;
	public DateTime LastCloudSaveTime = DateTime.MinValue;
	[NonSerialized] public bool EnableLocalSave = true;

	/// <summary>
	/// Time passed since save
	/// </summary>
	public TimeSpan TimeSinceSave
	{
		get { return DateTime.UtcNow - LastSaveTime; }
	}

	/// <summary>
	/// Time passed since cloud save
	/// </summary>
	public TimeSpan TimeSinceCloudSave
	{
		get { return DateTime.UtcNow - LastCloudSaveTime; }
	}

	/// <summary>
	/// Number of frames passed since save
	/// </summary>
	public int FramesSinceSave
	{
		get { return Time.frameCount - saveFrame; }
	}

	int loadCount;
	int saveFrame;

	public bool IsLoading
	{
		get { return loadCount > 0; }
	}

	public bool IsLoadingOrLoggingIn
	{
		get { return IsLoading || Server.Instance.IsLoggingIn; }
	}

	/// <summary>
	/// Number of actions since last save
	/// </summary>
	public int ActionsSinceSave { get; private set; }

	public void StartGame(Game game)
	{
		LoadGame(game);
	}

	public void NotifySaveAction()
	{
		ActionsSinceSave++;
	}

	public int NotifyLoadBegin()
	{
		loadCount++;
		return 0;
	}

	public void NotifyLoadEnd(int id)
	{
		if (loadCount > 0)
			loadCount--;
		else
			Debug.LogError("Attempted loadCount < 0");
	}

	string GetLocalSaveKey(int s)
	{
		return GameSaveKey + (s == 0 ? string.Empty : s.ToString());
	}

	public enum LoadSource
	{
		Local,
		Cloud,
		CloudExplicit
	}

	bool IsCloud(LoadSource source)
	{
		return source == LoadSource.Cloud || source == LoadSource.CloudExplicit;
	}

	public void LoadGame(Game game)
	{
		TryLoadLocal(game);
	}

	public void TryLoadCloud(Game game)
	{
		int loadId = NotifyLoadBegin();
		TryLoadCloud(data =>
		{
			AttemptReload(data, LoadSource.Cloud);

			NotifyLoadEnd(loadId);
		});
	}

	public void TryLoadLocal(Game game)
	{
		int loadId = NotifyLoadBegin();
		int loadSlot = -1;

		// Try all the save slots
		for (int s = 0; s < SaveKeeps; s++)
		{
			var saveData = TryLoadLocal(s);
			// A slot that fails a dry run gives way to an older one; the last one there loads as it is
			if (saveData != null && (ValidateSave(saveData) || TryLoadLocal(s + 1) == null))
			{
				AttemptReload(saveData, LoadSource.Local);
				loadSlot = s;
				break;
			}
		}

		NotifyLoadEnd(loadId);

		if (loadSlot == -1 || !game.IsLoaded())
		{
			// No saves, or none that could be loaded :(
			game.NotifyGameFreshStart();
			game.NotifyGameStart();
		}
		else if (loadSlot >= 0)
		{
			NotifyLoadSuccess(loadSlot);
		}

		NotifySaveCurrent(false);
	}

	public void AttemptReload(byte[] data, LoadSource source)
	{
		if (IsCloud(source))
		{
			EnableCloudSave = true;
		}

		if (data == null || data.Length == 0)
		{
			// Newly started
			if (source == LoadSource.CloudExplicit)
			{
				SaveGame(true);
			}

			return;
		}

		int saveVersion = 0;
		var game = Game.Instance;
		var cgmDat = new GameMeta();
		try
		{
			cgmDat = GetGameMeta(data, out saveVersion);

			if (saveVersion > SerialVersion)
			{
				if (IsCloud(source))
				{
					Singleton<Scene>.Instance.Game.ShowMessage("Wrong version", "Update Space Melons to enable cloud save.", null, null, "OK");
					EnableCloudSave = false;
				}
				else
				{
					var eventData = new Dictionary<string, object>();
					eventData.Add("game_version", SerialVersion);
					eventData.Add("save_version", saveVersion);
					UnityEngine.Analytics.Analytics.CustomEvent("LocalSaveError", eventData);
				}
				return;
			}

			// If explicitly requested a cloud load, always ask
			var gmDat = GetGameMeta(Singleton<Scene>.Instance.Game);
			if (source == LoadSource.CloudExplicit && DLG_CloudConflict != null)
			{
				EnableCloudSave = false;
				DLG_CloudConflict.Initialise(gmDat, cgmDat);
				DLG_CloudConflict.Show(result =>
				{
					if (result == DLG_CloudConflict.Results.Cloud)
					{
						LoadGame_DisplayError(data, game, source);
					}
					else if (result == DLG_CloudConflict.Results.Local)
					{
						EnableCloudSave = true;
						SaveGame(true);
					}
					else
					{
						EnableCloudSave = false;
						return;
					}
				});
				return;
			}
			else
			if (gmDat.PlayTime > TimeSpan.FromSeconds(10) && cgmDat.PlayTime <= gmDat.PlayTime)
			{
				// Don't load cloud. Local save is better
				return;
			}
		}
		catch
		{
			if (game.IsLoaded())
			{
				// Don't even try
				return;
			}
		}
			

		// Try reload
		if (!game.IsLoaded() || TimeSinceSave < TimeSpan.FromSeconds(10))
		{
			LoadGame_DisplayError(data, game, source);
		}
		else
		{
			// Ask to reload
			if (!ValidateSave(data))
				return;

			if (DLG_CloudConflict != null)
			{
				// Must have ui loaded for dialog to work
				var gmDat = GetGameMeta(game);
				DLG_CloudConflict.Initialise(gmDat, cgmDat);
				DLG_CloudConflict.Show(result =>
				{
					if (result == DLG_CloudConflict.Results.Cloud)
					{
						LoadGame_DisplayError(data, game, source);
					}
					else if (result == DLG_CloudConflict.Results.Local)
					{
						EnableCloudSave = true;
						SaveGame(true);
					}
					else
					{
						EnableCloudSave = false;
						return;
					}
				});
			}
		}
	}

	void LoadGame_DisplayError(byte[] data, Game game, LoadSource source)
	{
		try
		{
			LoadGame(data, game);
			NotifySaveCurrent(IsCloud(source));

			if (IsCloud(source))
			{
				EnableCloudSave = true;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Unable to load! " + e);

			if (!IsCloud(source))
			{
				Singleton<Scene>.Instance.Game.ShowMessage("Error", "We are terribly sorry, but your save file is corrupt.\n" +
																"We've loaded as much as we can.\n" +
																"Email us at support@game-studio.example to see what else we can do.", null, null, "OK");
				EnableCloudSave = false;
			}
		}
	}

	void LoadGame(byte[] data, Game game)
	{
		using (var stream = new MemoryStream(data))
		{
			LoadGame(new SerialReader(stream), game);
		}
	}

	void LoadGame(Serializer serializer, Game game)
	{
		var meta = Serialize(serializer, game);

		if (game != null)
		{
			Debug.Log((DateTime.UtcNow - meta.UpdateTime).TotalHours.ToString("0.0") + " hours passed since last save");
			game.NotifyGameStart();
			game.UpdateTimePassed(true);
		}
	}

	bool ValidateSave(byte[] data)
	{
		try
		{
			LoadGame(data, null);
			return true;	// Dry run worked
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to load save: " + e);
		}
		return false;
	}

	void NotifyLoadSuccess(int loadSlot)
	{
		// We have reloaded a save from another slot. We need to clean up
		// Only do this if loaded local save, and we aren't attempting to load higher slots
		if (loadSlot == 0)
		{
			for (int s = SaveKeeps - 1; s >= 1; s--)
			{
				string prevSave = GameSaveKey + (s == 1 ? string.Empty : (s - 1).ToString());
				string nextSave = GameSaveKey + s;
				if (PlayerPrefs.HasKey(prevSave))
					PlayerPrefs.SetString(nextSave, PlayerPrefs.GetString(prevSave));
			}
			PlayerPrefs.Save();
		}
		if (loadSlot > 0)
			Debug.LogWarning("Using fallback save: " + GameSaveKey + loadSlot);
	}

	public void SaveGame(bool saveCloud = true)
	{
		bool muted = false;
#if UNITY_EDITOR
		if (UnityEditor.EditorApplication.isPlaying)
		{
			if (UnityEditor.EditorPrefs.GetBool(EditorConstants.PLAY_MUTE, false))
				muted = true;
		}
#endif
		if (!muted)
		{
			byte[] data;
			using (var stream = new MemoryStream())
			{
				SaveGame(new SerialWriter(stream) { Version = SerialVersion });
				Debug.Log("Data size: " + stream.Length + " bytes");
				data = stream.ToArray();


				var saveString = Convert.ToBase64String(data);
				PlayerPrefs.SetString(GameSaveKey, saveString);
				PlayerPrefs.Save();

				NotifySaveCurrent(false);
			}

			// Cloud
			if (EnableCloudSave && saveCloud)
			{
				int loadId = NotifyLoadBegin();
				try
				{
					Server.Instance.SaveGame(data,
						result =>
						{
							NotifyLoadEnd(loadId);

							if (result)
							{
								LastCloudSaveTime = DateTime.UtcNow;
								FailedCloudSaves = 0;
							}
							else
							{
								FailedCloudSaves++;
								if (FailedCloudSaves > 5)
									EnableCloudSave = false;
							}
						});
				}
				catch (Exception e)
				{
					NotifyLoadEnd(loadId);
					Debug.LogError("Unable to save to cloud! " + e);
				}
			}
		}
	}

	public void SaveGame(Serializer serializer)
	{
		var game = Singleton<Scene>.Instance.Game;
		Serialize(serializer, game);
	}

	public void Clear(bool includeCloud = false)
	{
		for (int s = 0; s < SaveKeeps; s++)
		{
			string key = GetLocalSaveKey(s);
			PlayerPrefs.DeleteKey(key);
		}
		PlayerPrefs.Save();

		if (includeCloud)
		{
			try
			{
				Server.Instance.ClearGame(result => { Debug.Log("Game delete: " + result); });
			}
			catch { }
		}
	}
	
	static GameMeta Serialize(Serializer serializer, Game game)
	{
		serializer.Version = serializer.SerializeInline((ushort)serializer.Version);

		var meta = new GameMeta();
		Game.Serialize(serializer, game, ref meta);
		return meta;
	}

	public GameMeta GetGameMeta(byte[] data)
	{
		int dummy;
		return GetGameMeta(data, out dummy);
	}
	public GameMeta GetGameMeta(byte[] data, out int serialVersion)
	{
		var reader = new SerialReader(new MemoryStream(data));
		reader.Version = SerialVersion;
		var meta = Serialize(reader, null);

		serialVersion = reader.Version;
		return meta;
	}

	public GameMeta GetGameMeta(Game game)
	{
		return new GameMeta
			   {
				   DeviceName = SystemInfo.deviceModel,
				   Resource_Standard = game.Slime.Slime.Amount,
				   Resource_Premium = game.Prestige.Prestige.Amount,
				   UpdateTime = game.UpdateTime,
				   PlayTime = game.Stats.ActiveGameTime
			   };
	}

	public void NotifySaveCurrent(bool cloud)
	{
		LastSaveTime = DateTime.UtcNow;
		if (cloud)
			LastCloudSaveTime = DateTime.UtcNow;
		saveFrame = Time.frameCount;
		ActionsSinceSave = 0;
	}

	public void TryLoadCloud(Action<byte[]> callback)
	{
		try
		{
			Server.Instance.LoadGame(callback);
		}
		catch (Exception e)
		{
			Debug.LogError("Unable to load from cloud! " + e);
			if (callback != null)
				callback(null);
		}
	}

	public byte[] TryLoadLocal(int id)
	{
		string key = GetLocalSaveKey(id);
		if (PlayerPrefs.HasKey(key))
		{
			string saveString = PlayerPrefs.GetString(key);
			try
			{
				return Convert.FromBase64String(saveString);
			}
			catch (FormatException e)
			{
				// Not a save at all: the slot counts as empty
				Debug.LogError("Failed to load save: " + e);
			}
		}

		return null;
	}
}
