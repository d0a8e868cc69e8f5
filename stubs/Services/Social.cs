// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: the calls go to the active platform (the Play Games stand-in).
namespace UnityEngine.SocialPlatforms
{
    using System;

    public interface IUserProfile
    {
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        /// <summary>Signs the user in; the answer comes on a later frame.</summary>
        void Authenticate(Action<bool> _callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }

    public interface IScore
    {
        int rank { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string _achievementID, double _progress, Action<bool> _callback);
        void ReportScore(long _score, string _board, Action<bool> _callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    using System;
    using GooglePlayGames;
    using UnityEngine.SocialPlatforms;

    /// <summary>
    /// Unity's social API over the active platform. The Play Games plug-in is the only platform of
    /// this build, so until PlayGamesPlatform.Activate names one, its instance answers.
    /// </summary>
    public static class Social
    {
        private static ISocialPlatform s_active;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () => s_active = null;
        }

        public static ISocialPlatform Active
        {
            get => s_active ?? PlayGamesPlatform.Instance;
            set => s_active = value;
        }

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string _achievementID, double _progress, Action<bool> _callback)
        {
            Active.ReportProgress(_achievementID, _progress, _callback);
        }

        public static void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            Active.ReportScore(_score, _board, _callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}
