/*
 * Implements ISavedGames as a store that never holds anything: saves and fetches report false,
 * loads go straight to the failure callback, no file exists and no saved games are available. Each
 * callback fires before the method returns, so with this store SaveGameManager sees a finished
 * fetch with zero cloud games.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace CannonRun
{
    [UsedImplicitly]
    public class StubSavedGame : MonoBehaviour, ISavedGames
    {
        public void SaveGame(string _fileName, [NotNull] Action<bool> _savedDataCallback, byte[] _data, double _playTime)
        {
            _savedDataCallback(false);
        }

        public void SaveBackup(string _filename, [NotNull] Action<bool> _savedDataCallback, byte[] _data, double _playTime)
        {
            _savedDataCallback(false);
        }

        public void LoadGame(string _fileName, [NotNull] Action<string, byte[]> _loadDataCallback, [NotNull] Action _loadGameDataFailed)
        {
            _loadGameDataFailed();
        }

        public void FetchAllSavedGames([NotNull] Action<bool> _fetchedAllSaveGames)
        {
            _fetchedAllSaveGames(false);
        }

        public bool FileExists(string _fileName)
        {
            return false;
        }

        public void DeleteFile(string _fileName)
        {
        }

        public int NumSavedGamesAvailable()
        {
            return 0;
        }
    }
}
