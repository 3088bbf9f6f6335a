// Stand-in for Google Play Games' cloud saved-game service: each saved game is a file in
// Application.persistentDataPath (e.g. "cloud.sav"), with its played time and description in a
// ".meta" file beside it. Needs the player signed in and saved games enabled in the configuration.
using System;
using System.Globalization;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace GooglePlayGames
{
	/// <summary>
	/// Keeps each saved game as a file under Application.persistentDataPath, with its played time
	/// and description in a ".meta" file beside it, rather than in the player's cloud storage as
	/// Google Play Games does. Every call first passes Check, which needs saved games enabled and
	/// the player signed in, and then calls back before returning.
	/// </summary>
	class LocalSavedGameClient : ISavedGameClient
	{
		readonly PlayGamesPlatform platform;
		readonly bool enabled;

		public LocalSavedGameClient(PlayGamesPlatform platform, bool enabled)
		{
			this.platform = platform;
			this.enabled = enabled;
		}

		/// <summary>One local copy, so there is never a conflict to resolve.</summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			// The data source and the conflict strategy are ignored here, unlike the plug-in,
			// which uses them to pick between cloud and device copies and answers later rather
			// than before the call returns.
			var status = Check("open " + filename);
			if (status != SavedGameRequestStatus.Success)
			{
				callback(status, null);
				return;
			}
			var metadata = Metadata.Read(filename);
			PlayGamesPlatform.Log("opened saved game " + filename + ", played " + metadata.TotalTimePlayed);
			callback(SavedGameRequestStatus.Success, metadata);
		}

		/// <summary>The saved bytes; an empty array when nothing was saved yet.</summary>
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			var game = (Metadata)metadata;
			var status = Check("read " + game.Filename);
			if (status != SavedGameRequestStatus.Success)
			{
				completedCallback(status, null);
				return;
			}
			var path = DataPath(game.Filename);
			var data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			PlayGamesPlatform.Log("read " + data.Length + " bytes from saved game " + game.Filename);
			completedCallback(SavedGameRequestStatus.Success, data);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			var game = (Metadata)metadata;
			var status = Check("commit " + game.Filename);
			if (status != SavedGameRequestStatus.Success)
			{
				callback(status, null);
				return;
			}
			var updated = new Metadata(game.Filename,
				updateForMetadata.PlayedTime ?? game.TotalTimePlayed,
				updateForMetadata.Description ?? game.Description);
			File.WriteAllBytes(DataPath(game.Filename), updatedBinaryData ?? new byte[0]);
			updated.Write();
			PlayGamesPlatform.Log("committed " + (updatedBinaryData == null ? 0 : updatedBinaryData.Length) + " bytes to saved game " + game.Filename + ", played " + updated.TotalTimePlayed + ", " + updated.Description);
			callback(SavedGameRequestStatus.Success, updated);
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			var game = (Metadata)metadata;
			if (Check("delete " + game.Filename) != SavedGameRequestStatus.Success)
				return;
			File.Delete(DataPath(game.Filename));
			File.Delete(MetaPath(game.Filename));
			PlayGamesPlatform.Log("deleted saved game " + game.Filename);
		}

		SavedGameRequestStatus Check(string what)
		{
			if (!enabled)
			{
				Debug.LogError("PlayGames: saved games are not enabled in the configuration, cannot " + what);
				return SavedGameRequestStatus.InternalError;
			}
			if (!platform.IsSignedIn)
			{
				PlayGamesPlatform.Log("not signed in, cannot " + what);
				return SavedGameRequestStatus.AuthenticationError;
			}
			return SavedGameRequestStatus.Success;
		}

		static string DataPath(string filename)
		{
			return Path.Combine(Application.persistentDataPath, filename);
		}

		static string MetaPath(string filename)
		{
			return DataPath(filename) + ".meta";
		}

		/// <summary>A saved game's metadata; the .meta file holds the played time (ticks) on its first line and the description on the second.</summary>
		class Metadata : ISavedGameMetadata
		{
			public readonly string Filename;
			public readonly string Description;

			public TimeSpan TotalTimePlayed { get; private set; }

			public Metadata(string filename, TimeSpan totalTimePlayed, string description)
			{
				Filename = filename;
				TotalTimePlayed = totalTimePlayed;
				Description = description ?? string.Empty;
			}

			public static Metadata Read(string filename)
			{
				var path = MetaPath(filename);
				if (!File.Exists(path))
				{
					return new Metadata(filename, TimeSpan.Zero, string.Empty);
				}
				var lines = File.ReadAllLines(path);
				long ticks;
				var played = lines.Length > 0 && long.TryParse(lines[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) ? TimeSpan.FromTicks(ticks) : TimeSpan.Zero;
				return new Metadata(filename, played, lines.Length > 1 ? lines[1] : string.Empty);
			}

			public void Write()
			{
				File.WriteAllLines(MetaPath(Filename), new[] { TotalTimePlayed.Ticks.ToString(CultureInfo.InvariantCulture), Description.Replace('\n', ' ') });
			}
		}
	}
}
