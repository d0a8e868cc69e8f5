/*
 * Exercises sign-in, saving and loading, backups, purchases, rewarded ads and the licence check
 * against the engine harness. Managers puts every manager on one Game object, loads and steps the
 * scene, then forces the game state machine into STATE_FEEDBACK. Saves and loads run through
 * SaveGameManager's state machine, so the helpers step frames after each call: Save steps twice,
 * and Load steps until its callback has run and the machine is back in STATE_IDLE. The load tests
 * expect the cloud copy to count only while signed in, so they sign in and out between saves.
 */
namespace CannonRun.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GarneRa;
    using GooglePlayGames;
    using UnityEngine;
    using UnityEngine.Purchasing;
    using Xunit;

    /// <summary>
    /// The game's service and save code on the service stand-ins: sign-in, the three save copies
    /// and their backups, purchases, rewarded ads and the licence check.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Settings used only to check afterwards whether copies still exist in PlayerPrefs or in a
        /// file.
        /// </summary>
        private static readonly ES2Settings s_prefs = new ES2Settings { saveLocation = ES2Settings.SaveLocation.PlayerPrefs };
        private static readonly ES2Settings s_file = new ES2Settings { saveLocation = ES2Settings.SaveLocation.File };

        /// <summary>
        /// The managers on one object, started behind the licence check; the game is put in a
        /// state that runs nothing, so that the code under test can name it.
        /// </summary>
        private static GameObject Managers()
        {
            Host.Fresh();
            GameObject go = new GameObject("Game");
            go.AddComponent<Game>().UIContainer = new GameObject("UIContainer");
            go.AddComponent<GameServiceManager>();
            go.AddComponent<AchievementManager>();
            go.AddComponent<LeaderboardManager>();
            go.AddComponent<SaveGameManager>();
            go.AddComponent<AudioSystem>();
            Engine.LoadScene();
            Engine.Step();
            // The first step starts the managers. The state is forced only afterwards, and a
            // second step follows before any test code runs.
            Game.Instance.GameFsm.SetState(Game.STATE_FEEDBACK);
            Engine.Step();
            return go;
        }

        /// <summary>The player, inactive (so nothing of its level runs), holding the given data.</summary>
        private static Player AddPlayer(PersistentPlayerData _data)
        {
            GameObject go = new GameObject("Player");
            // Deactivating the object before AddComponent keeps Unity from calling the player's
            // Awake and its other callbacks.
            go.SetActive(false);
            Player player = go.AddComponent<Player>();
            // Set by reflection on the property, which reaches its setter whatever the setter's
            // access level.
            typeof(Player).GetProperty(nameof(Player.PersistentData)).SetValue(player, _data);
            Game.Instance.Player = player;
            return player;
        }

        /// <summary>
        /// Returns the sign-in callback's value after one frame, or null if the callback has not
        /// run by then.
        /// </summary>
        private static bool? SignIn()
        {
            bool? result = null;
            GameServiceManager.Instance.SignIn(_success => result = _success);
            Engine.Step();
            return result;
        }

        private static PersistentPlayerData Data(float _juice, int _hearts)
        {
            return new PersistentPlayerData { Juice = _juice, Hearts = _hearts };
        }

        private static void Save(PersistentPlayerData _data)
        {
            SaveGameManager.Instance.Save(_data);
            Engine.Step(2);
        }

        /// <summary>Loads through the save state machine and waits until it is idle again.</summary>
        private static PersistentPlayerData Load()
        {
            PersistentPlayerData loaded = null;
            bool done = false;
            SaveGameManager.Instance.Load(_data => { loaded = _data; done = true; });
            // Waits for both the callback and STATE_IDLE, capped at 20 frames. If either never
            // arrives, the assert on done fails instead of the test hanging.
            for (int i = 0; i < 20 && (!done || SaveGameManager.Instance.Fsm.GetState() != SaveGameManager.STATE_IDLE); i++)
                Engine.Step();
            Assert.True(done);
            return loaded;
        }

        [Fact]
        public void Start_StopsAtThePackageCheck()
        {
            Host.Fresh();
            GameObject go = new GameObject("Game");
            go.AddComponent<Game>();
            go.AddComponent<GameServiceManager>();
            Engine.LoadScene();
            Engine.Step();

            // With no setup past the licence check, both the package check and the store check
            // fail, and the game state machine never leaves STATE_UNDEFINED.
            Assert.False(GameServiceManager.Instance.HasAppOriginalPackageName());
            Assert.False(GameServiceManager.Instance.IsInstalledFromOriginalStore());
            Assert.Equal(GarneRa.FSM.FSM.STATE_UNDEFINED, Game.Instance.GameFsm.GetState());
        }

        [Fact]
        public void SignIn_AnswersAFrameLater_AndSignOutPersistsTheOptOut()
        {
            Managers();

            bool? result = null;
            GameServiceManager.Instance.SignIn(_success => result = _success);
            // SignIn does not call back synchronously; the answer arrives on the next step.
            Assert.Null(result);
            Engine.Step();

            Assert.True(result);
            Assert.True(GameServiceManager.Instance.IsConnected());
            // A successful sign-in stores 1 under CONNECT_GAME_SERVICE in PlayerPrefs.
            Assert.Equal(1, PlayerPrefs.GetInt(GameServiceManager.CONNECT_GAME_SERVICE));

            GameServiceManager.Instance.SignOut();
            // LoadStatus rereads the stored status, so the opt-out written by SignOut has to
            // survive it.
            GameServiceManager.Instance.LoadStatus();

            Assert.False(GameServiceManager.Instance.IsConnected());
            Assert.False(GameServiceManager.Instance.ConnectToGameServices());

            // With the opt-out stored and the next sign-in made to fail, SignIn reports false and
            // the manager stays disconnected.
            PlayGamesPlatform.FailNextSignIn();
            Assert.False(SignIn());
            Assert.False(GameServiceManager.Instance.IsConnected());
        }

        [Fact]
        public void SignIn_WithoutPlayServices_FailsOnce_AndKeepsTheOptOut()
        {
            Managers();
            // With this result set, the test expects the sign-in to fail.
            AndroidJavaObject.PlayServicesResult = 1;

            List<bool> results = new List<bool>();
            GameServiceManager.Instance.SignIn(results.Add);
            // Two frames give a second callback the chance to arrive. The list holding a single
            // false shows the callback ran only once.
            Engine.Step(2);

            Assert.Equal(new[] { false }, results);
            Assert.False(GameServiceManager.Instance.ConnectToGameServices());
        }

        [Fact]
        public void Load_PicksTheCopyWithTheMostJuice_FromEachOfTheThreePlaces()
        {
            Managers();
            SignIn();
            // Saves 20 juice and 7 hearts while signed in, then 8 juice and 3 hearts after signing
            // out, so the copies in the three places differ.
            Save(Data(20, 7));
            GameServiceManager.Instance.SignOut();
            Save(Data(8, 3));

            // Signed out, the load returns the later local save with 3 hearts; the cloud copy
            // holding 20 juice is not consulted.
            Assert.Equal(3, (int)Load().Hearts);

            SignIn();
            // Signed in, the cloud copy's 20 juice beats the local 8, so the copy with the most
            // juice, 20 juice and 7 hearts, is chosen.
            PersistentPlayerData cloud = Load();
            Assert.Equal(20f, (float)cloud.Juice);
            Assert.Equal(7, (int)cloud.Hearts);

            // With the cloud and PlayerPrefs copies deleted, only the file copy remains, and it
            // holds the last local save with 8 juice.
            SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, false);
            SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, false);
            Engine.Step(2);
            Assert.Equal(8f, (float)Load().Juice);
        }

        [Fact]
        public void Load_FallsBackToTheBackups_AndStartNewSaveGameRemovesEveryCopy()
        {
            Managers();
            AddPlayer(Data(30, 9));
            SignIn();
            SaveGameManager.Instance.SaveBackup(Data(10, 4));
            // Six frames give the first backup, 10 juice and 4 hearts, time to be stored before
            // the load below starts.
            Engine.Step(6);

            // A backup asked for while a load runs cannot compare with the stored one, so it keeps it.
            SaveGameManager.Instance.Load(_data => { });
            SaveGameManager.Instance.SaveBackup(Data(5, 2));
            Host.StepUntil(() => SaveGameManager.Instance.Fsm.GetState() == SaveGameManager.STATE_IDLE);
            Engine.Step();

            // The save test panel writes the main copies with an unknown achievement, so none of them is valid.
            TestSaveGamePanel panel = new GameObject("TestSaveGamePanel").AddComponent<TestSaveGamePanel>();
            // All three main copies are made invalid, so Load falls back to a backup. It returns
            // the 10/4 backup (4 hearts), not the 5/2 one requested during the load.
            panel.PressedButton("11");
            panel.PressedButton("12");
            panel.PressedButton("13");
            Engine.Step(2);

            Assert.Equal(4, (int)Load().Hearts);

            panel.PressedButton("4");
            panel.PressedButton("5");
            panel.PressedButton("6");
            Engine.Step(2);
            // After buttons 4 to 6, the PlayerPrefs save file no longer exists, yet Load still
            // returns the 4-heart backup.
            Assert.False(ES2.Exists(SaveGameManager.SAVE_GAME_FILE, s_prefs));

            Assert.Equal(4, (int)Load().Hearts);

            // StartNewSaveGame returns true. After two frames Load's callback receives null, and
            // no backup is left in PlayerPrefs or in a file.
            Assert.True(SaveGameManager.Instance.StartNewSaveGame());
            Engine.Step(2);

            Assert.Null(Load());
            Assert.False(ES2.Exists(SaveGameManager.BACKUP_SAVE_GAME_FILE, s_prefs));
            Assert.False(ES2.Exists(SaveGameManager.BACKUP_SAVE_GAME_FILE, s_file));
        }

        [Fact]
        public void PersistentPlayerData_DropsUnknownAchievementsAndCountsNegativeValuesAsInvalid()
        {
            Managers();
            ES2Settings memory = new ES2Settings { saveLocation = ES2Settings.SaveLocation.Memory };
            ES2Writer writer = ES2Writer.Create("edited", memory);
            // The edited save holds one known and one unknown achievement id, a negative heart
            // count and a valid helmet count.
            writer.Write(new HashSet<string> { "achievement_height_100", "achievement_unknown" }, "Achievements");
            writer.Write(-5, "Hearts");
            writer.Write(2, "Helmets");
            writer.Save();

            PersistentPlayerData data = new PersistentPlayerData();
            // LoadWithTags still succeeds. InvalidCount is 2: one for the dropped unknown
            // achievement and one for Hearts of -5, which is read as 0. Helmets keeps its valid 2.
            Assert.True(data.LoadWithTags(ES2Reader.Create(writer.stream.ReadAllBytes(), memory)));

            Assert.Equal(2, data.InvalidCount);
            Assert.Equal(new[] { "achievement_height_100" }, data.Achievements.Select(_id => (string)_id));
            Assert.Equal(0, (int)data.Hearts);
            Assert.Equal(2, (int)data.Helmets);
        }

        [Fact]
        public void Purchase_FailsUnpaid_AndIsGrantedWhenATestPays()
        {
            Host.Fresh();
            InAppPurchasesManager store = new GameObject("Store").AddComponent<InAppPurchasesManager>();
            store.ProductIdsConsumable = new[] { "hearts_10" };
            store.ProductIdsNonConsumable = new[] { "double_juice" };
            // Only double_juice is given a price, which the revenue check at the end relies on.
            UnityPurchasing.Prices["double_juice"] = 2.49m;
            Engine.LoadScene();
            Engine.Step();

            List<(string Id, bool Success)> results = new List<(string, bool)>();
            Action<Product, bool> done = (_product, _success) => results.Add((_product.definition.id, _success));

            // The consumable submit is accepted but later fails unpaid. The second submit, made
            // while the first is still pending, returns false and never reaches the callback.
            Assert.True(store.SubmitPurchase(store.GetProduct("hearts_10"), done));
            Assert.False(store.SubmitPurchase(store.GetProduct("double_juice"), done));
            Engine.Step();

            // Only after TestPaysNextPurchase does a purchase succeed. The paid product then has a
            // receipt and a single analytics transaction with revenue 2.49, compared to three
            // decimals.
            UnityPurchasing.TestPaysNextPurchase();
            Product doubleJuice = store.GetProduct("double_juice");
            Assert.True(store.SubmitPurchase(doubleJuice, done));
            Engine.Step();

            Assert.Equal(new[] { ("hearts_10", false), ("double_juice", true) }, results);
            Assert.False(store.PurchaseInProgress);
            Assert.True(doubleJuice.hasReceipt);
            Assert.Equal(2.49, GoogleAnalyticsV4.instance.Transactions.Single().Revenue, 3);
        }

        [Fact]
        public void RewardedAd_CallsBackOnceAfterTheRewardAndClose_OrAtOnceWhenNoAdIsReady()
        {
            GameObject go = Managers();
            Player player = AddPlayer(new PersistentPlayerData());
            AdMediation ads = go.AddComponent<AdMediation>();
            ads.RewardedAds = go.AddComponent<RewardedAds>();
            ads.InterstitialAds = go.AddComponent<InterstitialAds>();
            ads.Init();
            Engine.Step();

            List<bool> results = new List<bool>();
            ads.ShowRewardedAd(results.Add);
            // After three frames no result has arrived. After three more, the callback has run
            // once with true and AdsWatched has gone from 0 to 1.
            Engine.Step(3);
            Assert.Empty(results);
            Engine.Step(3);

            Assert.Equal(new[] { true }, results);
            Assert.Equal(1, (int)player.PersistentData.AdsWatched);

            // With no ad available, the callback runs at once with false, without any frame being
            // stepped.
            Supersonic.NoAdsAvailable = true;
            ads.ShowRewardedAd(results.Add);
            Assert.Equal(new[] { true, false }, results);
        }
    }
}
