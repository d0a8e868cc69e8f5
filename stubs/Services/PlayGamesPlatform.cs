// Stand-in for the Google Play Games plug-in (GooglePlayGames): one stand-in user, achievements, leaderboards and saved games kept in memory.
namespace GooglePlayGames
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GooglePlayGames.BasicApi;
    using GooglePlayGames.BasicApi.SavedGame;
    using UnityEngine;
    using UnityEngine.SocialPlatforms;

    /// <summary>
    /// The Play Games client. Every call that reaches the service answers on a later frame; a sign-in
    /// fails without a connection, and calls that need a signed-in user fail when nobody is signed
    /// in. What the service keeps (the
    /// sign-in, achievements, scores, saved games) lives in the statics, so it outlasts
    /// InitializeInstance and sign-out, and goes with Engine.Reset.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private const string UserId = "g0000000001";
        private const string UserName = "Stand-in Player";

        private static PlayGamesPlatform s_instance;
        private static bool s_signedIn;
        private static bool s_failNextSignIn;
        private static readonly Dictionary<string, double> s_achievements = new Dictionary<string, double>();
        private static readonly Dictionary<string, int> s_achievementSteps = new Dictionary<string, int>();
        private static readonly Dictionary<string, Dictionary<string, long>> s_boards = new Dictionary<string, Dictionary<string, long>>();

        private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

        private PlayGamesPlatform(PlayGamesClientConfiguration _configuration)
        {
            SavedGame = new PlayGamesSavedGameClient(_configuration);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                s_instance = null;
                s_signedIn = false;
                s_failNextSignIn = false;
                s_achievements.Clear();
                s_achievementSteps.Clear();
                s_boards.Clear();
                AchievementTotalSteps.Clear();
                LastShownUI = null;
                DebugLogEnabled = false;
            };
        }

        // ---- host side (the example and tests) ----

        /// <summary>Host side: the next Authenticate answers false.</summary>
        public static void FailNextSignIn()
        {
            s_failNextSignIn = true;
        }

        /// <summary>Host side: the incremental achievements as set up on the Play console, id to total steps.</summary>
        public static readonly Dictionary<string, int> AchievementTotalSteps = new Dictionary<string, int>();

        /// <summary>Host side: another player's best score on a board, so that the stand-in user has a rank among others.</summary>
        public static void AddOtherPlayerScore(string _leaderboardId, string _userId, long _score)
        {
            KeepBest(_leaderboardId, _userId, _score);
        }

        /// <summary>Host side: the text of the last achievements, leaderboard or saved-game screen shown.</summary>
        public static string LastShownUI { get; private set; }

        // ---- the plug-in's API ----

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => s_instance ??= new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration);

        public static void InitializeInstance(PlayGamesClientConfiguration _configuration)
        {
            s_instance = new PlayGamesPlatform(_configuration);
        }

        /// <summary>Makes Play Games the platform UnityEngine.Social talks to.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        internal static bool SignedIn => s_signedIn;

        public ILocalUser localUser => m_localUser;

        public ISavedGameClient SavedGame { get; }

        public void SignOut()
        {
            Log("sign out");
            s_signedIn = false;
        }

        /// <summary>0 reveals the achievement, 100 unlocks it; progress never goes back.</summary>
        public void ReportProgress(string _achievementID, double _progress, Action<bool> _callback)
        {
            Log("report progress " + _achievementID + " " + _progress);
            ServiceAnswers.Later(() =>
            {
                if (s_signedIn)
                    s_achievements[_achievementID] = Math.Max(_progress, s_achievements.GetValueOrDefault(_achievementID));
                _callback(s_signedIn);
            });
        }

        /// <summary>Adds steps to an incremental achievement (one listed in AchievementTotalSteps).</summary>
        public void IncrementAchievement(string _achievementID, int _steps, Action<bool> _callback)
        {
            Log("increment " + _achievementID + " by " + _steps);
            ServiceAnswers.Later(() =>
            {
                if (!s_signedIn || !AchievementTotalSteps.TryGetValue(_achievementID, out int total))
                {
                    _callback(false);
                    return;
                }

                int steps = Math.Min(total, s_achievementSteps.GetValueOrDefault(_achievementID) + _steps);
                s_achievementSteps[_achievementID] = steps;
                s_achievements[_achievementID] = 100.0 * steps / total;
                _callback(true);
            });
        }

        /// <summary>The achievements the user has revealed or made progress on; none when nobody is signed in.</summary>
        public void LoadAchievements(Action<IAchievement[]> _callback)
        {
            Log("load achievements");
            ServiceAnswers.Later(() =>
            {
                IAchievement[] achievements = s_signedIn
                    ? s_achievements.Select(_pair => (IAchievement)new PlayGamesAchievement(_pair.Key, _pair.Value)).ToArray()
                    : new IAchievement[0];
                _callback(achievements);
            });
        }

        /// <summary>Keeps the user's best score on the board.</summary>
        public void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            Log("report score " + _board + " " + _score);
            ServiceAnswers.Later(() =>
            {
                if (s_signedIn)
                    KeepBest(_board, UserId, _score);
                _callback(s_signedIn);
            });
        }

        /// <summary>
        /// The user's all-time score and rank on the board (1 + the players with a higher best).
        /// The stand-in keeps one all-time public board per id, so only the id is read. Answers null
        /// when nobody is signed in; when the user has no score on that board, the data has no
        /// player score, as the plug-in's has.
        /// </summary>
        public void LoadScores(string _leaderboardId, LeaderboardStart _start, int _rowCount, LeaderboardCollection _collection, LeaderboardTimeSpan _timeSpan, Action<LeaderboardScoreData> _callback)
        {
            Log("load scores " + _leaderboardId);
            ServiceAnswers.Later(() =>
            {
                if (!s_signedIn)
                {
                    _callback(null);
                    return;
                }

                if (!s_boards.TryGetValue(_leaderboardId, out Dictionary<string, long> board) || !board.TryGetValue(UserId, out long best))
                {
                    _callback(new LeaderboardScoreData(null));
                    return;
                }

                int rank = 1 + board.Values.Count(_value => _value > best);
                _callback(new LeaderboardScoreData(new PlayGamesScore(rank)));
            });
        }

        public void ShowAchievementsUI()
        {
            Show("Achievements", s_achievements.Select(_pair => _pair.Key + ": " + _pair.Value.ToString("0.#") + "%"));
        }

        public void ShowLeaderboardUI()
        {
            Show("Leaderboards", s_boards.Select(_board => _board.Key + ": " + string.Join(", ",
                _board.Value.OrderByDescending(_entry => _entry.Value).Select(_entry => (_entry.Key == UserId ? UserName : _entry.Key) + " " + _entry.Value))));
        }

        /// <summary>What a service screen would list, printed; nothing shows when nobody is signed in.</summary>
        internal static void Show(string _title, IEnumerable<string> _lines)
        {
            if (!s_signedIn)
            {
                Debug.Log("Play Games: " + _title + " not shown, nobody is signed in");
                return;
            }

            LastShownUI = _title + ":" + string.Concat(_lines.Select(_line => "\n  " + _line));
            Debug.Log("Play Games shows " + LastShownUI);
        }

        internal static void Log(string _call)
        {
            if (DebugLogEnabled)
                Debug.Log("Play Games: " + _call);
        }

        private static void KeepBest(string _board, string _userId, long _score)
        {
            if (!s_boards.TryGetValue(_board, out Dictionary<string, long> board))
                s_boards[_board] = board = new Dictionary<string, long>();
            if (!board.TryGetValue(_userId, out long best) || _score > best)
                board[_userId] = _score;
        }

        private sealed class PlayGamesLocalUser : ILocalUser
        {
            public string userName => s_signedIn ? UserName : string.Empty;

            public bool authenticated => s_signedIn;

            public void Authenticate(Action<bool> _callback)
            {
                Log("authenticate");
                ServiceAnswers.Later(() =>
                {
                    bool success = !s_failNextSignIn && Application.internetReachability != NetworkReachability.NotReachable;
                    s_failNextSignIn = false;
                    s_signedIn |= success;
                    _callback(success);
                });
            }
        }

        private sealed class PlayGamesAchievement : IAchievement
        {
            public PlayGamesAchievement(string _id, double _percentCompleted)
            {
                id = _id;
                percentCompleted = _percentCompleted;
            }

            public string id { get; }
            public double percentCompleted { get; }
        }

        private sealed class PlayGamesScore : IScore
        {
            public PlayGamesScore(int _rank)
            {
                rank = _rank;
            }

            public int rank { get; }
        }
    }
}
