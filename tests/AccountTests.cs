namespace CannonRun.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using CannonRun.Example;
    using GooglePlayGames;
    using HedgehogTeam.EasyTouch;
    using TorvaTec.UI;
    using UnityEngine;
    using UnityEngine.UI;
    using Xunit;

    /// <summary>
    /// Issue 9 through the example scene: sign-in from the main menu, the connect popup and its reward,
    /// achievements, leaderboards, and the save copies with their backups and the save test panel.
    /// </summary>
    public class AccountTests
    {
        private static PersistentPlayerData Data => Game.Instance.Player.PersistentData;

        private static int State => Game.Instance.GameFsm.GetState();

        private static bool Connected => GameServiceManager.Instance.IsConnected();

        /// <summary>Steps until the game has left the main menu and come back to it.</summary>
        private static void UntilBackInTheMainMenu()
        {
            Host.StepUntil(() => State != Game.STATE_MAIN_MENU);
            Host.StepUntil(() => State == Game.STATE_MAIN_MENU);
            Engine.Step();
        }

        /// <summary>The game-service button of the main menu, until the reload after the sign-in is done.</summary>
        private static void SignIn(BuiltScene _scene)
        {
            _scene.MainMenu.GameServiceButton.Click();
            UntilBackInTheMainMenu();
            Assert.True(Connected);
        }

        /// <summary>A touch on the screen held for _frames.</summary>
        private static void Touch(int _frames)
        {
            Gesture touch = new Gesture(new Vector2(540f, 960f));
            EasyTouch.RaiseTouchStart(touch);
            Engine.Step(_frames);
            EasyTouch.RaiseTouchUp(touch);
        }

        /// <summary>
        /// A short run from the play button: the turn tutorial part comes first; its turn cannon is let go a
        /// quarter of the way round, so the jelly misses the next cannon and falls; the player gives up and the
        /// result is counted until its buttons show.
        /// </summary>
        private static void RunToTheResult(BuiltScene _scene)
        {
            Player player = _scene.Player;
            Data.TutorialPartsPlayed = 3;
            _scene.MainMenu.PlayButton.Click();
            Host.StepUntil(() => player.InCannon && player.CurrentCannon.transform.position.y > 39f);
            Touch(1);
            Host.StepUntil(() => player.InCannon && player.CurrentCannon.Type == Cannon.CannonType.TURN);
            Touch(15);
            Host.StepUntil(() => _scene.UI.GetComponentInChildren<DieOrLiveNotification>() != null, 900);
            _scene.UI.GetComponentInChildren<DieOrLiveNotification>().GiveUpButton.Click();
            Host.StepUntil(() => _scene.Result.ButtonDouble.gameObject.activeInHierarchy, 900);
        }

        private static bool Pending(string _id)
        {
            return AchievementManager.Instance.GetAchievementList().Any(_a => _a.Id == _id);
        }

        private static void SaveProgress(float _juice, int _hearts)
        {
            Data.Juice = _juice;
            Data.Hearts = _hearts;
            Game.Instance.Player.Save();
            Engine.Step(2);
        }

        /// <summary>
        /// In a debug build, space in the settings opens the cheat menu, whose button opens the save test panel,
        /// whose buttons are pressed.
        /// </summary>
        private static void PressOnTheSaveTestPanel(BuiltScene _scene, params string[] _buttons)
        {
            Engine.IsDebugBuild = true;
            _scene.MainMenu.SettingsButton.Click();
            Engine.PressKey(KeyCode.Space);
            Engine.Step(2);
            _scene.Settings.DebugPanel.transform.Find("SaveTestButton").GetComponent<Button>().Click();
            foreach (string button in _buttons)
            {
                _scene.SaveTest.transform.Find("Button" + button).GetComponent<Button>().Click();
            }
            Engine.Step(3);
        }

        private static GameServiceNotification Popup(BuiltScene _scene)
        {
            return _scene.UI.GetComponentInChildren<GameServiceNotification>();
        }

        /// <summary>
        /// Play time is counted in wall-clock minutes; the save is given _minutes more of it and some juice
        /// (a save without juice counts as lost when a backup exists), then the example starts again on the
        /// same folder.
        /// </summary>
        private static BuiltScene RestartAfterPlaying(string _folder, double _minutes)
        {
            Data.LastPlayTime = Data.PlayTime + _minutes;
            Data.Juice += 10;
            Game.Instance.Player.Save();
            Engine.Step(2);
            return Host.StartBehindTheCheck(_folder);
        }

        [Fact]
        public void GameServiceButton_SignsInAndReloads_TheNextStartSignsIn_SignOutPersists()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            MainMenuPanel menu = scene.MainMenu;
            Data.MaxHeight = 120;
            scene.Player.Save();
            Engine.Step(2);

            menu.GameServiceButton.Click();

            Assert.True(menu.WaitPanel.activeSelf);
            Assert.False(menu.PlayButton.interactable || menu.GameServiceButton.interactable);
            Engine.Step();
            Assert.Equal(Game.STATE_LOAD, State);
            UntilBackInTheMainMenu();

            Assert.True(Connected);
            Assert.True(menu.GameServicesSignedInBg.activeSelf);
            Assert.False(menu.WaitPanel.activeSelf);
            Assert.True(menu.PlayButton.interactable);
            Assert.Equal(120, (int)Data.MaxHeight);
            Assert.Equal((int)scene.Player.AmountForConnectionRequest, (int)Data.GameServiceConnectReward);
            menu.AchievementButton.Click();
            Assert.Contains("achievement_height_100: 100%", PlayGamesPlatform.LastShownUI);
            menu.LeaderboardButton.Click();
            Assert.Contains("LEADERBOARD_ID_INFINITE_JUMP_MODE: Stand-in Player 120", PlayGamesPlatform.LastShownUI);

            // The next start signs in during STATE_INIT, before the load.
            scene = Host.LoadScene(folder);
            scene.Game.GameFsm.SetState(Game.STATE_INIT);
            Engine.Step(2);
            Assert.True(Connected);
            Assert.Equal(Game.STATE_LOAD, State);
            Host.StepUntil(() => State == Game.STATE_MAIN_MENU);
            Assert.True(scene.MainMenu.GameServicesSignedInBg.activeSelf);

            scene.MainMenu.GameServiceButton.Click();

            Assert.False(Connected);
            Assert.False(scene.MainMenu.GameServicesSignedInBg.activeSelf);
            scene = Host.StartBehindTheCheck(folder);
            Assert.False(Connected);
            Assert.False(GameServiceManager.Instance.ConnectToGameServices());

            // A failed sign-in unlocks the menu and stays in it.
            PlayGamesPlatform.FailNextSignIn();
            scene.MainMenu.GameServiceButton.Click();
            Engine.Step();

            Assert.False(Connected);
            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.False(scene.MainMenu.WaitPanel.activeSelf);
            Assert.True(scene.MainMenu.PlayButton.interactable);
        }

        [Fact]
        public void ConnectPopup_AfterEnoughPlayTime_LaterRaisesTheCount_SignInGrantsTheHeartsOnce()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            Host.Seconds(2f);
            Assert.Null(Popup(scene));

            scene = RestartAfterPlaying(folder, scene.Player.PlayTimeForConnectionRequest);
            Assert.Null(Popup(scene));
            Host.Seconds(1.6f);
            GameServiceNotification popup = Popup(scene);
            Assert.Equal("+5", popup.NumRewardText.text);

            popup.LaterButton.Click();
            Host.Seconds(0.5f);

            Assert.Null(Popup(scene));
            Assert.Equal(1, (int)Data.GameServiceConnectReward);

            scene = RestartAfterPlaying(folder, scene.Player.PlayTimeForConnectionRequest);
            Assert.Equal(1, (int)Data.GameServiceConnectReward);
            Host.Seconds(1.6f);
            popup = Popup(scene);
            popup.ConnectButton.Click();
            Assert.True(popup.WaitingPanel.activeSelf);
            Engine.Step();

            Assert.Equal(Game.STATE_LOAD, State);
            Assert.Equal(10, (int)Data.Hearts);
            UntilBackInTheMainMenu();

            Assert.Equal(15, (int)Data.Hearts);
            Assert.Equal((int)scene.Player.AmountForConnectionRequest, (int)Data.GameServiceConnectReward);
            Assert.NotNull(scene.UI.transform.Find("Notification_ThankYou(Clone)"));
            Host.Seconds(2.5f);
            Assert.Null(Popup(scene));
            Assert.Equal(15, (int)Data.Hearts);

            // Given once: signed out and after more play time, no popup comes.
            scene.MainMenu.GameServiceButton.Click();
            scene = RestartAfterPlaying(folder, scene.Player.PlayTimeForConnectionRequest);
            Host.Seconds(2f);
            Assert.False(Connected);
            Assert.Null(Popup(scene));
            Assert.Equal(15, (int)Data.Hearts);
        }

        [Fact]
        public void Achievement_MetOnTheResultScreen_IsUnlockedOnce_MetOfflineItIsReportedAtTheNextSignIn()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            SignIn(scene);
            Data.AdsWatched = 4;
            RunToTheResult(scene);
            Assert.True(Pending("achievement_ads_5"));

            // The fifth ad, watched to double the juice, meets the trigger on the result screen.
            scene.Result.ButtonDouble.Click();
            Host.StepUntil(() => Data.AdsWatched == 5);
            Engine.Step();

            Assert.False(Pending("achievement_ads_5"));
            Assert.Contains("achievement_ads_5", Data.Achievements.Select(_a => (string)_a));
            Host.StepUntil(() => scene.Result.ButtonContinueBig.gameObject.activeInHierarchy, 900);
            scene.Result.ButtonContinueBig.Click();
            Engine.Step();
            scene.MainMenu.AchievementButton.Click();
            Assert.Equal("Achievements:\n  achievement_ads_5: 100%", PlayGamesPlatform.LastShownUI);

            // After a restart the saved achievement is not pending. One met while offline during a run is stored
            // as triggered and leaves the pending list without being reported; one of the result screen waits.
            scene = Host.StartBehindTheCheck(folder);
            Assert.True(Connected);
            Assert.False(Pending("achievement_ads_5"));
            Data.MaxHeight = 120;
            Data.HeartsCollected = 10;
            Engine.InternetReachable = false;
            scene.MainMenu.PlayButton.Click();
            Engine.Step(10);

            Assert.False(Pending("achievement_height_100"));
            Assert.Contains("achievement_height_100", Data.Achievements.Select(_a => (string)_a));
            Assert.True(Pending("achievement_hearts_10"));
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
            scene.Pause.MainMenuButton.Click();
            Engine.Step();
            Engine.InternetReachable = true;
            scene.MainMenu.AchievementButton.Click();
            Assert.DoesNotContain("achievement_height_100", PlayGamesPlatform.LastShownUI);

            // Signed out, a sign-in while offline fails and unlocks the menu; once the connection is back a
            // sign-in reports it.
            scene.MainMenu.GameServiceButton.Click();
            Host.Seconds(1.1f);
            Engine.InternetReachable = false;
            scene.MainMenu.GameServiceButton.Click();
            Engine.Step();
            Assert.False(Connected);
            Assert.True(scene.MainMenu.PlayButton.interactable);
            Engine.InternetReachable = true;
            SignIn(scene);
            scene.MainMenu.AchievementButton.Click();
            Assert.Contains("achievement_height_100: 100%", PlayGamesPlatform.LastShownUI);

            // Not connected, the button asks the player to connect.
            scene.MainMenu.GameServiceButton.Click();
            Host.Seconds(1.1f);
            scene.MainMenu.AchievementButton.Click();
            Assert.True(scene.MainMenu.ToolTip.gameObject.activeSelf);
            Assert.Equal("Please connect to Google Play Game Services", scene.MainMenu.ToolTip.Text.text);
        }

        [Fact]
        public void Leaderboards_ARunSubmitsBestHeightJuiceAndAds_TheMenuShowsTheRankWhenSignedIn()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            MainMenuPanel menu = scene.MainMenu;
            PlayGamesPlatform.AddOtherPlayerScore("LEADERBOARD_ID_INFINITE_JUMP_MODE", "Rival", 10);
            Assert.False(menu.RankText.gameObject.activeSelf);
            menu.LeaderboardButton.Click();
            Assert.Equal("Please connect to Google Play Game Services", menu.ToolTip.Text.text);
            Assert.Null(PlayGamesPlatform.LastShownUI);

            SignIn(scene);
            Assert.Equal("Rank 2", menu.RankText.text);
            Data.Juice = 40;
            RunToTheResult(scene);
            scene.Result.ButtonDouble.Click();
            Host.StepUntil(() => scene.Result.ButtonContinueBig.gameObject.activeInHierarchy, 900);
            scene.Result.ButtonContinueBig.Click();
            Engine.Step();

            Assert.True(menu.RankText.gameObject.activeSelf);
            Assert.Equal("Rank 1", menu.RankText.text);
            menu.LeaderboardButton.Click();
            string boards = PlayGamesPlatform.LastShownUI;
            Assert.Contains("LEADERBOARD_ID_INFINITE_JUMP_MODE: Stand-in Player " + (int)Data.MaxHeight + ", Rival 10", boards);
            Assert.Contains("LEADERBOARD_ID_JUICE: Stand-in Player 40", boards);
            Assert.Contains("LEADERBOARD_ID_ADS_WATCHED: Stand-in Player 1", boards);

            // The next start signs in on boards that hold no score of the player's (the stand-in's go with the
            // restart): no rank is shown.
            scene = Host.StartBehindTheCheck(folder);
            Engine.Step();
            Assert.True(Connected);
            Assert.False(scene.MainMenu.RankText.gameObject.activeSelf);

            scene.MainMenu.GameServiceButton.Click();
            scene = Host.StartBehindTheCheck(folder);
            Assert.False(scene.MainMenu.RankText.gameObject.activeSelf);
        }

        [Fact]
        public void Saves_EverySaveWritesEachCopy_AndARestartKeepsTheProgress()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            SignIn(scene);
            Data.Hearts = 7;
            Data.SelectedJelly = 2;
            RunToTheResult(scene);
            int best = Data.MaxHeight;
            float juice = Data.Juice;
            Assert.True(best > 0 && juice > 0);

            // The result's save: the same bytes in PlayerPrefs and in the file; the cloud copy's play time is
            // its juice times 10 s.
            byte[] file = File.ReadAllBytes(Path.Combine(folder, SaveGameManager.SAVE_GAME_FILE));
            Assert.Equal(Convert.ToBase64String(file), PlayerPrefs.GetString(SaveGameManager.SAVE_GAME_FILE));
            scene.Result.ButtonContinueSmall.Click();
            Engine.Step(2);
            scene.MainMenu.SettingsButton.Click();
            scene.Settings.SaveGamesButton.Click();
            Assert.Contains("crsvg.dat (CannonRun save game, " + TimeSpan.FromSeconds(juice * 10), PlayGamesPlatform.LastShownUI);

            scene = Host.StartBehindTheCheck(folder);

            Assert.Equal(7, (int)Data.Hearts);
            Assert.Equal(best, (int)Data.MaxHeight);
            Assert.Equal(juice, (float)Data.Juice);
            Assert.Equal(2, (int)Data.SelectedJelly);
            Assert.Equal(best + " m", scene.MainMenu.ScoreText.text);
        }

        [Fact]
        public void SaveTestPanel_CorruptsAndDeletesCopies_TheNextStartFallsBack()
        {
            string folder = Host.NewFolder();
            Host.StartBehindTheCheck(folder);
            SaveProgress(20, 5);
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            SaveProgress(30, 9);

            // PlayerPrefs copy corrupted, file copy deleted: the backups written by the last start are loaded.
            PressOnTheSaveTestPanel(scene, "12", "6");
            scene = Host.StartBehindTheCheck(folder);
            Assert.Equal(5, (int)Data.Hearts);
            Assert.Equal(20f, (float)Data.Juice);

            // The file copy corrupted: the PlayerPrefs copy with as much juice is valid and loaded.
            SaveProgress(25, 7);
            PressOnTheSaveTestPanel(scene, "13");
            scene = Host.StartBehindTheCheck(folder);
            Assert.Equal(7, (int)Data.Hearts);

            // Only the copy with the most juice counts: corrupted, it sends the load to the backups (25 juice,
            // 7 hearts) even though the file copy (28, 8) is valid.
            SaveProgress(28, 8);
            Data.Juice = 40;
            PressOnTheSaveTestPanel(scene, "12");
            scene = Host.StartBehindTheCheck(folder);
            Assert.Equal(7, (int)Data.Hearts);
            Assert.Equal(25f, (float)Data.Juice);

            // The file backup corrupted: the backup changes, not the main copy, and the next start takes the main copy.
            SaveProgress(33, 3);
            string main = Path.Combine(folder, SaveGameManager.SAVE_GAME_FILE);
            string backup = Path.Combine(folder, SaveGameManager.BACKUP_SAVE_GAME_FILE);
            byte[] mainBytes = File.ReadAllBytes(main);
            byte[] backupBytes = File.ReadAllBytes(backup);
            PressOnTheSaveTestPanel(scene, "10");
            Assert.Equal(mainBytes, File.ReadAllBytes(main));
            Assert.NotEqual(backupBytes, File.ReadAllBytes(backup));
            Host.StartBehindTheCheck(folder);
            Assert.Equal(3, (int)Data.Hearts);
        }

        [Fact]
        public void Load_AMainCopyWithoutJuice_CountsAsLostWhileABackupExists()
        {
            string folder = Host.NewFolder();
            Host.StartBehindTheCheck(folder);
            SaveProgress(0, 6);
            Host.StartBehindTheCheck(folder);
            Assert.Equal(6, (int)Data.Hearts);
            SaveProgress(0, 8);

            Host.StartBehindTheCheck(folder);

            Assert.Equal(6, (int)Data.Hearts);
        }
    }
}
