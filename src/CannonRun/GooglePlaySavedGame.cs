using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace CannonRun
{
	/// <summary>
	/// Cloud saves through the Play Games saved-game client. FileExists and NumSavedGamesAvailable
	/// answer from the list the last fetch brought, kept up to date by this object's own saves and
	/// deletes; every callback comes when the client answers.
	/// </summary>
	public class GooglePlaySavedGame : MonoBehaviour, ISavedGames
	{
		private const string SAVE_DESCRIPTION = "CannonRun save game";
		private const string BACKUP_DESCRIPTION = "CannonRun backup save game";

		private readonly List<string> m_savedGames = new List<string>();

		public void SaveGame(string _fileName, Action<bool> _savedDataCallback, byte[] _data, double _playTime)
		{
			Commit(_fileName, SAVE_DESCRIPTION, _savedDataCallback, _data, _playTime);
		}

		public void SaveBackup(string _fileName, Action<bool> _savedDataCallback, byte[] _data, double _playTime)
		{
			Commit(_fileName, BACKUP_DESCRIPTION, _savedDataCallback, _data, _playTime);
		}

		public void LoadGame(string _fileName, Action<string, byte[]> _loadDataCallback, Action _loadGameDataFailed)
		{
			ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;

			Open(client, _fileName, delegate(SavedGameRequestStatus _status, ISavedGameMetadata _game) {

				if(_status != SavedGameRequestStatus.Success)
				{
					_loadGameDataFailed();
					return;
				}

				client.ReadBinaryData(_game, delegate(SavedGameRequestStatus _readStatus, byte[] _data) {

					if(_readStatus == SavedGameRequestStatus.Success)
						_loadDataCallback(_fileName, _data);
					else
						_loadGameDataFailed();
				});
			});
		}

		/// <summary>
		/// A failed fetch (for example nobody signed in) leaves the list empty.
		/// </summary>
		public void FetchAllSavedGames(Action<bool> _fetchedAllSaveGames)
		{
			PlayGamesPlatform.Instance.SavedGame.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, delegate(SavedGameRequestStatus _status, List<ISavedGameMetadata> _games) {

				m_savedGames.Clear();

				foreach(ISavedGameMetadata game in _games)
				{
					m_savedGames.Add(game.Filename);
				}

				_fetchedAllSaveGames(_status == SavedGameRequestStatus.Success);
			});
		}

		public bool FileExists(string _fileName)
		{
			return m_savedGames.Contains(_fileName);
		}

		public void DeleteFile(string _fileName)
		{
			ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;

			Open(client, _fileName, delegate(SavedGameRequestStatus _status, ISavedGameMetadata _game) {

				if(_status != SavedGameRequestStatus.Success)
					return;

				client.Delete(_game);
				m_savedGames.Remove(_fileName);
			});
		}

		public int NumSavedGamesAvailable()
		{
			return m_savedGames.Count;
		}

		/// <summary>
		/// SaveGameManager passes the juice (times 10000) as the play time, so on a conflict the
		/// longest play time, the copy with the most juice, is kept. The play time is stored in
		/// milliseconds.
		/// </summary>
		private void Open(ISavedGameClient _client, string _fileName, Action<SavedGameRequestStatus, ISavedGameMetadata> _opened)
		{
			_client.OpenWithAutomaticConflictResolution(_fileName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, _opened);
		}

		private void Commit(string _fileName, string _description, Action<bool> _savedDataCallback, byte[] _data, double _playTime)
		{
			ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;

			Open(client, _fileName, delegate(SavedGameRequestStatus _status, ISavedGameMetadata _game) {

				if(_status != SavedGameRequestStatus.Success)
				{
					_savedDataCallback(false);
					return;
				}

				SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder()
					.WithUpdatedDescription(_description)
					.WithUpdatedPlayedTime(TimeSpan.FromMilliseconds(_playTime))
					.Build();

				client.CommitUpdate(_game, update, _data, delegate(SavedGameRequestStatus _commitStatus, ISavedGameMetadata _committed) {

					bool success = _commitStatus == SavedGameRequestStatus.Success;

					if(success && !m_savedGames.Contains(_fileName))
						m_savedGames.Add(_fileName);

					_savedDataCallback(success);
				});
			});
		}
	}
}
