using System;
using UnityEngine;

namespace CannonRun
{
    /// <summary>
    /// Front of the leaderboard service, as AchievementManager is for achievements: offline calls
    /// change nothing and an offline rank request answers -1.
    /// </summary>
    public class LeaderboardManager : Singleton<LeaderboardManager>
    {
        private ILeaderboards m_leaderboardsInterface;

        private void Awake()
        {
            m_leaderboardsInterface = gameObject.AddComponent<GooglePlayLeaderboards>();
        }

        public void SubmitScoreToLeaderboard(string _id, int _score)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return;

            m_leaderboardsInterface.SubmitScoreToLeaderboard(_id, _score);
        }

        public void ShowLeaderboards()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return;

            m_leaderboardsInterface.ShowLeaderboards();
        }

        /// <summary>
        /// Calls back with the player's rank, now or once it has loaded; -1 when none is known.
        /// </summary>
        public void GetLeaderboardRank(Action<int> _leaderboardRankCallback)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (_leaderboardRankCallback != null)
                    _leaderboardRankCallback(-1);
                return;
            }

            m_leaderboardsInterface.GetLeaderboardRank(_leaderboardRankCallback);
        }
    }
}
