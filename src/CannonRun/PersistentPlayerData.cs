/*
 * Holds one player's savable state in the Anti-Cheat Toolkit's obscured types and moves it to and
 * from an ES2 tagged save file. The constructor calls ResetSaveGame, which sets the defaults and
 * records the session start time, and UpdatePlayTime adds the minutes elapsed since then to
 * LastPlayTime. SaveWithTags and LoadWithTags each start by zeroing InvalidCount. They then pass
 * numeric values through the ValidateBelowZero overloads and the achievement set through
 * ValidateAchievements, so InvalidCount ends as the number of values clamped or dropped in that
 * call. Both log and return false when any read or write throws.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GOIG;
using GarneRa;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CannonRun
{
    /// <summary>
    /// Contains all player data that shoudl be saved in a save-game file
    /// </summary>
    public class PersistentPlayerData
    {
        #region Fields

        /// <summary>
        /// Minutes between DateTime.MinValue and the moment ResetSaveGame last ran; UpdatePlayTime
        /// subtracts it from the current value of the same measure to get this session's elapsed
        /// minutes.
        /// </summary>
        private double m_gameStartet;

        #endregion Fields

        #region Constructors

        public PersistentPlayerData()
        {
            // Sets every default and the session start time, so a new instance is usable before
            // any load.
            ResetSaveGame();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set of achievement ids already triggered; the setter is private, so callers add through
        /// AddAchievementTriggered and a load refills it.
        /// </summary>
        public HashSet<ObscuredString> Achievements { get; private set; }

        public ObscuredInt Hearts { get; set; }

        public ObscuredInt Helmets { get; set; }

        public ObscuredInt HeartsCollected { get; set; }

        public ObscuredFloat Juice { get; set; }

        public ObscuredInt MaxHeight { get; set; }

        public ObscuredInt MaxHeight1X { get; set; }

        public ObscuredInt JuiceLevel { get; set; }

        public ObscuredInt AimHelper { get; set; }

        public ObscuredInt SuperFruits { get; set; }

        public ObscuredInt AdsWatched { get; set; }

        public ObscuredInt LastSpecialOffer { get; set; }

        public ObscuredInt TutorialPartsPlayed { get; set; }

        public ObscuredBool TutorialHelmet { get; set; }

        public ObscuredBool BestQuality { get; set; }
        /// <summary>
        /// Total minutes played, recomputed by UpdatePlayTime as LastPlayTime plus the minutes of
        /// the current session.
        /// </summary>
        public ObscuredDouble PlayTime { get; set; }
        /// <summary>
        /// Minutes played up to the last load, taken from the saved "PlayTime" tag; it is the base
        /// that UpdatePlayTime adds to.
        /// </summary>
        public ObscuredDouble LastPlayTime { get; set; }

        public ObscuredBool PowerSave { get; set; }
        public ObscuredBool Vibrate { get; set; }
        public ObscuredBool DoubleJuice { get; set; }
        public ObscuredBool JellyPackage { get; set; }
        public ObscuredInt SelectedJelly { get; set; }
        public ObscuredInt SelectedColor { get; set; }
        public ObscuredInt JellyUnlocksViewed { get; set; }
        public ObscuredInt ColorUnlocksViewed { get; set; }

        public ObscuredInt GameServiceConnectReward { get; set; }
        public ObscuredInt RatingPopup { get; set; }

        public ObscuredDouble ShowedGameServiceConnectReward { get; set; }
        public ObscuredDouble ShowedRatingPopup { get; set; }
        /// <summary>
        /// Milliseconds between DateTime.MinValue and the time it was set; a reset stamps it with
        /// the current time.
        /// </summary>
        public ObscuredDouble LastDailyReward { get; set; }

        /// <summary>
        /// The volume the music should be set to once it starts playing again.
        /// </summary>
        public float TempMusicVolume { get; set; }

        /// <summary>
        /// The volume sfx should be set to once we start playing them again. Sometimes, we fade out sound and we need to make sure the new sounds don't play at 0 volume when we play new ones.
        /// </summary>
        public float TempSfxVolume { get; set; }

        /// <summary>
        /// Number of values that validation clamped, replaced or removed during the most recent
        /// save or load; each of those calls sets it back to 0 first.
        /// </summary>
        public int InvalidCount { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Resets all save data.
        /// </summary>
        public void ResetSaveGame()
        {
            // A new set replaces the old one rather than clearing it, so any reference taken
            // earlier keeps the old entries.
            Achievements = new HashSet<ObscuredString>();
            BestQuality = true;
            TempMusicVolume = 1;
            TempSfxVolume = 1;
            PlayTime = 0.0;
            LastPlayTime = 0.0;
            Hearts = 10;
            Helmets = 1;
            HeartsCollected = 0;
            TutorialPartsPlayed = 0;
            TutorialHelmet = false;
            Juice = 0;
            AimHelper = 0;
            SuperFruits = 0;
            GameServiceConnectReward = 0;
            AdsWatched = 0;
            PowerSave = false;
            Vibrate = true;
            DoubleJuice = false;
            JellyPackage = false;
            RatingPopup = 0;
            MaxHeight = 0;
            MaxHeight1X = 0;
            SelectedJelly = 0;
            SelectedColor = 0;
            JellyUnlocksViewed = 0;
            ColorUnlocksViewed = 0;
            LastSpecialOffer = 0;
            // Measured in milliseconds, while m_gameStartet below uses minutes; both count from
            // DateTime.MinValue.
            LastDailyReward = (DateTime.Now - DateTime.MinValue).TotalMilliseconds;

            // Marks the session start for UpdatePlayTime. It is set only here, so after a load the
            // elapsed time still counts from construction or the last reset.
            m_gameStartet = (DateTime.Now - DateTime.MinValue).TotalMinutes;
        }

        public void UpdatePlayTime()
        {
            // Example: LastPlayTime 30 and a session that started 12 minutes ago gives PlayTime
            // 42. Calling it repeatedly is harmless because it always rebuilds from LastPlayTime
            // instead of adding to PlayTime.
            PlayTime = LastPlayTime + (DateTime.Now - DateTime.MinValue).TotalMinutes - m_gameStartet; //minutes
        }

        /// <summary>
        /// Marks an achievement as triggered.
        /// </summary>
        /// <param name="_id"></param>
        public void AddAchievementTriggered(string _id)
        {
            // The ObscuredString set is queried with a plain string through implicit conversion;
            // an id already present is left as is, so each id appears at most once.
            if (!Achievements.Contains(_id))
                Achievements.Add(_id);
        }

        public bool SaveWithTags(ES2Writer _writer)
        {
            // Brings PlayTime up to date first so the value written under "PlayTime" includes the
            // current session.
            UpdatePlayTime();
            if (Debug.isDebugBuild)
                Debug.Log("Playtime: " + PlayTime + " Minutes");
            // Zeroed before the writes so the count reflects only the values clamped in this save.
            InvalidCount = 0;
            //Since we decided it might be easier to use encrypted values if the player used
            //a memory modifier. We need to convert ObscuedObjects -> values, so we don't have to do this within
            //our next class
            HashSet<string> achievementSet = new HashSet<string>();
            // Copies the obscured strings into plain strings because the writer and
            // ValidateAchievements work on HashSet<string>.
            foreach (ObscuredString achievement in Achievements)
            {
                achievementSet.Add(achievement);
            }

            try
            {
                // Unknown ids are dropped only from the written copy; the Achievements property
                // itself keeps them.
                _writer.Write(ValidateAchievements(achievementSet), "Achievements");
                // Each ValidateBelowZero call writes 0 in place of a negative value and adds one
                // to InvalidCount; for example, Hearts of -3 is saved as 0.
                _writer.Write(ValidateBelowZero((int)Hearts), "Hearts");
                _writer.Write(ValidateBelowZero((int)Helmets), "Helmets");
                _writer.Write(ValidateBelowZero((int)HeartsCollected), "HeartsCollected");
                _writer.Write(ValidateBelowZero((float)Juice), "Juice");
                _writer.Write(ValidateBelowZero((int)JuiceLevel), "JuiceLevel");
                _writer.Write(ValidateBelowZero((int)AimHelper), "AimHelper");
                _writer.Write(ValidateBelowZero((int)MaxHeight), "MaxHeight");
                _writer.Write(ValidateBelowZero((int)MaxHeight1X), "MaxHeight1X");
                _writer.Write(ValidateBelowZero((int)SuperFruits), "SuperFruits");
                _writer.Write(ValidateBelowZero((int)AdsWatched), "AdsWatched");
                //write last special offer
                _writer.Write(ValidateBelowZero((int)LastSpecialOffer), "LastSpecialOffer");
                _writer.Write(ValidateBelowZero((int)TutorialPartsPlayed), "TutorialPartsPlayed");
                _writer.Write(ValidateBelowZero((int)SelectedJelly), "SelectedJelly");
                _writer.Write(ValidateBelowZero((int)SelectedColor), "SelectedColor");
                _writer.Write(ValidateBelowZero((int)JellyUnlocksViewed), "JellyUnlocksViewed");
                _writer.Write(ValidateBelowZero((int)ColorUnlocksViewed), "ColorUnlocksViewed");

                _writer.Write((bool)TutorialHelmet, "TutorialHelmet");
                _writer.Write((bool)BestQuality, "BestQuality");

                _writer.Write((bool)PowerSave, "PowerSave");
                _writer.Write((bool)Vibrate, "Vibrate");
                _writer.Write((bool)DoubleJuice, "DoubleJuice");
                _writer.Write((bool)JellyPackage, "JellyPackage");
                _writer.Write(ValidateBelowZero((int)GameServiceConnectReward), "GameServiceConnectReward");

                _writer.Write(ValidateBelowZero((double)PlayTime), "PlayTime");
                _writer.Write(ValidateBelowZero((double)ShowedRatingPopup), "ShowedRatingPopup");
                _writer.Write(ValidateBelowZero((double)ShowedGameServiceConnectReward), "ShowedGameServiceConnectReward");

                // Volumes are read from the live AudioSystem rather than from the Temp properties,
                // so whatever is currently playing is what gets stored.
                float musicVolume = AudioSystem.Instance.GetMusicVolume();
                float fxVolume = AudioSystem.Instance.GetSfxVolume();

                _writer.Write(musicVolume, "MusicVolume");
                _writer.Write(fxVolume, "SfxVolume");

                _writer.Write(ValidateBelowZero((int)RatingPopup), "RatingPopup");
                _writer.Write(ValidateBelowZero((double)LastDailyReward), "LastDailyReward");

                // True only when every write above completed; the tags are written one by one, so
                // a throw partway leaves the earlier tags written.
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the writer or the AudioSystem lands here and is reported only
                // through the log and the false return.
                Debug.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads each tag if it exists and otherwise uses a fixed default. For Hearts and Helmets
        /// that default is 0, unlike the 10 and 1 set by ResetSaveGame. Values are assigned as they
        /// are read, so a throw partway leaves the earlier properties updated and Achievements
        /// empty.
        /// </summary>
        public bool LoadWithTags(ES2Reader _reader)
        {
            InvalidCount = 0;
            // Cleared up front and refilled only at the end, once every other tag has been read.
            Achievements.Clear();
            try
            {
                // A missing tag gives an empty set. A present one is validated against the known
                // achievement list before use.
                HashSet<string> achievementSet = _reader.TagExists("Achievements") ? ValidateAchievements(_reader.ReadHashSet<string>("Achievements")) : new HashSet<string>();
                Hearts = _reader.TagExists("Hearts") ? ValidateBelowZero(_reader.Read<int>("Hearts")) : 0;
                Helmets = _reader.TagExists("Helmets") ? ValidateBelowZero(_reader.Read<int>("Helmets")) : 0;
                HeartsCollected = _reader.TagExists("HeartsCollected") ? ValidateBelowZero(_reader.Read<int>("HeartsCollected")) : 0;
                Juice = _reader.TagExists("Juice") ? ValidateBelowZero(_reader.Read<float>("Juice")) : 0;
                JuiceLevel = _reader.TagExists("JuiceLevel") ? ValidateBelowZero(_reader.Read<int>("JuiceLevel")) : 0;
                AimHelper = _reader.TagExists("AimHelper") ? ValidateBelowZero(_reader.Read<int>("AimHelper")) : 0;
                MaxHeight = _reader.TagExists("MaxHeight") ? ValidateBelowZero(_reader.Read<int>("MaxHeight")) : 0;
                MaxHeight1X = _reader.TagExists("MaxHeight1X") ? ValidateBelowZero(_reader.Read<int>("MaxHeight1X")) : 0;
                SuperFruits = _reader.TagExists("SuperFruits") ? ValidateBelowZero(_reader.Read<int>("SuperFruits")) : 0;

                AdsWatched = _reader.TagExists("AdsWatched") ? ValidateBelowZero(_reader.Read<int>("AdsWatched")) : 0;
                LastSpecialOffer = _reader.TagExists("LastSpecialOffer") ? ValidateBelowZero(_reader.Read<int>("LastSpecialOffer")) : 0;
                TutorialPartsPlayed = _reader.TagExists("TutorialPartsPlayed") ? ValidateBelowZero(_reader.Read<int>("TutorialPartsPlayed")) : 0;

                SelectedJelly = _reader.TagExists("SelectedJelly") ? ValidateBelowZero(_reader.Read<int>("SelectedJelly")) : 0;
                SelectedColor = _reader.TagExists("SelectedColor") ? ValidateBelowZero(_reader.Read<int>("SelectedColor")) : 0;

                JellyUnlocksViewed = _reader.TagExists("JellyUnlocksViewed") ? ValidateBelowZero(_reader.Read<int>("JellyUnlocksViewed")) : 0;
                ColorUnlocksViewed = _reader.TagExists("ColorUnlocksViewed") ? ValidateBelowZero(_reader.Read<int>("ColorUnlocksViewed")) : 0;

                TutorialHelmet = _reader.TagExists("TutorialHelmet") ? _reader.Read<bool>("TutorialHelmet") : false;

                // Loaded volumes go only to the Temp properties; they are not applied to the
                // AudioSystem here.
                TempMusicVolume = _reader.TagExists("MusicVolume") ? _reader.Read<float>("MusicVolume") : 1;
                TempSfxVolume = _reader.TagExists("SfxVolume") ? _reader.Read<float>("SfxVolume") : 1;

                // The saved total becomes the base for this session; UpdatePlayTime at the end
                // then adds the minutes since m_gameStartet.
                LastPlayTime = _reader.TagExists("PlayTime") ? _reader.Read<double>("PlayTime") : 0;
                ShowedRatingPopup = _reader.TagExists("ShowedRatingPopup") ? _reader.Read<double>("ShowedRatingPopup") : 0;
                ShowedGameServiceConnectReward = _reader.TagExists("ShowedGameServiceConnectReward") ? _reader.Read<double>("ShowedGameServiceConnectReward") : 0;

                PowerSave = _reader.TagExists("PowerSave") ? _reader.Read<bool>("PowerSave") : false;
                Vibrate = _reader.TagExists("Vibrate") ? _reader.Read<bool>("Vibrate") : true;
                DoubleJuice = _reader.TagExists("DoubleJuice") ? _reader.Read<bool>("DoubleJuice") : false;
                JellyPackage = _reader.TagExists("JellyPackage") ? _reader.Read<bool>("JellyPackage") : false;
                GameServiceConnectReward = _reader.TagExists("GameServiceConnectReward") ? _reader.Read<int>("GameServiceConnectReward") : 0;

                BestQuality = _reader.TagExists("BestQuality") ? _reader.Read<bool>("BestQuality") : true;

                RatingPopup = _reader.TagExists("RatingPopup") ? ValidateBelowZero(_reader.Read<int>("RatingPopup")) : 0;
                LastDailyReward = _reader.TagExists("LastDailyReward") ? ValidateBelowZero(_reader.Read<double>("LastDailyReward")) : 0;

                //Reset certain values if the save game version is below 4.
                if (SaveGameManager.Instance.Version < 4)
                {
                    // Clears both juice values even when the tags were present and valid, so saves
                    // older than version 4 start with no juice.
                    Juice = 0;
                    JuiceLevel = 0;
                }


                foreach (string achievement in achievementSet)
                {
                    // Converts each validated plain string back into an ObscuredString.
                    Achievements.Add(achievement);
                }

                // Recomputes PlayTime from the newly loaded LastPlayTime so it is current as soon
                // as the load returns true.
                UpdatePlayTime();

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves the game with some files being corrupted, depending on the _corrupted flags
        /// </summary>
        public bool SaveWithTagsCorrupted(ES2Writer _writer, bool _corruptStars)
        {
            // Writes a reduced set of tags. It leaves out JellyUnlocksViewed, ColorUnlocksViewed,
            // the volumes, ShowedRatingPopup, ShowedGameServiceConnectReward and LastDailyReward.
            InvalidCount = 0;
            HashSet<string> achievementSet = new HashSet<string>();
            foreach (ObscuredString achievement in Achievements)
            {
                achievementSet.Add(achievement);
            }

            // Adds a fixed extra string to the copied set; this set is written as is, without
            // ValidateAchievements.
            achievementSet.Add("asdfjasdlkfjasdfkl");

            try
            {
                // Written unvalidated, so the extra entry reaches the file and is checked only by
                // ValidateAchievements on the next load.
                _writer.Write(achievementSet, "Achievements");
                _writer.Write(ValidateBelowZero((int)Hearts), "Hearts");
                _writer.Write(ValidateBelowZero((int)Helmets), "Helmets");
                _writer.Write(ValidateBelowZero((int)HeartsCollected), "HeartsCollected");
                _writer.Write(ValidateBelowZero((float)Juice), "Juice");
                _writer.Write(ValidateBelowZero((int)JuiceLevel), "JuiceLevel");
                _writer.Write(ValidateBelowZero((int)AimHelper), "AimHelper");
                _writer.Write(ValidateBelowZero((int)MaxHeight), "MaxHeight");
                _writer.Write(ValidateBelowZero((int)MaxHeight1X), "MaxHeight1X");
                _writer.Write(ValidateBelowZero((int)SuperFruits), "SuperFruits");
                _writer.Write(ValidateBelowZero((int)AdsWatched), "AdsWatched");
                _writer.Write(ValidateBelowZero((int)LastSpecialOffer), "LastSpecialOffer");
                _writer.Write(ValidateBelowZero((int)TutorialPartsPlayed), "TutorialPartsPlayed");
                _writer.Write(ValidateBelowZero((int)SelectedJelly), "SelectedJelly");
                _writer.Write(ValidateBelowZero((int)SelectedColor), "SelectedColor");

                _writer.Write((bool)TutorialHelmet, "TutorialHelmet");
                // PlayTime is written as it stands, because UpdatePlayTime is not called first in
                // this method.
                _writer.Write(ValidateBelowZero((double)PlayTime), "PlayTime");
                _writer.Write((bool)BestQuality, "BestQuality");
                _writer.Write((bool)PowerSave, "PowerSave");
                _writer.Write((bool)Vibrate, "Vibrate");
                _writer.Write((bool)DoubleJuice, "DoubleJuice");
                _writer.Write((bool)JellyPackage, "JellyPackage");
                _writer.Write(ValidateBelowZero((int)GameServiceConnectReward), "GameServiceConnectReward");

                _writer.Write(ValidateBelowZero((int)RatingPopup), "RatingPopup");

                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the given integer when it's greater than, or equal to zero. Otherwise return zero.
        /// </summary>
        /// <param name="_value"> The value.</param>
        /// <returns></returns>
        private int ValidateBelowZero(int _value)
        {
            // Counted before clamping so callers can see from InvalidCount that stored data held a
            // negative value.
            if (_value < 0)
                InvalidCount++;

            // Zero itself is valid and left uncounted; only strictly negative input is replaced.
            return _value < 0 ? 0 : _value;
        }

        /// <summary>
        /// Returns the given value when it's greater than, or equal to zero. Otherwise return zero.
        /// </summary>
        /// <param name="_value"> The value.</param>
        /// <returns></returns>
        private float ValidateBelowZero(float _value)
        {
            if (_value < 0)
                InvalidCount++;

            // NaN fails the < 0 test, so it passes through unchanged and uncounted.
            return _value < 0 ? 0 : _value;
        }

        private double ValidateBelowZero(double _value)
        {
            if (_value < 0)
                InvalidCount++;

            // Used for the time values; a negative PlayTime, for example -5.0, becomes 0.0 and
            // adds one to InvalidCount.
            return _value < 0 ? 0 : _value;
        }

        /// <summary>
        /// Returns the given integer when it's greater than, or equal to one. Otherwise returns one.
        /// </summary>
        /// <param name="_value">The value.</param>
        /// <returns></returns>
        private int ValidateBelowOne(int _value)
        {
            // The lower bound here is 1: an input of 0 returns 1 and adds one to InvalidCount,
            // while 1 or more passes through.
            if (_value < 1)
                InvalidCount++;

            return _value < 1 ? 1 : _value;
        }

        private HashSet<string> ValidateAchievements(HashSet<string> _achievements)
        {
            //First guard statements. If this "validation" fails it means the save file has been modified
            _achievements = Validate(_achievements);
            
            //Check if the achievements actually exist. If not, remove them
            List<string> unknownAchievements = new List<string>();
            // Every id is compared with every entry in
            // AchievementManager.Instance.AllAchievements, so the cost grows with set size times
            // list size.
            List<AchievementData> achievements = AchievementManager.Instance.AllAchievements;
            foreach (string achievementString in _achievements)
            {
                bool found = false;
                for (int j = 0; j < achievements.Count; j++)
                {
                    AchievementData a = achievements[j];
                    // Ordinal string equality, so ids must match exactly, including case.
                    if (achievementString == a.Id)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    // Collected for removal after the loop, because removing from a HashSet while
                    // enumerating it throws InvalidOperationException.
                    unknownAchievements.Add(achievementString);
                }
            }

            foreach (string unknownAchievement in unknownAchievements)
            {
                // Example: a saved set {"a", "x"} where only "a" is a known id returns {"a"} and
                // raises InvalidCount by 1.
                _achievements.Remove(unknownAchievement);
                InvalidCount++;
            }

            return _achievements;
        }

        private T Validate<T>(T _param) where T : new()
        {
            // Only reference types can reach this branch, because a value-type T never compares
            // equal to null.
            if (_param == null)
            {
                InvalidCount++;
                // For a reference type, default(T) is null, so a fresh new T() is returned; for
                // example, a null achievement set becomes an empty HashSet and counts once as
                // invalid.
                return default(T) == null ? new T() : default(T);
            }
            return _param;
        }

        #endregion Methods
    }
}
