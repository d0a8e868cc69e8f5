/*
 * Runs the main menu. UpdatePanel refreshes buttons, scores, the game-service state, the
 * leaderboard rank and the unlock badge. It also starts a beat-synced pulse on a random
 * decoration, which repeats while the menu state lasts. Button handlers lock the whole button set
 * to stop double presses. Sign-in shows a wait panel until its callback arrives. Popups for the
 * daily reward and for connecting to the game service depend on saved player counters and
 * timestamps.
 */
namespace TorvaTec.UI
{
    using CannonRun;
    using CodeStage.AntiCheat.ObscuredTypes;
    using DG.Tweening;
    using I2.Loc;
    using GarneRa;
    using GarneRa.UI.Tooltip;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class MainMenuPanel : MonoBehaviour
    {
        private const string PLEASE_CONNECT_TO = "Please connect to";
        /// <summary>
        /// True from sign-in start until OnSignInDone. Update relies on it to leave the wait panel
        /// alone.
        /// </summary>
        private bool m_signingIn;
        private Tweener m_bpmTweenerBeat;
        /// <summary>
        /// Set on the first daily-reward check, so the check runs once per panel instance.
        /// </summary>
        private ObscuredBool m_dailyReward = false;

        public Button AchievementButton;
        public Button LeaderboardButton;
        public Button FeedbackButton;
        public Button SettingsButton;
        public Button PlayButton;
        public Button ShopButton;
        public Button GameServiceButton;
        public GameObject GameServicesSignedInBg;
        public GameObject WaitPanel;
        public GameObject HighScore;
        public GameObject JellyIconStandard;
        public GameObject JellyIconUnlock;
        public TextMeshProUGUI ScoreText;
        public TextMeshProUGUI RankText;
        public Sprite HeartIcon;
        public Image GameServiceIcon;
        public UIToolTip ToolTip;
        public Transform[] BeatPulseObjects;

        public void UpdatePanel()
        {
            SetButtonState(true, 0f);
            WaitPanel.gameObject.SetActive(false);
            UpdateGameServiceButton();
            UpdateScoreText();
            TriggerBeatPulse();
            CheckForDailyRewardNotification();
            // The rank arrives later through a callback, not in this call.
            Singleton<LeaderboardManager>.Instance.GetLeaderboardRank(SetLeaderboardRank);
            // Waits 1.5 s, then checks again that the main menu is still the state.
            DOVirtual.DelayedCall(1.5f, CheckForConnectPopup);
            Player player = Singleton<Game>.Instance.Player;
            // Shows the unlock badge while either viewed count is below its unlocked count.
            bool showNotification = player.PersistentData.ColorUnlocksViewed < player.ColorsUnlocked || player.PersistentData.JellyUnlocksViewed < player.JellysUnlocked;
            JellyIconStandard.SetActive(!showNotification);
            JellyIconUnlock.SetActive(showNotification);
        }

        public void SetLeaderboardRank(int _rank)
        {
            // A negative rank, such as -1, hides the rank text.
            if (_rank <= -1)
            {
                RankText.gameObject.SetActive(false);
            }
            else
            {
                RankText.gameObject.SetActive(true);
                RankText.text = ScriptLocalization.Get("Rank") + " " + _rank.ToString();
            }
        }

        public void UpdateGameServiceButton()
        {
            if (!Singleton<GameServiceManager>.Instance.IsInitalized()) return;

            GameServiceIcon.sprite = Singleton<GameServiceManager>.Instance.GetIconSprite();
            var isConnected = Singleton<GameServiceManager>.Instance.IsConnected();
            GameServicesSignedInBg.SetActive(isConnected);
        }

        public void OnButtonPressed()
        {
            SetButtonState(false, 1f);
        }

        public void SetButtonState(bool _enable, float _resetDelay)
        {
            AchievementButton.interactable = _enable;
            LeaderboardButton.interactable = _enable;
            FeedbackButton.interactable = _enable;
            SettingsButton.interactable = _enable;    
            PlayButton.interactable = _enable;
            ShopButton.interactable = _enable;
            GameServiceButton.interactable = _enable;

            if (_enable == true) return;
            // With a delay of zero or less, the buttons stay locked until something re-enables
            // them. Sign-in uses -1 and relies on OnSignInDone.
            if (_resetDelay <= 0f) return;
            DOVirtual.DelayedCall(_resetDelay, () =>
            {
                SetButtonState(true, 0f);
            });
        }

        public void OnGameServiceButton()
        {
            if (!Singleton<GameServiceManager>.Instance.IsConnected())
            {
                SetButtonState(false, -1f);
                WaitPanel.gameObject.SetActive(true);
                m_signingIn = true;
                // Buttons stay locked and the wait panel stays up until the callback.
                Singleton<GameServiceManager>.Instance.SignIn(OnSignInDone);
            }
            else
            {
                SetButtonState(false, 1f);
                Singleton<GameServiceManager>.Instance.SignOut();
                UpdateGameServiceButton();
            }
        }

        public void OnStartGame()
        {
            DoozyUI.UIManager.HideUiElement("MainMenu");
            DoozyUI.UIManager.SendGameEvent("StartGame");
        }

        public void OpenShop()
        {
            Player player = Singleton<Game>.Instance.Player;
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "OpenShopMainMenu", string.Empty, player.PersistentData.Hearts);
            DoozyUI.UIManager.ShowNotification("UI/Notification_Shop");
        }

        public void OpenDressingRoom()
        {
            Singleton<Game>.Instance.GameFsm.SetState(Game.STATE_DRESSING_ROOM);
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "OpenDressingRoom", string.Empty, 0L);
            DoozyUI.UIManager.ShowNotification("UI/Notification_DressingRoom");
        }

        public void UpdateScoreText()
        {
            var player = Singleton<Game>.Instance.Player;
            ScoreText.text = ((int)player.PersistentData.MaxHeight).ToString() + " m";
        }

        private bool CheckForDailyRewardNotification()
        {
            if (m_dailyReward)
                return false;
            // The flag is set before the other checks, so a failed check is not retried later.
            m_dailyReward = true;
            Player player = Singleton<Game>.Instance.Player;
            if (player.PickupsUnlocked < (int)player.MinPickupsUnlockedForDailyReward)
                return false;
            // Times are in milliseconds since DateTime.MinValue, in local time. For example, last
            // 1000 plus next 500 gives 1500: if now is 1600, the popup shows; if now is 1500, it
            // does not.
            if ((double)player.PersistentData.LastDailyReward + (long)player.NextDailyReward >= (System.DateTime.Now - System.DateTime.MinValue).TotalMilliseconds)
                return false;
            DoozyUI.UIManager.ShowNotification("UI/Notification_DailyReward");

            SpecialOfferNotification notification = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<SpecialOfferNotification>();
            SpecialOffer.OfferType offer = SpecialOffer.GetSpecialOffer(true);
            if (notification)
            {
                // The daily-reward notification is paired with a special offer chosen by
                // GetSpecialOffer(true).
                notification.SetOfferType(true, offer, null);
            }

            return true;
        }

        private void OnSignInDone(bool _success)
        {
            m_signingIn = false;
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", !_success ? "GameService SignInFailed" : "GameService SignInSuccess", string.Empty, 0L);
            UpdateGameServiceButton();
            // On failure the menu unlocks in place. On success the game moves to the load state,
            // and the wait panel is left for Update to clear.
            if (!_success)
            {
                SetButtonState(true, 0f);
                WaitPanel.gameObject.SetActive(false);
            }
            else
            {
                var player = Singleton<Game>.Instance.Player;
                player.UpdateAchievementsAndLeaderboards();
                Singleton<Game>.Instance.GameFsm.SetState(Game.STATE_LOAD);
            }
        }

        public void ShowAchievements()
        {
            if (Singleton<GameServiceManager>.Instance.IsConnected())
            {
                Singleton<AchievementManager>.Instance.ShowAchievements();
                GoogleAnalyticsV4.instance.LogScreen("LeaderboardScreen");
            }
            else
            {
                ToolTip.Show(AchievementButton.transform.position, ScriptLocalization.Get(PLEASE_CONNECT_TO) + " " + Singleton<GameServiceManager>.Instance.GetName());
            }
        }

        public void ShowLeaderboard()
        {
            if (Singleton<GameServiceManager>.Instance.IsConnected())
            {
                Singleton<LeaderboardManager>.Instance.ShowLeaderboards();
                GoogleAnalyticsV4.instance.LogScreen("LeaderboardScreen");
            }
            else
            {
                ToolTip.Show(this.LeaderboardButton.transform.position, ScriptLocalization.Get(PLEASE_CONNECT_TO) + " " + Singleton<GameServiceManager>.Instance.GetName());
            }
        }

        private void TriggerBeatPulse()
        {
            Transform currentBeatObject = BeatPulseObjects[Random.Range(0, BeatPulseObjects.Length)];
            currentBeatObject.localScale = Vector3.one;
            // The punch waits until the next audio beat, ignores timeScale, and chains into
            // RestartTriggerBeat when it completes.
            m_bpmTweenerBeat = currentBeatObject.DOPunchScale(Vector3.one * 0.5f, 0.3f, 0).SetDelay(Singleton<AudioSystem>.Instance.GetTimeToNextBeat()).SetRecyclable(true).OnComplete(RestartTriggerBeat).SetUpdate(UpdateType.Normal, true);
            // Random.Range(0, 5) returns 0..4, so the player visual also pulses about one time in
            // five.
            if (Random.Range(0, 5) == 0)
                Singleton<Game>.Instance.Player.Visual.TriggerSingleBeatPulse();
        }

        private void RestartTriggerBeat()
        {
            if (m_bpmTweenerBeat != null)
                m_bpmTweenerBeat.Kill();
            // The chain stops once the state leaves the main menu.
            if (Singleton<Game>.Instance.GameFsm.GetState() != Game.STATE_MAIN_MENU)
                return;
            TriggerBeatPulse();
        }

        private void Update()
        {
            if (WaitPanel.gameObject.activeSelf == true)
            {
                // While sign-in is pending, the panel stays up.
                if (m_signingIn)
                    return;

                if (Singleton<Game>.Instance.GameFsm.GetState() == Game.STATE_MAIN_MENU)
                {
                    Player player = Singleton<Game>.Instance.Player;
                    // Back in the main menu after sign-in, the connect reward counter is set to
                    // its limit, which stops CheckForConnectPopup from offering it again.
                    player.PersistentData.GameServiceConnectReward = player.AmountForConnectionRequest;
                    player.Save();
                    WaitPanel.gameObject.SetActive(false);
                }
            }
            // Outside the main menu, the pending beat tween is killed, so no pulse fires on
            // another screen.
            if (Singleton<Game>.Instance.GameFsm.GetState() == Game.STATE_MAIN_MENU || m_bpmTweenerBeat == null)
                return;
            m_bpmTweenerBeat.Kill();
            m_bpmTweenerBeat = null;
        }

        private void CheckForConnectPopup()
        {
            if (Singleton<Game>.Instance.GameFsm.GetState() != Game.STATE_MAIN_MENU)
                return;

            Player player = Singleton<Game>.Instance.Player;
            if (Singleton<GameServiceManager>.Instance.IsConnected())
                return;
            if (player.PersistentData.GameServiceConnectReward >= player.AmountForConnectionRequest)
                return;
            // The popup waits until at least the required play time has passed since it was last
            // shown. For example, a threshold of 600 with a last showing at 1000 needs PlayTime of
            // 1600 or more.
            if (player.PersistentData.PlayTime - player.PersistentData.ShowedGameServiceConnectReward < player.PlayTimeForConnectionRequest)
                return;
            // Play time is refreshed first, so the stored showing time is current.
            player.PersistentData.UpdatePlayTime();
            player.PersistentData.ShowedGameServiceConnectReward = player.PersistentData.PlayTime;
            DoozyUI.UIManager.ShowNotification("UI/Notification_ConnectToService");
            GoogleAnalyticsV4.instance.LogScreen("GameServiceConnectionScreen");
        }
    }
}
