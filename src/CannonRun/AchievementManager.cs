/*
 * Builds achievement definitions from a semicolon-separated text resource and keeps two lists of
 * the same objects: AllAchievements, the full set, and the backend's AchievementList, the triggers
 * still pending. Awake attaches the Google Play achievement component and loads the data, so every
 * other method relies on Awake having run. CheckForAchievements tests pending entries against the
 * player's counters for the current game state. UnlockAchievement reports an id to the service,
 * drops it from the pending list and records it in persistent data. Most service calls return
 * early when the device has no network.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace CannonRun
{
	public class AchievementManager : Singleton<AchievementManager>
	{
		private IAchievements m_achievementsInterface;

		/// <summary>
		/// Entries are never removed from this list, unlike the pending list, so
		/// ResubmitAllAchievements can check entries that were already unlocked.
		/// </summary>
		public List<AchievementData> AllAchievements
		{
			get;
			private set;
		}

		private void Awake()
		{
			m_achievementsInterface = gameObject.AddComponent<GooglePlayAchievements>();

			LoadAchievements();
		}

		public List<AchievementData> GetAchievementList()
		{
			return m_achievementsInterface.AchievementList;
		}

		/// <summary>
		/// Removes from the pending list every id already stored in persistent data, and skips
		/// stored ids with no match. Call it after LoadAchievements, because loading refills the
		/// pending list with every entry.
		/// </summary>
		public void RemoveSavedAchievements()
		{
			HashSet<ObscuredString> savedAchievements = Singleton<Game>.Instance.Player.PersistentData.Achievements;

			foreach (string achievementId in savedAchievements)
			{
				bool found = false;

				// The found flag ends the inner loop right after Remove, so the loop never walks
				// on over the shifted indexes.
				for(int i = 0; !found && i < m_achievementsInterface.AchievementList.Count; i++)
				{
					AchievementData data = m_achievementsInterface.AchievementList[i];

					if(data.Id == achievementId)
					{
						found = true;

						m_achievementsInterface.AchievementList.Remove(data);
					}
				}
			}
		}

		/// <summary>
		/// Walks the full list with the state check off, so each condition that is met is reported
		/// again whatever the current game state is.
		/// </summary>
		public void ResubmitAllAchievements()
		{
			List<AchievementData> achievements = AllAchievements;

			for(int i = 0; i < achievements.Count; i++)
			{
				AchievementData data = achievements[i];

				if(CheckForAchievement(data, false) != null)
				{
					if(Debug.isDebugBuild)
						Debug.Log("unlock achievement: " + data.Id + " meter: " + Singleton<Game>.Instance.Player.PersistentData.MaxHeight);

					UnlockAchievement(data.Id);

					// When offline, UnlockAchievement returns early, but this line still removes
					// the entry from the pending list.
					RemoveAchievementTrigger(data.Id);
				}
			}
		}

		/// <summary>
		/// Removes only the first entry with this id. The break right after Remove keeps the loop
		/// from running on the changed list.
		/// </summary>
		public void RemoveAchievementTrigger(string _id)
		{
			List<AchievementData> achievements = m_achievementsInterface.AchievementList;

			for(int i = 0; i < achievements.Count; i++)
			{
				AchievementData data = achievements[i];

				if(data.Id != _id)
					continue;

				achievements.Remove(data);
				break;
			}
		}

		/// <summary>
		/// Returns the first pending entry whose state matches and whose condition is met, or null.
		/// It neither unlocks nor removes that entry, so the caller must do so or the same entry is
		/// found again.
		/// </summary>
		public AchievementData CheckForAchievements()
		{
			List<AchievementData> achievements = m_achievementsInterface.AchievementList;

			for(int i = 0; i < achievements.Count; i++)
			{
				AchievementData data = achievements[i];

				if(CheckForAchievement(data, true) != null)
				{
					return data;
				}
			}

			return null;
		}

		/// <summary>
		/// Trigger1 names a counter and TriggerValue1 its threshold. For example, Trigger1 "Hearts"
		/// with TriggerValue1 50 unlocks once HeartsCollected reaches 50. An unknown trigger name
		/// leaves unlocked false, so that entry never fires.
		/// </summary>
		public AchievementData CheckForAchievement(AchievementData _data, bool _checkState)
		{
			bool unlocked = false;

			GarneRa.FSM.FSM gameFsm = Singleton<Game>.Instance.GameFsm;
			Player player = Singleton<Game>.Instance.Player;

			string currentState = gameFsm.GetStateName();

			if(_checkState)
			{
				if(_data.State != currentState)
				{
					return null;
				}
			}
			
			switch(_data.Trigger1) {
			case "Hearts": unlocked = player.PersistentData.HeartsCollected >= _data.TriggerValue1; break;
			// Meters passes on either the current height or the stored best height.
			case "Meters": unlocked = player.MaxHeight >= _data.TriggerValue1 || player.PersistentData.MaxHeight >= _data.TriggerValue1; break;
			case "Pickup": unlocked = player.PickupsUnlocked >= _data.TriggerValue1; break;
			case "BonusPickup": unlocked = player.PersistentData.SuperFruits >= _data.TriggerValue1; break;
			case "AdsWatched": unlocked = player.PersistentData.AdsWatched >= _data.TriggerValue1; break;
			}

			return unlocked ? _data : null;
		}

		public void ShowAchievements()
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;

			m_achievementsInterface.ShowAchievements();
		}

		public void LoadAllAchievementsFromService()
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;

			// Clearing the flag before the request makes IncrementAchievement skip its work until
			// the service response arrives.
			m_achievementsInterface.AchievementsLoaded = false;
			m_achievementsInterface.LoadAllAchievementsFromService();
		}

		public void UnlockAchievement(string _id)
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;

			m_achievementsInterface.UnlockAchievement(_id);

			RemoveAchievementTrigger(_id);

			Singleton<Game>.Instance.Player.PersistentData.AddAchievementTriggered(_id);
		}

		public void IncrementAchievement(string _id, int _step)
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;

			if(!m_achievementsInterface.AchievementsLoaded)
				return;

			m_achievementsInterface.IncrementAchievement(_id, _step);
		}

		public void RevealAchievement(string _id)
		{
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;

			m_achievementsInterface.RevealAchievement(_id);
		}

		public void ResetAchievement(string _id)
		{
			m_achievementsInterface.ResetAchievement(_id);
		}

		/// <summary>
		/// Tabs are stripped and each line is split on ';'. Lines whose first field is empty or a
		/// lone carriage return, such as blank lines in a CRLF file, are skipped. Both lists are
		/// replaced, so any earlier removals from the pending list are lost.
		/// </summary>
		public void LoadAchievements()
		{
			m_achievementsInterface.AchievementList = new List<AchievementData>();
			AllAchievements = new List<AchievementData>();

			TextAsset achievementCsv = Resources.Load<TextAsset>("Data/AchievementData");

			string[] achievements = achievementCsv.text.Split('\n');

			for(int i = 0; i < achievements.Length; i++)
			{
				string line = achievements[i].Replace("\t",string.Empty);

				string[] csvSplit = line.Split(';');

				if(csvSplit[0] == string.Empty || csvSplit[0] == "\r")
					continue;

				AchievementData achievementData = new AchievementData();
				achievementData.ParseData(csvSplit);

				m_achievementsInterface.AchievementList.Add(achievementData);
				AllAchievements.Add(achievementData);
			}
		}
	}

}
