namespace CannonRun.Tests
{
    using System.Linq;
    using CannonRun.Example;
    using GooglePlayGames;
    using TorvaTec.UI;
    using UnityEngine;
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
            Assert.True(Data.GameServiceConnectReward >= scene.Player.AmountForConnectionRequest);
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
    }
}
