/*
 * Builds an endless vertical level by stacking level parts upward from START_POS, with a gap after
 * each, and keeps ACTIVE_LEVEL_PARTS of them active. Awake groups the part prefabs by difficulty.
 * StartLevel adds any unplayed tutorial parts, fills up with random parts and spawns the banners.
 * Update finds the part the player is on and, once the player reaches the fourth active part,
 * hides the lowest one and adds a new one on top. Hidden parts stay cached by key and are reset
 * and reused, and every placed part gets rerolled pickups plus the stored super-pickup and
 * trigger-collision states.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Com.LuisPedroFonseca.ProCamera2D;
using GarneRa.utility;
using Com.ForbiddenByte.OSA.CoreSystem;
using Com.ForbiddenByte.OSA.DataHelpers;
using DoozyUI;

namespace CannonRun
{
	public class EndlessLevel : MonoBehaviour 
	{
		public const int TUTORIAL_PART_START = 1;
		public const int TUTORIAL_PART_TURN = 4;
		public const int TUTORIAL_PART_STARS = 5;
		public const int ACTIVE_LEVEL_PARTS = 4;
		/// <summary>
		/// Awake creates one list more than this (difficulties 0 to 4) and demands exactly this
		/// many HeightLevels.
		/// </summary>
		public const int DIFFICULTY_LEVELS = 4;
		public const float LEVEL_PART_OFFSET = 3.5f;
		/// <summary>
		/// This is the local y of the first part; the banners add it to their unlock heights.
		/// </summary>
		public const float START_POS = 40f;

		public LevelPart TestLevelPrefab;
		public LevelPart[] LevelPartPrefabs;
		public LevelPart[] TutorialLevelPrefabs;
		public int[] HeightLevels;
		public float AimProbability;

		public BannerVisuals[] StartBanners;
		public HeightSign HeightSignPrefab;
		public RecordBanner RecordBannerPrefab;
		public FruityBanner FruityBannerPrefab;
		public JellyBanner JellyBannerPrefab;
		public ColorBanner ColorBannerPrefab;

		public int Difficulty { get; set; }
		public LevelPart CurrentLevelPart { get; private set; }
		public LevelPart LastLevelPart { get; private set; }

		/// <summary>
		/// Indexed by difficulty; each list holds the LevelPartPrefabs indices whose Difficulty
		/// matches.
		/// </summary>
		private List<int>[] m_levelPartsDifficultyList;
		/// <summary>
		/// Keys into m_levelParts in placement order, so index 0 is the lowest part and is recycled
		/// first.
		/// </summary>
		private List<int> m_activeLevelParts;
		/// <summary>
		/// Holds every instantiated part, active or hidden: random parts by prefab index, test
		/// parts by a counter from 0, and tutorial parts by a counter from 1000.
		/// </summary>
		private Dictionary<int, LevelPart> m_levelParts;
		/// <summary>
		/// Local position for the next part placed; each placement moves it up by that part's SizeY
		/// plus LEVEL_PART_OFFSET.
		/// </summary>
		private Vector3 m_currentPos;
		
		private HeightSign m_heightSign;
		private RecordBanner m_recordBanner;
		private FruityBanner m_fruityBanner;
		private JellyBanner m_jellyBanner;
		private ColorBanner m_colorBanner;

		private int m_testIndexCount;
		private int m_tutorialIndexCount;
		/// <summary>
		/// Stored so that parts added later get the same super-pickup and trigger-collision state.
		/// </summary>
		private bool m_superPickups;
		private bool m_obstacleTriggerCollision;

		#region PUBLIC METHODS

		/// <summary>
		/// Expects Awake to have created the collections; the tutorial keys restart at 1000, so
		/// they must not already be in the cache.
		/// </summary>
		public void StartLevel()
		{
			m_currentPos = Vector3.zero;
			m_currentPos.y = START_POS;
			SelectActiveLevelParts();
			Game.Instance.Player.StartLevel(m_levelParts[m_activeLevelParts[0]].FirstCannon);
			
			m_heightSign = Instantiate(HeightSignPrefab);
			m_heightSign.transform.SetParent(transform, false);
			m_heightSign.Init();
			
			m_recordBanner = Instantiate(RecordBannerPrefab);
			m_recordBanner.transform.SetParent(transform, false);
			m_recordBanner.Init();
			
			m_fruityBanner = Instantiate(FruityBannerPrefab);
			m_fruityBanner.transform.SetParent(transform, false);
			m_fruityBanner.Init();
			
			m_jellyBanner = Instantiate(JellyBannerPrefab);
			m_jellyBanner.transform.SetParent(transform, false);
			m_jellyBanner.Init();
						
			m_colorBanner = Instantiate(ColorBannerPrefab);
			m_colorBanner.transform.SetParent(transform, false);
			m_colorBanner.Init();

			foreach(BannerVisuals banner in StartBanners) {
				banner.Init(BannerVisuals.TypeEnum.COUNT_DOWN);
			}
		}

		public void DestroyAllLevelParts()
		{
			// Destroys the banners along with the parts; clearing both collections makes the next
			// level instantiate every part anew.
			Utils.DestroyChildren(transform);
			m_activeLevelParts.Clear();
			m_levelParts.Clear();
		}

		public void SetSuperPickups(bool _activate)
		{
			m_superPickups = _activate;
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				Pickup[] pickups = levelPart.gameObject.GetComponentsInChildren<Pickup>(true);
				foreach(Pickup pickup in pickups) {
					if(_activate) {
						pickup.ActivateSuperPickup();
						continue;
					}
					pickup.DeactivateSuperPickup();
				}
			}
		}

		public void SetPickupBeatPulse(bool _activate)
		{
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				Pickup[] pickups = levelPart.gameObject.GetComponentsInChildren<Pickup>(true);
				foreach(Pickup pickup in pickups) {
					if(_activate) {
						pickup.Visual.TriggerBeatPulse();
						continue;
					}
					pickup.Visual.ResetBeatPulse();
				}
			}
		}

		public void RemoveAimPickups()
		{
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				RemoveAimPickups(levelPart);
			}
		}

		public void SetObstacleTriggerCollision(bool _set)
		{
			m_obstacleTriggerCollision = _set;
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				SetObstacleTriggerCollision(levelPart, _set);
			}
		}

		/// <summary>
		/// Determines whether the object position is on the specified _levelPart.
		/// </summary>
		/// <returns><c>true</c> if the object is on the part; otherwise, <c>false</c>.</returns>
		/// <param name="_levelPart">Level part.</param>
		/// <param name="_objectPosition">Object position.</param>
		public bool IsObjectOnLevelPart(Transform _levelPart, Vector3 _objectPosition)
		{
			// A part's position is its bottom edge and the part extends up by SizeY, as the parts
			// are stacked upwards.
			float end = _levelPart.position.y + _levelPart.gameObject.GetComponent<LevelPart>().SizeY;
			// Both edges count, so a part at y 40 with SizeY 20 holds objects from 40 to 60.
			float start = _levelPart.position.y;
			return _objectPosition.y >= start && _objectPosition.y <= end;
		}

		public void ResetForContinue(Cannon _cannon)
		{
			Transform levelPart = Utils.FindObject<LevelPart>(_cannon.transform);
			if(levelPart == null) {
				return;
			}
			LevelPart script = levelPart.GetComponent<LevelPart>();
			if(script == null) {
				return;
			}
			script.ResetForContinue();
		}

		public void UpdatePickups()
		{
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				UpdatePickups(levelPart);
			}
		}

		#endregion

		#region PRIVATE METHODS

		private void SelectActiveLevelParts() 
		{
			if(TestLevelPrefab == null) {
				Player player = Game.Instance.Player;
				// Tutorial parts already played are skipped; with 2 played out of 5, indices 2, 3
				// and 4 are stacked first.
				int tutorialPartsPlayed = player.PersistentData.TutorialPartsPlayed;
				m_tutorialIndexCount = 1000;
				for(int i = tutorialPartsPlayed; i < TutorialLevelPrefabs.Length; ++i) {
					AddTutorialLevelPart(i);
				}
			}
			
			// If the tutorial parts already fill the active count, no random part is added here.
			while(m_activeLevelParts.Count < ACTIVE_LEVEL_PARTS) {
				AddActiveLevelPart();
			}
		}

		private void AddActiveLevelPart()
		{
			// The test prefab replaces random parts only in debug builds; elsewhere, a set test
			// prefab still suppresses the tutorial above.
			if(TestLevelPrefab && Debug.isDebugBuild) {
				AddTestLevelPart();
				return;
			}
			bool partAdded = false;
			// Draws until it finds a prefab index not already active, so the reachable difficulty
			// lists must together hold at least ACTIVE_LEVEL_PARTS distinct indices.
			while(!partAdded) {
				int index = GetRandomLevelPartIndex();
				if(m_activeLevelParts.Contains(index)) {
					continue;
				}
				LevelPart levelPart;
				// The first use of a prefab instantiates and caches it; later uses reset and
				// reactivate the hidden instance.
				if(!m_levelParts.ContainsKey(index)) {
					levelPart = Instantiate(LevelPartPrefabs[index]);
					levelPart.name = LevelPartPrefabs[index].name;
					levelPart.Init();
					levelPart.transform.SetParent(transform, false);
					m_levelParts.Add(index, levelPart);
				}
				else {
					levelPart = m_levelParts[index];
				}
				m_activeLevelParts.Add(index);
				levelPart.Reset();
				levelPart.gameObject.SetActive(true);
				levelPart.transform.localPosition = m_currentPos;
				UpdatePickups(levelPart);
				// Example: a part placed at y 40 with SizeY 20 sends the next part to 40 + 20 +
				// 3.5 = 63.5.
				m_currentPos.y += (levelPart.SizeY + LEVEL_PART_OFFSET);
				partAdded = true;
				SetObstacleTriggerCollision(levelPart, m_obstacleTriggerCollision);
				continue;
			}
		}

		private void AddTutorialLevelPart(int _index)
		{
			LevelPart levelPart = Instantiate(TutorialLevelPrefabs[_index]);
			levelPart.name = "Tutorial" + m_levelParts.Count;
			levelPart.Init();
			levelPart.Reset();
			levelPart.transform.SetParent(transform, false);
			levelPart.gameObject.SetActive(true);
			levelPart.transform.localPosition = m_currentPos;
			UpdatePickups(levelPart);
			m_currentPos.y += (levelPart.SizeY + LEVEL_PART_OFFSET);
			
			// Tutorial parts get their own keys from 1000 upward, in the same cache as the prefab
			// indices.
			m_levelParts.Add(m_tutorialIndexCount, levelPart);
			m_activeLevelParts.Add(m_tutorialIndexCount);
			m_tutorialIndexCount++;
			SetObstacleTriggerCollision(levelPart, m_obstacleTriggerCollision);
		}
		
		private void AddTestLevelPart()
		{
			LevelPart levelPart = Instantiate(TestLevelPrefab);
			levelPart.name = "LevelPart" + m_levelParts.Count;
			levelPart.Init();
			levelPart.Reset();
			levelPart.transform.SetParent(transform, false);
			levelPart.gameObject.SetActive(true);
			levelPart.transform.localPosition = m_currentPos;
			UpdatePickups(levelPart);
			m_currentPos.y += (levelPart.SizeY + LEVEL_PART_OFFSET);

			m_levelParts.Add(m_testIndexCount, levelPart);
			m_activeLevelParts.Add(m_testIndexCount);
			m_testIndexCount++;
			SetObstacleTriggerCollision(levelPart, m_obstacleTriggerCollision);
		}
		
		/// <summary>
		/// Picks a difficulty from 0 up to a cap, then a random prefab of that difficulty.
		/// </summary>
		private int GetRandomLevelPartIndex()
		{
			int difficulty = 0;
			Player player = Game.Instance.Player;
			for(int i = 0; i < DIFFICULTY_LEVELS; ++i)
			{
				// The cap ends as i + 1 for the highest i whose HeightLevels[i] the next placement
				// has reached, or whose double the saved MaxHeight has reached. Example: levels
				// 100, 300, 600 and 1000, with the next part at 350 and MaxHeight 150, give a cap
				// of 2.
				if(m_currentPos.y < HeightLevels[i] && player.PersistentData.MaxHeight < HeightLevels[i] * 2) {
					continue;
				}
				difficulty = i + 1;
			}

			if(difficulty == 0) {
				// With fewer easy parts than ACTIVE_LEVEL_PARTS, difficulty 1 is allowed too, so
				// the redraw loop in AddActiveLevelPart can find enough distinct parts.
				if(m_levelPartsDifficultyList[difficulty].Count < ACTIVE_LEVEL_PARTS) {
					++difficulty;
				}
			}

			// The integer upper bound is exclusive, so a cap of 2 picks 0, 1 or 2 with equal
			// chance.
			int randomDifficulty = Random.Range(0, difficulty + 1);
			if(randomDifficulty >= m_levelPartsDifficultyList.Length) {
				randomDifficulty = m_levelPartsDifficultyList.Length - 1;
			}
			int index =  Random.Range(0, m_levelPartsDifficultyList[randomDifficulty].Count);
			return m_levelPartsDifficultyList[randomDifficulty][index];
		}
		
		private void RemoveOldLevelPart()
		{
			// The lowest part is hidden but kept in m_levelParts so that AddActiveLevelPart can
			// reuse it.
			LevelPart levelPart = m_levelParts[m_activeLevelParts[0]];
			levelPart.gameObject.SetActive(false);
			m_activeLevelParts.RemoveAt(0);
		}
		
		private void UpdatePickups(LevelPart _levelPart)
		{
			Pickup[] children = _levelPart.gameObject.GetComponentsInChildren<Pickup>(true);
			for(int i = 0; i < children.Length; ++i) {
				Pickup pickup = children[i];
				pickup.gameObject.SetActive(true);
				pickup.Type = GetRandomPickup();
				pickup.Init(1f);
				if(m_superPickups) {
					pickup.ActivateSuperPickup();
				}
			}
		}

		private void RemoveAimPickups(LevelPart _levelPart)
		{
			Pickup[] pickups = _levelPart.gameObject.GetComponentsInChildren<Pickup>(true);
			foreach(Pickup pickup in pickups) {
				if(pickup.Type == Pickup.PickupType.AIM) {
					pickup.Type = GetRandomPickup();
					pickup.Init(1f);
				}
			}
		}

		private void SetObstacleTriggerCollision(LevelPart _levelPart, bool _set)
		{
			Obstacle[] obstacles = _levelPart.gameObject.GetComponentsInChildren<Obstacle>(true);
			foreach(Obstacle obstacle in obstacles) {
				obstacle.SetTriggerCollider(_set);
			}
		}

		/// <summary>
		/// Returns AIM first, with chance AimProbability, when aim is off and the player has no aim
		/// helper left. Otherwise it walks the unlocked entries of Pickup.DataList in order and
		/// returns the first whose Probablity is at or above one random draw.
		/// </summary>
		private Pickup.PickupType GetRandomPickup()
		{
			Player player = Game.Instance.Player;
            if(!player.AimOn && player.PersistentData.AimHelper <= 0 && Random.Range(0.0f, 1.0f) <= AimProbability) {
                return Pickup.PickupType.AIM;
            }

            List<PickupData> dataList = Pickup.DataList;
            float random = Random.Range(0.0f, 1.0f);
			int unlockedPickups = player.PickupsUnlocked;
            for (int i = 0; i < unlockedPickups; ++i)
            {
                PickupData data = dataList[i];
                // Example: probabilities 0.5 and 0.8 with a draw of 0.6 give the second type.
                if (random <= data.Probablity)
                {
                    return data.Type;
                }
            }
            // If no threshold is met, one of the unlocked types is chosen with equal chance.
            return dataList[Random.Range(0, player.PickupsUnlocked)].Type;
		}

		#endregion

		#region CALLBACKS
		
		public void Awake()
		{
			// Prefabs whose Difficulty is outside 0 to DIFFICULTY_LEVELS fall into no list and are
			// never chosen.
			m_levelPartsDifficultyList = new List<int>[DIFFICULTY_LEVELS + 1];
			for(int i = 0; i < m_levelPartsDifficultyList.Length; ++i) {
				m_levelPartsDifficultyList[i] = new List<int>();
				for(int j = 0; j < LevelPartPrefabs.Length; ++j) {
					if(LevelPartPrefabs[j].Difficulty != i) {
						continue;
					}
					m_levelPartsDifficultyList[i].Add(j);
				}
			}
			// GetRandomLevelPartIndex reads HeightLevels by difficulty index, so any other length
			// throws here.
			if(HeightLevels.Length != DIFFICULTY_LEVELS) {
				throw new System.ApplicationException("please enter 5 height levels in inspector!");
			}
			m_activeLevelParts = new List<int>();
			m_levelParts = new Dictionary<int, LevelPart>();
		}
		
		private void Update()
		{
			if(!Game.Instance.IsPlaying()) {
				return;
			}
			Player player = Game.Instance.Player;
			// If no part contains the player, CurrentLevelPart keeps its previous value and index
			// 0 is assumed, so nothing is recycled.
			int currentPartIndex = 0;
			for(int i = 0; i < m_activeLevelParts.Count; ++i) {
				LevelPart levelPart = m_levelParts[m_activeLevelParts[i]];
				if(levelPart == null) {
					break;
				}
				if(levelPart.transform.position.y > player.transform.position.y) {
					continue;
				}
				if(levelPart.transform.position.y + levelPart.SizeY < player.transform.position.y) {
					continue;
				}
				CurrentLevelPart = levelPart;
				currentPartIndex = i;
				break;
			}
			
			UpdateCameraFocus();
			// The tutorial checks and recycling run once per change of part, compared by name.
			if(LastLevelPart != null && LastLevelPart.name == CurrentLevelPart.name) {
				return;
			}

			CheckForTutorialNotification();
			LastLevelPart = CurrentLevelPart;			
			// Recycling starts when the player reaches the fourth active part: the lowest is
			// hidden and a new one is placed on top, leaving the player on the third.
			if(currentPartIndex <= 2) {
				return;
			}	
			RemoveOldLevelPart();
			AddActiveLevelPart();
		}

		private void CheckForTutorialNotification()
		{
			Player player = Game.Instance.Player;
			if(CurrentLevelPart == null) {
				return;
			}
			// Reaching a non-tutorial part marks the tutorial done by setting the count past
			// TUTORIAL_PART_STARS, and this is saved only once.
			if(!CurrentLevelPart.IsTutorial) {	
				if(player.PersistentData.TutorialPartsPlayed > TUTORIAL_PART_STARS) {
					return;
				}
				player.PersistentData.TutorialPartsPlayed = TUTORIAL_PART_STARS + 1;		
				player.Save();
				return;
			}	

			if(player.Dead || !player.InCannon) {
				return;
			}
			for(int i = 0; i < TutorialLevelPrefabs.Length; ++i) {
				if(CurrentLevelPart.TutorialIndex == i) {
					// The count only rises: on tutorial part i it becomes i + 1 if lower, and is
					// then saved.
					if(player.PersistentData.TutorialPartsPlayed < i + 1) {
						player.PersistentData.TutorialPartsPlayed = (ObscuredInt)(i + 1);				
						player.Save();
					}
					break;
				}
			}
				
			// show notification on any cannon change
			if(player.PersistentData.TutorialPartsPlayed == TUTORIAL_PART_STARS ||
			   player.PersistentData.TutorialPartsPlayed == TUTORIAL_PART_START) {
				UIManager.ShowNotification("UI/Notification_Tutorial", -1f, false);
				TutorialNotification notification = Game.Instance.UIContainer.GetComponentInChildren<TutorialNotification>();
				if(notification) {
					// Example: on tutorial part 0 the count is 1, so the general tutorial is
					// shown; at 5, the stars one is shown.
					if(player.PersistentData.TutorialPartsPlayed == TUTORIAL_PART_START) {				
						notification.SetTutorial(TutorialNotification.TypeEnum.GENERAL);
					}
					else if(player.PersistentData.TutorialPartsPlayed == TUTORIAL_PART_STARS) {
						notification.SetTutorial(TutorialNotification.TypeEnum.STARS);
					}	
					return;
				}
			}
		}

		private void UpdateCameraFocus()
		{
			if(CurrentLevelPart == null) {
				return;
			}
			Player player = Game.Instance.Player;
			if(CurrentLevelPart.MidForwardFocus) {
				player.SetMidCameraFocus();
				return;
			}

			player.SetStandardCameraFocus();
		}
		#endregion
	}
}
