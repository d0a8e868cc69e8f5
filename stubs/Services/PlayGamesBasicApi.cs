// Stand-in for the Google Play Games plug-in's basic API (GooglePlayGames.BasicApi): client configuration and leaderboard types.
namespace GooglePlayGames.BasicApi
{
    using UnityEngine.SocialPlatforms;

    /// <summary>What the client is set up for; saved games work only when enabled here.</summary>
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        private PlayGamesClientConfiguration(bool _enableSavedGames)
        {
            EnableSavedGames = _enableSavedGames;
        }

        public bool EnableSavedGames { get; }

        public class Builder
        {
            private bool m_enableSavedGames;

            public Builder EnableSavedGames()
            {
                m_enableSavedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(m_enableSavedGames);
            }
        }
    }

    public enum LeaderboardStart
    {
        PlayerCentered = 2,
    }

    public enum LeaderboardTimeSpan
    {
        AllTime = 3,
    }

    public enum LeaderboardCollection
    {
        Public = 1,
    }

    /// <summary>Where saved-game data is read from; the stand-in has only the one in memory.</summary>
    public enum DataSource
    {
        ReadCacheOrNetwork,
    }

    /// <summary>A loaded page of a leaderboard; the stand-in fills in the user's own score.</summary>
    public class LeaderboardScoreData
    {
        internal LeaderboardScoreData(IScore _playerScore)
        {
            PlayerScore = _playerScore;
        }

        public IScore PlayerScore { get; }
    }
}
