/*
 * Drives the example scene's menus end to end. Each test gets a running game from Host, on a new
 * or a reused persistent-data folder, then acts as a player would: it clicks buttons, sets sliders
 * and toggles, presses keys or raises touches, and steps frames until a condition holds. Results
 * are read back through static accessors over the current game: its state machine, the UI pause
 * flag, the audio volumes and the saved player data. Persistence tests step two more frames and
 * then start a second game on the same folder, which reads what the first one saved. Ad and store
 * outcomes are chosen beforehand through static flags on the ad and purchasing classes, and the
 * run helpers bring the player to a lost jelly for the tests that need one.
 */
namespace CannonRun.Tests
{
    using System;
    using System.Linq;
    using CannonRun.Example;
    using DoozyUI;
    using GarneRa;
    using HedgehogTeam.EasyTouch;
    using UnityEngine;
    using UnityEngine.Purchasing;
    using UnityEngine.UI;
    using Xunit;

    /// <summary>
    /// Issue 8 through the example scene: settings, feedback, shop, dressing room, special offer and daily
    /// reward, rating, extra heart and ads, each from the player's input behind the licence check.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Evaluated on each access through Game.Instance, so after a test restarts the scene it
        /// reads the new game's save data without being captured again.
        /// </summary>
        private static PersistentPlayerData Data => Game.Instance.Player.PersistentData;

        /// <summary>
        /// The state machine's current state as an int, compared against the Game.STATE_ constants.
        /// </summary>
        private static int State => Game.Instance.GameFsm.GetState();

        /// <summary>
        /// Volumes come back as fractions: a settings slider at 40 reads here as 0.4, and the
        /// untouched default of 100 reads as 1.
        /// </summary>
        private static float Music => AudioSystem.Instance.GetMusicVolume();

        private static float Sfx => AudioSystem.Instance.GetSfxVolume();

        /// <summary>The shown (active) notification or panel component of type T, or null.</summary>
        private static T Shown<T>(BuiltScene _scene) where T : Component
        {
            // GetComponentInChildren skips inactive objects by default, so a closed panel gives
            // null; when several are active, the first in hierarchy order is returned.
            return _scene.UI.GetComponentInChildren<T>();
        }

        private static bool Showing(BuiltScene _scene, string _notification)
        {
            // Unity names instantiated prefabs with a "(Clone)" suffix, so
            // "Notification_NoPurchases" matches an object named Notification_NoPurchases(Clone);
            // inactive notifications are skipped as above.
            return _scene.UI.GetComponentsInChildren<UINotification>().Any(_n => _n.name == _notification + "(Clone)");
        }

        private static Button ButtonNamed(Component _root, string _name)
        {
            // First throws when no active button under _root has the name, so the test fails at
            // once instead of getting null.
            return _root.GetComponentsInChildren<Button>().First(_b => _b.name == _name);
        }

        private static void Tap(int _frames = 1)
        {
            // Touches the screen point (540, 960), holds it for _frames stepped frames, then
            // lifts; Tap() is a one-frame press, and MissTheShot uses a 15-frame hold to turn the
            // cannon.
            EasyTouch.RaiseTouchStart(new Gesture(new Vector2(540f, 960f)));
            Engine.Step(_frames);
            EasyTouch.RaiseTouchUp(new Gesture(new Vector2(540f, 960f)));
        }

        /// <summary>Starts a run on the turn tutorial part and shoots up into its turn cannon.</summary>
        private static void StartRun(BuiltScene _scene)
        {
            Player player = _scene.Player;
            // Written before Play is pressed, so the run that starts reads it.
            Data.TutorialPartsPlayed = 3;
            _scene.MainMenu.PlayButton.Click();
            // Waits until the player has left the start cannon and sits in another; the tap then
            // fires from that one, and the last wait ends once the player lands in the turn
            // cannon. The player is read once into a local so both lambdas test the same object.
            Host.StepUntil(() => player.InCannon && player.CurrentCannon != player.StartCannon);
            Tap();
            Host.StepUntil(() => player.InCannon && player.CurrentCannon.Type == Cannon.CannonType.TURN);
        }

        /// <summary>Turns the cannon a little only, so the shot misses the next cannon; steps until the jelly is lost.</summary>
        private static void MissTheShot(BuiltScene _scene)
        {
            Tap(15);
            // Either notification ends the wait, because once enough jellies have been lost the
            // special offer appears in place of the die-or-live choice, as the special offer test
            // shows.
            Host.StepUntil(() => Shown<DieOrLiveNotification>(_scene) != null || Shown<SpecialOfferNotification>(_scene) != null);
        }

        private static DressingRoomNotification OpenDressingRoom(BuiltScene _scene)
        {
            ButtonNamed(_scene.MainMenu, "DressingRoomButton").Click();
            // The room reveals new unlocks one after another and keeps Close non-interactable
            // until it is done, so the wait allows 1200 frames instead of the default 600 and also
            // waits for three colour unlocks to be counted as viewed.
            DressingRoomNotification room = Shown<DressingRoomNotification>(_scene);
            Host.StepUntil(() => room.CloseButton.interactable && Data.ColorUnlocksViewed >= 3, 1200);
            return room;
        }

        [Fact]
        public void Settings_FromTheMainMenu_ShowsAndAppliesTheValues_BackSavesAndReturns()
        {
            // The folder is kept so the restart at the end of the test loads the same save.
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            SettingsPanel settings = scene.Settings;

            scene.MainMenu.SettingsButton.Click();

            // Opening from the main menu switches state, pauses the UI, hides the main menu and
            // shows a fresh save's defaults: both volumes at 100, power save off, and the debug
            // panel and restore button hidden.
            Assert.Equal(Game.STATE_SETTINGS, State);
            Assert.True(UIManager.gamePaused);
            Assert.False(scene.MainMenu.gameObject.activeSelf);
            Assert.Equal(Game.VERSION_CODE, settings.VersionNumber.text);
            Assert.Equal((100f, 100f), (settings.MusicVolumeSlider.value, settings.SfxVolumeSlider.value));
            Assert.False(settings.PowerSaveToggle.isOn);
            Assert.False(settings.DebugPanel.activeSelf || settings.RestorePurchase.gameObject.activeSelf);

            // A slider change applies with no frame stepped: 40 becomes a music volume of 0.4 with
            // the label "Music Volume 40%", and 75 becomes 0.75 with "SFX Volume 75%".
            settings.MusicVolumeSlider.value = 40f;
            settings.SfxVolumeSlider.value = 75f;
            Assert.Equal(0.4f, Music, 4);
            Assert.Equal(0.75f, Sfx, 4);
            Assert.Equal("Music Volume 40%", settings.MusicVolumeSliderLabel.text);
            Assert.Equal("SFX Volume 75%", settings.SfxVolumeSliderLabel.text);

            // Power save on means 30 frames a second without anti-aliasing, and off means 60 with
            // 2x; it is left on so the reload can check it was saved.
            settings.PowerSaveToggle.isOn = true;
            Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.antiAliasing));
            settings.PowerSaveToggle.isOn = false;
            Assert.Equal((60, 2), (Application.targetFrameRate, QualitySettings.antiAliasing));
            settings.PowerSaveToggle.isOn = true;

            // Engine.Vibrations counts vibrations: switching off gives none, and switching on
            // vibrates once, giving 1. The toggle ends off, again for the reload check.
            settings.VibrateToggle.isOn = false;
            Assert.Equal((false, 0), ((bool)Data.Vibrate, Engine.Vibrations));
            settings.VibrateToggle.isOn = true;
            Assert.Equal((true, 1), ((bool)Data.Vibrate, Engine.Vibrations));
            settings.VibrateToggle.isOn = false;

            // Back saves and returns: main menu state, UI unpaused, settings hidden and main menu
            // shown again.
            settings.BackButton.Click();

            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.False(UIManager.gamePaused);
            Assert.True(scene.MainMenu.gameObject.activeSelf);
            Assert.False(settings.gameObject.activeSelf);

            // After two frames the game restarts on the same folder. Volumes, power save and the
            // frame settings come back from the save, and once settings are reopened the vibrate
            // toggle shows the saved off value.
            Engine.Step(2);
            scene = Host.StartBehindTheCheck(folder);
            Assert.Equal(0.4f, Music, 4);
            Assert.Equal(0.75f, Sfx, 4);
            Assert.True(Data.PowerSave);
            Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.antiAliasing));
            scene.MainMenu.SettingsButton.Click();
            Assert.False(scene.Settings.VibrateToggle.isOn);
        }

        [Fact]
        public void Settings_FromThePauseMenu_BackReturnsToThePauseMenu()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            // Play, one frame, then pause; Seconds(1.1f) lets just over a second of unscaled time
            // pass before the pause menu's buttons are pressed.
            scene.MainMenu.PlayButton.Click();
            Engine.Step();
            scene.Hud.PauseButton.Click();
            Host.Seconds(1.1f);

            scene.Pause.SettingsButton.Click();

            // Settings opened from pause show the same panel and version text as from the main
            // menu.
            Assert.Equal(Game.STATE_SETTINGS, State);
            Assert.Equal(Game.VERSION_CODE, scene.Settings.VersionNumber.text);

            scene.Settings.BackButton.Click();

            // Back returns to the pause menu, not the main menu, and the game stays paused; only
            // Continue, after another wait, resumes play at a time scale of 1.
            Assert.Equal(Game.STATE_PAUSE_MENU, State);
            Assert.True(scene.Pause.gameObject.activeSelf);
            Assert.False(scene.Settings.gameObject.activeSelf || scene.MainMenu.gameObject.activeSelf);
            Assert.True(UIManager.gamePaused);
            Host.Seconds(1.1f);
            scene.Pause.ContinueButton.Click();
            Assert.Equal(Game.STATE_PLAYING, State);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// The restore button and the debug panel's reset button are hidden by the game itself here (not iOS,
        /// not a debug build); the tests call what they call.
        /// </summary>
        [Fact]
        public void Settings_RestoreNeedsAnOwnedItem_ResetSaveNeedsADebugBuild()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            scene.MainMenu.SettingsButton.Click();

            // Called directly because the button is hidden; with nothing owned it answers with the
            // no-purchases notification.
            scene.Settings.OnRestorePurchases();
            Assert.True(Showing(scene, "Notification_NoPurchases"));
            Assert.False(Showing(scene, "Notification_PurchasesRestored"));

            // The 3.5 s wait lets the first notification close, as the false check below shows;
            // owning DoubleJuice then makes the restore report restored purchases.
            Host.Seconds(3.5f);
            Data.DoubleJuice = true;
            scene.Settings.OnRestorePurchases();
            Assert.True(Showing(scene, "Notification_PurchasesRestored"));
            Assert.False(Showing(scene, "Notification_NoPurchases"));

            // Outside a debug build ResetSaveGame does nothing, so the 3 hearts stay. With
            // IsDebugBuild set, it resets the save to its defaults of 10 hearts and no
            // DoubleJuice, and refreshes the hearts label.
            Data.Hearts = 3;
            scene.Settings.ResetSaveGame();
            Assert.Equal(3, (int)Data.Hearts);

            Engine.IsDebugBuild = true;
            scene.Settings.ResetSaveGame();
            Assert.Equal(10, (int)Data.Hearts);
            Assert.False(Data.DoubleJuice);
            Assert.Equal("Hearts: 10", scene.Settings.HeartsLabel.text);
        }

        [Fact]
        public void Feedback_SendOpensTheMailWithTheEscapedText_ButtonsLockForASecond()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            FeedbackPanel feedback = scene.Feedback;

            scene.MainMenu.FeedbackButton.Click();
            Assert.Equal(Game.STATE_FEEDBACK, State);

            // The body is URL-escaped after "&body=": each space becomes %20, & becomes %26, ?
            // becomes %3F and % becomes %25.
            feedback.TextInput.text = "More levels & jellies? 100%";
            feedback.SendButton.Click();

            string url = Assert.Single(Engine.OpenedUrls);
            Assert.StartsWith("mailto:feedback@gamestudio.example?subject=", url);
            Assert.EndsWith("&body=More%20levels%20%26%20jellies%3F%20100%25", url);
            // Sending locks both buttons, and a second click during the lock opens no second mail,
            // so the list still holds one entry; after 1.1 s both buttons work again.
            Assert.False(feedback.SendButton.interactable || feedback.BackButton.interactable);
            feedback.SendButton.Click();
            Assert.Single(Engine.OpenedUrls);
            Host.Seconds(1.1f);
            Assert.True(feedback.SendButton.interactable && feedback.BackButton.interactable);

            feedback.TextInput.text = string.Empty;
            feedback.SendButton.Click();
            // An empty text gives the same address and subject with an empty body:
            // IndexOf("&body=") plus that key's 6 characters cuts the first URL right after the
            // key.
            Assert.Equal(url.Substring(0, url.IndexOf("&body=") + 6), Engine.OpenedUrls.Last());

            Host.Seconds(1.1f);
            feedback.BackButton.Click();
            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.True(scene.MainMenu.gameObject.activeSelf);
        }

        [Fact]
        public void Shop_FromTheMainMenu_ListsPrices_UnpaidGrantsNothing_PaidAndAdGrantAndSave()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);

            scene.MainMenu.ShopButton.Click();
            ShopNotification shop = Shown<ShopNotification>(scene);

            // Five products in button order with their prices; every buy button is live once the
            // store list has loaded, and the pack labels read +8, +20 and +3.
            Assert.Equal(new[] { "1.99 USD", "4.99 USD", "2.99 USD", "3.49 USD", "5.99 USD" }, shop.PriceTexts.Select(_t => _t.text));
            Assert.All(shop.BuyProductButtons, _b => Assert.True(_b.interactable && _b.gameObject.activeSelf));
            Assert.Equal(("+8", "+20", "+3"), (shop.HeartPacketAmount1.text, shop.HeartPacketAmount2.text, shop.HelmPacketAmount.text));
            Assert.Equal("+10", shop.HeartsAmount.text);
            Assert.True(shop.ShowRewardedAd.gameObject.activeSelf);

            // Without TestPaysNextPurchase the purchase fails. The wait panel shows and both
            // volumes drop to 0 while it runs; one frame later the panel hides, the volumes return
            // to 1 and nothing is granted.
            shop.BuyProductButtons[1].Click();
            Assert.True(shop.WaitPanel.activeSelf);
            Assert.Equal((0f, 0f), (Music, Sfx));
            Engine.Step();
            Assert.False(shop.WaitPanel.activeSelf);
            Assert.Equal((1f, 1f), (Music, Sfx));
            Assert.Equal((10, 0), ((int)Data.Hearts, (int)Data.AimHelper));

            Host.Seconds(0.5f);
            // A paid click on button 1 grants +8 hearts and +8 aim helpers, so 10 and 0 become 18
            // and 8; it also shows a thank-you and records one analytics transaction.
            UnityPurchasing.TestPaysNextPurchase();
            shop.BuyProductButtons[1].Click();
            Engine.Step();
            Assert.Equal((18, 8), ((int)Data.Hearts, (int)Data.AimHelper));
            Assert.True(Showing(scene, "Notification_ThankYou"));
            Assert.Single(GoogleAnalyticsV4.instance.Transactions);

            Host.Seconds(0.5f);
            // The rewarded ad takes hearts from 18 to 20 and aim helpers from 8 to 9.
            shop.ShowRewardedAd.Click();
            Host.StepUntil(() => Data.Hearts == 20);
            Assert.Equal(9, (int)Data.AimHelper);

            Host.Seconds(0.5f);
            shop.BackButton.Click();
            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.Null(Shown<ShopNotification>(scene));

            // The restart on the same folder reads back 20 hearts and 9 aim helpers, so the grants
            // were saved.
            Engine.Step(2);
            Host.StartBehindTheCheck(folder);
            Assert.Equal((20, 9), ((int)Data.Hearts, (int)Data.AimHelper));
        }

        [Fact]
        public void Shop_BeforeTheStoreListHasLoaded_BuyButtonsStayLocked_UntilTheListComes()
        {
            // The game starts offline, so the store's product list has not loaded when the shop opens.
            Engine.Reset();
            // Host.LoadScene cannot be used here: the connection must be switched off after the
            // scene is built and before it loads, so the store starts without one.
            Engine.PersistentDataPath = Host.NewFolder();
            BuiltScene scene = SceneBuilder.Build();
            Engine.InternetReachable = false;
            Engine.LoadScene();
            Engine.Step();
            scene.Game.GameFsm.SetState(Game.STATE_INIT);
            Host.StepUntil(() => State == Game.STATE_MAIN_MENU);
            scene.MainMenu.ShopButton.Click();
            ShopNotification shop = Shown<ShopNotification>(scene);

            // While the list is missing, every buy button is locked and a click changes nothing:
            // no wait panel and no muting.
            Assert.All(shop.BuyProductButtons, _b => Assert.False(_b.interactable));
            shop.BuyProductButtons[1].Click();
            Assert.False(shop.WaitPanel.activeSelf);
            Assert.Equal((1f, 1f), (Music, Sfx));

            // Within 3.1 s of the connection coming back, the list loads, the buttons unlock and
            // the prices appear.
            Engine.InternetReachable = true;
            Host.Seconds(3.1f);
            Assert.All(shop.BuyProductButtons, _b => Assert.True(_b.interactable));
            Assert.Equal("1.99 USD", shop.PriceTexts[0].text);
        }

        [Fact]
        public void Shop_PaidHelmetPackAndUnlocks_AreGrantedAndTheirButtonsHidden()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            scene.MainMenu.ShopButton.Click();
            ShopNotification shop = Shown<ShopNotification>(scene);

            // Indexes 3, 4 and 5 are bought one after another, each paid, with a frame and half a
            // second between them; the asserts below show them to be the helmet pack and the two
            // unlocks.
            foreach (int pack in new[] { 3, 4, 5 })
            {
                UnityPurchasing.TestPaysNextPurchase();
                shop.BuyProductButtons[pack].Click();
                Engine.Step();
                Host.Seconds(0.5f);
            }

            // Hearts and aim helpers stay at 10 and 0 and helmets reach 4 after the +3 pack. Both
            // unlocks are owned and every jelly is unlocked, and their buttons and the
            // non-consumables grid are hidden.
            Assert.Equal((10, 0, 4), ((int)Data.Hearts, (int)Data.AimHelper, (int)Data.Helmets));
            Assert.True(Data.DoubleJuice && Data.JellyPackage);
            Assert.Equal(SceneBuilder.Jellies, scene.Player.JellysUnlocked);
            Assert.False(shop.BuyProductButtons[4].gameObject.activeSelf || shop.BuyProductButtons[5].gameObject.activeSelf);
            Assert.False(shop.NonCosumablesGrid.activeSelf);
        }

        [Fact]
        public void Shop_FromTheDieOrLiveChoice_CloseReturnsToTheChoice()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            StartRun(scene);
            MissTheShot(scene);

            // Opening the shop from the choice hides the choice; Back brings it back, and the run
            // stays in the playing state.
            Shown<DieOrLiveNotification>(scene).ShopButton.Click();

            ShopNotification shop = Shown<ShopNotification>(scene);
            Assert.Null(Shown<DieOrLiveNotification>(scene));

            shop.BackButton.Click();

            Assert.Null(Shown<ShopNotification>(scene));
            Assert.NotNull(Shown<DieOrLiveNotification>(scene));
            Assert.True(scene.Player.DieOrLiveNotificationVisible);
            Assert.Equal(Game.STATE_PLAYING, State);
        }

        [Fact]
        public void DressingRoom_RevealsNewUnlocks_AdBuysTheChoice_CloseWearsIt()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            // 120 m is past the 50 m that jelly 1 needs, as its height label shows, but not enough
            // for jelly 2 or colour 3.
            Data.MaxHeight = 120;

            ButtonNamed(scene.MainMenu, "DressingRoomButton").Click();

            Assert.Equal(Game.STATE_DRESSING_ROOM, State);
            DressingRoomNotification room = Shown<DressingRoomNotification>(scene);
            Assert.False(room.JellyToggles[1].activeSelf);
            Assert.Equal("50 m", room.JellyUnlockHeights[1].text);
            // Reveal timing: at 1.5 s only jelly 0 is shown and Close is locked; by 2.6 s jelly 1
            // has appeared, and Close unlocks once the reveal ends.
            Host.Seconds(1.5f);
            Assert.True(room.JellyToggles[0].activeSelf);
            Assert.False(room.JellyToggles[1].activeSelf || room.CloseButton.interactable);
            Host.Seconds(1.1f);
            Assert.True(room.JellyToggles[1].activeSelf);
            Host.StepUntil(() => room.CloseButton.interactable);

            // Two jellies and three colours are now counted as viewed. Ad icons mark unlocked
            // choices not yet worn: jelly 1 has one, while the worn jelly 0 has none.
            Assert.Equal((2, 3), ((int)Data.JellyUnlocksViewed, (int)Data.ColorUnlocksViewed));
            Assert.False(room.JellyToggles[2].activeSelf || room.ColorToggles[3].activeSelf);
            Assert.True(room.ColorToggles[2].activeSelf && room.JellyAdIcons[1].activeSelf);
            Assert.False(room.JellyAdIcons[0].activeSelf);

            // Choosing jelly 1 plays an ad, which pauses the UI. The choice is saved only once the
            // ad ends, and then the icons swap.
            room.JellyToggles[1].GetComponent<Toggle>().isOn = true;
            Assert.True(UIManager.gamePaused);
            Host.StepUntil(() => Data.SelectedJelly == 1);
            Assert.True(room.JellyAdIcons[0].activeSelf);
            Assert.False(room.JellyAdIcons[1].activeSelf);
            // The colour choice tints the jelly icon with the chosen entry of GraphicsManager's
            // colour list.
            room.ColorToggles[2].GetComponent<Toggle>().isOn = true;
            Host.StepUntil(() => Data.SelectedColor == 2);
            Color colour = GraphicsManager.Instance.JellyColors[2];
            Assert.Equal(colour, room.JellyIcon[1].color);

            // Close wears the choice: the player's mesh becomes character 1 and its first material
            // takes the chosen colour.
            room.CloseButton.Click();

            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.Null(Shown<DressingRoomNotification>(scene));
            SkinnedMeshRenderer jelly = scene.Player.Visual.MeshRenderer;
            Assert.Same(GraphicsManager.Instance.PlayerCharacters[1], jelly.sharedMesh);
            Assert.Equal(colour, jelly.sharedMaterials[0].GetColor("_Color"));

            // After a restart, the choices and viewed counts come back from the save.
            Engine.Step(2);
            Host.StartBehindTheCheck(folder);
            Assert.Equal((1, 2, 2, 3), ((int)Data.SelectedJelly, (int)Data.SelectedColor, (int)Data.JellyUnlocksViewed, (int)Data.ColorUnlocksViewed));
        }

        [Fact]
        public void DressingRoom_AFailedAdKeepsTheOldChoice_JellyFriendsShowsAllAndNeedsNoAd()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            Data.MaxHeight = 120;
            // With no ad available, choosing jelly 1 rolls back at once: the selection stays 0,
            // the toggle returns to jelly 0 and the UI never pauses.
            Supersonic.NoAdsAvailable = true;
            DressingRoomNotification room = OpenDressingRoom(scene);

            room.JellyToggles[1].GetComponent<Toggle>().isOn = true;

            Assert.Equal(0, (int)Data.SelectedJelly);
            Assert.True(room.JellyToggles[0].GetComponent<Toggle>().isOn);
            Assert.True(room.JellyToggles[2].GetComponent<Toggle>().interactable);
            Assert.False(UIManager.gamePaused);

            room.CloseButton.Click();
            // Owning the jelly package shows every jelly without ad icons, so the second visit
            // waits for all SceneBuilder.Colours colours to be viewed, and a choice takes effect
            // with no frame stepped.
            Data.JellyPackage = true;
            Host.Seconds(1.1f);
            room = OpenDressingRoom(scene);
            Host.StepUntil(() => room.CloseButton.interactable && Data.ColorUnlocksViewed == SceneBuilder.Colours, 1200);

            Assert.All(room.JellyToggles, _t => Assert.True(_t.activeSelf));
            Assert.All(room.JellyAdIcons.Concat(room.ColorAdIcons), _i => Assert.False(_i.activeSelf));
            room.JellyToggles[4].GetComponent<Toggle>().isOn = true;
            Assert.Equal(4, (int)Data.SelectedJelly);
        }

        [Fact]
        public void SpecialOffer_AfterEnoughLostHearts_ShowsInsteadOfTheChoice_ItsAdGrantsItThenTheChoice()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            Player player = scene.Player;
            // The counter starts at 1: the first miss takes it to 2 with no offer, and the second
            // miss shows the offer and resets it to 0. LastDailyReward at 0 makes the daily reward
            // due.
            Data.LastSpecialOffer = 1;
            Data.LastDailyReward = 0;
            StartRun(scene);
            MissTheShot(scene);

            Assert.Null(Shown<SpecialOfferNotification>(scene));
            Assert.Equal(2, (int)Data.LastSpecialOffer);
            // Continuing costs one heart, 10 to 9, and the second miss is made once the player is
            // back in a cannon.
            Shown<DieOrLiveNotification>(scene).ContinueButton.Click();
            Assert.Equal(9, (int)Data.Hearts);
            Host.StepUntil(() => player.InCannon);
            MissTheShot(scene);

            SpecialOfferNotification offer = Shown<SpecialOfferNotification>(scene);
            Assert.Null(Shown<DieOrLiveNotification>(scene));
            Assert.Equal(Game.STATE_SPECIAL_OFFER, State);
            Assert.True(UIManager.gamePaused);
            Assert.Equal(0, (int)Data.LastSpecialOffer);
            // The special offer leaves the daily reward due.
            Assert.Equal(0d, (double)Data.LastDailyReward);
            // The offer has no Continue button, and Escape followed by two frames does not close
            // it.
            Assert.False(offer.ContinueButton.gameObject.activeSelf);
            Engine.PressKey(KeyCode.Escape);
            Engine.Step(2);
            Assert.NotNull(Shown<SpecialOfferNotification>(scene));

            // Exactly one ad button is shown, and its index in the button array is the offer type.
            Button ad = offer.ShowRewardedAdButtons.Single(_b => _b.gameObject.activeSelf);
            var type = (SpecialOffer.OfferType)Array.IndexOf(offer.ShowRewardedAdButtons, ad);
            (int hearts, int aims, int helmets) = (Data.Hearts, Data.AimHelper, Data.Helmets);
            // A skipped ad grants nothing and leaves the offer's button to tap again.
            Supersonic.SkipsNextVideo = true;
            // A skipped ad grants nothing; after 4 s the button can be tapped again and the state
            // is unchanged. The second ad is watched, which closes the offer and brings back the
            // die-or-live choice.
            ad.Click();
            Host.Seconds(4f);
            Assert.True(ad.interactable);
            Assert.Equal(Game.STATE_SPECIAL_OFFER, State);
            ad.Click();
            Host.StepUntil(() => Shown<DieOrLiveNotification>(scene) != null);

            (int, int, int) granted = type switch
            {
                SpecialOffer.OfferType.DOUBLE_HEARTS => (2 * hearts, aims, helmets),
                SpecialOffer.OfferType.FIVE_HEARTS => (hearts + 5, aims, helmets),
                SpecialOffer.OfferType.DOUBLE_AIMS => (hearts, 2 * aims, helmets),
                SpecialOffer.OfferType.FIVE_AIMS => (hearts, aims + 5, helmets),
                _ => (hearts, aims, helmets + 1),
            };
            // Each type's grant is worked out from the counts taken before the ads: double or +5
            // hearts, double or +5 aim helpers, otherwise one more helmet. Afterwards play resumes
            // unpaused.
            Assert.Equal(granted, ((int)Data.Hearts, (int)Data.AimHelper, (int)Data.Helmets));
            Assert.Equal(Game.STATE_PLAYING, State);
            Assert.False(UIManager.gamePaused);
            Assert.Null(Shown<SpecialOfferNotification>(scene));
        }

        [Fact]
        public void SpecialOffer_NotMadeToAPlayerHoldingMoreThanEveryOfferGives()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            (Data.Hearts, Data.AimHelper, Data.Helmets, Data.LastSpecialOffer) = (11, 8, 6, 5);
            StartRun(scene);
            MissTheShot(scene);

            Assert.Null(Shown<SpecialOfferNotification>(scene));
            Assert.NotNull(Shown<DieOrLiveNotification>(scene));
            Assert.Equal(6, (int)Data.LastSpecialOffer);
        }

        [Fact]
        public void DailyReward_ShownWhenDueWithThreePickups_DecliningGrantsTheHearts_NotShownAgainWithinTheInterval()
        {
            string folder = Host.NewFolder();
            BuiltScene scene = Host.StartBehindTheCheck(folder);
            // At 100 m two pickups are unlocked and the reward stays hidden; raising the height to
            // 150 m and saving makes it show on the next start.
            Data.MaxHeight = 100;
            Data.Juice = 10;
            Data.LastDailyReward = 0;
            // Save writes the values now, so the restart reads them.
            Game.Instance.Player.Save();
            Engine.Step(2);

            scene = Host.StartBehindTheCheck(folder);
            Assert.Equal(2, scene.Player.PickupsUnlocked);
            Assert.Null(Shown<SpecialOfferNotification>(scene));
            Data.MaxHeight = 150;
            Game.Instance.Player.Save();
            Engine.Step(2);

            // Started by hand because StartBehindTheCheck waits for the main menu, which the
            // reward screen holds back; here the wait is for the special-offer state that the
            // screen uses.
            scene = Host.LoadScene(folder);
            scene.Game.GameFsm.SetState(Game.STATE_INIT);
            Host.StepUntil(() => State == Game.STATE_SPECIAL_OFFER);

            Assert.True(Showing(scene, "Notification_DailyReward"));
            // The daily reward reuses the special-offer notification with its Continue button
            // shown; it pauses the UI, and LastDailyReward is stamped when it appears.
            SpecialOfferNotification reward = Shown<SpecialOfferNotification>(scene);
            Assert.True(reward.ContinueButton.gameObject.activeSelf);
            Assert.True(UIManager.gamePaused);
            Assert.True(Data.LastDailyReward > 0);

            // Declining with Continue still grants one heart, 10 to 11, and returns to the main
            // menu unpaused.
            reward.ContinueButton.Click();

            Assert.Equal(11, (int)Data.Hearts);
            Assert.Equal(Game.STATE_MAIN_MENU, State);
            Assert.False(UIManager.gamePaused);
            Assert.Null(Shown<SpecialOfferNotification>(scene));

            Engine.Step(2);
            // A restart right after finds the reward not due, and the hearts stay at 11.
            scene = Host.StartBehindTheCheck(folder);
            Assert.Null(Shown<SpecialOfferNotification>(scene));
            Assert.Equal(11, (int)Data.Hearts);
        }

        [Fact]
        public void Rating_ShownAtARunsStartAfterThePlayTime_LaterCountsUp_RateOpensTheStoreAndStopsIt()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            Func<RatingNotification> rating = () => Shown<RatingNotification>(scene);
            // Each call adds 30 to LastPlayTime and saves, waits just over a second, then presses
            // Play, so the rating check runs at the start of each run.
            Action playAfterHalfAnHour = () =>
            {
                Data.LastPlayTime += 30;
                Game.Instance.Player.Save();
                Host.Seconds(1.1f);
                scene.MainMenu.PlayButton.Click();
            };
            Action backToTheMenu = () =>
            {
                scene.Hud.PauseButton.Click();
                scene.Pause.MainMenuButton.Click();
                Assert.Equal(Game.STATE_MAIN_MENU, State);
            };

            // First run: the popup shows its title and pauses the UI; Later sets RatingPopup to 1
            // and closes it.
            playAfterHalfAnHour();
            Assert.NotNull(rating());
            Assert.True(UIManager.gamePaused);
            Assert.Equal("Rate our Game", rating().GetComponent<UINotification>().title.GetComponent<TMPro.TextMeshProUGUI>().text);
            ButtonNamed(rating(), "LaterButton").Click();
            Assert.Equal(1, (int)Data.RatingPopup);
            Assert.False(UIManager.gamePaused);
            Assert.Null(rating());

            backToTheMenu();
            playAfterHalfAnHour();
            // Second run: Rate opens the store page for this bundle id, the only URL opened in
            // this test, and sets RatingPopup to 3; the third run shows no popup.
            ButtonNamed(rating(), "RateButton").Click();
            Assert.Equal("market://details?id=" + Application.bundleIdentifier, Engine.OpenedUrls.Single());
            Assert.Equal(3, (int)Data.RatingPopup);
            Assert.False(UIManager.gamePaused);
            Assert.Null(rating());

            backToTheMenu();
            playAfterHalfAnHour();
            Assert.Null(rating());
            Assert.False(UIManager.gamePaused);
        }

        [Fact]
        public void ExtraHeart_OpenPausesAndSpins_AdAddsAHeartAfterTheShake_NoAdOrCloseUnpauses()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            GetHeartPanel panel = scene.ExtraHeart;
            // The heart spins while the panel is open and its rotation is zeroed on close; the
            // checks after Engine.Step(10) and after Continue rely on this.
            Transform heart = panel.HeartAsset.transform;
            scene.MainMenu.PlayButton.Click();
            Engine.Step();
            Button open = scene.Hud.Heart.GetComponent<Button>();

            open.Click();
            Assert.True(UIManager.gamePaused);
            Assert.True(panel.gameObject.activeSelf && panel.GetHeartButton.gameObject.activeSelf && panel.ContinueButton.gameObject.activeSelf);
            Engine.Step(10);
            Assert.NotEqual(0f, heart.eulerAngles.y);
            panel.ContinueButton.Click();
            Assert.False(UIManager.gamePaused || panel.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, heart.eulerAngles);

            // No ad: the panel closes and the game goes on, without a heart.
            Supersonic.NoAdsAvailable = true;
            // With no ad available, Get Heart closes the panel and unpauses without adding a
            // heart.
            open.Click();
            panel.GetHeartButton.Click();
            Engine.Step(10);
            Assert.False(UIManager.gamePaused || panel.gameObject.activeSelf);
            Assert.Equal(10, (int)Data.Hearts);
            Supersonic.NoAdsAvailable = false;

            // With an ad, the take-heart effect starts while hearts are still 10 and Get Heart
            // hides. Within 120 more frames the heart is added, the panel closes and the heart's
            // scale is back to 1.
            open.Click();
            panel.GetHeartButton.Click();
            Host.StepUntil(() => panel.TakeHeartFx.activeSelf);
            Assert.Equal(10, (int)Data.Hearts);
            Assert.False(panel.GetHeartButton.gameObject.activeSelf);
            Host.StepUntil(() => Data.Hearts == 11, 120);
            Assert.False(UIManager.gamePaused || panel.gameObject.activeSelf);
            Assert.Equal(Vector3.one, heart.localScale);
        }

        [Fact]
        public void ExtraHeart_NeverOpensForADeadPlayer()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            StartRun(scene);
            MissTheShot(scene);
            Shown<DieOrLiveNotification>(scene).GiveUpButton.Click();
            Assert.True(scene.Player.Dead);

            // The event is sent directly, as the HUD button would send it; ten frames later the
            // game is unpaused and the heart never spun.
            UIManager.SendGameEvent("OpenExtraHeartMenu");

            Engine.Step(10);
            Assert.False(UIManager.gamePaused);
            Assert.Equal(Vector3.zero, scene.ExtraHeart.HeartAsset.transform.eulerAngles);
        }

        [Fact]
        public void Ads_RewardedMutesAndRestoresTheAudio_InterstitialCountsAndCallsBackOnce()
        {
            BuiltScene scene = Host.StartBehindTheCheck();
            scene.MainMenu.SettingsButton.Click();
            scene.Settings.MusicVolumeSlider.value = 40f;
            scene.Settings.SfxVolumeSlider.value = 70f;
            scene.Settings.BackButton.Click();
            int rewarded = 0;
            int interstitial = 0;

            // Callbacks add 1 on success and 100 on failure, so a total of exactly 1 proves one
            // successful call.
            AdMediation.Instance.ShowRewardedAd(_ok => rewarded += _ok ? 1 : 100);
            Assert.True(AdMediation.Instance.IsAdShowing() && UIManager.gamePaused);
            // Volumes drop to 0 after a frame. When the ad ends they return to the user's 0.4 and
            // 0.7, not to 1, and AdsWatched counts the ad.
            Engine.Step();
            Assert.Equal((0f, 0f), (Music, Sfx));
            Host.StepUntil(() => rewarded > 0);
            Assert.Equal(1, rewarded);
            Assert.Equal(0.4f, Music, 4);
            Assert.Equal(0.7f, Sfx, 4);
            Assert.False(AdMediation.Instance.IsAdShowing() || UIManager.gamePaused);
            Assert.Equal(1, (int)Data.AdsWatched);

            // The interstitial is not ready right after the rewarded ad, but it is one frame
            // later. Showing it mutes and pauses at once, calls back once within 200 frames and
            // counts as the second ad, and it is not ready again afterwards.
            Assert.False(AdMediation.Instance.IsInterstitialReady());
            Engine.Step();
            Assert.True(AdMediation.Instance.IsInterstitialReady());
            AdMediation.Instance.ShowInterstitial(_ok => interstitial += _ok ? 1 : 100);
            Assert.True(UIManager.gamePaused);
            Assert.Equal((0f, 0f), (Music, Sfx));
            Engine.Step(200);
            Assert.Equal(1, interstitial);
            Assert.Equal(2, (int)Data.AdsWatched);
            Assert.Equal(0.4f, Music, 4);
            Assert.False(UIManager.gamePaused || AdMediation.Instance.IsInterstitialReady());
        }

        [Fact]
        public void Ads_NotReady_AnswerAtOnceWithoutShowing()
        {
            Host.StartBehindTheCheck();
            Supersonic.NoAdsAvailable = true;
            // Nullable flags tell a callback that was never called apart from one called with
            // false.
            bool? rewarded = null;
            bool? interstitial = null;

            AdMediation.Instance.ShowRewardedAd(_ok => rewarded = _ok);
            AdMediation.Instance.ShowInterstitial(_ok => interstitial = _ok);

            // Both callbacks have answered false before any frame is stepped, with nothing shown,
            // paused or muted; ten frames later no ad has been counted.
            Assert.Equal((false, false), (rewarded, interstitial));
            Assert.False(AdMediation.Instance.IsAdShowing() || UIManager.gamePaused);
            Assert.Equal((1f, 1f), (Music, Sfx));
            Engine.Step(10);
            Assert.Equal(0, (int)Data.AdsWatched);
        }
    }
}
