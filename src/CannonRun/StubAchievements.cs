/*
 * Implements IAchievements with empty methods, so every achievement call does nothing, and its two
 * properties are plain auto-properties left at their defaults.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace CannonRun
{
    [UsedImplicitly]
    public class StubAchievements : MonoBehaviour, IAchievements
    {
        public bool AchievementsLoaded { get; set; }
        public List<AchievementData> AchievementList { get; set; }

        public void ShowAchievements()
        {
        }

        public void UnlockAchievement(string _id)
        {
        }

        public void IncrementAchievement(string _id, int _step)
        {
        }

        public void RevealAchievement(string _id)
        {
        }

        public void ResetAchievement(string _id)
        {
        }

        public void LoadAllAchievementsFromService()
        {
        }
    }
}
