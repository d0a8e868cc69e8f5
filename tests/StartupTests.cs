/*
 * Starts the built scene through Host and follows the startup path. Without passing the licence
 * check, the game stays in STATE_UNDEFINED with the menu and the player hidden and no save loaded.
 * Behind the check, startup creates or loads the save, fills the pickups and achievements, and
 * shows the main menu with the player in its start cannon. The third test starts twice on one
 * folder, so the second start reads what the first one saved through Player.Save.
 */
namespace CannonRun.Tests
{
    using System.Linq;
    using CannonRun.Example;
    using DarkTonic.MasterAudio;
    using UnityEngine;
    using Xunit;

    /// <summary>Jobs 1 and 2: the start stops at the package check; behind it, INIT, LOAD and the main menu.</summary>
    public class StartupTests
    {
        [Fact]
        public void Start_StopsAtThePackageCheck()
        {
            BuiltScene scene = Host.LoadScene();
            // Sixty frames give the start time to run. The state still stays STATE_UNDEFINED, and
            // PersistentData is never set.
            Engine.Step(60);

            Assert.Equal(GarneRa.FSM.FSM.STATE_UNDEFINED, scene.Game.GameFsm.GetState());
            Assert.False(scene.Game.InstalledFromOriginalStore);
            Assert.False(scene.MainMenu.gameObject.activeSelf);
            Assert.False(scene.Player.gameObject.activeSelf);
            Assert.Null(scene.Player.PersistentData);
        }

        [Fact]
        public void Startup_BehindTheCheck_LoadsAndShowsTheMainMenu()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            Player player = scene.Player;

            // A first launch: a new save with its starting values, pickups and achievements from the data files.
            Assert.True(player.LoadingDone);
            Assert.Equal(10, (int)player.PersistentData.Hearts);
            Assert.Equal(0, (int)player.PersistentData.MaxHeight);
            Assert.Equal(12, Pickup.DataList.Count);
            Assert.Equal(1, player.PickupsUnlocked);
            // On a new save, GetAchievementList matches the full list. The second-start test shows
            // that a triggered achievement drops out of it.
            Assert.Equal(AchievementManager.Instance.AllAchievements.Count, AchievementManager.Instance.GetAchievementList().Count);
            Assert.NotEmpty(AchievementManager.Instance.AllAchievements);

            Assert.True(scene.MainMenu.gameObject.activeSelf);
            // ScoreText shows MaxHeight followed by " m", so a new save reads "0 m". RankText
            // stays hidden.
            Assert.Equal("0 m", scene.MainMenu.ScoreText.text);
            Assert.False(scene.MainMenu.RankText.gameObject.activeSelf);
            Assert.True(player.gameObject.activeSelf);
            Assert.True(player.InCannon);
            Assert.Same(player.StartCannon, player.CurrentCannon);
            Assert.Equal("menu playlist", scene.Game.PlaylistController.PlaylistName);
        }

        [Fact]
        public void Startup_SecondStartOnTheSameFolder_LoadsTheSave()
        {
            // Both starts share this folder, and Player.Save writes the edited values there before
            // the second start reads them.
            string folder = Host.NewFolder();
            PersistentPlayerData data = Host.StartBehindTheCheck(folder).Player.PersistentData;
            string achievement = AchievementManager.Instance.AllAchievements.First().Id;
            data.Hearts = 7;
            data.MaxHeight = 120;
            data.Juice = 55;
            data.AddAchievementTriggered(achievement);
            Game.Instance.Player.Save();

            BuiltScene scene = Host.StartBehindTheCheck(folder);

            data = scene.Player.PersistentData;
            Assert.Equal(7, (int)data.Hearts);
            Assert.Equal(120, (int)data.MaxHeight);
            Assert.Equal(55f, (float)data.Juice);
            Assert.Equal("120 m", scene.MainMenu.ScoreText.text);
            Assert.DoesNotContain(AchievementManager.Instance.GetAchievementList(), a => a.Id == achievement);
            // The loaded save unlocks more than the single pickup of a first launch.
            Assert.True(scene.Player.PickupsUnlocked > 1);
        }
    }
}
