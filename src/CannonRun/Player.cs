/*
 * Drives the player ball of a cannon-jumping game: it loads the persisted save, unlocks content by
 * best height, seats the ball in cannons and launches it, and runs the death and respawn flow.
 * Awake caches components and hides everything. Load hands LoadingFinished to the save manager as
 * its callback, and that callback ends in StartMainMenu. StartLevel seats the ball in the start
 * cannon and schedules OnShoot, which detaches the ball and applies the launch force. Trigger
 * contacts either collect pickups or catch the ball in the next cannon through SetNewCannon, while
 * collisions or falling too far call TriggerDieAnimation. HitAnimationDone then raises a flag that
 * Update turns into a special offer or the die-or-live notification. InCannon, Dying, HelmetOn,
 * AimOn, the multiplier timer and Time.timeScale are shared across all of these steps.
 */
using System;
using System.IO;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DG.Tweening.Core;
using DoozyUI;
using I2.Loc;
using GarneRa;
using UnityEngine;
using Math = GarneRa.utility.Math;

namespace CannonRun
{
    /// <summary>
    /// Needs a SphereCollider and a Rigidbody on the same GameObject, both fetched in Awake. It
    /// also needs a Game instance whose UI container holds an InGameHud and whose children hold the
    /// start Cannon.
    /// </summary>
    public class Player : MonoBehaviour
    {
        public ObscuredInt StandardRewardedadHearts;
        public ObscuredInt StandardRewardedadAims;

        /// <summary>
        /// Measured in real seconds, because the DelayedCall that ends the death animation ignores
        /// the time scale.
        /// </summary>
        private const float DIE_ANIMATION_TIME = 2;
        /// <summary>
        /// Chooses the mesh passed to Visual.ChangePlayerMesh: HELMET while the helmet is active,
        /// NORMAL otherwise.
        /// </summary>
        public enum PlayerType
        {
            NORMAL,
            HELMET
        }

        /// <summary>
        /// Localization key that ScriptLocalization.Get resolves into the rating popup text.
        /// </summary>
        private static readonly string RATE_OUR_GAME = "Rate our Game";
        /// <summary>
        /// Set in Awake to the first Cannon found under Game, including inactive ones. It is the
        /// seat for the main menu and for each level start.
        /// </summary>
        public Cannon StartCannon { get; private set; }

        public Rigidbody Rigidbody { get; private set; }

        public SphereCollider SphereCollider { get; private set; }

        /// <summary>
        /// True from SetNewCannon until OnShoot. Trigger, collision, fall and multiplier handlers
        /// all return early while it is set.
        /// </summary>
        public bool InCannon { get; private set; }

        public Cannon CurrentCannon { get; private set; }

        public bool Dead { get; private set; }

        /// <summary>
        /// Highest y reached this run, measured from EndlessLevel.START_POS. StartLevel resets it
        /// to 0.
        /// </summary>
        public ObscuredFloat MaxHeight { get; private set; }

        public PlayerVisual Visual;
        /// <summary>
        /// Height gained since the last death, measured from m_startHeight1X. Example: a death at
        /// MaxHeight 120 moves the baseline to 120, so later reaching height 150 gives 30.
        /// </summary>
        public ObscuredFloat MaxHeight1X { get; private set; }

        public PersistentPlayerData PersistentData { get; private set; }

        public bool LoadingDone { get; private set; }

        public int PickupsUnlocked { get; set; }

        public int JellysUnlocked { get; set; }

        public int ColorsUnlocked { get; set; }

        /// <summary>
        /// Sum of the values of all pickups collected this run.
        /// </summary>
        public ObscuredInt NumBottles { get; private set; }

        /// <summary>
        /// Counts timely cannon landings. Every MultipliersForStar landings earn a star, up to
        /// m_maxStars.
        /// </summary>
        public int Multiplier { get; private set; }

        public ObscuredInt MultipliersForStar;

        /// <summary>
        /// Star cap. Reaching it turns on super pickups, the beat pulse and the superfruit
        /// playlist.
        /// </summary>
        private ObscuredFloat m_maxStars = 3;

        public ObscuredInt HelmetStrength;

        public ObscuredFloat HelmetCooldownTime;
        public ObscuredFloat HelmetStartCooldownTime;
        /// <summary>
        /// Length in seconds of the tween that runs m_helmTimer down to zero after the helmet is
        /// put on.
        /// </summary>
        public ObscuredFloat HelmetTime;

        /// <summary>
        /// Distance below the last launching cannon's y at which a fall counts as death. The helmet
        /// value applies while HelmetOn is set, the normal value otherwise.
        /// </summary>
        public ObscuredFloat HelmetFallHeight;
        public ObscuredFloat NormalFallHeight;

        public ObscuredInt PlayTimeForRating;
        public ObscuredInt PlayTimeForConnectionRequest;
        public ObscuredInt AmountForRating;
        public ObscuredInt AmountForConnectionRequest;

        public ObscuredBool AimOn { get; private set; }

        public bool DieOrLiveNotificationVisible { get; set; }

        public ObscuredInt MinPickupsUnlockedForDailyReward;

        public ObscuredLong NextDailyReward;
        public ObscuredInt DailyReward;

        public ObscuredInt GameServiceConnectReward;

        public ObscuredInt MaxLostHeartsToSpecialOffer;

        /// <summary>
        /// Jelly j is unlocked once the best height exceeds entry j, or unconditionally when the
        /// jelly package is owned.
        /// </summary>
        public ObscuredInt[] JellyUnlockHeight;

        public ObscuredInt[] ColorUnlockHeight;

        /// <summary>
        /// Compared with DieOrLiveNotification.RESPAWN_COSTS.Length to decide whether a continue
        /// can still be offered.
        /// </summary>
        public int Respawns { get; private set; }

        /// <summary>
        /// True from TriggerDieAnimation until HitAnimationDone, so pickups, triggers and fall
        /// checks are ignored while dying.
        /// </summary>
        public bool Dying { get; private set; }

        public TrajectoryVisual TrajectoryVisual;

        /// <summary>
        /// Base length of the multiplier window, scaled by Difficulty. Example: a Difficulty of 0.8
        /// gives 2 seconds.
        /// </summary>
        public const float MULTIPLIER_STAR_TIME = 2.5f;
        /// <summary>
        /// Time scale used during the death animation.
        /// </summary>
        public const float SLOW_MOTION = 0.5f;
        public const float DESTURCT_TIME_SCALE = 0.4f;

        /// <summary>
        /// Set from DifficultyFactors: index 0 at load, and index k+1 once stored best height
        /// passes height level k.
        /// </summary>
        public float Difficulty { get; private set; }
        public float[] DifficultyFactors;

        public bool HelmetOn { get; private set; }

        /// <summary>
        /// Makes sure only the first collision of a flight is handled. It is cleared on each shot
        /// and on each cannon entry.
        /// </summary>
        private bool m_collisionTriggered;
        /// <summary>
        /// Callback stored by Load and invoked by LoadingFinished.
        /// </summary>
        private Action m_loadingDoneAction;

        /// <summary>
        /// The cannon last launched from. RemoveHeart respawns here, and RestartMultiplier checks
        /// its type.
        /// </summary>
        private Cannon m_respawnCannon;

        /// <summary>
        /// Counts down only while sitting in a non-auto cannon. Landing in the next cannon while it
        /// is still positive advances the multiplier.
        /// </summary>
        private float m_multiplierTimer;
        private int m_numStars;

        /// <summary>
        /// Set by HitAnimationDone and consumed by the next Update that runs while the game is
        /// playing.
        /// </summary>
        private bool m_hitAnimDone;
        /// <summary>
        /// Limits the new-record notification to once per level.
        /// </summary>
        private bool m_brokeRecord;
        private InGameHud m_ingameHud;

        private ProCamera2DForwardFocus m_camForwardFocus;
        private ProCamera2D m_camera;

        /// <summary>
        /// Baseline for MaxHeight1X, moved to MaxHeight on each death.
        /// </summary>
        private float m_startHeight1X;

        /// <summary>
        /// World y of the cannon the ball was last shot from. It is the reference for the
        /// fall-death threshold.
        /// </summary>
        private float m_lastCannonPos;

        /// <summary>
        /// ProCamera2D forward-focus and offset presets used by the three Set...CameraFocus
        /// methods.
        /// </summary>
        private const float STANDARD_CAMERA_FOCUS = 0.15f;
        private const float RESET_CAMERA_FOCUS = 0.001f;
        private const float MID_CAMERA_FOCUS = 0.5f;
        private const float STANDARD_CAMERA_OFFSET = 1;
        private const float MAINMENU_CAMERA_OFFSET = 0.5f;

        /// <summary>
        /// Tweened from HelmetTime down to 0. Once it has reached 0, the next cannon entry removes
        /// the helmet.
        /// </summary>
        private float m_helmTimer;

        /// <summary>
        /// Camera z targets tweened to in StartMainMenu and SetCameraPosition.
        /// </summary>
        public float MainMenuCamPos;

        public float StartGameCamPos;

        public PlayerControl PlayerControl;

        /// <summary>
        /// Non-null while a halved time scale is waiting to be restored, so overlapping obstacle
        /// hits do not halve it again.
        /// </summary>
        static Tween m_timeScaleTween;

        /// <summary>
        /// Launches the ball from its current cannon. The call is ignored unless the game is
        /// playing and the ball is seated.
        /// </summary>
        public void OnShoot()
        {
            if (!Game.Instance.IsPlaying())
            {
                return;
            }
            if (!InCannon)
            {
                return;
            }


            // Turns physics back on, since SetNewCannon put the body to sleep and disabled gravity
            // and collisions.
            Rigidbody.WakeUp();

            Rigidbody.detectCollisions = true;
            Rigidbody.useGravity = true;
            Vector3 savedRotation = CurrentCannon.transform.localEulerAngles;

            // int.MaxValue means no stored angle. Otherwise the cannon is rotated to
            // LastRotationPos just long enough to compute the direction, then restored at the end.
            if (CurrentCannon.LastRotationPos != int.MaxValue)
            {
                Vector3 lastRotation = savedRotation;
                lastRotation.z = CurrentCannon.LastRotationPos;
                CurrentCannon.transform.localEulerAngles = lastRotation;
            }

            // Rotates Vector2.up by the cannon's world z angle. Example: at 90° sin is 1 and cos
            // is 0, giving (-1, 0), which points left.
            float radDegree = CurrentCannon.transform.eulerAngles.z * Mathf.Deg2Rad;
            float sinus = Mathf.Sin(radDegree);
            float cosinus = Mathf.Cos(radDegree);
            Vector2 ups = Vector2.up;
            Vector2 shootDir = new Vector2(ups.x * cosinus - ups.y * sinus, ups.x * sinus + ups.y * cosinus);

            // The bonus effect shows only while the multiplier window is still open, and never for
            // auto cannons.
            if (m_multiplierTimer > 0 && CurrentCannon.Type != Cannon.CannonType.AUTO)
            {
                CurrentCannon.Visual.ShowBonusEffect();
            }
            CurrentCannon.Shoot();

            // One ForceMode.Force call, so the launch speed depends on Force, the body's mass and
            // the fixed timestep.
            Rigidbody.AddForce(shootDir*CurrentCannon.Force,ForceMode.Force);

            // Unparents the ball so it moves in world space, and snaps it from its seat offset to
            // the cannon's centre.
            gameObject.transform.parent = null;
            gameObject.transform.position = CurrentCannon.transform.position;
            gameObject.transform.localScale = Vector3.one;

            InCannon = false;
            m_collisionTriggered = false;
            // Stores the respawn cannon and its height before StartShoot, for use by RemoveHeart
            // and CheckForFallingDeath.
            m_respawnCannon = CurrentCannon;

            m_lastCannonPos = CurrentCannon.transform.position.y;

            Visual.StartShoot();

            if (CurrentCannon.LastRotationPos != int.MaxValue)
            {
                CurrentCannon.transform.localEulerAngles = savedRotation;
            }
        }

        /// <summary>
        /// Writes PersistentData through SaveGameManager.
        /// </summary>
        public void Save()
        {
            SaveGameManager.Instance.Save(PersistentData);
        }

        public void ResetLoadingDone()
        {
            LoadingDone = false;
        }

        /// <summary>
        /// Clears LoadingDone and starts loading. LoadingFinished runs the stored action when it is
        /// called back.
        /// </summary>
        public void Load(Action _loadingDone = null)
        {
            LoadingDone = false;
            SaveGameManager.Instance.Load(LoadingFinished);
            m_loadingDoneAction = _loadingDone;
        }

        /// <summary>
        /// Does nothing outside debug builds. It replaces the data with defaults, deletes backup
        /// slots 0 to 2 and the whole persistent data directory, then saves the fresh data.
        /// </summary>
        public void ResetSave()
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }
            PersistentData = new PersistentPlayerData();
            UpdateUnlockables();
            AchievementManager.Instance.LoadAchievements();
            SaveGameManager.Instance.Fsm.SetState(SaveGameManager.STATE_IDLE);
            SaveGameManager.Instance.DeleteFile("crsvg.bak", 1, true);
            SaveGameManager.Instance.DeleteFile("crsvg.bak", 2, true);
            SaveGameManager.Instance.DeleteFile("crsvg.bak", 0, true);
            Directory.Delete(Application.persistentDataPath, true);

            Save();
        }

        /// <summary>
        /// A null result falls back to default data, and only real loaded data gets backed up. It
        /// then applies unlocks, audio, achievements and power settings before the stored callback
        /// runs.
        /// </summary>
        public void LoadingFinished(PersistentPlayerData _data)
        {
            PersistentData = _data ?? new PersistentPlayerData();
            if (_data != null)
            {
                SaveGameManager.Instance.Fsm.SetState(SaveGameManager.STATE_IDLE);
                SaveGameManager.Instance.SaveBackup(PersistentData);
            }

            Pickup.LoadPickupData();
            UpdateUnlockables();
            AudioSystem.Instance.SetMusicVolume(PersistentData.TempMusicVolume);
            AudioSystem.Instance.SetSfxVolume(PersistentData.TempSfxVolume);
            AchievementManager.Instance.RemoveSavedAchievements();
            Game.Instance.UpdatePowerSaveSettings();
            if (m_loadingDoneAction != null)
            {
                m_loadingDoneAction();
            }
            // Grants the game-service connect state once the service is connected, then resubmits
            // achievements and leaderboards and saves.
            if (PersistentData.GameServiceConnectReward < AmountForConnectionRequest)
            {
                if (GameServiceManager.Instance.IsConnected())
                {
                    PersistentData.GameServiceConnectReward = AmountForConnectionRequest;
                    UpdateAchievementsAndLeaderboards();
                    Save();
                }
            }
            // Resets to the base factor before CheckForNewDifficultyLevel raises it. StartMainMenu
            // then initialises the start cannon with the result.
            Difficulty = DifficultyFactors[0];
            CheckForNewDifficultyLevel();
            StartMainMenu();
            RestoreNonConsumables(true);

            // In the editor, LoadingDone turns true 1.5 real seconds later instead of immediately.
            if (Application.isEditor)
            {
                DOVirtual.DelayedCall(1.5f, () => { LoadingDone = true; }, true);
            }
            else
            {
                LoadingDone = true;
            }
        }

        /// <summary>
        /// Skips the work when both non-consumables are already owned. Every product is checked
        /// against each missing flag, and saving and the notification happen only if a flag
        /// changed.
        /// </summary>
        public void RestoreNonConsumables(bool _showNotification = true)
        {
            if (PersistentData.DoubleJuice && PersistentData.JellyPackage)
            {
                return;
            }
            var products = InAppPurchasesManager.Instance.Products;
            if (products == null)
            {
                return;
            }
            var somethingRestored = false;
            for (var k = 0; k < products.Count; k++)
            {
                if (!PersistentData.DoubleJuice)
                {
                    somethingRestored |= RestoreDoubleJuicePurchase(products[k]);
                }
                if (!PersistentData.JellyPackage)
                {
                    somethingRestored |= RestoreJellyFriendsPurchase(products[k]);
                }
            }
            if (somethingRestored)
            {
                Save();
                if (_showNotification)
                {
                    UIManager.ShowNotification("UI/Notification_PurchasesRestored", 3, true);
                }
            }
        }

        /// <summary>
        /// Grants the double-juice flag only for the first non-consumable id when its product
        /// carries a receipt.
        /// </summary>
        public bool RestoreDoubleJuicePurchase(UnityEngine.Purchasing.Product _product)
        {
            if (_product.definition.id != InAppPurchasesManager.Instance.ProductIdsNonConsumable[0])
            {
                return false;
            }
            if (!_product.hasReceipt)
            {
                return false;
            }
            PersistentData.DoubleJuice = true;
            return true;
        }

        /// <summary>
        /// Same check as above, applied to the second non-consumable id and the jelly package.
        /// </summary>
        public bool RestoreJellyFriendsPurchase(UnityEngine.Purchasing.Product _product)
        {
            if (_product.definition.id != InAppPurchasesManager.Instance.ProductIdsNonConsumable[1])
            {
                return false;
            }
            if (!_product.hasReceipt)
            {
                return false;
            }
            PersistentData.JellyPackage = true;
            return true;
        }

		/// <summary>
		/// Resets all per-run stats, then seats the ball on the start cannon if it is not already
		/// in one. The shot fires 0.75 scaled seconds later.
		/// </summary>
		public void StartLevel(Cannon _cannon)
		{
			Dead = false;
            MaxHeight = 0f;
            MaxHeight1X = 0f;
            m_startHeight1X = 0f;
            m_brokeRecord = false;
            NumBottles = 0;

			SphereCollider.enabled = true;

            Respawns = 0;
            UpdateUnlockables();
            ResetMultiplier();
            m_ingameHud.StartLevel();
            // The helmet button is enabled only when at least one helmet is stored.
            m_ingameHud.EnableHelmetButton((int)PersistentData.Helmets > 0);

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "StartLevel", string.Empty, (int) PersistentData.Hearts);

            if (!InCannon)
            {
                gameObject.SetActive(true);
                transform.position = Vector3.zero;
                SetNewCannon(StartCannon, true);
            }
            DOVirtual.DelayedCall(0.75f,OnShoot, false);

            CheckForRatingNotification();
            SetCameraPosition();

            ActivateAim();
        }

        /// <summary>
        /// Gameplay camera: unit offset and low top focus, with influence kept when the ball stops.
        /// </summary>
        public void SetStandardCameraFocus()
        {
            m_camera.OverallOffset.y = STANDARD_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = STANDARD_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = true;
        }

        /// <summary>
        /// Same offset as the gameplay preset, but with a mid top focus and no influence when the
        /// ball stops.
        /// </summary>
        public void SetMidCameraFocus()
        {
            m_camera.OverallOffset.y = STANDARD_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = MID_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = false;
        }

        /// <summary>
        /// Smaller offset and near-zero focus for the main menu view.
        /// </summary>
        public void SetMainMenuCameraFocus()
        {
            m_camera.OverallOffset.y = MAINMENU_CAMERA_OFFSET;
            m_camForwardFocus.TopFocus = RESET_CAMERA_FOCUS;
            m_camForwardFocus.MaintainInfluenceOnStop = false;
        }

        /// <summary>
        /// Returns early when Awake has not filled StartCannon or Rigidbody. Otherwise it shows the
        /// normal ball in the start cannon and moves the camera to the menu position.
        /// </summary>
        public void StartMainMenu()
        {
            if (StartCannon == null || Rigidbody == null)
            {
                return;
            }
            Visual.ChangePlayerMesh(PlayerType.NORMAL);
            gameObject.SetActive(true);
            StartCannon.gameObject.SetActive(true);
            StartCannon.Init(Difficulty);
            SetMainMenuCameraFocus();
            Camera.main.transform.DOMoveZ(MainMenuCamPos, 1).SetEase(Ease.InOutCubic);

            Dead = false;
            gameObject.SetActive(true);

            // _firstCannon is false, so this entry goes through RestartMultiplier.
            SetNewCannon(StartCannon, false);
            StartCannon.Visual.ResetCannonAssetPosition();
        }

        /// <summary>
        /// Resets ProCamera2D and jumps the camera to the origin while keeping its z. It then
        /// tweens z over one second to the gameplay position.
        /// </summary>
        private void SetCameraPosition()
        {
            Vector3 camPos = Camera.main.transform.position;
            Camera.main.GetComponent<ProCamera2D>().Reset(true);
            Vector3 targetPos = Vector3.zero;
            targetPos.z = camPos.z;
            Camera.main.transform.position = targetPos;


            Camera.main.transform.DOMoveZ(StartGameCamPos, 1).SetEase(Ease.Linear);
            SetStandardCameraFocus();
        }


		/// <summary>
		/// Caches components and scene references, then calls Die to drop aim and helmet and mark
		/// the player dead. Both the ball and the start cannon stay hidden until StartMainMenu.
		/// </summary>
		private void Awake ()
		{
            SphereCollider = GetComponent<SphereCollider>();
            Rigidbody = GetComponent<Rigidbody>();
			LoadingDone = false;
            m_ingameHud = Game.Instance.UIContainer.GetComponentInChildren<InGameHud>(true);
            StartCannon = Game.Instance.GetComponentInChildren<Cannon>(true);
		    m_camera = Camera.main.GetComponent<ProCamera2D>();
            m_camForwardFocus = Camera.main.GetComponent<ProCamera2DForwardFocus>();
            transform.position = Vector3.zero;
		    Die();
            gameObject.SetActive(false);
		    StartCannon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Counts are based on the higher of this run's height and the saved best. Each loop keeps
        /// the highest index exceeded, plus one. Example: pickup meters [0, 50, 100] and a best of
        /// 75 give 2. If no entry is exceeded, the previous count stays.
        /// </summary>
        public void UpdateUnlockables()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            if (Pickup.DataList == null)
            {
                return;
            }
            var currentBestHeight = Mathf.Max(MaxHeight, PersistentData.MaxHeight);
            var pickups = PickupsUnlocked;
            for (var t = 0; t < Pickup.DataList.Count; t++)
            {
                if (currentBestHeight > Pickup.DataList[t].Meter)
                {
                    PickupsUnlocked = t + 1;
                }
            }
            var jellies = JellysUnlocked;
            for (var j = 0; j < JellyUnlockHeight.Length; j++)
            {
                if (currentBestHeight > JellyUnlockHeight[j] || PersistentData.JellyPackage)
                {
                    JellysUnlocked = j + 1;
                }
            }

            var colors = ColorsUnlocked;
            for (var j = 0; j < ColorUnlockHeight.Length; j++)
            {
                if (currentBestHeight > ColorUnlockHeight[j] || PersistentData.JellyPackage)
                {
                    ColorsUnlocked = j + 1;
                }
            }
            // Only a change in the pickup count refreshes the level's pickups. Each changed count
            // is logged to analytics.
            if (PickupsUnlocked != pickups)
            {
                Game.Instance.EndlessLevel.UpdatePickups();
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PickupUnlocked" + PickupsUnlocked, string.Empty, 1);
            }
            if (jellies != JellysUnlocked)
            {
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "JellyUnlocked" + JellysUnlocked, string.Empty, 1);
            }
            if (colors != ColorsUnlocked)
            {
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "ColorUnlocked" + ColorsUnlocked, string.Empty, 1);
            }
        }

        public void AddHeart()
        {
            PersistentData.Hearts++;
            m_ingameHud.AddHeart();
        }

        /// <summary>
        /// Leaves super mode first if the star cap was reached. Setting Time.timeScale to 1 also
        /// undoes the speed-ups from super pickups.
        /// </summary>
        public void ResetMultiplier()
        {
            if (m_numStars >= m_maxStars)
            {
                Game.Instance.EndlessLevel.SetSuperPickups(false);
                Visual.ResetBeatPulse();
                Game.Instance.PlaylistController.ChangePlaylist("game playlist", true);
            }
			Time.timeScale = 1.0f;
			Multiplier = 0;
            m_numStars = 0;
            m_ingameHud.RemoveStars();
        }

        /// <summary>
        /// Does nothing during the first tutorial parts. After launching from an auto cannon, the
        /// timer is refreshed without counting a landing.
        /// </summary>
        public void RestartMultiplier()
        {
            if (PersistentData.TutorialPartsPlayed <= 4)
            {
                return;
            }
            if (m_respawnCannon != null && m_respawnCannon.Type == Cannon.CannonType.AUTO)
            {
                m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;
                return;
            }
            // A landing counts only while the timer is still positive. Example: with
            // MultipliersForStar at 3, landings 3, 6 and 9 add stars 1 to 3, and the third star
            // turns on super mode.
            if (m_multiplierTimer > 0 && m_numStars < m_maxStars)
            {
                Multiplier++;
                if (Multiplier > 0 && Multiplier % (int) MultipliersForStar == 0)
                {
                    m_numStars++;
                    m_ingameHud.AddStar();
                    if (m_numStars >= m_maxStars)
                    {
                        Game.Instance.EndlessLevel.SetSuperPickups(true);
                        Visual.TriggerBeatPulse();
                        Game.Instance.PlaylistController.ChangePlaylist("superfruit playlist", true);
                    }
                }
            }
            m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;
        }

        /// <summary>
        /// The multiplier resets before the respawn so the seat timer restarts cleanly. Respawns
        /// goes up afterwards.
        /// </summary>
        public void RemoveHeart()
        {
            m_ingameHud.RemoveHeart();
            ResetMultiplier();
            ResetToLastCannon();
            Respawns++;
        }

        /// <summary>
        /// Turns off aim and helmet, hides the ball and marks it dead.
        /// </summary>
        public void Die()
        {
            Debug.Log("die");
            DeactivateAim();
            DeactivateHelmet();
            gameObject.SetActive(false);
            Dead = true;
        }

        /// <summary>
        /// Resubmits all achievements and the four leaderboard scores from the saved data.
        /// </summary>
        public void UpdateAchievementsAndLeaderboards()
        {
            AchievementManager.Instance.ResubmitAllAchievements();
            LeaderboardManager.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_ADS_WATCHED", (int)PersistentData.AdsWatched);
            LeaderboardManager.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_MAX_HEIGHT_1X", (int)PersistentData.MaxHeight1X);
            LeaderboardManager.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_INFINITE_JUMP_MODE", (int)PersistentData.MaxHeight);
            LeaderboardManager.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_JUICE", (int)(float)PersistentData.Juice);
        }

        /// <summary>
        /// Ignored while seated or dying. Pickups are checked first, then cannons. Obstacles are
        /// handled only with the helmet on, where they act as triggers.
        /// </summary>
        private void OnTriggerEnter(Collider _collider)
        {
            if (InCannon)
            {
                return;
            }
            if (Dying)
            {
                return;
            }
            var pickup = _collider.transform.GetComponent<Pickup>();
            if (pickup != null)
            {
                CollectPickup(pickup);
                return;
            }
            var cannon = _collider.transform.GetComponent<Cannon>();
            if (cannon != null)
            {
                SetNewCannon(cannon);
                return;
            }
            if (!HelmetOn)
            {
                return;
            }
            // The Obstacle component sits on the parent of the visual that was hit.
            var obstacleVisual = _collider.transform.GetComponent<ObstacleVisual>();
            var obstacleEnemyVisual = _collider.transform.GetComponent<ObstacleEnemyVisual>();
            Obstacle destructed = null;
            if (obstacleVisual)
            {
                destructed = obstacleVisual.transform.parent.GetComponent<Obstacle>();
            }
            else if (obstacleEnemyVisual)
            {
                destructed = obstacleEnemyVisual.transform.parent.GetComponent<Obstacle>();
            }
            if (!destructed)
            {
                return;
            }
            Camera.main.GetComponent<ProCamera2DShake>().Shake();
            // Halves the time scale for 0.25 scaled seconds, which is 0.5 real seconds at normal
            // speed, then doubles it back.
            if(m_timeScaleTween == null)
            {
                Time.timeScale /= 2f;
                m_timeScaleTween = DOVirtual.DelayedCall(.25f, delegate
                {

                    Time.timeScale *= 2f;
                    m_timeScaleTween.Kill();
                    m_timeScaleTween = null;

                }, false);
            }
            destructed.Destruct();
        }

        /// <summary>
        /// Handles only the first collision per flight. With the helmet on it just plays a sound,
        /// and later collisions in that flight are then ignored.
        /// </summary>
        private void OnCollisionEnter(Collision _collision)
        {
            if (InCannon)
            {
                return;
            }
            if (m_collisionTriggered)
            {
                return;
            }
            Camera.main.GetComponent<ProCamera2DShake>().Shake();
            m_collisionTriggered = true;
            if (HelmetOn)
            {
                MasterAudio.PlaySoundAndForget("klonk");
                return;
            }
            var obs = _collision.collider.transform.parent.GetComponent<Obstacle>();
            if (obs != null)
            {
                obs.TriggerHitAnimation(null);
            }
            TriggerDieAnimation();
            m_ingameHud.RewindHelmetCooldown();
        }

        /// <summary>
        /// Starts the death: slow motion, with fixedDeltaTime scaled to match (0.5 × 0.02 = 0.01),
        /// and physics disabled. HitAnimationDone follows after DIE_ANIMATION_TIME real seconds.
        /// </summary>
        private void TriggerDieAnimation()
        {
            Dying = true;
            Camera.main.GetComponent<ProCamera2DShake>().Shake();
            Time.timeScale = SLOW_MOTION;
            Time.fixedDeltaTime = Time.timeScale*0.02f;
            Game.Instance.HideAllNotifications();
            SphereCollider.enabled = false;
            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();

            Visual.StartDie();
            MasterAudio.PlaySoundAndForget("playerDies");

            DOVirtual.DelayedCall(DIE_ANIMATION_TIME, HitAnimationDone, true);
            // Records the single-life height before the music reset and the analytics call.
            CheckForNewMaxHeight1X();
            if (m_numStars >= m_maxStars)
            {
                Game.Instance.PlaylistController.ChangePlaylist("game playlist", true);
            }
            // Without a current level part, both the analytics event and disabling the helmet
            // button are skipped.
            if (Game.Instance.EndlessLevel == null)
            {
                return;
            }
            if (Game.Instance.EndlessLevel.CurrentLevelPart == null)
            {
                return;
            }
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "PlayerKilled "+Game.Instance.EndlessLevel.CurrentLevelPart.name, string.Empty, 0);

            m_ingameHud.EnableHelmetButton(false);
        }

        /// <summary>
        /// Restores normal time and physics stepping and counts one death toward special offers. It
        /// saves and then signals Update through m_hitAnimDone.
        /// </summary>
        private void HitAnimationDone()
        {
            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = Time.timeScale * 0.02f;
            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();
            PersistentData.LastSpecialOffer++;
            DeactivateHelmet();
            DeactivateAim();
            Save();
            m_hitAnimDone = true;
            Dying = false;
        }

        /// <summary>
        /// Stores and submits the single-life height when it beats the saved value. It then resets
        /// it and moves the baseline to the current MaxHeight.
        /// </summary>
        private void CheckForNewMaxHeight1X()
        {
            if (PersistentData.MaxHeight1X < MaxHeight1X)
            {
                PersistentData.MaxHeight1X = (int)MaxHeight1X;
                LeaderboardManager.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_MAX_HEIGHT_1X", (int)PersistentData.MaxHeight1X);
            }
            MaxHeight1X = 0f;
            m_startHeight1X = MaxHeight;
        }

        /// <summary>
        /// Throws if no cannon has been launched from yet. The level is reset around the respawn
        /// cannon before the ball is seated as a first cannon, so no landing is counted.
        /// </summary>
        private void ResetToLastCannon()
        {
            if (m_respawnCannon == null)
            {
                throw new ApplicationException("no respawn cannon found! ooops, this should never happen!");
            }
            Game.Instance.EndlessLevel.ResetForContinue(m_respawnCannon);
            UpdateUnlockables();
            ActivateAim();
            m_ingameHud.EnableHelmetButton((int)PersistentData.Helmets > 0);
            ResetMultiplier();
            SetNewCannon(m_respawnCannon, true);
            SphereCollider.enabled = true;
        }

        /// <summary>
        /// A super pickup speeds time up by 0.1 unless the helmet is on. An aim pickup adds a
        /// charge, which ActivateAim uses at once when aim is off: 0 goes to 1 and back to 0 with
        /// aim on.
        /// </summary>
        private void CollectPickup(Pickup _pickup)
        {
            if (_pickup.Type == Pickup.PickupType.SUPERPICKUP)
            {
                PersistentData.SuperFruits++;
                if (!HelmetOn)
                {
                    Time.timeScale += 0.1f;
                }
            }
            else if (_pickup.Type == Pickup.PickupType.AIM)
            {
                PersistentData.AimHelper++;
                if (!AimOn)
                {
                    ActivateAim();
                }
            }
            var val = _pickup.Value;
            NumBottles += val;
            _pickup.Collect(val);
        }

        /// <summary>
        /// Removes the helmet once its timer has run out. It then disables physics and parents the
        /// ball to the cannon at local offset (0, 0.16).
        /// </summary>
        private void SetNewCannon(Cannon _cannon, bool _firstCannon = false)
        {
            if (m_helmTimer <= 0f)
            {
                DeactivateHelmet();
            }
            CurrentCannon = _cannon;
            Rigidbody.detectCollisions = false;
            Rigidbody.useGravity = false;
            Rigidbody.Sleep();
            transform.parent = CurrentCannon.transform;
            transform.localScale = Vector3.one;
            transform.localPosition = new Vector2(0, 0.16f);
            transform.localEulerAngles = Vector3.zero;
            InCannon = true;
            Dead = false;
            m_collisionTriggered = false;
            // The first cannon only starts the timer. Later cannons go through RestartMultiplier
            // so the landing can count.
            if (!_firstCannon)
            {
                RestartMultiplier();
            }
            else
            {
                m_multiplierTimer = MULTIPLIER_STAR_TIME * Difficulty;
            }
            _cannon.SetHoldsPlayer();
            if (AimOn)
            {
                TrajectoryVisual.SetNewCannon(_cannon);
            }
            Visual.StartLoad();
        }

        private void Update()
        {
            CheckForDeadNotification();
            CheckForMultiplier();
        }

        /// <summary>
        /// Waits until the game is playing. The flag is cleared first so this runs once per death,
        /// and any special offer is shown before the die-or-live notification, which it receives as
        /// its callback.
        /// </summary>
        private void CheckForDeadNotification()
        {
            if (!m_hitAnimDone)
            {
                return;
            }
            if (!Game.Instance.IsPlaying())
            {
                return;
            }
            m_hitAnimDone = false;

            if (ShowSpecialOffer(ShowDeadNotification))
            {
                return;
            }
            ShowDeadNotification();
        }

        /// <summary>
        /// Counts down only while seated in a non-auto cannon, and resets the multiplier the moment
        /// the window runs out.
        /// </summary>
        private void CheckForMultiplier()
        {
            if (!InCannon)
            {
                return;
            }
            if (CurrentCannon.Type == Cannon.CannonType.AUTO)
            {
                return;
            }
            if(m_multiplierTimer > 0)
            {
                m_multiplierTimer -= Time.deltaTime;
                if (m_multiplierTimer <= 0)
                {
                    ResetMultiplier();
                }
            }
            
        }

        /// <summary>
        /// Runs only while playing, after physics has moved the ball. The record check runs before
        /// the difficulty check.
        /// </summary>
        private void LateUpdate()
        {
            if (!Game.Instance.IsPlaying())
            {
                return;
            }
            CheckForFallingAnimation();
            CheckForNewRecord();
            CheckForNewDifficultyLevel();
            CheckForFallingDeath();
        }

        /// <summary>
        /// Heights are measured from EndlessLevel.START_POS. The record notice requires an earlier
        /// saved record above 0.
        /// </summary>
        private void CheckForNewRecord()
        {
            float height = transform.position.y - EndlessLevel.START_POS;
            if (MaxHeight < height)
            {
                MaxHeight = height;
            }
            if(MaxHeight1X < height - m_startHeight1X)
            {
                MaxHeight1X = height - m_startHeight1X;
            }
            if (m_brokeRecord == false && (int)PersistentData.MaxHeight > 0 && MaxHeight > PersistentData.MaxHeight )
            {
                UIManager.ShowNotification("UI/Notification_Record", 3, true);
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "NewRecordAchieved", string.Empty, (int) PersistentData.MaxHeight);
                m_brokeRecord = true;
            }
        }

        /// <summary>
        /// Plays the fall animation when the ball drops faster than 2 units/s. The x test is
        /// signed, so any leftward motion passes it.
        /// </summary>
        private void CheckForFallingAnimation()
        {
            if (!InCannon)
            {
                if (Rigidbody.velocity.y < -2.0f)
                {
                    if (Rigidbody.velocity.x < 2.0f)
                    {
                        Visual.StartFall();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only once this run beats the saved best, but compares the saved best with twice
        /// each height level, and the last match wins. Example: HeightLevels [100, 300] with a
        /// saved best of 250 selects DifficultyFactors[1]. DifficultyFactors needs one more entry
        /// than HeightLevels.
        /// </summary>
        private void CheckForNewDifficultyLevel()
        {
            if (MaxHeight <= PersistentData.MaxHeight)
            {
                return;
            }
            var heightLevels = Game.Instance.EndlessLevel.HeightLevels;
            var newDifficulty = Difficulty;
            for (var k = 0; k < heightLevels.Length; k++)
            {
                if (heightLevels[k]*2 < PersistentData.MaxHeight)
                {
                    newDifficulty = DifficultyFactors[k+1];
                }
            }
            if (System.Math.Abs(Difficulty - newDifficulty) > Math.TOLERANCE)
            {
                Difficulty = newDifficulty;
            }
        }

        /// <summary>
        /// Checks only while falling faster than 1 unit/s. Example: a launch from y 40 with a
        /// NormalFallHeight of 10 kills the ball below y 30.
        /// </summary>
        private void CheckForFallingDeath()
        {
            if (InCannon)
            {
                return;
            }
            if (Dying)
            {
                return;
            }
            if (Rigidbody.velocity.y > -1.0f)
            {
                return;
            }
            var fallhight = HelmetOn ? m_lastCannonPos - HelmetFallHeight : m_lastCannonPos - NormalFallHeight;

            if (transform.position.y < fallhight && !Rigidbody.IsSleeping())
            {
                TriggerDieAnimation();
            }
        }

        /// <summary>
        /// Once Respawns reaches the length of the cost table, the player dies outright. Otherwise
        /// the die-or-live choice is shown.
        /// </summary>
        private void ShowDeadNotification()
        {
            if (Respawns >= DieOrLiveNotification.RESPAWN_COSTS.Length)
            {
                Die();
            }
            else
            {
                DieOrLiveNotificationVisible = true;
                UIManager.ShowNotification("UI/Notification_DieOrLive", -1, false);
            }

        }

        /// <summary>
        /// Shows the rating popup only while fewer than AmountForRating have been recorded and
        /// enough play time has passed since the last one. It pauses the game and stores the
        /// current play time.
        /// </summary>
        private bool CheckForRatingNotification()
        {
            if (PersistentData.RatingPopup >= AmountForRating)
            {
                return false;
            }
            if (PersistentData.PlayTime - PersistentData.ShowedRatingPopup < PlayTimeForRating)
            {
                return false;
            }
            if (UIManager.gamePaused == false)
            {
                UIManager.TogglePause();
            }
            PersistentData.UpdatePlayTime();
            PersistentData.ShowedRatingPopup = PersistentData.PlayTime;
            UIManager.ShowNotification("UI/Notification_Rating", -1, false, ScriptLocalization.Get(RATE_OUR_GAME));
            GoogleAnalyticsV4.instance.LogScreen("RatingScreen");
            return true;
        }

        /// <summary>
        /// Consumes one stored aim charge when aim is off, starts the trajectory and removes aim
        /// pickups from the level.
        /// </summary>
        private void ActivateAim()
        {
            if (AimOn)
            {
                return;
            }
            AimOn = PersistentData.AimHelper > 0;
            if (!AimOn)
            {
                return;
            }
            PersistentData.AimHelper--;
            TrajectoryVisual.Init(this);
            Game.Instance.EndlessLevel.RemoveAimPickups();
        }

        /// <summary>
        /// Consumes one stored helmet and switches obstacles to trigger collision so OnTriggerEnter
        /// can destroy them. It then starts the m_helmTimer countdown.
        /// </summary>
        public void ActivateHelmet()
        {
            if (HelmetOn)
            {
                return;
            }
            HelmetOn = PersistentData.Helmets > 0;
            if (!HelmetOn)
            {
                return;
            }
            MasterAudio.PlaySoundAndForget("transformIntoHelmet");
            Game.Instance.EndlessLevel.SetObstacleTriggerCollision(true);
            Visual.ChangePlayerMesh(PlayerType.HELMET);
            PersistentData.Helmets--;
            m_helmTimer = (float)HelmetTime;
            DOTween.To(()=>m_helmTimer, _x => m_helmTimer = _x, 0f, (float)HelmetTime);
        }

        /// <summary>
        /// Quits the trajectory only if aim was on, then clears the flag.
        /// </summary>
        private void DeactivateAim()
        {
            if (AimOn)
            {
                TrajectoryVisual.Quit();
            }
            AimOn = false;
        }

        /// <summary>
        /// Restores obstacle collision and the normal mesh, updates the HUD and blocks input for
        /// one second.
        /// </summary>
        void DeactivateHelmet()
        {
            if (!HelmetOn)
            {
                return;
            }
            MasterAudio.PlaySoundAndForget("TransformIntoPlayer");
            Game.Instance.EndlessLevel.SetObstacleTriggerCollision(false);
            Visual.ChangePlayerMesh(PlayerType.NORMAL);
            m_ingameHud.DeactivateHelmet();
            PlayerControl.BlockInput(1f);
            HelmetOn = false;
        }

        /// <summary>
        /// Returns false when no offer applies. Otherwise it resets the offer counter, saves, and
        /// shows the offer with the callback to run afterwards.
        /// </summary>
        private bool ShowSpecialOffer(Action _callback)
        {
            var offer = SpecialOffer.GetSpecialOffer(false);
            if (offer == SpecialOffer.OfferType.NONE)
            {
                return false;
            }
            PersistentData.LastSpecialOffer = 0;
            Save();
            UIManager.ShowNotification("UI/Notification_SpecialOffer", -1, false);
            var specialOfferNotification = Game.Instance.UIContainer.GetComponentInChildren<SpecialOfferNotification>();
            if(specialOfferNotification)
            {
                specialOfferNotification.SetOfferType(false, offer, _callback);
            }
            return true;
        }
    }
}
