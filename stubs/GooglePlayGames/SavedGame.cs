// Stand-in for Google Play Games' saved-game API (GooglePlayGames.BasicApi.SavedGame):
// ISavedGameClient, ISavedGameMetadata, SavedGameMetadataUpdate and its Builder, and the
// ConflictResolutionStrategy and SavedGameRequestStatus enums.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
	}

	public enum SavedGameRequestStatus
	{
		Success,
		InternalError,
		AuthenticationError,
	}

	public interface ISavedGameMetadata
	{
		TimeSpan TotalTimePlayed { get; }
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void Delete(ISavedGameMetadata metadata);
	}

	/// <summary>The changes a commit makes to a saved game's metadata; unset parts are kept.</summary>
	public struct SavedGameMetadataUpdate
	{
		internal TimeSpan? PlayedTime;
		internal string Description;

		public class Builder
		{
			TimeSpan? playedTime;
			string description;

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				playedTime = newPlayedTime;
				return this;
			}

			public Builder WithUpdatedDescription(string newDescription)
			{
				description = newDescription;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { PlayedTime = playedTime, Description = description };
			}
		}
	}
}
