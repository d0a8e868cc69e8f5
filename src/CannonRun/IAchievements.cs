using System.Collections.Generic;

namespace CannonRun
{
    /// <summary>
    /// Achievement backend used by AchievementManager; AchievementList holds the still pending
    /// achievements.
    /// </summary>
    public interface IAchievements
    {
        bool AchievementsLoaded { get; set; }
        List<AchievementData> AchievementList { get; set; }

        void ShowAchievements();
        void UnlockAchievement(string _id);
        void IncrementAchievement(string _id, int _step);
        void RevealAchievement(string _id);
        void ResetAchievement(string _id);
        void LoadAllAchievementsFromService();
    }
}
