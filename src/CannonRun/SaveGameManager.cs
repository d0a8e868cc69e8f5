/*
 * Loads and saves the player's persistent data in three places, a cloud saved game, PlayerPrefs
 * and a local file, plus a backup copy in each, using ES2 readers and writers. Loading runs as a
 * state machine: Load starts at the cloud fetch, and the cloud copy arrives through the saved-game
 * interface's callbacks. The prefs and file copies are then read, and
 * FindMostRecentAndValidSavedgame picks the copy with the most Juice; when nothing fits, the
 * backup states run instead. A load ends by calling the caller's callback with the chosen data or
 * null. Saves serialise once into PlayerPrefs and reuse those bytes for the file and cloud copies,
 * and Load, LoadBackup, SaveBackup and StartNewSaveGame act only while the machine is idle.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using GarneRa.FSM;
using GarneRa.utility;
using UnityEngine;
using Enum = GarneRa.utility.Enum;

namespace CannonRun
{
    public class SaveGameManager : Singleton<SaveGameManager>
    {
        /// <summary>
        /// These values index m_loadDecisionList and pick the storage location in DeleteFile and
        /// SaveCorrupted; NUM_DATA is the slot count, and the cloud, prefs, file order decides ties
        /// in FindMostRecentAndValidSavedgame.
        /// </summary>
        public const int CLOUD_DATA = 0;
        public const int PREFS_DATA = 1;
        public const int FILE_DATA = 2;
        public const int NUM_DATA = 3;

        /// <summary>
        /// State ids come from Enum.Init and Enum.Inc, and static initialisers run in declaration
        /// order; InitStateMachine wires these ids into the machine.
        /// </summary>
        public static readonly int STATE_FETCH_CLOUD = Enum.Init(0);
        public static readonly int STATE_LOAD_CLOUD = Enum.Inc();
        public static readonly int STATE_LOAD_LOCAL = Enum.Inc();
        public static readonly int STATE_LOADBACKUP_CLOUD = Enum.Inc();
        public static readonly int STATE_LOADBACKUP_LOCAL = Enum.Inc();
        public static readonly int STATE_IDLE = Enum.Inc();

        /// <summary>
        /// Both names are used in every location; for the cloud they are the saved-game names.
        /// </summary>
        public const string SAVE_GAME_FILE = "crsvg.dat";
        public const string BACKUP_SAVE_GAME_FILE = "crsvg.bak";

        /// <summary>
        /// Written as the Version tag on each save; a read fills Version from that tag, or 0 when
        /// it is missing.
        /// </summary>
        public const int SAVE_GAME_VERSION = 4;

        public const long MAX_DIFF_TIME_STAMP = 5000;
        
        public Texture2D SaveIcon;

        public FSM Fsm { get; set; }
        /// <summary>
        /// Milliseconds taken from DateTime.UtcNow.Ticks / 10000, since a tick is 100 ns; each
        /// write sets it, and each read replaces it with the stored tag, or 0.
        /// </summary>
        public long TimeStamp { get; set; }
        public int Version { get; private set; }

        /// <summary>
        /// ES2 settings for the memory, PlayerPrefs and file locations; memory is used to parse
        /// bytes that came from the cloud.
        /// </summary>
        private ES2Settings m_memSettings;
        private ES2Settings m_prefSettings;
        private ES2Settings m_fileSettings;
        private ISavedGames m_savedGameInterface;

        /// <summary>
        /// One slot per source for a load pass: Data is filled by the read, LoadOk says the read
        /// parsed, and Loaded says the cloud attempt has finished either way, which is what
        /// LoadCloudDone waits on.
        /// </summary>
        public class LoadDecisionData
        {
            public LoadDecisionData(int _dataType)
            {
                Data = new PersistentPlayerData();
                LoadOk = false;
                Loaded = false;
                DataType = _dataType;
            }

            public PersistentPlayerData Data { get; set; }
            public bool LoadOk { get; set; }
            public bool Loaded { get; set; }
            public int DataType { get; set; }
            
        }

        private List<LoadDecisionData> m_loadDecisionList;

        /// <summary>
        /// Set by the fetch callback whatever its outcome; both fetch transitions wait on it.
        /// </summary>
        private bool m_fetchedAllSavedGames;
        private bool m_oldSavedGame;
        /// <summary>
        /// Set only when the cloud fetch found games but no save file; StateLoadLocal narrows it
        /// further.
        /// </summary>
        private bool m_firstSaveGame;

        /// <summary>
        /// Read by the transition predicates that leave the local and backup-local states.
        /// </summary>
        private bool m_loadingDone;
        private bool m_loadingBackup;

        /// <summary>
        /// The caller's callback for the current load; it receives the chosen data or null.
        /// </summary>
        private Action<PersistentPlayerData> m_loadingFinished;
        private PersistentPlayerData m_saveData;
        /// <summary>
        /// New data held until SaveBackupAll can compare it with the backups that LoadBackup read.
        /// </summary>
        private PersistentPlayerData m_newBackupData;

        /// <summary>
        /// A writer stays alive after a save until the cloud callback disposes it, because its
        /// stream supplies the bytes for the file and cloud copies; backups use their own field, so
        /// a backup save does not dispose a main save's writer.
        /// </summary>
        private ES2Writer m_es2Writer;
        private ES2Writer m_es2BackupWriter;


        /// <summary>
        /// A refused load still calls the callback at once, with null. Otherwise fresh slots and
        /// cleared flags are set before entering the fetch state, because the state handlers and
        /// predicates read them.
        /// </summary>
        public void Load([NotNull] Action<PersistentPlayerData> _loadingFinished)
        {
            if (Fsm.GetState() != STATE_IDLE)
            {
                _loadingFinished(null);
                return;
            }

            ResetLoadData();

            m_fetchedAllSavedGames = false;
            m_loadingDone = false;
            m_loadingBackup = false;
            m_oldSavedGame = false;
            m_firstSaveGame = false;
            m_loadingFinished = _loadingFinished;
            Fsm.SetState(STATE_FETCH_CLOUD);
        }


        /// <summary>
        /// Skips the main copies and starts at the backup cloud state; SaveBackup uses it to read
        /// the current backups before writing.
        /// </summary>
        public void LoadBackup([NotNull] Action<PersistentPlayerData> _loadingFinished)
        {
            if (Fsm.GetState() != STATE_IDLE)
            {
                _loadingFinished(null);
                return;
            }

            ResetLoadData();

            m_loadingDone = false;
            m_loadingFinished = _loadingFinished;
            Fsm.SetState(STATE_LOADBACKUP_CLOUD);
        }

        /// <summary>
        /// There is no state check, so a save runs even while a load is in progress.
        /// </summary>
        public void Save(PersistentPlayerData _data)
        {
            m_saveData = _data;
            SaveAll(m_saveData);
        }

        /// <summary>
        /// Fresh LoadDecisionData objects give each pass empty data and cleared flags, so a backup
        /// pass does not see the main pass's results.
        /// </summary>
        private void ResetLoadData()
        {
            m_loadDecisionList = new List<LoadDecisionData>();
            for (int i = 0; i < NUM_DATA; i++)
            {
                m_loadDecisionList.Add(new LoadDecisionData(i));
            }
        }

        /// <summary>
        /// Reads from the _data bytes when they are given, otherwise from _fileName in the
        /// _settings location, and returns false when that file is absent. The result is whatever
        /// PersistentPlayerData.LoadWithTags returns. Any exception disposes the reader, shows its
        /// message and yields false.
        /// </summary>
        private bool LoadWithTags(PersistentPlayerData _playerData, ES2Settings _settings, string _fileName, byte[]   _data)
        {
            ES2Reader reader = null;
            try
            {
                if (_data == null && !ES2.Exists(_fileName, _settings))
                    return false;

                reader = _data == null ? ES2Reader.Create(_fileName, _settings) : ES2Reader.Create(_data, _settings);
                TimeStamp = (DateTime.UtcNow.Ticks / 10000);
                Version = ( reader.TagExists("Version") ? reader.Read<int>("Version") : 0);
                TimeStamp = (reader.TagExists("TimeStamp") ? reader.Read<long>("TimeStamp") : 0);
                bool res = _playerData.LoadWithTags(reader);
                reader.Dispose();

                if (Debug.isDebugBuild)
                {
                    string result = "loading new save file from: ";
                    if (_data != null)
                        result += "cloud";
                    else if (_settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
                        result += "playerprefs";
                    else
                        result += "file";
                    Debug.Log(result);
                }
                
                
                return res;
            }
            catch (Exception e)
            {
                if (reader != null)
                    reader.Dispose();
                GameServiceManager.Instance.ShowMessage(e.Message, "Error");
                return false;
            }
        }

        /// <summary>
        /// Marks the cloud slot as finished but failed, which releases LoadCloudDone; it is also
        /// called directly when the cloud has no such file.
        /// </summary>
        public void CloudDataFailedToLoad()
        {
            if (Debug.isDebugBuild)
                Debug.Log("load from cloud failed!");

            m_loadDecisionList[CLOUD_DATA].LoadOk = false;
            m_loadDecisionList[CLOUD_DATA].Loaded = true;
        }

        /// <summary>
        /// Null or empty bytes count as a failed read; otherwise the bytes are parsed with the
        /// memory settings. Loaded is set last, so the machine moves on only after LoadOk is final.
        /// </summary>
        public void CloudDataLoaded(string _fileName, byte[] _dataLoaded)
        {
            if (_dataLoaded == null || _dataLoaded.Length == 0)
                m_loadDecisionList[CLOUD_DATA].LoadOk = false;
            else
                m_loadDecisionList[CLOUD_DATA].LoadOk = LoadWithTags(m_loadDecisionList[CLOUD_DATA].Data, m_memSettings, _fileName, _dataLoaded);
            
            if (Debug.isDebugBuild)
                Debug.Log("load from cloud:" + _fileName + " result: " + m_loadDecisionList[CLOUD_DATA].LoadOk);
            
            m_loadDecisionList[CLOUD_DATA].Loaded = true;
        }

        /// <summary>
        /// Returns the raw bytes of the main PlayerPrefs copy, or null when there is none.
        /// </summary>
        public byte[] GetSaveFileData()
        {
            if (!ES2.Exists(SAVE_GAME_FILE, m_prefSettings))
                return null;
            var reader = ES2Reader.Create(SAVE_GAME_FILE, m_prefSettings);
            byte[] data = reader.stream.ReadAllBytes();
            reader.Dispose();
            return data;
        }

        /// <summary>
        /// Deletes the main and backup copies in all three locations and shows a message for each
        /// of the six; when the machine is not idle it deletes nothing and returns false.
        /// </summary>
        public bool StartNewSaveGame()
        {
            if (Fsm.GetState() != STATE_IDLE)
                return false;


            DeleteFile(SAVE_GAME_FILE,CLOUD_DATA, true);
            DeleteFile(SAVE_GAME_FILE,PREFS_DATA, true);
            DeleteFile(SAVE_GAME_FILE,FILE_DATA, true);
            
            DeleteFile(BACKUP_SAVE_GAME_FILE,CLOUD_DATA, true);
            DeleteFile(BACKUP_SAVE_GAME_FILE,PREFS_DATA, true);
            DeleteFile(BACKUP_SAVE_GAME_FILE,FILE_DATA, true);

            return true;
        }
        
        
        /// <summary>
        /// Cloud copies go through the saved-game interface and the others through ES2 with the
        /// matching settings; an unknown _type returns silently. Whether the file was found or not,
        /// the outcome is logged, and shown when _showMessage is set.
        /// </summary>
        public void DeleteFile(string _fileName, int _type, bool _showMessage = true)
        {
            ES2Settings settings;
            string saveTypeName;
            switch (_type)
            {
                case CLOUD_DATA: settings = m_memSettings; saveTypeName = "cloud"; break;
                case PREFS_DATA: settings = m_prefSettings; saveTypeName = "prefs"; break;
                case FILE_DATA: settings = m_fileSettings; saveTypeName = "file"; break;
                default: return;
            }

            string message;
            if (saveTypeName != "cloud")
            {
                if (!ES2.Exists(_fileName, settings))
                {
                    message = _fileName + " type:" + saveTypeName + " not Found!";
                    Debug.Log(message);
                    if(_showMessage)
                        GameServiceManager.Instance.ShowMessage(message, "Error");
                    return;
                }
                message = _fileName + " type:" + saveTypeName + " deleted!";
                ES2.Delete(_fileName, settings);
                Debug.Log(message);
                if (_showMessage)
                    GameServiceManager.Instance.ShowMessage(message, "Error");
            }
            else
            {
                if (!m_savedGameInterface.FileExists(_fileName))
                {
                    message = _fileName + " type:" + saveTypeName + " not Found!";
                    Debug.Log(message);
                    if (_showMessage)
                        GameServiceManager.Instance.ShowMessage(message, "Error");
                    return;
                }
                m_savedGameInterface.DeleteFile(_fileName);
                message = _fileName + " type:" + saveTypeName + " deleted!";
                Debug.Log(message);
                if (_showMessage)
                    GameServiceManager.Instance.ShowMessage(message, "Error");
            }

        }
        
        /// <summary>
        /// Writes Version and a fresh millisecond TimeStamp ahead of the player data, and commits
        /// with Save only when the data wrote successfully. The writer is left in _writer so the
        /// caller can read its stream, and the caller must dispose it; an exception shows its
        /// message and returns false.
        /// </summary>
        private bool SaveWithTags(PersistentPlayerData _data, string _fileName, ES2Settings _settings, ref ES2Writer _writer)
        {
            try
            {
                _writer = ES2Writer.Create(_fileName, _settings);
                
                bool res;
                DateTime theTime = DateTime.UtcNow;
                TimeStamp = (theTime.Ticks / 10000);
                _writer.Write<int>(SAVE_GAME_VERSION, "Version");
                _writer.Write<long>(TimeStamp, "TimeStamp");
                res = _data.SaveWithTags(_writer);
                if (res)
                    _writer.Save();
                return res;
            }
            catch (Exception e)
            {
                GameServiceManager.Instance.ShowMessage(e.Message, "Error");
                return false;
            }
        }

        /// <summary>
        /// Debug-only twin of SaveWithTags.
        /// </summary>
        private bool SaveWithTagsCorrupted(PersistentPlayerData _data, string _fileName, ES2Settings _settings, ref ES2Writer _writer, bool _corruptStars)
        {
            try
            {
                _writer = ES2Writer.Create(_fileName, _settings);
                
                bool res;
                DateTime theTime = DateTime.UtcNow;
                TimeStamp = (theTime.Ticks / 10000);
                _writer.Write<int>(SAVE_GAME_VERSION, "Version");
                _writer.Write<long>(TimeStamp, "TimeStamp");
                // This call is the only difference from SaveWithTags; _corruptStars is passed
                // through.
                res = _data.SaveWithTagsCorrupted(_writer, _corruptStars);
                if (res)
                    _writer.Save();
                return res;
            }
            catch (Exception e)
            {
                GameServiceManager.Instance.ShowMessage(e.Message, "Error");
                return false;
            }
        }

        /// <summary>
        /// Ignores _success: a failed fetch still sets the flag, and the transitions then decide
        /// from NumSavedGamesAvailable.
        /// </summary>
        public void FetchedAllSavedGames(bool _success)
        {
            m_fetchedAllSavedGames = true;
        }
        
        /// <summary>
        /// Each transition pairs a source state, a bool predicate and a target. The main path runs
        /// fetch cloud, then load cloud when games were found, then load local, and ends in idle or
        /// in the backup cloud and backup local states. Setting idle last lets the first Load pass
        /// its state check.
        /// </summary>
        private void InitStateMachine()
        {
            Fsm = new FSM("SaveGameManager");

            // OK CLOUD
            Fsm.AddState(STATE_FETCH_CLOUD, StateFetchCloud, "Fetch Cloud");
            Fsm.AddTransition(STATE_FETCH_CLOUD, FetchCloudSuccessful, STATE_LOAD_CLOUD);
            Fsm.AddTransition(STATE_FETCH_CLOUD, FetchCloudFailed, STATE_LOAD_LOCAL);

            Fsm.AddState(STATE_LOAD_CLOUD, StateLoadCloud, "Load Cloud");
            Fsm.AddTransition(STATE_LOAD_CLOUD, LoadCloudDone, STATE_LOAD_LOCAL);

            // OK LOCAL
            Fsm.AddState(STATE_LOAD_LOCAL, StateLoadLocal, "Load Local");
            Fsm.AddTransition(STATE_LOAD_LOCAL, LoadingDone, STATE_IDLE);
            Fsm.AddTransition(STATE_LOAD_LOCAL, LoadingBackup, STATE_LOADBACKUP_CLOUD);

            // OK BACKUP CLOUD
            Fsm.AddState(STATE_LOADBACKUP_CLOUD, StateLoadBackupCloud, "Load Backup Cloud");
            Fsm.AddTransition(STATE_LOADBACKUP_CLOUD, LoadCloudDone, STATE_LOADBACKUP_LOCAL);

            Fsm.AddState(STATE_LOADBACKUP_LOCAL, StateLoadBackupLocal, "Load Backup Local");
            Fsm.AddTransition(STATE_LOADBACKUP_LOCAL, LoadingDone, STATE_IDLE);

            // IDLE
            Fsm.AddState(STATE_IDLE, StateIdle, "Idle");
            Fsm.SetState(STATE_IDLE);

        }

        private void StateIdle(int _event)
        {
        }

        private void StateFetchCloud(int _event)
        {
            if (_event != FSM.ON_ENTER)
                return;

            // The callback only sets m_fetchedAllSavedGames; the fetch transitions move the
            // machine out of this state.
            m_savedGameInterface.FetchAllSavedGames(FetchedAllSavedGames);
        }

        private void StateLoadCloud(int _event)
        {
            if (_event != FSM.ON_ENTER)
                return;

            // A missing cloud file finishes the cloud slot at once and marks a possible first save
            // game, which StateLoadLocal confirms only if no other copy exists either.
            if (m_savedGameInterface.FileExists(SAVE_GAME_FILE))
            {
                m_savedGameInterface.LoadGame(SAVE_GAME_FILE, CloudDataLoaded, CloudDataFailedToLoad);
            }
            else
            {
                CloudDataFailedToLoad();
                m_firstSaveGame = true;
            }
        }

        /// <summary>
        /// Reads both local copies, then does one of three things: hands the best copy to the
        /// callback, sets m_loadingBackup so the machine moves to the backup states, or finishes
        /// with null for a brand-new player.
        /// </summary>
        private void StateLoadLocal(int _event)
        {
            if (_event != FSM.ON_ENTER)
                return;
            
            m_loadDecisionList[PREFS_DATA].LoadOk = LoadWithTags(m_loadDecisionList[PREFS_DATA].Data, m_prefSettings, SAVE_GAME_FILE, null);
            m_loadDecisionList[FILE_DATA].LoadOk = LoadWithTags(m_loadDecisionList[FILE_DATA].Data, m_fileSettings, SAVE_GAME_FILE, null);
                
            // check if a new save file was saved
            LoadDecisionData decisionData = FindMostRecentAndValidSavedgame();
            if (decisionData == null)
            {
                // Stays true only if StateLoadCloud set it, every main copy failed and no backup
                // exists anywhere. Example: with zero cloud games the fetch comes straight here,
                // m_firstSaveGame is still false, and the backup states run and end with null.
                m_firstSaveGame &= !m_loadDecisionList[PREFS_DATA].LoadOk && !m_loadDecisionList[FILE_DATA].LoadOk && !m_loadDecisionList[CLOUD_DATA].LoadOk && 
                                   !ES2.Exists(BACKUP_SAVE_GAME_FILE, m_fileSettings) && !ES2.Exists(BACKUP_SAVE_GAME_FILE, m_prefSettings) && !m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE);
                            
                if(Debug.isDebugBuild)
                    Debug.Log("firstsaveGame:" + m_firstSaveGame);
                
                if (m_firstSaveGame)
                {
                    if(Debug.isDebugBuild)
                        Debug.Log("Very First SaveGame! -> player just started");
                    
                    m_loadingDone = true;
                    m_loadingFinished(null);
                }
                else
                {
                    if(Debug.isDebugBuild)
                        Debug.Log("There were no valid savegames availabe! Trying to load backup now!");
                    
                    // Clears the main results, so the backup pass starts with empty slots and an
                    // unfinished cloud slot.
                    ResetLoadData();

                    m_loadingBackup = true;
                }
                return;
            }
                       
            if(Debug.isDebugBuild)
                Debug.Log("most recent data is:" + decisionData.DataType + " invalidCount: " + decisionData.Data.InvalidCount);

            // A backup may sit in any of the three locations.
            bool hasBackup = ES2.Exists(BACKUP_SAVE_GAME_FILE, m_fileSettings) || ES2.Exists(BACKUP_SAVE_GAME_FILE, m_prefSettings) || m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE);

            // A chosen copy with zero Juice is dropped in favour of the backups whenever one
            // exists; with no backup it is still returned.
            if ((float)decisionData.Data.Juice == 0 && hasBackup)
            {            
                // one data were not loaded, so we try to load the backup start a new savegame
                ResetLoadData();
                m_loadingBackup = true;
            }
            else
            {
                // The callback runs before the machine reaches idle, so a Load or SaveBackup
                // started from inside it is turned away; such a Load calls its own callback with
                // null.
                m_loadingFinished(decisionData.Data);
                
                m_loadingDone = true;

                if (m_oldSavedGame)
                {
                    if(Debug.isDebugBuild)
                        Debug.Log("old savefiles are going to be deleted, new saves are created");
                    // Rewrites every main copy from the chosen data.
                    SaveAll(decisionData.Data);
                }
            }
        }

        /// <summary>
        /// Entered from the local-load state or straight from LoadBackup; m_loadingDone is cleared
        /// so LoadingDone waits for the backup-local state.
        /// </summary>
        private void StateLoadBackupCloud(int _event)
        {
            if (_event != FSM.ON_ENTER)
                return;
            
            m_loadingDone = false;

            if (m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE))
            {
                m_savedGameInterface.LoadGame(BACKUP_SAVE_GAME_FILE, CloudDataLoaded, CloudDataFailedToLoad);
            }
            else
            {
                CloudDataFailedToLoad();
            }
        }

        /// <summary>
        /// The cloud backup result is already in the cloud slot; the local backups fill the other
        /// two, and the best of the three goes to the callback, or null when none is valid.
        /// LoadingDone then returns the machine to idle.
        /// </summary>
        private void StateLoadBackupLocal(int _event)
        {
            if (_event != FSM.ON_ENTER)
                return;
            
            m_loadDecisionList[PREFS_DATA].LoadOk = LoadWithTags(m_loadDecisionList[PREFS_DATA].Data, m_prefSettings, BACKUP_SAVE_GAME_FILE, null);
            m_loadDecisionList[FILE_DATA].LoadOk = LoadWithTags(m_loadDecisionList[FILE_DATA].Data, m_fileSettings, BACKUP_SAVE_GAME_FILE, null);

            m_loadingDone = true;

            LoadDecisionData decisionData = FindMostRecentAndValidSavedgame();
            if (decisionData == null)
            {
                if(Debug.isDebugBuild)
                    Debug.Log("There was no valid backup available, start a new savegame");

                m_loadingFinished(null);
                return;
            }
            m_loadingFinished(decisionData.Data);
        }

        /// <summary>
        /// Reads the current backups first; SaveBackupAll keeps them if they hold more Juice.
        /// While a load runs they cannot be read, so nothing is written then.
        /// </summary>
        public void SaveBackup(PersistentPlayerData _newData)
        {
            if (_newData == null || Fsm.GetState() != STATE_IDLE)
                return;
            
            m_newBackupData = _newData;
            LoadBackup(SaveBackupAll);

        }

        /// <summary>
        /// Keeps the existing backups when they hold more Juice; equal Juice is overwritten. The
        /// new backup is serialised into PlayerPrefs, the same bytes are saved raw to the file
        /// location and sent to the cloud with Juice * 10000 as the play time, and
        /// CloudBackupDataSaved disposes the writer.
        /// </summary>
        private void SaveBackupAll(PersistentPlayerData _backupData)
        {               
            if (_backupData != null && _backupData.Juice > m_newBackupData.Juice)
                return;

            if (!SaveWithTags(m_newBackupData, BACKUP_SAVE_GAME_FILE, m_prefSettings, ref m_es2BackupWriter))
            {
                // A failed write disposes and clears the writer, so nothing is copied to the file
                // or the cloud.
                if (m_es2BackupWriter != null)
                    m_es2BackupWriter.Dispose();
                m_es2BackupWriter = null;
                return;
            }
                        
            ES2.SaveRaw(m_es2BackupWriter.stream.ReadAllBytes(), BACKUP_SAVE_GAME_FILE, m_fileSettings);
            m_savedGameInterface.SaveBackup(BACKUP_SAVE_GAME_FILE, CloudBackupDataSaved, m_es2BackupWriter.stream.ReadAllBytes(), m_newBackupData.Juice * 10000f);
        }

        /// <summary>
        /// Both predicates wait for the fetch callback; a non-zero count leads to the cloud load,
        /// and zero leads to the local load.
        /// </summary>
        private bool FetchCloudSuccessful()
        {
            return m_fetchedAllSavedGames && m_savedGameInterface.NumSavedGamesAvailable() > 0;
        }

        private bool FetchCloudFailed()
        {
            return m_fetchedAllSavedGames && m_savedGameInterface.NumSavedGamesAvailable() == 0;
        }

        /// <summary>
        /// Shared by the main and backup cloud states.
        /// </summary>
        private bool LoadCloudDone()
        {
            return m_loadDecisionList[CLOUD_DATA].Loaded;
        }

        private bool LoadingBackup()
        {
            return m_loadingBackup;
        }

        private bool LoadingDone()
        {
            return m_loadingDone;
        }
        
        /// <summary>
        /// Serialises _data once into the PlayerPrefs copy, copies those bytes raw into the file
        /// location, and sends them to the cloud with Juice * 10000 as the play time; a failed
        /// write stops before either copy.
        /// </summary>
        private void SaveAll(PersistentPlayerData _data)
        {   
            // A writer still waiting for its cloud callback has handed over its bytes already.
            if (m_es2Writer != null)
                m_es2Writer.Dispose();
            if (!SaveWithTags(_data, SAVE_GAME_FILE, m_prefSettings, ref m_es2Writer))
            {
                if (m_es2Writer != null)
                    m_es2Writer.Dispose();
                m_es2Writer = null;
                return;
            }
                      
            ES2.SaveRaw(m_es2Writer.stream.ReadAllBytes(), SAVE_GAME_FILE, m_fileSettings);
            m_savedGameInterface.SaveGame(SAVE_GAME_FILE, CloudDataSaved, m_es2Writer.stream.ReadAllBytes(), _data.Juice * 10000f);
        }
        
        
        /// <summary>
        /// Called from TestSaveGamePanel to write _data through SaveWithTagsCorrupted into one
        /// location. Local copies are disposed at once; the cloud copy is built in memory,
        /// uploaded, and disposed in CloudDataSaveCorrupted. It uses m_es2Writer, the same field
        /// SaveAll uses.
        /// </summary>
        public void SaveCorrupted(PersistentPlayerData _data, string _fileName, int _type, bool _corruptStars)
        {
            ES2Settings settings;
            string saveTypeName;
            switch (_type)
            {
                case CLOUD_DATA: settings = m_memSettings; saveTypeName = "cloud"; break;
                case PREFS_DATA: settings = m_prefSettings; saveTypeName = "prefs"; break;
                case FILE_DATA: settings = m_fileSettings; saveTypeName = "file"; break;
                default: return;
            }
            if (saveTypeName != "cloud")
            {
                SaveWithTagsCorrupted(_data, _fileName, settings, ref m_es2Writer, _corruptStars);
                m_es2Writer.Dispose();
                m_es2Writer = null;
            }
            else
            {
                SaveWithTagsCorrupted(_data, _fileName, settings, ref m_es2Writer, _corruptStars);
                m_savedGameInterface.SaveGame(_fileName, CloudDataSaveCorrupted, m_es2Writer.stream.ReadAllBytes(), _data.Juice * 10000f);
            }
            GameServiceManager.Instance.ShowMessage("game data is now currupted and save to " + _fileName + " Type:" + saveTypeName, "Error");
        }
        
        private void CloudDataSaveCorrupted(bool _success)
        {
            if (Debug.isDebugBuild)
                Debug.Log(_success ? "corrupted save game was saved in cloud successfully" : "save game failed to save in cloud!");

            if (m_es2Writer != null)
                m_es2Writer.Dispose();
            m_es2Writer = null;
        }
        
        /// <summary>
        /// Disposes the main writer kept since SaveAll, whether the upload worked or not.
        /// </summary>
        private void CloudDataSaved(bool _success)
        {
            if (Debug.isDebugBuild)
                Debug.Log(_success ? "save game was saved in cloud successfully" : "save game failed to save in cloud!");
            
            if (m_es2Writer != null)
                m_es2Writer.Dispose();
            m_es2Writer = null;
        }

        private void CloudBackupDataSaved(bool _success)
        {
            if (Debug.isDebugBuild)
                Debug.Log(_success ? "backup save game was saved in cloud successfully" : "backup save game failed to save in cloud!");

            if (m_es2BackupWriter != null)
                m_es2BackupWriter.Dispose();
            m_es2BackupWriter = null;
        }

        /// <summary>
        /// Finds the most Juice among copies that were read, then returns the first copy in cloud,
        /// prefs, file order that has that Juice and an InvalidCount of 0, or null when nothing was
        /// read. An invalid newest copy does not fall back to an older one: prefs at 120 Juice and
        /// valid plus file at 150 with InvalidCount 2 gives a maximum of 150 and returns null.
        /// </summary>
        private LoadDecisionData FindMostRecentAndValidSavedgame()
        {
            int recentJuice = int.MinValue;
            foreach (LoadDecisionData loadDecisionData in m_loadDecisionList)
            {
                if(!loadDecisionData.LoadOk)
                    continue;
                if(loadDecisionData.Data.Juice <= recentJuice)
                    continue;
                
                // more juice as the others so this is more up to date!
                recentJuice = (int)loadDecisionData.Data.Juice;
            }

            List<LoadDecisionData> listData = new List<LoadDecisionData>();
            
            foreach (LoadDecisionData loadDecisionData in m_loadDecisionList)
            {
                if(!loadDecisionData.LoadOk)
                    continue;
                
                // get the most juice amounts for it
                if(recentJuice != (int)loadDecisionData.Data.Juice) 
                    continue;

                // most recent juice is also valid
                if (loadDecisionData.Data.InvalidCount == 0)
                    listData.Add(loadDecisionData);
            }

            // return first entry found! invalid count should be 0
            if(listData.Count > 0)
                return listData[0];

            foreach (LoadDecisionData loadDecisionData in m_loadDecisionList)
            {
                if(!loadDecisionData.LoadOk)
                    continue;
                 
                // get the most juice amounts for it
                if(recentJuice != (int)loadDecisionData.Data.Juice) 
                    continue;

                listData.Add(loadDecisionData);
            }

            return null;
        }

        
        /// <summary>
        /// Fsm.Update is this class's only per-frame call into the machine.
        /// </summary>
        private void Update()
        {
            Fsm.Update();
        }

        /// <summary>
        /// Sets up the machine, the three ES2 settings and the saved-game interface before any Load
        /// or Save can use them; the cloud interface is a GooglePlaySavedGame component added to
        /// this object.
        /// </summary>
        private void Awake()
        {
            InitStateMachine();

            m_memSettings = new ES2Settings
            {
                saveLocation = ES2Settings.SaveLocation.Memory,
            };

            m_prefSettings = new ES2Settings
            {
                saveLocation = ES2Settings.SaveLocation.PlayerPrefs,
            };

            m_fileSettings = new ES2Settings
            {
                saveLocation = ES2Settings.SaveLocation.File
            };

            m_savedGameInterface = gameObject.AddComponent<GooglePlaySavedGame>();
        }
    }
}
