/*
 * Backs IAchievements with Unity's Social API and the Google Play games plugin, and every call
 * except ResetAchievement does nothing unless the local user is authenticated. AchievementManager
 * assigns AchievementList. LoadAllAchievementsFromService fills each entry's CurrentSteps from the
 * server, and IncrementAchievement uses those steps so it sends only the difference.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CannonRun
{
	public class GooglePlayAchievements : MonoBehaviour, IAchievements
	{

		#region IAchievements implementation

		public bool AchievementsLoaded
		{
			get;
			set;
		}

		public List<AchievementData> AchievementList
		{
			get;
			set;
		}
		#endregion

		public void ShowAchievements()
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			UnityEngine.Social.ShowAchievementsUI();
		}

		public void UnlockAchievement(string _id)
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			// Reporting 100 percent marks the achievement unlocked. The result callback is
			// ignored.
			UnityEngine.Social.ReportProgress(_id, 100.0, delegate(bool _success) {

			});
		}

		public void IncrementAchievement(string _id, int _step)
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			// Sends only the gap: with CurrentSteps 3 and _step 5 it increments by 2 and stores 5.
			// A _step at or below CurrentSteps sends nothing.
			foreach(AchievementData data in AchievementList)
			{
				if(data.Id == _id && data.CurrentSteps < _step)
				{
					GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(_id, _step - data.CurrentSteps, delegate(bool _success) {

					});
					data.CurrentSteps = _step;
				}
			}
		}

		public void RevealAchievement(string _id)
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			// Reports zero percent progress for the id, and the result is ignored.
			UnityEngine.Social.ReportProgress(_id, 0.0, delegate(bool _success) {

			});
		}

		public void ResetAchievement(string _id)
		{
		}

		public void LoadAllAchievementsFromService()
		{
			if(!UnityEngine.Social.localUser.authenticated)
				return;

			GooglePlayGames.PlayGamesPlatform.Instance.LoadAchievements(OnAchievementsLoadedFromGP);
		}
		
		private void OnAchievementsLoadedFromGP(UnityEngine.SocialPlatforms.IAchievement[] _achievements)
		{
			// A null response leaves the flag false, so IncrementAchievement stays disabled.
			AchievementsLoaded = _achievements != null;

			if(_achievements == null)
				return;

			foreach(UnityEngine.SocialPlatforms.IAchievement achievement in _achievements)
			{
				foreach(AchievementData data in AchievementList)
				{
					if(data.Id == achievement.id)
					{
						// Converts percent to steps and truncates the result: 40 percent of a
						// TriggerValue1 of 25 gives 10 steps.
						data.CurrentSteps = (int) ((achievement.percentCompleted / 100.0) * data.TriggerValue1);
					}
				}
			}
		}
	}
}
