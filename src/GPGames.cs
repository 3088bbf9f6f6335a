/*
 * Wraps Google Play Games for a Unity component. Awake configures and activates the platform with
 * saved games enabled, and Start tries a silent sign-in. Achievement, leaderboard and UI calls go
 * ahead only when the local user is authenticated. Sign-in results reach the caller's callback
 * first and then the OnLogin subscribers. All cloud-save methods open the same "cloud.sav" slot
 * with longest-playtime conflict resolution: LoadGame reads it, SaveGame commits bytes with
 * summary metadata, and ClearGame deletes it.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPGames : MonoBehaviour
{
	public System.Action<bool> OnLogin;

	private static GPGames instance;


	/// <summary>
	/// The constructor sets the shared instance, so Instance points at the most recently
	/// constructed component and is null until one exists.
	/// </summary>
	public GPGames () {
		instance = this;
	}

	/// <summary>
	/// Gives false rather than throwing when no instance has been constructed yet.
	/// </summary>
	public static bool _IsLoggedIn {
		get {
			return GPGames.Instance != null && GPGames.Instance.IsLoggedIn;
		}
	}

	public bool IsLoggingIn {
		get;
		private set;
	}

	public bool IsLoggedIn {
		get {
			return Social.localUser != null && Social.localUser.authenticated;
		}
	}

	public string Username {
		get {
			return Social.localUser != null ? Social.localUser.userName : string.Empty;
		}
	}

	public static GPGames Instance {
		get {
			return instance;
		}
	}
		
	public void Awake ()
	{
		Debug.Log ("Initialising GPGames");

		// Prepare config
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder ()
			.EnableSavedGames ()
			.Build ();

		// Activate the Google Play Games platform
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.InitializeInstance (config);
		PlayGamesPlatform.Activate ();
	}

	public void Start () {
		this.Login (true, null);
	}

	/// <summary>
	/// IsLoggingIn stays true from this call until the authenticate callback runs. Any exception
	/// from the caller's callback is swallowed, so OnLogin subscribers are still notified.
	/// </summary>
	public void Login (bool silent = false, Action<bool> callback = null)
	{
		IsLoggingIn = true;

		// Start
		Debug.Log ("Login silent: " + silent);
		PlayGamesPlatform.Instance.Authenticate (result => {
			IsLoggingIn = false;
			try {
				if (callback != null) {
					callback (result);
				}
			} catch {
			}
			LoginInCallback (result);
			Debug.Log ("Login: " + result);
		}, silent);
	}

	public void Logout ()
	{
		PlayGamesPlatform.Instance.SignOut ();
		// Subscribers are told false right away, without waiting to check the platform's state.
		this.NotifySignedIn (false);
	}

	/// <summary>
	/// A true result only means the unlock request was sent, because the completion callback
	/// ignores success. False means the user was not authenticated.
	/// </summary>
	public bool TriggerAchievement (string achievement)
	{
		if (!PlayGamesPlatform.Instance.localUser.authenticated) {
			return false;
		}

		// Unlock
		PlayGamesPlatform.Instance.UnlockAchievement (achievement, success => {

		});
		return true;
	}

	public bool SetAchievementProgress (string achievement, double progress)
	{
		if (!PlayGamesPlatform.Instance.localUser.authenticated) {
			return false;
		}

		// Unlock
		PlayGamesPlatform.Instance.ReportProgress (achievement, progress, success => {

		});
		return true;
	}

	public void ShowAchievementsUI ()
	{
		if (PlayGamesPlatform.Instance.localUser.authenticated) {
			PlayGamesPlatform.Instance.ShowAchievementsUI ();
		}
	}

	public void ShowLeaderboardsUI (string board)
	{
		if (PlayGamesPlatform.Instance.localUser.authenticated) {
			PlayGamesPlatform.Instance.ShowLeaderboardUI (board);
		}
	}

	public bool SetLeaderboard (string leaderboardId, long value)
	{
		if (!PlayGamesPlatform.Instance.localUser.authenticated) {
			return false;
		}

		// As with achievements, true means the score was submitted, not that it was accepted.
		PlayGamesPlatform.Instance.ReportScore (value, leaderboardId, success => {

		});
		return true;
	}

	public void LoadGame (Action<byte[]> callback)
	{
		// A synchronous exception, such as one from a saved-game client that is not ready, becomes
		// a null result instead of propagating.
		try {
			ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
			savedGame.OpenWithAutomaticConflictResolution ("cloud.sav", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata game) => {
				Debug.Log ("Load-open: " + status);
				if (status == SavedGameRequestStatus.Success) {
					_LoadGame (game, callback);
				} else {
					callback (null);
				}
			});
		} catch (Exception e) {
			Debug.Log ("Failed to load with " + e);
			callback (null);
		}
	}


	void _LoadGame (ISavedGameMetadata game, Action<byte[]> callback) {
		if (game == null) {
			callback (null);
		} else {

			// Load
			PlayGamesPlatform.Instance.SavedGame.ReadBinaryData (game, (status2, data) => {
				// A read that yields no data is passed on as an empty array, not null; a failed read
				// gives null, as a failed open or a thrown exception does.
				callback (status2 != SavedGameRequestStatus.Success ? null : data == null ? new byte[0] : data);
			});
		
		}
	}

	public void SaveGame (byte[] data, Action<bool> callback = null)
	{
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		// A failed open still reaches the callback only through the null-game branch, because
		// status itself is not checked here.
		savedGame.OpenWithAutomaticConflictResolution ("cloud.sav", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata game) => {
			Debug.Log ("Save-open: " + status);

			// Update metadata with simple meta
			if (game != null) {
				// If extracting metadata from the bytes throws, a default GameMeta is kept, so the
				// description shows its default resource values.
				GameMeta meta = new GameMeta ();
				try {
					meta = Scene.Instance.Persistence.GetGameMeta (data);
				} catch {
				}
				// For example, 12.5 minutes already played becomes 13 minutes, so the recorded
				// time never goes backward. A positive PlayTime from the save data replaces this.
				TimeSpan ttm = TimeSpan.FromMinutes (Math.Floor (game.TotalTimePlayed.TotalMinutes) + 1);
				if (meta.PlayTime > TimeSpan.Zero) {
					ttm = meta.PlayTime;
				}
				SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder ()
					.WithUpdatedPlayedTime (ttm)
					.WithUpdatedDescription ("Coins: " + UIGame.StringifyValue (meta.Resource_Standard, false, 4) + " Insight: " + UIGame.StringifyValue (meta.Resource_Premium, false, 4))
					.Build ();

				savedGame.CommitUpdate (game, update, data, (SavedGameRequestStatus status2, ISavedGameMetadata game2) => {
					Debug.Log ("Save-commit: " + status2);
					if (callback != null) {
						// The callback reports the commit status. Without a callback, the outcome
						// is only logged.
						callback (status2 == SavedGameRequestStatus.Success);
					}
				});
			
			} else {
				if (callback != null) {
					callback (false);
				}
			}
		});
	}

	private void LoginInCallback (bool signedIn)
	{
		Debug.Log ("Logged in state: " + signedIn);

		// Call onlogin
		this.NotifySignedIn (this.IsLoggedIn);
	}

	private void NotifySignedIn (bool signedIn)
	{
		if (OnLogin != null) {
			OnLogin (signedIn);
		}
	}

	public void WhenLogIn (Action<bool> action)
	{
		// The action stays subscribed for every later notification. If the user is already signed
		// in, it also runs once immediately. Adding the same action twice makes it run twice per
		// notification.
		OnLogin += action;

		if (IsLoggedIn) {
			action (IsLoggedIn);
		}
	}

	public void EnableCloudSave() {
		var id = Scene.Instance.Persistence.NotifyLoadBegin();
		this.LoadGame(data => {
			// The load marker is ended before branching, so it closes on both success and failure.
			Scene.Instance.Persistence.NotifyLoadEnd(id);
			if (data == null) {
				Scene.Instance.Game.ShowMessage("Cloud Load", "Unable to connect to cloud saves", null, null, "OK");
			} else {
				Scene.Instance.Persistence.AttemptReload(data, Persistence.LoadSource.CloudExplicit);
			}
		});
	}

	public void ClearGame (Action<bool> result) {
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		savedGame.OpenWithAutomaticConflictResolution ("cloud.sav", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata game) => {
			if (game != null) {
				// True is reported as soon as deletion is requested, without waiting for the
				// delete to finish.
				savedGame.Delete(game);
				if (result != null) {
					result(true);
				}
			} else {
				if (result != null) {
					result(false);
				}
			}
		});
	}
}
