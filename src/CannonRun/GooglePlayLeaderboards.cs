/*
 * Implements ILeaderboards with Unity's Social API and the Google Play plugin, and each public
 * call does nothing useful unless the local user is authenticated. The player's score on one fixed
 * leaderboard is cached in m_playerScore. GetLeaderboardRank answers from that cache or loads it,
 * and each successful score submission reloads it. A rank of -1 means unknown.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames;

namespace CannonRun
{
	public class GooglePlayLeaderboards : MonoBehaviour, ILeaderboards
	{
		/// <summary>
		/// Each successful load overwrites the cache, while a load without a player score leaves it
		/// unchanged.
		/// </summary>
		private IScore m_playerScore;

		/// <summary>
		/// Only one waiting caller is kept, so a second request made before the load finishes
		/// replaces the first callback.
		/// </summary>
		private Action<int> m_leaderboardRankCallback;

		#region ILeaderboards implementation

		public void ShowLeaderboards()
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			UnityEngine.Social.ShowLeaderboardUI();
		}

		public void GetLeaderboardRank(Action<int> _leaderboardRankCallback)
		{
			if(!UnityEngine.Social.localUser.authenticated)
			{
				if(_leaderboardRankCallback != null) _leaderboardRankCallback(-1);
				return;
			}

			// Returns the cached rank without refreshing it. ScoreSubmitted reloads the cache
			// after each successful submission.
			if(m_playerScore != null)
			{
				if(_leaderboardRankCallback != null) _leaderboardRankCallback(m_playerScore.rank);
			}
			else
			{
				m_leaderboardRankCallback = _leaderboardRankCallback;
				LoadPlayerScore();
			}
		}

		public void SubmitScoreToLeaderboard(string _id, int _score)
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			UnityEngine.Social.ReportScore(_score, _id, ScoreSubmitted);
		}

		#endregion

		private void ScoreSubmitted(bool _successful)
		{
			if(_successful)
			{
				LoadPlayerScore();
			}
		}

		private void LoadPlayerScore()
		{
			// Loads a single public all-time entry centred on the player from the board named by
			// the constant id.
			PlayGamesPlatform.Instance.LoadScores("LEADERBOARD_ID_INFINITE_JUMP_MODE", LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, PlayerScoreLoaded); 
		}

		private void PlayerScoreLoaded(LeaderboardScoreData _scoreData)
		{
			// Data without a player score (no entry of the player's on the board) gives no rank.
			if(_scoreData != null && _scoreData.PlayerScore != null)
			{
				m_playerScore = _scoreData.PlayerScore;

				if(m_leaderboardRankCallback != null) 
					m_leaderboardRankCallback(m_playerScore.rank);
			}
			else
			{
				if(m_leaderboardRankCallback != null) 
					m_leaderboardRankCallback(-1);
			}

			// Cleared after each load so that a reload started by ScoreSubmitted does not call an
			// earlier requester again.
			m_leaderboardRankCallback = null;
		}
	}
}
