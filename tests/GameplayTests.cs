namespace CannonRun.Tests
{
    using System;
    using System.Linq;
    using CannonRun.Example;
    using Com.LuisPedroFonseca.ProCamera2D;
    using DoozyUI;
    using HedgehogTeam.EasyTouch;
    using UnityEngine;
    using UnityEngine.UI;
    using Xunit;

    /// <summary>
    /// Issue 7's gameplay jobs through the example scene, behind the licence check. A touch is an EasyTouch touch
    /// start and up (a cannon fires on touch down, a turn cannon turns while held and fires on release), buttons
    /// are clicked, Escape is Android's back button, SendApplicationPause the app going to the background.
    /// </summary>
    public class GameplayTests
    {
        private static readonly Gesture s_screen = new Gesture(new Vector2(540f, 960f));

        /// <summary>The main menu behind the check, the save given these values first.</summary>
        private static BuiltScene Menu(Action<PersistentPlayerData> _save = null, string _folder = null)
        {
            BuiltScene scene = Host.StartBehindTheCheck(_folder);
            _save?.Invoke(scene.Player.PersistentData);
            return scene;
        }

        private static void TutorialsDone(PersistentPlayerData _data)
        {
            _data.TutorialPartsPlayed = 6;
            _data.TutorialHelmet = true;
        }

        private static void Hold(float _seconds)
        {
            EasyTouch.RaiseTouchStart(s_screen);
            Host.Seconds(_seconds);
            EasyTouch.RaiseTouchUp(s_screen);
        }

        private static void Back()
        {
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
        }

        /// <summary>Frames until the jelly sits in another cannon than _from (or dies).</summary>
        private static Cannon Land(Player _player, Cannon _from)
        {
            Host.StepUntil(() => _player.Dying || _player.InCannon && _player.CurrentCannon != _from, 900);
            return _player.CurrentCannon;
        }

        /// <summary>The touch for the cannon the jelly is in (none for an auto cannon), then the landing.</summary>
        private static Cannon Fire(Player _player, float _hold = 0f)
        {
            Cannon from = _player.CurrentCannon;
            if (from.Type != Cannon.CannonType.AUTO)
            {
                Hold(_hold);
            }
            return Land(_player, from);
        }

        private static T Shown<T>(BuiltScene _scene) where T : Component
        {
            return _scene.UI.GetComponentInChildren<T>();
        }

        private static void CloseTutorial(BuiltScene _scene)
        {
            Shown<TutorialNotification>(_scene).GetComponentsInChildren<Button>().Single(_b => _b.name == "CloseButton").Click();
        }

        private static int State(BuiltScene _scene)
        {
            return _scene.Game.GameFsm.GetState();
        }

        private static LevelPart[] Parts(BuiltScene _scene)
        {
            return _scene.Level.GetComponentsInChildren<LevelPart>(true);
        }

        /// <summary>
        /// Tutorials done, a best height of 200 m and a seed that puts the Ring first: a ring of blocks turning
        /// over its second cannon, where the jelly is left sitting.
        /// </summary>
        private static BuiltScene BelowTheRing(Action<PersistentPlayerData> _save = null)
        {
            BuiltScene scene = Menu(_d =>
            {
                TutorialsDone(_d);
                _d.MaxHeight = 200;
                _save?.Invoke(_d);
            });
            Engine.Seed(5);
            scene.MainMenu.PlayButton.Click();
            Assert.Equal("Ring", Parts(scene)[0].name);
            Land(scene.Player, scene.Player.StartCannon);
            Fire(scene.Player);
            return scene;
        }

        private static Obstacle[] RingBlocks(BuiltScene _scene)
        {
            return Parts(_scene)[0].GetComponentsInChildren<Obstacle>(true);
        }

        /// <summary>Touches as a block of the ring passes right over the cannon, so the shot runs into it.</summary>
        private static void ShootIntoTheRing(BuiltScene _scene)
        {
            Vector3 cannon = _scene.Player.CurrentCannon.transform.position;
            Host.StepUntil(() => RingBlocks(_scene).Any(_o => Mathf.Abs(_o.transform.position.x - cannon.x) < 0.3f && _o.transform.position.y < cannon.y + 1f));
            Hold(0f);
        }

        /// <summary>Dies on the ring; the choice to continue, or null when the special offer came first.</summary>
        private static DieOrLiveNotification DieOnTheRing(BuiltScene _scene)
        {
            ShootIntoTheRing(_scene);
            Host.StepUntil(() => Shown<DieOrLiveNotification>(_scene) != null || Shown<SpecialOfferNotification>(_scene) != null);
            return Shown<DieOrLiveNotification>(_scene);
        }

        /// <summary>
        /// A run on the turn tutorial part: the turn cannon held 1 s turns too little, the shot takes the fruit but
        /// misses the next cannon, the jelly falls below the fall height and the choice is given up.
        /// </summary>
        private static BuiltScene ToTheResult(Action<PersistentPlayerData> _save, string _folder = null)
        {
            BuiltScene scene = Menu(_d =>
            {
                _d.TutorialPartsPlayed = 3;
                _save(_d);
            }, _folder);
            Player player = scene.Player;
            scene.MainMenu.PlayButton.Click();
            Land(player, player.StartCannon);
            Cannon turn = Fire(player);
            Assert.Equal(Cannon.CannonType.TURN, turn.Type);
            EasyTouch.RaiseTouchStart(s_screen);
            Host.Seconds(1f);
            Assert.True(player.InCannon);
            Assert.InRange(turn.transform.localEulerAngles.z, 5f, 15f);
            EasyTouch.RaiseTouchUp(s_screen);
            Assert.False(player.InCannon);
            Host.StepUntil(() => player.Dying);
            Assert.True(player.transform.position.y < turn.transform.position.y - 10f);
            Host.StepUntil(() => Shown<DieOrLiveNotification>(scene) != null);
            Host.Seconds(0.5f);
            Shown<DieOrLiveNotification>(scene).GiveUpButton.Click();
            Engine.Step();
            Assert.Equal(Game.STATE_RESULT, State(scene));
            return scene;
        }

        /// <summary>The counting is over when the result's continue buttons show.</summary>
        private static bool Counted(BuiltScene _scene)
        {
            return !_scene.Result.FakeButton.activeSelf && _scene.UI.GetComponentsInChildren<UIElement>().Any(_e => _e.elementName.StartsWith("Continue"));
        }

        [Fact]
        public void Run_FromThePlayButton_TouchesCarryTheJellyUpTheEndlessLevel()
        {
            BuiltScene scene = Menu(_d => _d.TutorialPartsPlayed = 4);
            Player player = scene.Player;

            scene.MainMenu.PlayButton.Click();

            Assert.Equal(Game.STATE_PLAYING, State(scene));
            Assert.False(scene.MainMenu.gameObject.activeSelf);
            Assert.Equal("game playlist", scene.Game.PlaylistController.PlaylistName);
            // The tutorial part not yet played, then random parts up to four, stacked 3.5 m apart from 40 m.
            LevelPart[] parts = Parts(scene);
            Assert.Equal(4, parts.Length);
            Assert.True(parts[0].IsTutorial && parts[0].TutorialIndex == 4);
            Assert.DoesNotContain(parts.Skip(1), _p => _p.IsTutorial);
            Assert.Equal(40f, parts[0].transform.position.y);
            Assert.Equal(40f + parts[0].SizeY + 3.5f, parts[1].transform.position.y, 3);

            // The start cannon fires after 0.75 s; the jelly flies up into the first part's first cannon.
            Host.Seconds(0.7f);
            Assert.True(player.InCannon);
            Host.Seconds(0.2f);
            Assert.False(player.InCannon);
            Assert.True(player.Rigidbody.velocity.y > 0f && player.transform.position.y > 1f);
            Assert.Same(parts[0].FirstCannon, Land(player, player.StartCannon));
            Engine.Step();
            CloseTutorial(scene);

            // A touch fires at once; the fruit in the way goes into the bottles with its value and shrinks away.
            Pickup fruit = parts[0].GetComponentsInChildren<Pickup>().OrderBy(_p => _p.transform.position.y).First();
            int value = fruit.Value;
            EasyTouch.RaiseTouchStart(s_screen);
            Assert.False(player.InCannon);
            EasyTouch.RaiseTouchUp(s_screen);
            Land(player, parts[0].FirstCannon);
            Assert.Equal(value, (int)player.NumBottles);
            Assert.False(fruit.gameObject.activeSelf);

            // Quick shots (an auto cannon fires once loaded, untouched): a star every second one, at three the fruit
            // turns super.
            Cannon exploding = null;
            while (player.transform.position.y < 99f)
            {
                Cannon from = player.CurrentCannon;
                float landed = Time.time;
                Cannon next = Fire(player);
                Assert.False(player.Dying);
                Assert.True(Time.time - landed < 1.5f);
                if (from.Explode)
                {
                    exploding = from;
                    Assert.False(from.gameObject.activeSelf);
                }
                if (player.Multiplier == 6)
                {
                    Assert.Equal(3, scene.Hud.Stars.Count(_s => _s.activeSelf));
                    Assert.Equal("superfruit playlist", scene.Game.PlaylistController.PlaylistName);
                    Assert.All(next.transform.parent.GetComponentsInChildren<Pickup>(), _p => Assert.Equal(Pickup.PickupType.SUPERPICKUP, _p.Type));
                }
            }
            Assert.Equal(6, player.Multiplier);
            Assert.True(player.PersistentData.SuperFruits > 0);
            Assert.Equal(player.transform.position.y - 40f, player.MaxHeight, 3);

            // Sitting past the star time loses the stars and the super fruit; the exploded cannon is back.
            Host.Seconds(4.5f);
            Assert.True(player.InCannon);
            Assert.Equal(0, player.Multiplier);
            Assert.Equal("game playlist", scene.Game.PlaylistController.PlaylistName);
            Assert.DoesNotContain(player.CurrentCannon.transform.parent.GetComponentsInChildren<Pickup>(), _p => _p.Type == Pickup.PickupType.SUPERPICKUP);
            Assert.True(exploding.gameObject.activeSelf);

            // Past the third part the oldest parts are put away and new ones added on top.
            parts = Parts(scene);
            Assert.False(parts[0].gameObject.activeSelf);
            Assert.Equal(4, parts.Count(_p => _p.gameObject.activeSelf));
            // The background tile holding the camera has one above and one below it.
            float tile = scene.Background.CurrentBackground.transform.position.y;
            Assert.InRange(scene.Camera.transform.position.y, tile - 24f, tile);
            Assert.Contains(scene.Background.Backgrounds, _b => _b.transform.position.y == tile + 24f);
            Assert.Contains(scene.Background.Backgrounds, _b => _b.transform.position.y == tile - 24f);
            // The height sign reads its height less 40; the next fruit's banner stands at its unlock height.
            HeightSign sign = scene.Level.GetComponentInChildren<HeightSign>();
            Assert.Equal((int)(sign.transform.position.y - 40f) + "m", sign.HeightText.text);
            FruityBanner fruity = scene.Level.GetComponentInChildren<FruityBanner>();
            Assert.Equal(Pickup.DataList[player.PickupsUnlocked].Meter + 40f, fruity.transform.position.y);
            Assert.Equal(BannerVisuals.TypeEnum.FRUIT_UNLOCK, fruity.Visual.Type);
        }

        [Fact]
        public void Run_OnAFreshSave_PartsTakenBackFromThePoolArePlacedAboveTheJelly()
        {
            // A best height of 0: only the four parts of difficulty 0, so the fifth is the first one put away.
            BuiltScene scene = Menu(TutorialsDone);
            Player player = scene.Player;
            scene.MainMenu.PlayButton.Click();
            LevelPart first = Parts(scene)[0];
            Land(player, player.StartCannon);
            while (player.transform.position.y < 99f)
            {
                Fire(player);
                Assert.False(player.Dying);
            }

            LevelPart[] active = Parts(scene).Where(_p => _p.gameObject.activeSelf).OrderBy(_p => _p.transform.position.y).ToArray();
            Assert.Equal(4, active.Length);
            Assert.Contains(first, active);
            Assert.True(active.Last().transform.position.y > player.transform.position.y);
        }

        [Fact]
        public void LevelPart_OnlyTheLowestCannonIsFirst_AResetPartBringsBackABrokenSlurpyWithoutItsEffect()
        {
            Host.LoadScene();
            LevelPart part = new GameObject("Part").AddComponent<LevelPart>();
            // Cannons laid out top down, and a slurpy.
            Cannon[] cannons = new[] { 10f, 5f, 0f }.Select(_y =>
            {
                GameObject go = new GameObject("Cannon");
                go.transform.SetParent(part.transform, false);
                go.transform.localPosition = new Vector3(0f, _y, 0f);
                go.AddComponent<BoxCollider>();
                return go.AddComponent<Cannon>();
            }).ToArray();
            Obstacle slurpy = new GameObject("Slurpy").AddComponent<Obstacle>();
            slurpy.Type = Obstacle.ObstacleType.SLURPY;
            slurpy.transform.SetParent(part.transform, false);

            part.Init();
            Assert.Same(cannons[2], part.FirstCannon);
            Assert.Equal(new[] { false, false, true }, cannons.Select(_c => _c.IsFirstCannon));

            // Broken by the helmet, then the part is taken again.
            slurpy.Destruct();
            GameObject fx = ((ObstacleEnemyVisual)slurpy.Visual).FX;
            Assert.True(fx.activeSelf);
            part.Reset();
            Assert.False(fx.activeSelf);
        }

        [Fact]
        public void AimPickup_AddsAnAimHelperThatShowsTheTrajectory_NoMoreAimPickupsWhileItIsOn()
        {
            BuiltScene scene = Menu(TutorialsDone);
            Player player = scene.Player;
            Engine.Seed(17);
            scene.MainMenu.PlayButton.Click();
            Pickup aim = Parts(scene)[0].GetComponentsInChildren<Pickup>().Single(_p => _p.Type == Pickup.PickupType.AIM);
            Assert.False(player.AimOn);

            Land(player, player.StartCannon);
            Fire(player);

            Assert.False(aim.gameObject.activeSelf);
            Assert.True(player.AimOn);
            Assert.Equal(0, (int)player.PersistentData.AimHelper);
            Assert.True(player.TrajectoryVisual.TrajectoryPoints.Count(_t => _t.gameObject.activeInHierarchy) > 2);
            Assert.DoesNotContain(scene.Level.GetComponentsInChildren<Pickup>(), _p => _p.Type == Pickup.PickupType.AIM);
        }

        [Fact]
        public void DieAndContinue_HeartsBringTheJellyBack_TheAdAddsHeartsAndAims_GivingUpEndsTheRun()
        {
            BuiltScene scene = BelowTheRing();
            Player player = scene.Player;
            Cannon cannon = player.CurrentCannon;

            ShootIntoTheRing(scene);
            Engine.Step(2);
            Assert.True(player.Dying);
            Assert.Equal(Player.SLOW_MOTION, Time.timeScale);
            // Back while dying pauses nothing.
            Back();
            Assert.Equal(Game.STATE_PLAYING, State(scene));
            Host.Seconds(1.8f);
            Assert.Null(Shown<DieOrLiveNotification>(scene));
            Host.Seconds(0.2f);
            DieOrLiveNotification choice = Shown<DieOrLiveNotification>(scene);
            Assert.True(player.DieOrLiveNotificationVisible);
            Assert.Equal("1", choice.NumHeartsText.text);
            Assert.Equal(1f, Time.timeScale);
            // The app going away while the choice is open opens no pause menu.
            Engine.SendApplicationPause(true);
            Engine.SendApplicationPause(false);
            Assert.Equal(Game.STATE_PLAYING, State(scene));

            // A heart: back in the cannon shot from, the ring turned back to its start.
            choice.ContinueButton.Click();
            Assert.Equal(9, (int)player.PersistentData.Hearts);
            Assert.Equal(1, player.Respawns);
            Assert.True(player.InCannon);
            Assert.Same(cannon, player.CurrentCannon);
            Assert.Equal(0f, RingBlocks(scene)[0].transform.parent.localEulerAngles.z);
            Assert.Null(Shown<DieOrLiveNotification>(scene));

            // The second death costs two; the rewarded ad (no pause menu while it shows) adds two hearts and an aim.
            choice = DieOnTheRing(scene);
            // Its splat, made while the first one still fades to black, has the jelly's colour.
            Assert.NotEqual(Color.black, player.Visual.PaintSplat.GetComponent<Projector>().material.color);
            Assert.Equal("2", choice.NumHeartsText.text);
            Host.Seconds(0.5f);
            choice.ShowRewardedAdButton.Click();
            Assert.True(AdMediation.Instance.IsAdShowing());
            Engine.SendApplicationPause(true);
            Engine.SendApplicationPause(false);
            Assert.Equal(Game.STATE_PLAYING, State(scene));
            Host.StepUntil(() => player.PersistentData.Hearts == 11);
            Assert.Equal(1, (int)player.PersistentData.AimHelper);

            Host.Seconds(0.5f);
            choice.GiveUpButton.Click();
            Assert.True(player.Dead);
            Engine.Step();
            Assert.Equal(Game.STATE_RESULT, State(scene));
        }

        [Fact]
        public void Continue_CostsRise_TheOfferComesWhenDue_AfterTheLastCostTheJellyDiesWithoutTheChoice()
        {
            BuiltScene scene = BelowTheRing(_d => _d.Hearts = 40);
            Player player = scene.Player;
            string offers = "";

            foreach (int cost in new[] { 1, 2, 4, 6, 8, 10 })
            {
                DieOrLiveNotification choice = DieOnTheRing(scene);
                if (choice == null)
                {
                    // Every third death the special offer comes first, pausing; back leaves it open (sideloaded
                    // install); its ad grants the offer, then the choice shows.
                    offers += cost + " ";
                    Assert.Equal(Game.STATE_SPECIAL_OFFER, State(scene));
                    Assert.True(UIManager.gamePaused);
                    Back();
                    SpecialOfferNotification offer = Shown<SpecialOfferNotification>(scene);
                    Assert.False(offer.ContinueButton.gameObject.activeSelf);
                    offer.ShowRewardedAdButtons.First(_b => _b.gameObject.activeSelf).Click();
                    Host.StepUntil(() => Shown<DieOrLiveNotification>(scene) != null);
                    Assert.Equal(Game.STATE_PLAYING, State(scene));
                    Assert.Equal(0, (int)player.PersistentData.LastSpecialOffer);
                    choice = Shown<DieOrLiveNotification>(scene);
                }
                Assert.Equal(cost.ToString(), choice.NumHeartsText.text);
                int hearts = player.PersistentData.Hearts;
                Host.Seconds(0.5f);
                choice.ContinueButton.Click();
                Assert.Equal(hearts - cost, (int)player.PersistentData.Hearts);
            }
            Assert.Equal("4 10 ", offers);

            ShootIntoTheRing(scene);
            Host.Seconds(2.5f);
            Assert.Null(Shown<DieOrLiveNotification>(scene));
            Assert.True(player.Dead);
            Assert.Equal(Game.STATE_RESULT, State(scene));
        }

        [Fact]
        public void Back_AroundDeath_NoHeartsOpenTheShop_BackClosesTheShopThenTheChoiceThenTheResult()
        {
            BuiltScene scene = BelowTheRing(_d => _d.Hearts = 0);
            Supersonic.NoAdsAvailable = true;

            DieOrLiveNotification choice = DieOnTheRing(scene);
            Assert.False(choice.ShowRewardedAdButton.gameObject.activeSelf);
            choice.ContinueButton.Click();
            Assert.NotNull(Shown<ShopNotification>(scene));
            Assert.Null(Shown<DieOrLiveNotification>(scene));

            Back();
            Assert.Null(Shown<ShopNotification>(scene));
            Assert.NotNull(Shown<DieOrLiveNotification>(scene));

            Back();
            Assert.Null(Shown<DieOrLiveNotification>(scene));
            Assert.True(scene.Player.Dead);
            Engine.Step();
            Assert.Equal(Game.STATE_RESULT, State(scene));

            // Back on the result speeds the counting to its end and goes to the main menu.
            Back();
            Assert.Equal(Game.STATE_MAIN_MENU, State(scene));
            Assert.True(scene.MainMenu.gameObject.activeSelf);
            Assert.False(scene.Result.gameObject.activeSelf);
            Host.StepUntil(() => Time.timeScale == 1f);
        }

        [Fact]
        public void Result_CountsTheRun_FillsTheJuiceBar_DoublesByAd_ReturnsToTheMenu()
        {
            // Level 1 of the juice bar (35 to 70 juice), 34 filled.
            string folder = Host.NewFolder();
            BuiltScene scene = ToTheResult(_d =>
            {
                _d.JuiceLevel = 1;
                _d.Juice = 69;
            }, folder);
            Player player = scene.Player;
            ResultPanel result = scene.Result;
            int meters = (int)player.MaxHeight;

            Host.StepUntil(() => Counted(scene));
            Assert.Equal(meters.ToString(), result.MetersText.text);
            Assert.Equal("+ 1", result.BottlesText.text);
            // A new best height, stored and shown; the full bar went up a level and gave a heart.
            Assert.Equal(meters, (int)player.PersistentData.MaxHeight);
            Assert.Equal(meters.ToString(), result.RecordText.text);
            Assert.Equal(2, (int)player.PersistentData.JuiceLevel);
            Assert.Equal(11, (int)player.PersistentData.Hearts);
            Assert.Equal(0, (int)player.PersistentData.AimHelper);
            Assert.Equal(70f, (float)player.PersistentData.Juice);
            // An ad is ready: double juice and the small continue button.
            Assert.True(result.ButtonDouble.gameObject.activeSelf);
            Assert.True(result.ButtonContinueSmall.gameObject.activeSelf);
            Assert.False(result.ButtonContinueBig.gameObject.activeSelf);

            result.ButtonDouble.Click();
            Host.StepUntil(() => Counted(scene) && result.DoubleJuiceIcon.activeSelf);
            Assert.Equal(71f, (float)player.PersistentData.Juice);
            Assert.True(result.ButtonContinueBig.gameObject.activeSelf);
            Assert.False(result.ButtonDouble.gameObject.activeSelf);

            result.ButtonContinueBig.Click();
            Assert.Equal(Game.STATE_MAIN_MENU, State(scene));
            Assert.True(scene.MainMenu.gameObject.activeSelf && !result.gameObject.activeSelf);
            PersistentPlayerData saved = Menu(null, folder).Player.PersistentData;
            Assert.Equal(71f, (float)saved.Juice);
            Assert.Equal(meters, (int)saved.MaxHeight);
        }

        [Fact]
        public void Result_OwnedDoubleJuiceCountsTwiceByItself_EveryThirdLevelGivesAnAimHelper()
        {
            // Level 3 of the juice bar (105 to 140), 34 filled; Double Juice bought.
            BuiltScene scene = ToTheResult(_d =>
            {
                _d.JuiceLevel = 3;
                _d.Juice = 139;
                _d.DoubleJuice = true;
            });
            PersistentPlayerData data = scene.Player.PersistentData;

            Host.StepUntil(() => Counted(scene) && scene.Result.DoubleJuiceIcon.activeSelf);

            Assert.Equal(4, (int)data.JuiceLevel);
            Assert.Equal(1, (int)data.AimHelper);
            Assert.Equal(10, (int)data.Hearts);
            Assert.Equal(141f, (float)data.Juice);
            Assert.Equal("+ 2", scene.Result.BottlesText.text);
            Assert.True(scene.Result.ButtonContinueBig.gameObject.activeSelf);
            Assert.False(scene.Result.ButtonDouble.gameObject.activeSelf);
        }

        [Fact]
        public void Pause_BackOrTheHudButtonPausesTheRun_ContinueResumesIt_MainMenuEndsIt()
        {
            BuiltScene scene = Menu(TutorialsDone);
            Player player = scene.Player;
            scene.MainMenu.PlayButton.Click();
            Cannon cannon = Land(player, player.StartCannon);

            Back();
            Assert.Equal(Game.STATE_PAUSE_MENU, State(scene));
            Assert.True(scene.Pause.gameObject.activeSelf && !scene.Hud.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            // Paused, the cannon keeps the jelly past its time and a touch fires nothing.
            Host.Seconds(8f);
            Hold(0f);
            Assert.True(player.InCannon);

            Back();
            Assert.Equal(Game.STATE_PLAYING, State(scene));
            Assert.True(scene.Hud.gameObject.activeSelf && !scene.Pause.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(4, Parts(scene).Length);
            Assert.Same(cannon, player.CurrentCannon);

            scene.Hud.PauseButton.Click();
            Assert.Equal(Game.STATE_PAUSE_MENU, State(scene));
            scene.Pause.ContinueButton.Click();
            Assert.Equal(Game.STATE_PLAYING, State(scene));

            // The app going to the background in play opens the pause menu.
            Engine.SendApplicationPause(true);
            Engine.SendApplicationPause(false);
            Assert.Equal(Game.STATE_PAUSE_MENU, State(scene));
            Assert.True(scene.Pause.gameObject.activeSelf);

            // The main menu button ends the run: parts removed, the jelly back in the start cannon.
            Host.Seconds(1.1f);
            scene.Pause.MainMenuButton.Click();
            Engine.Step();
            Assert.Equal(Game.STATE_MAIN_MENU, State(scene));
            Assert.True(scene.MainMenu.gameObject.activeSelf);
            Assert.Empty(Parts(scene));
            Assert.Same(player.StartCannon, player.CurrentCannon);
        }

        [Fact]
        public void Back_InTheMenus_ClosesFeedbackSettingsAndTheShop_ThenQuits()
        {
            BuiltScene scene = Menu();

            scene.MainMenu.FeedbackButton.Click();
            Assert.Equal(Game.STATE_FEEDBACK, State(scene));
            Back();
            Assert.Equal(Game.STATE_MAIN_MENU, State(scene));
            Assert.False(scene.Feedback.gameObject.activeSelf);
            Assert.True(scene.MainMenu.gameObject.activeSelf);

            Host.Seconds(1.1f);
            scene.MainMenu.SettingsButton.Click();
            Assert.Equal(Game.STATE_SETTINGS, State(scene));
            Back();
            Assert.Equal(Game.STATE_MAIN_MENU, State(scene));
            Assert.True(scene.MainMenu.gameObject.activeSelf && !scene.Settings.gameObject.activeSelf);

            Host.Seconds(1.1f);
            scene.MainMenu.ShopButton.Click();
            Assert.NotNull(Shown<ShopNotification>(scene));
            Back();
            Assert.Null(Shown<ShopNotification>(scene));
            Assert.False(Engine.QuitRequested);

            Back();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void Helmet_BreaksTheBlocksItHits_WearsOffAtTheNextCannonAfterItsTime_TheButtonCoolsDown()
        {
            BuiltScene scene = BelowTheRing(_d => _d.Helmets = 2);
            Player player = scene.Player;
            InGameHud hud = scene.Hud;
            ProCamera2DShake shake = scene.Camera.GetComponent<ProCamera2DShake>();
            Assert.True(hud.ButtonVisuals.activeSelf);
            Assert.True(hud.HelmetButton.interactable);

            hud.HelmetButton.Click();
            Assert.True(player.HelmetOn);
            Assert.Equal(1, (int)player.PersistentData.Helmets);
            Assert.False(hud.HelmetButton.interactable);
            Assert.All(RingBlocks(scene), _o => Assert.True(_o.GetComponentInChildren<Collider>().isTrigger));

            // The shot into the ring breaks the block, not the jelly.
            Cannon from = player.CurrentCannon;
            int shakes = shake.ShakeCount;
            ShootIntoTheRing(scene);
            Land(player, from);
            Assert.False(player.Dying);
            Assert.True(shake.ShakeCount > shakes);
            Obstacle broken = RingBlocks(scene).Single(_o => !_o.GetComponentInChildren<Collider>().enabled);
            Assert.Equal(Vector3.zero, broken.transform.localScale);

            // After its 5 s it wears off at the next cannon; the button comes back, cooling down for 10 s.
            Host.Seconds(5f);
            Assert.True(player.HelmetOn);
            Fire(player);
            Assert.False(player.HelmetOn);
            Assert.All(RingBlocks(scene), _o => Assert.False(_o.GetComponentInChildren<Collider>().isTrigger));
            Assert.True(hud.ButtonVisuals.activeSelf);
            Host.Seconds(9.5f);
            hud.HelmetButton.Click();
            Assert.False(player.HelmetOn);
            Host.Seconds(1f);
            Assert.True(hud.HelmetActiveIcon.activeSelf);
            hud.HelmetButton.Click();
            Assert.True(player.HelmetOn);
            Assert.Equal(0, (int)player.PersistentData.Helmets);
        }

        [Fact]
        public void Tutorials_ShowAtTheirPartsPausing_PlayedPartsAreSkippedLater_TheHelmetTutorialShowsOnce()
        {
            // A new player with some juice (a save without any is taken for lost once a backup exists).
            string folder = Host.NewFolder();
            BuiltScene scene = Menu(_d => _d.Juice = 5, folder);
            Player player = scene.Player;
            scene.MainMenu.PlayButton.Click();
            Land(player, player.StartCannon);
            Engine.Step();

            TutorialNotification tutorial = Shown<TutorialNotification>(scene);
            Assert.True(tutorial.GeneralContent.activeSelf);
            Assert.True(UIManager.gamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, (int)player.PersistentData.TutorialPartsPlayed);
            // Back closes it and the game goes on.
            Back();
            Assert.Null(Shown<TutorialNotification>(scene));
            Assert.False(UIManager.gamePaused);
            Assert.Equal(1f, Time.timeScale);

            // On through the auto, blocks and turn parts (the turn cannon held 2 s, to its 20 degrees).
            while (Shown<TutorialNotification>(scene) == null)
            {
                Fire(player, player.CurrentCannon.Type == Cannon.CannonType.TURN ? 2f : 0f);
                Assert.False(player.Dying);
                Engine.Step();
            }
            tutorial = Shown<TutorialNotification>(scene);
            Assert.True(tutorial.StarContent.activeSelf);
            Assert.Equal(5, (int)player.PersistentData.TutorialPartsPlayed);
            Assert.Equal(0f, Time.timeScale);
            CloseTutorial(scene);
            Assert.Equal(1f, Time.timeScale);
            while (player.PersistentData.TutorialPartsPlayed < 6)
            {
                Fire(player);
                Engine.Step();
            }

            // A cannon left too long warns with a vibration after 3 s and fires by itself after 6.5 s.
            int vibrations = Engine.Vibrations;
            Host.Seconds(3.1f);
            Assert.Equal(vibrations + 1, Engine.Vibrations);
            Assert.True(player.InCannon);
            Host.Seconds(3.5f);
            Assert.False(player.InCannon);

            // The next runs start on random parts; the helmet button slides in, its tutorial shows the first time only.
            for (int run = 0; run < 2; run++)
            {
                scene = Menu(null, folder);
                scene.MainMenu.PlayButton.Click();
                Assert.DoesNotContain(Parts(scene), _p => _p.IsTutorial);
                Host.Seconds(1.5f);
                Assert.True(scene.Hud.ButtonVisuals.activeSelf);
                tutorial = Shown<TutorialNotification>(scene);
                Assert.Equal(run == 0, tutorial != null && tutorial.HelmetContent.activeSelf);
            }
        }
    }
}
