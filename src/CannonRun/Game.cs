/************************************************************************
   //
   //Class Name : Game
   //
  ***********************************************************************/
namespace CannonRun
{
    using UnityEngine;
    using DoozyUI;
    using DarkTonic.MasterAudio;
    using I2.Loc;
    using CodeStage.AntiCheat.ObscuredTypes;

    /// <summary>
    /// Singleton that drives the game flow. Awake builds a state machine, Start enters STATE_INIT
    /// and Update advances the machine each frame. States change in two ways: transitions the
    /// machine checks itself (INIT to LOAD, LOAD to MAIN_MENU, PLAYING to RESULT), and event
    /// strings sent to OnGameEvent. The back-button handler and application pause reuse the same UI
    /// element names and game events, so renaming an element means changing every call.
    /// </summary>
    public class Game : Singleton<Game>
    {
        #region PUBLIC CONSTS

        public const string VERSION_CODE = "V1.0.4.62";

        /// <summary>
        /// These are the state ids passed to the FSM. InitStateMachine registers them, and
        /// OnGameEvent and the back-button handler switch on them.
        /// </summary>
        public const int STATE_INIT = 0;
        public const int STATE_LOAD = 1;
        public const int STATE_MAIN_MENU = 2;
        public const int STATE_PAUSE_MENU = 3;
        public const int STATE_PLAYING = 4;
        public const int STATE_RESULT = 5;
        public const int STATE_FEEDBACK = 6;
        public const int STATE_SETTINGS = 7;
        public const int STATE_SPECIAL_OFFER = 8;
        public const int STATE_DRESSING_ROOM = 9;
        public const int STATE_EXIT = 9;

        /// <summary>
        /// Values of ConnectionToGameService: Awake sets it to not connected, and OnSignInDone
        /// later sets connected or failed.
        /// </summary>
        public const int CONNECTION_STATE_NOT_CONNECTED = 0;
        public const int CONNECTION_STATE_CONNECTED = 1;
        public const int CONNECTION_STATE_CONNECTION_FAILED = 2;

        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Constructed in Awake, so other components can rely on it from their Start onward but not
        /// necessarily in their own Awake.
        /// </summary>
        public GarneRa.FSM.FSM GameFsm { get; private set; }
        public Player Player;
        public EndlessLevel EndlessLevel;
        public EndlessBackground EndlessBackground;
        /// <summary>
        /// Last value passed to OnApplicationFocus; it stays false until the first focus event
        /// arrives.
        /// </summary>
        public bool Focus { get; private set; }
        public int ConnectionToGameService { get; private set; }

        /// <summary>
        /// Read in Start. The special-offer back-button handler returns early when it is false.
        /// </summary>
        public ObscuredBool InstalledFromOriginalStore { get; private set; }

        #endregion

        #region PUBLIC FIELDS

        public GameObject UIContainer;
        public PlaylistController PlaylistController;

        #endregion


        #region PUBLIC METHODS

        /// <summary>
        /// Pause, result and menu states all count as not playing.
        /// </summary>
        public bool IsPlaying()
        {
            return GameFsm.GetState() == STATE_PLAYING;
        }

        /// <summary>
        /// Each notification under UIContainer is hidden by its element name, and its object is
        /// destroyed after its out-animation time plus delay, so the hide animation can finish
        /// first. GetComponentsInChildren without an argument returns only active notifications.
        /// </summary>
        public void HideAllNotifications()
        {
            UINotification[] notifications = UIContainer.GetComponentsInChildren<UINotification>();
            for (int i = 0; i < notifications.Length; i++)
            {
                UINotification notification = notifications[i];
                UIManager.HideUiElement(notification.notificationContainer.elementNameReference.elementName);
                Destroy(notification.gameObject, notification.GetOutAnimationsTimeAndDelay());
            }
        }

        /// <summary>
        /// Unknown event names leave the state unchanged. "StartGame" and "ContinueGame" both enter
        /// STATE_PLAYING and differ only in m_newGame, which StatePlaying reads on enter to decide
        /// whether to build a new level.
        /// </summary>
        public void OnGameEvent(string _gameEvent)
        {
            switch (_gameEvent)
            {
                case "StartGame":
                    m_newGame = true;
                    GameFsm.SetState(STATE_PLAYING);
                    break;

                case "MainMenu":
                    GameFsm.SetState(STATE_MAIN_MENU);
                    break;

                case "ContinueGame":
                    m_newGame = false;
                    GameFsm.SetState(STATE_PLAYING);
                    break;

                case "PauseMenu":
                    GameFsm.SetState(STATE_PAUSE_MENU);
                    break;

                case "FeedbackMenu":
                    GameFsm.SetState(STATE_FEEDBACK);
                    break;

                case "SettingsMenu":
                    GameFsm.SetState(STATE_SETTINGS);
                    break;

                case "CloseSettingsMenu":
                    // Returns to whichever menu opened the settings: if the state before settings
                    // was the pause menu, that menu is shown again; otherwise the main menu is
                    // shown.
                    if (GameFsm.GetLastState() == STATE_PAUSE_MENU)
                    {
                        UIManager.HideUiElement("SettingsMenu");
                        UIManager.ShowUiElement("PauseMenu");
                        GameFsm.SetState(STATE_PAUSE_MENU);
                    }
                    else
                    {
                        UIManager.HideUiElement("SettingsMenu");
                        UIManager.ShowUiElement("MainMenu");
                        GameFsm.SetState(STATE_MAIN_MENU);
                    }
                    break;
            }
        }

        /// <summary>
        /// For example, BestQuality true and PowerSave true give 2x antialiasing at 30 fps, while
        /// both false give no antialiasing at 60 fps.
        /// </summary>
        public void UpdatePowerSaveSettings()
        {
            QualitySettings.antiAliasing = (Player.PersistentData.BestQuality) ? 2 : 0;
            Application.targetFrameRate = Player.PersistentData.PowerSave ? 30 : 60;
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Starts as true so the first entry into STATE_PLAYING builds a level; StatePlaying clears
        /// it after building.
        /// </summary>
        bool m_newGame = true;
        bool m_batchInitalized;

        /// <summary>
        /// Static, so numbering is shared across instances. Files are saved to persistentDataPath
        /// as Screenshot0.png, Screenshot1.png and so on.
        /// </summary>
        static int m_screenshotCounter;

        void Awake()
        {
            // Built first in Awake so that Start, Update and OnGameEvent can use GameFsm.
            InitStateMachine();

            Time.timeScale = 1;

            // On handheld devices, touches also drive Unity's mouse input.
            if (SystemInfo.deviceType == DeviceType.Handheld)
                Input.simulateMouseWithTouches = true;

            ConnectionToGameService = CONNECTION_STATE_NOT_CONNECTED;

            UIManager.SendGameEvent("DisableBackButton");
        }

        public void OnApplicationFocus(bool _focused)
        {
            Focus = _focused;
        }

        void Start()
        {
            // Without the expected package name, Start returns before STATE_INIT is set, so the
            // init and load states are not started from here.
            if (!Singleton<GameServiceManager>.Instance.HasAppOriginalPackageName())
            {
                Debug.Log("app does not have original packet name!");
                return;
            }

            InstalledFromOriginalStore = Singleton<GameServiceManager>.Instance.IsInstalledFromOriginalStore();

            GameFsm.SetState(STATE_INIT);
            UIManager.DisableBackButton();
        }

        void Update()
        {
            HandleAndroidBackButton();
            GameFsm.Update();

            // In debug builds only, releasing Space saves a screenshot named after the counter.
            if (Debug.isDebugBuild)
            {
                if (Input.GetKeyUp(KeyCode.Space))
                {
                    Application.CaptureScreenshot(Application.persistentDataPath + "/Screenshot" + m_screenshotCounter + ".png");
                    m_screenshotCounter++;
                }
            }
        }

        /// <summary>
        /// Handles at most one achievement per call: it is unlocked with the service, recorded in
        /// the player's saved data, and its trigger is removed. This runs on every update in
        /// STATE_PLAYING and STATE_RESULT, so any further pending achievement waits for a later
        /// update.
        /// </summary>
        void CheckForAchievement()
        {
            AchievementData achievement = Singleton<AchievementManager>.Instance.CheckForAchievements();
            if (achievement != null)
            {
                Singleton<AchievementManager>.Instance.UnlockAchievement(achievement.Id);
                Player.PersistentData.AddAchievementTriggered(achievement.Id);
                Singleton<AchievementManager>.Instance.RemoveAchievementTrigger(achievement.Id);
            }
        }

        #region FSM

        void InitStateMachine()
        {
            GameFsm = new GarneRa.FSM.FSM("Game", false);

            // Each handler receives the FSM event codes ON_ENTER, ON_UPDATE and ON_LEAVE. A state
            // with an AddTransition moves to its target when the check returns true; states
            // without one change only through SetState.
            GameFsm.AddState(STATE_INIT, StateInit, "STATE_INIT", true);
            // INIT waits here until the game-service sign-in is settled; see
            // TransitionConnectedToGameServices.
            GameFsm.AddTransition(STATE_INIT, TransitionConnectedToGameServices, STATE_LOAD);

            GameFsm.AddState(STATE_LOAD, StateLoad, "STATE_LOAD", true);
            // Loading ends once Player.LoadingDone becomes true.
            GameFsm.AddTransition(STATE_LOAD, TransitionLoadingDone, STATE_MAIN_MENU);

            GameFsm.AddState(STATE_MAIN_MENU, StateMainMenu, "STATE_MAIN_MENU", true);

            GameFsm.AddState(STATE_PAUSE_MENU, StatePauseMenu, "STATE_PAUSE_MENU", true);

            GameFsm.AddState(STATE_PLAYING, StatePlaying, "STATE_PLAYING", true);
            // This is the only automatic exit from play: the run ends when Player.Dead is true.
            GameFsm.AddTransition(STATE_PLAYING, TransitionPlayerDead, STATE_RESULT);

            GameFsm.AddState(STATE_FEEDBACK, StateFeedback, "STATE_FEEDBACK", true);

            GameFsm.AddState(STATE_SETTINGS, StateSettings, "STATE_SETTINGS", true);

            GameFsm.AddState(STATE_SPECIAL_OFFER, StateSpecialOffer, "STATE_SPECIAL_OFFER", true);

            GameFsm.AddState(STATE_DRESSING_ROOM, StateDressingRoom, "STATE_DRESSING_ROOM", true);

            GameFsm.AddState(STATE_RESULT, StateResult, "STATE_RESULT", true);

            GameFsm.AddState(STATE_EXIT, StateExit, "EXIT", true);
        }

        /// <summary>
        /// Acts only on the frame Escape is released, which is how Unity reports the Android back
        /// button. It dispatches on the current state, and states not listed, such as INIT and
        /// LOAD, ignore the key.
        /// </summary>
        void HandleAndroidBackButton()
        {
            if (!Input.GetKeyUp(KeyCode.Escape))
                return;

            switch (GameFsm.GetState())
            {
                case STATE_DRESSING_ROOM:
                    HandleDressingRoomStateBackButton();
                    break;

                case STATE_MAIN_MENU:
                    HandleMainMenuBackButton();
                    break;

                // Resumes from the pause menu the same way the UI does: it hides the menu,
                // restores the HUD and sends "ContinueGame".
                case STATE_PAUSE_MENU:
                    HideAllNotifications();
                    UIManager.HideUiElement("PauseMenu");
                    UIManager.ShowUiElement("InGameHud");
                    UIManager.SendGameEvent("ContinueGame");
                    break;

                case STATE_SPECIAL_OFFER:
                    HandleSpecialOfferStateBackButton();
                    break;

                case STATE_PLAYING:
                    HandlePlayingStateBackButton();
                    break;

                case STATE_SETTINGS:
                    UIManager.SendGameEvent("CloseSettingsMenu");
                    break;

                case STATE_FEEDBACK:
                    UIManager.HideUiElement("FeedbackMenu");
                    UIManager.ShowUiElement("MainMenu");
                    UIManager.SendGameEvent("MainMenu");
                    break;

                case STATE_RESULT:
                    // Leaves the result screen for the main menu, hiding every result-related
                    // element, including the continue and rewarded-ad offers.
                    UIContainer.GetComponentInChildren<ResultPanel>().SpeedUpAll();
                    HideAllNotifications();
                    UIManager.HideUiElement("ResultMenu");
                    UIManager.HideUiElement("Continue");
                    UIManager.HideUiElement("ContinueSmall");
                    UIManager.HideUiElement("ShowRewardedAd");
                    UIManager.ShowUiElement("MainMenu");
                    UIManager.SendGameEvent("MainMenu");
                    break;
            }
        }


        /// <summary>
        /// Closes the top overlay first: an open shop notification takes priority over a campaign
        /// one. Only when neither is open does back quit the app, and quitting is skipped in the
        /// editor.
        /// </summary>
        void HandleMainMenuBackButton()
        {
            ShopNotification shopNotificaion = UIContainer.GetComponentInChildren<ShopNotification>();
            if (shopNotificaion != null)
            {
                HideAllNotifications();
                shopNotificaion.OnClose();
                return;
            }

            CampaignNotification campaignNotificaion = UIContainer.GetComponentInChildren<CampaignNotification>();
            if (campaignNotificaion != null)
            {
                HideAllNotifications();
                campaignNotificaion.OnClose();
                return;
            }


            if (!Application.isEditor)
                Application.Quit();
        }

        void HandleDressingRoomStateBackButton()
        {
            DressingRoomNotification dressingRoomNotification = UIContainer.GetComponentInChildren<DressingRoomNotification>();
            if (dressingRoomNotification == null)
                return;

            dressingRoomNotification.OnClose();
        }


        /// <summary>
        /// Back closes the special offer only when InstalledFromOriginalStore is true; otherwise
        /// the key does nothing in this state.
        /// </summary>
        void HandleSpecialOfferStateBackButton()
        {
            SpecialOfferNotification specialOfferNotification = UIContainer.GetComponentInChildren<SpecialOfferNotification>();
            if (specialOfferNotification == null)
                return;

            if (!InstalledFromOriginalStore)
                return;

            specialOfferNotification.OnClose();

        }

        /// <summary>
        /// The checks run in order and the first match wins. An open tutorial closes; a dying
        /// player only clears notifications; an open die-or-live prompt closes, with an open shop
        /// closed ahead of it; an already paused game resumes. Otherwise the game pauses and
        /// switches to the pause menu. Changing this order changes which overlay a single press
        /// dismisses.
        /// </summary>
        void HandlePlayingStateBackButton()
        {
            TutorialNotification tutorialNotification = UIContainer.GetComponentInChildren<TutorialNotification>();
            if (tutorialNotification)
            {
                tutorialNotification.OnClose();
                return;
            }


            if (Player.Dying)
            {
                HideAllNotifications();
                return;
            }

            if (Player.DieOrLiveNotificationVisible)
            {
                DieOrLiveNotification dieOrLiveNotificationOpen = UIContainer.GetComponentInChildren<DieOrLiveNotification>();
                ShopNotification shopNotification = UIContainer.GetComponentInChildren<ShopNotification>();
                if (shopNotification != null)
                {
                    HideAllNotifications();
                    shopNotification.OnClose();
                }
                else
                {
                    if (dieOrLiveNotificationOpen != null)
                    {
                        HideAllNotifications();
                        dieOrLiveNotificationOpen.OnClose();
                    }
                }
                return;
            }

            if (UIManager.gamePaused)
            {
                HideAllNotifications();
                UIManager.TogglePause();
                return;
            }

            // Pauses before sending "PauseMenu", so StatePauseMenu's own check finds the game
            // already paused and does not toggle it again.
            UIManager.TogglePause();
            HideAllNotifications();

            UIManager.HideUiElement("InGameHud");
            UIManager.ShowUiElement("PauseMenu");
            UIManager.SendGameEvent("PauseMenu");
        }


        #endregion

        #region FSM STATES

        /// <summary>
        /// On enter, it starts the heart animation and an analytics session, loads the game-service
        /// status, and starts sign-in only if ConnectToGameServices returns true; OnSignInDone
        /// records the outcome later. On leave, ad mediation is initialized.
        /// </summary>
        void StateInit(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                // The true argument includes inactive objects, so the animation is found even when
                // its object is disabled.
                HeartAnimation heartAnimation = UIContainer.GetComponentInChildren<HeartAnimation>(true);
                if (heartAnimation)
                    heartAnimation.PlayAnimationEndless();

                GoogleAnalyticsV4.instance.dispatchPeriod = 1153;
                GoogleAnalyticsV4.instance.StartSession();

                Singleton<GameServiceManager>.Instance.LoadStatus();

                if (Singleton<GameServiceManager>.Instance.ConnectToGameServices())
                {
                    if (Debug.isDebugBuild)
                        Debug.Log("Start sign in process to game service!");
                    Singleton<GameServiceManager>.Instance.SignIn(OnSignInDone);
                }
                else
                {
                    if (Debug.isDebugBuild)
                        Debug.Log("No connection to game service on game start");
                }
            }
            else if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {
                Singleton<AdMediation>.Instance.Init();
            }
        }

        void InitBatchSdk()
        {
        }

        /// <summary>
        /// Called when sign-in ends. A failure sets CONNECTION_STATE_CONNECTION_FAILED, which lets
        /// TransitionConnectedToGameServices pass so loading continues without the service.
        /// </summary>
        void OnSignInDone(bool _success)
        {
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", _success ? "GameService SignInSuccess" : "GameService SignInFailed", string.Empty, 0);
            Debug.Log("Sign in to GameService " + Singleton<GameServiceManager>.Instance.GetName() + ": " + _success);

            ConnectionToGameService = (_success) ? CONNECTION_STATE_CONNECTED : CONNECTION_STATE_CONNECTION_FAILED;
        }


        void OnApplicationQuit()
        {
            GoogleAnalyticsV4.instance.StopSession();
        }

        /// <summary>
        /// Does nothing in the editor. On pause, analytics and the ad SDK are paused; unless an ad
        /// is showing, a running game with no die-or-live prompt switches to the pause menu. On
        /// resume, only the analytics session and the ad SDK restart, and the game stays in
        /// whatever menu it was left in.
        /// </summary>
        void OnApplicationPause(bool _paused)
        {
            if (Application.isEditor)
                return;

            if (_paused)
            {
                GoogleAnalyticsV4.instance.StopSession();

                Supersonic.Agent.onPause();

                if (Singleton<AdMediation>.Instance.IsAdShowing())
                    return;

                if (GameFsm.GetState() == STATE_PLAYING && !Player.DieOrLiveNotificationVisible)
                {
                    HideAllNotifications();
                    UIManager.HideUiElement("InGameHud");
                    UIManager.ShowUiElement("PauseMenu");
                    UIManager.SendGameEvent("PauseMenu");
                }
            }
            else
            {
                GoogleAnalyticsV4.instance.StartSession();

                Supersonic.Agent.onResume();
            }
        }

        /// <summary>
        /// On enter, loads player data and achievements; in the editor the language is first set to
        /// "de". On leave, which happens through TransitionLoadingDone, it stops the heart
        /// animation, shows the main menu and starts the music.
        /// </summary>
        void StateLoad(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {

                if (Application.isEditor)
                    LocalizationManager.CurrentLanguageCode = "de";

                Player.Load();
                Singleton<AchievementManager>.Instance.LoadAllAchievementsFromService();
            }
            else if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {
                HeartAnimation heartAnimation = UIContainer.GetComponentInChildren<HeartAnimation>(true);
                if (heartAnimation)
                    heartAnimation.StopAnimation();

                InitBatchSdk();

                UIManager.ShowUiElement("MainMenu");

                PlaylistController.PlayNextSong();
            }
        }

        void StateFeedback(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("FeedbackScreen");
            }
        }

        /// <summary>
        /// TogglePause flips the pause flag, so the checks make entering pause and leaving unpause
        /// without flipping the flag the wrong way when it is already set. StateSpecialOffer and
        /// StatePauseMenu follow the same pattern.
        /// </summary>
        void StateSettings(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("SettingsScreen");

                if (!UIManager.gamePaused)
                    UIManager.TogglePause();
            }
            if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {
                if (UIManager.gamePaused)
                    UIManager.TogglePause();
            }
        }

        void StateSpecialOffer(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("SepcialOfferScreen");

                if (!UIManager.gamePaused)
                    UIManager.TogglePause();
            }
            if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {
                if (UIManager.gamePaused)
                    UIManager.TogglePause();
            }
        }

        void StateDressingRoom(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
            }
            if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {

            }
        }

        /// <summary>
        /// Refreshes the main menu panel and calls Player.StartMainMenu on every entry to the main
        /// menu.
        /// </summary>
        void StateMainMenu(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("MainMenuScreen");

                TorvaTec.UI.MainMenuPanel mainMenuPanel = UIContainer.GetComponentInChildren<TorvaTec.UI.MainMenuPanel>();
                mainMenuPanel.UpdatePanel();

                Player.StartMainMenu();
            }
        }

        void StatePauseMenu(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("PauseScreen");

                if (!UIManager.gamePaused)
                    UIManager.TogglePause();
            }
            if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {
                if (UIManager.gamePaused)
                    UIManager.TogglePause();

                // NewState is the state being entered. Quitting from pause to the main menu tears
                // down the level and kills the player, while resuming keeps both.
                if (GameFsm.NewState == STATE_MAIN_MENU)
                {
                    EndlessLevel.DestroyAllLevelParts();
                    Player.Die();
                }
            }
        }

        /// <summary>
        /// On enter, the HUD is shown. A new level, a new background and the game playlist are set
        /// up only when m_newGame is true, so resuming from pause continues the current run. On
        /// update, achievements are checked.
        /// </summary>
        void StatePlaying(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("PlayScreen");

                UIManager.ShowUiElement("InGameHud");

                if (m_newGame)
                {
                    PlaylistController.ChangePlaylist("game playlist");

                    EndlessLevel.StartLevel();
                    EndlessBackground.StartLevel();
                    m_newGame = false;
                }
            }
            else if (_event == GarneRa.FSM.FSM.ON_UPDATE)
            {
                CheckForAchievement();
            }

            if (_event == GarneRa.FSM.FSM.ON_LEAVE)
            {

            }
        }

        void StateResult(int _event)
        {
            if (_event == GarneRa.FSM.FSM.ON_ENTER)
            {
                GoogleAnalyticsV4.instance.LogScreen("ResultScreen");

                EndlessLevel.DestroyAllLevelParts();

                PlaylistController.ChangePlaylist("menu playlist");

                // Level parts are destroyed and the menu playlist is chosen on every entry, but
                // the result UI appears only when arriving directly from STATE_PLAYING.
                if (GameFsm.GetLastState() != STATE_PLAYING)
                    return;

                UIManager.HideUiElement("InGameHud");
                UIManager.ShowUiElement("ResultMenu");
                UIManager.SendGameEvent("ResultMenu");
                HideAllNotifications();
            }
            else if (_event == GarneRa.FSM.FSM.ON_UPDATE)
            {
                CheckForAchievement();
            }
        }

        void StateExit(int _event)
        {
        }

        #endregion

        #region TRANSITIONS

        bool TransitionLoadingDone()
        {
            return Player.LoadingDone;
        }

        bool TransitionPlayerDead()
        {
            return Player.Dead;
        }

        /// <summary>
        /// Returns true when no connection is attempted, when already connected, or when sign-in
        /// has failed, so INIT waits only while a sign-in is still pending. For example,
        /// ConnectToGameServices true, not yet connected and a state still at NOT_CONNECTED keep
        /// INIT active.
        /// </summary>
        bool TransitionConnectedToGameServices()
        {
            return !Singleton<GameServiceManager>.Instance.ConnectToGameServices()
                || Singleton<GameServiceManager>.Instance.IsConnected()
                || ConnectionToGameService == CONNECTION_STATE_CONNECTION_FAILED;
        }

        #endregion

        #endregion
    }
}
