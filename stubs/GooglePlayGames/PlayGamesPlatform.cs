// Stand-in for Google Play Games' PlayGamesPlatform: signs in a local player (the machine's user),
// records achievements, progress and leaderboard scores in memory, and serves the saved games kept
// on disk (LocalSavedGameClient).
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		/// <summary>The platform; made with the default configuration if InitializeInstance was not called.</summary>
		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
				}
				return instance;
			}
		}

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		readonly ISavedGameClient savedGameClient;
		readonly List<string> unlockedAchievements = new List<string>();
		readonly Dictionary<string, double> achievementProgress = new Dictionary<string, double>();
		readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			savedGameClient = new LocalSavedGameClient(this, configuration.SavedGamesEnabled);
		}

		public ILocalUser localUser { get { return user; } }

		public ISavedGameClient SavedGame { get { return savedGameClient; } }

		/// <summary>Makes the platform; a second call keeps the first platform, as the plug-in does.</summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance != null)
			{
				Log("already initialised, call ignored");
				return;
			}
			instance = new PlayGamesPlatform(configuration);
		}

		/// <summary>Makes this platform the one UnityEngine.Social answers for.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.activeLocalUser = Instance.localUser;
			Log("activated");
			return Instance;
		}

		/// <summary>Signs in the local player (silently or not, alike) and calls back at once.</summary>
		public void Authenticate(Action<bool> callback, bool silent)
		{
			user.SignIn();
			Log("signed in as " + user.userName + (silent ? " (silent)" : ""));
			if (callback != null)
			{
				callback(true);
			}
		}

		public void SignOut()
		{
			user.SignOut();
			Log("signed out");
		}

		public void UnlockAchievement(string achievementId, Action<bool> callback)
		{
			ReportProgress(achievementId, 100.0, callback);
		}

		/// <summary>Records progress in percent; 100 or more unlocks the achievement. Progress never goes back.</summary>
		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			if (!RequireSignIn("report achievement " + achievementId, callback))
				return;
			double previous;
			if (!achievementProgress.TryGetValue(achievementId, out previous) || progress > previous)
			{
				achievementProgress[achievementId] = progress;
			}
			if (progress >= 100.0 && !unlockedAchievements.Contains(achievementId))
			{
				unlockedAchievements.Add(achievementId);
				Log("achievement unlocked: " + achievementId);
			}
			else
			{
				Log("achievement progress: " + achievementId + " " + progress + "%");
			}
			if (callback != null)
			{
				callback(true);
			}
		}

		/// <summary>Records the score; the leaderboard keeps the best one.</summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!RequireSignIn("report score to " + board, callback))
				return;
			long best;
			if (!scores.TryGetValue(board, out best) || score > best)
			{
				scores[board] = score;
			}
			Log("score " + score + " reported to " + board + " (best " + scores[board] + ")");
			if (callback != null)
			{
				callback(true);
			}
		}

		public void ShowAchievementsUI()
		{
			Log("achievements: " + unlockedAchievements.Count + " unlocked: " + string.Join(", ", unlockedAchievements));
		}

		/// <summary>Shows one leaderboard, or all of them when the id is null.</summary>
		public void ShowLeaderboardUI(string leaderboardId)
		{
			foreach (var entry in scores)
			{
				if (leaderboardId == null || leaderboardId == entry.Key)
				{
					Log("leaderboard " + entry.Key + ": " + user.userName + " " + entry.Value);
				}
			}
		}

		internal bool IsSignedIn { get { return user.authenticated; } }

		bool RequireSignIn(string what, Action<bool> callback)
		{
			if (user.authenticated)
				return true;
			Log("not signed in, cannot " + what);
			if (callback != null)
			{
				callback(false);
			}
			return false;
		}

		internal static void Log(string message)
		{
			if (DebugLogEnabled)
			{
				Debug.Log("PlayGames: " + message);
			}
		}

		class PlayGamesLocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string userName { get; private set; }

			public PlayGamesLocalUser()
			{
				userName = string.Empty;
			}

			public void SignIn()
			{
				authenticated = true;
				userName = string.IsNullOrEmpty(Environment.UserName) ? "Player" : Environment.UserName;
			}

			public void SignOut()
			{
				authenticated = false;
				userName = string.Empty;
			}
		}
	}
}
