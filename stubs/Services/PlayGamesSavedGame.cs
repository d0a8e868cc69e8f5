// Stand-in for the Google Play Games saved-game API (GooglePlayGames.BasicApi.SavedGame): saved games kept in memory for the signed-in user.
namespace GooglePlayGames.BasicApi.SavedGame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Only three statuses exist here; the Play Games enum also has timeout and internal-error
    /// values, so code that switches on them never sees those here.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success = 1,
        AuthenticationError = -3,
        BadInputError = -4,
    }

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime,
    }

    public enum SelectUIStatus
    {
        UserClosedUI = 2,
        AuthenticationError = -3,
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    /// <summary>The changes a commit makes to a saved game's metadata; null fields stay as they are.</summary>
    public struct SavedGameMetadataUpdate
    {
        public string UpdatedDescription { get; private set; }
        public TimeSpan? UpdatedPlayedTime { get; private set; }

        public class Builder
        {
            private string m_description;
            private TimeSpan? m_playedTime;

            public Builder WithUpdatedDescription(string _description)
            {
                m_description = _description;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan _playedTime)
            {
                m_playedTime = _playedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate { UpdatedDescription = m_description, UpdatedPlayedTime = m_playedTime };
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _completedCallback);
        void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback);
        void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback);
        void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback);
        void Delete(ISavedGameMetadata _metadata);
        void ShowSelectSavedGameUI(string _uiTitle, uint _maxDisplayedSavedGames, bool _showCreateSaveUI, bool _showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> _callback);
    }

    /// <summary>
    /// The saved games of the stand-in user, by file name. A call needs a signed-in user and a
    /// client configured with EnableSavedGames, else it answers AuthenticationError. Opening a
    /// file that does not exist creates it empty; reading and committing need an open file, and a
    /// commit closes it. There is one device, so no conflicts arise and the strategy is not used.
    /// </summary>
    internal sealed class PlayGamesSavedGameClient : ISavedGameClient
    {
        /// <summary>
        /// One store serves every client instance and every sign-in, because these maps are static
        /// and keyed by file name alone; Play Games keeps saved games per player account.
        /// </summary>
        private static readonly Dictionary<string, SavedGameMetadata> s_files = new Dictionary<string, SavedGameMetadata>();
        private static readonly Dictionary<string, byte[]> s_data = new Dictionary<string, byte[]>();

        private readonly bool m_enabled;

        public PlayGamesSavedGameClient(PlayGamesClientConfiguration _configuration)
        {
            m_enabled = _configuration.EnableSavedGames;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                s_files.Clear();
                s_data.Clear();
            };
        }

        private bool Ready => m_enabled && PlayGamesPlatform.SignedIn;

        /// <summary>
        /// _source is never read here, so cache and network reads behave alike; the Play Games
        /// client uses it to choose between them.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _completedCallback)
        {
            PlayGamesPlatform.Log("open saved game " + _filename);
            ServiceAnswers.Later(() =>
            {
                if (!Ready)
                {
                    _completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }

                if (!s_files.TryGetValue(_filename, out SavedGameMetadata file))
                {
                    file = new SavedGameMetadata(_filename, string.Empty, TimeSpan.Zero);
                    s_files[_filename] = file;
                    s_data[_filename] = new byte[0];
                }

                _completedCallback(SavedGameRequestStatus.Success, new SavedGameMetadata(file.Filename, file.Description, file.TotalTimePlayed) { IsOpen = true });
            });
        }

        public void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback)
        {
            PlayGamesPlatform.Log("read saved game " + _metadata.Filename);
            ServiceAnswers.Later(() =>
            {
                if (!Ready)
                    _completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                else if (!_metadata.IsOpen || !s_data.TryGetValue(_metadata.Filename, out byte[] data))
                    _completedCallback(SavedGameRequestStatus.BadInputError, null);
                else
                    _completedCallback(SavedGameRequestStatus.Success, (byte[])data.Clone());
            });
        }

        public void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback)
        {
            PlayGamesPlatform.Log("commit saved game " + _metadata.Filename + ", " + _updatedBinaryData.Length + " bytes");
            byte[] data = (byte[])_updatedBinaryData.Clone();
            ServiceAnswers.Later(() =>
            {
                if (!Ready)
                {
                    _callback(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }

                if (!_metadata.IsOpen)
                {
                    _callback(SavedGameRequestStatus.BadInputError, null);
                    return;
                }

                ((SavedGameMetadata)_metadata).IsOpen = false;
                var file = new SavedGameMetadata(_metadata.Filename,
                    _updateForMetadata.UpdatedDescription ?? _metadata.Description,
                    _updateForMetadata.UpdatedPlayedTime ?? _metadata.TotalTimePlayed);
                s_files[file.Filename] = file;
                s_data[file.Filename] = data;
                _callback(SavedGameRequestStatus.Success, file);
            });
        }

        public void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback)
        {
            PlayGamesPlatform.Log("fetch all saved games");
            ServiceAnswers.Later(() =>
            {
                if (!Ready)
                    _callback(SavedGameRequestStatus.AuthenticationError, new List<ISavedGameMetadata>());
                else
                    _callback(SavedGameRequestStatus.Success, s_files.Values.ToList<ISavedGameMetadata>());
            });
        }

        public void Delete(ISavedGameMetadata _metadata)
        {
            PlayGamesPlatform.Log("delete saved game " + _metadata.Filename);
            if (!Ready)
                return;

            s_files.Remove(_metadata.Filename);
            s_data.Remove(_metadata.Filename);
        }

        /// <summary>Prints the list the selection screen would show; with no one to pick, it is closed.</summary>
        public void ShowSelectSavedGameUI(string _uiTitle, uint _maxDisplayedSavedGames, bool _showCreateSaveUI, bool _showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> _callback)
        {
            // _showCreateSaveUI and _showDeleteSaveUI are ignored here, unlike Play Games, which
            // adds create and delete controls by them.
            PlayGamesPlatform.Show(_uiTitle, s_files.Values.Take((int)_maxDisplayedSavedGames)
                .Select(_file => _file.Filename + " (" + _file.Description + ", " + _file.TotalTimePlayed + ")"));
            ServiceAnswers.Later(() => _callback(Ready ? SelectUIStatus.UserClosedUI : SelectUIStatus.AuthenticationError, null));
        }

        private sealed class SavedGameMetadata : ISavedGameMetadata
        {
            public SavedGameMetadata(string _filename, string _description, TimeSpan _totalTimePlayed)
            {
                Filename = _filename;
                Description = _description;
                TotalTimePlayed = _totalTimePlayed;
            }

            public bool IsOpen { get; set; }
            public string Filename { get; }
            public string Description { get; }
            public TimeSpan TotalTimePlayed { get; }
        }
    }
}
