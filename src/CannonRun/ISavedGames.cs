using System;

namespace CannonRun
{
    /// <summary>
    /// Cloud save backend used by SaveGameManager; FileExists and NumSavedGamesAvailable answer
    /// from the last FetchAllSavedGames, and callbacks may come on a later frame.
    /// </summary>
    public interface ISavedGames
    {
        void SaveGame(string _fileName, Action<bool> _savedDataCallback, byte[] _data, double _playTime);
        void SaveBackup(string _fileName, Action<bool> _savedDataCallback, byte[] _data, double _playTime);
        void LoadGame(string _fileName, Action<string, byte[]> _loadDataCallback, Action _loadGameDataFailed);
        void FetchAllSavedGames(Action<bool> _fetchedAllSaveGames);
        bool FileExists(string _fileName);
        void DeleteFile(string _fileName);
        int NumSavedGamesAvailable();
    }
}
