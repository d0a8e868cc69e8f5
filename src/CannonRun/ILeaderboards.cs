using System;

namespace CannonRun
{
    /// <summary>
    /// Leaderboard backend used by LeaderboardManager; a rank of -1 means none is known.
    /// </summary>
    public interface ILeaderboards
    {
        void ShowLeaderboards();
        void GetLeaderboardRank(Action<int> _leaderboardRankCallback);
        void SubmitScoreToLeaderboard(string _id, int _score);
    }
}
