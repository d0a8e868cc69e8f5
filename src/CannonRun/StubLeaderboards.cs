/*
 * Ignores leaderboard display and score submits, and answers each rank request with -1 when a
 * callback is given.
 */
using System;
using UnityEngine;

namespace CannonRun
{
    public class StubLeaderboards : MonoBehaviour, ILeaderboards
    {
        public void ShowLeaderboards()
        {
        }

        public void GetLeaderboardRank(Action<int> _callback)
        {
            if (_callback != null)
                _callback(-1);
        }

        public void SubmitScoreToLeaderboard(string _id, int _score)
        {
        }
    }
}
