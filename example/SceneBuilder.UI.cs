// The example scene's UI: the container with every panel, element and button the game names, the game-event
// listeners, and the notification prefabs.
namespace CannonRun.Example
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using DoozyUI;
    using TMPro;
    using TorvaTec.UI;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public static partial class SceneBuilder
    {
        /// <summary>
        /// Every UI element starts hidden (inactive once its scripts woke with the scene). Buttons do what the
        /// game's back-button handling mirrors: switch elements and send the game event of the state.
        /// </summary>
        private static void BuildUI(BuiltScene _scene)
        {
            // _scene keeps references to the container and to each panel, so each one is stored as
            // it is created.
            Game game = _scene.Game;
            GameObject ui = _scene.UI = Go("UIContainer");
            ui.AddComponent<UICanvas>();
            Transform root = ui.transform;

            // The panel's buttons are read only after Fill(menu). The dressing-room button is made
            // here with no field on the panel, and it joins the beat pulse with Play and Shop.
            MainMenuPanel menu = _scene.MainMenu = Element("MainMenu", root).AddComponent<MainMenuPanel>();
            Fill(menu);
            Button dressingRoom = NewButton("DressingRoomButton", menu.transform);
            menu.BeatPulseObjects = new[] { menu.PlayButton.transform, menu.ShopButton.transform, dressingRoom.transform };
            // OnClick adds listeners in argument order, so on every click here OnButtonPressed
            // runs before the button's own action.
            OnClick(menu.PlayButton, menu.OnButtonPressed, menu.OnStartGame);
            OnClick(menu.ShopButton, menu.OnButtonPressed, menu.OpenShop);
            OnClick(dressingRoom, menu.OnButtonPressed, menu.OpenDressingRoom);
            // Settings hides MainMenu, shows SettingsMenu and sends the SettingsMenu game event.
            OnClick(menu.SettingsButton, menu.OnButtonPressed, Switch("MainMenu", "SettingsMenu", "SettingsMenu"));
            OnClick(menu.FeedbackButton, menu.OnButtonPressed, Switch("MainMenu", "FeedbackMenu", "FeedbackMenu"));
            OnClick(menu.AchievementButton, menu.ShowAchievements);
            OnClick(menu.LeaderboardButton, menu.ShowLeaderboard);
            OnClick(menu.GameServiceButton, menu.OnGameServiceButton);

            // The helmet button and its icons slide in and out with ButtonVisuals, off screen at first.
            InGameHud hud = _scene.Hud = Element("InGameHud", root).AddComponent<InGameHud>();
            // Three stars, Star0 to Star2, each an Image child of the HUD.
            hud.Stars = Many(3, i => Go("Star" + i, hud.transform).AddComponent<Image>().gameObject);
            hud.MeterNormalColor = Color.white;
            hud.MeterRecordColor = new Color(1f, 0.8f, 0f, 1f);
            hud.ButtonVisuals = Go("ButtonVisuals", hud.transform, false);
            // At x -500 the button group starts off screen. ButtonVisuals and HelmetButton are set
            // before Fill(hud), and the helmet parts are moved after it.
            hud.ButtonVisuals.transform.localPosition = new Vector3(-500f, 0f, 0f);
            hud.HelmetButton = NewButton("HelmetButton", hud.ButtonVisuals.transform);
            Fill(hud);
            // Moving these into ButtonVisuals with worldPositionStays false keeps their local
            // offsets, so they slide together with the helmet button.
            foreach (Component part in new Component[] { hud.HelmetText, hud.HelmetCooldownFill, hud.HelmetActiveIcon.transform })
            {
                part.transform.SetParent(hud.ButtonVisuals.transform, false);
            }
            // Open notifications are hidden before the HUD gives way to the pause menu.
            OnClick(hud.PauseButton, game.HideAllNotifications, Switch("InGameHud", "PauseMenu", "PauseMenu"));
            OnClick(hud.HelmetButton, hud.ActivateHelmet);
            // Hide is null, so the HUD stays shown under the extra-heart panel while
            // OpenExtraHeartMenu is sent.
            OnClick(hud.Heart.AddComponent<Button>(), Switch(null, "GetExtraHeart", "OpenExtraHeartMenu"));

            PausePanel pause = _scene.Pause = Element("PauseMenu", root).AddComponent<PausePanel>();
            Fill(pause);
            // Continue hides notifications first, then returns to the HUD with the ContinueGame
            // event.
            OnClick(pause.ContinueButton, pause.OnButtonPress, game.HideAllNotifications, Switch("PauseMenu", "InGameHud", "ContinueGame"));
            OnClick(pause.MainMenuButton, pause.OnButtonPress, Switch("PauseMenu", "MainMenu", "MainMenu"));
            OnClick(pause.SettingsButton, pause.OnButtonPress, Switch("PauseMenu", "SettingsMenu", "SettingsMenu"));

            SettingsPanel settings = _scene.Settings = Element("SettingsMenu", root).AddComponent<SettingsPanel>();
            // The save-test panel lives inside the settings element and is not an element itself.
            // Settings holds its CanvasGroup, not the panel.
            TestSaveGamePanel saveTest = _scene.SaveTest = Go("SaveTestPanel", settings.transform, false).AddComponent<TestSaveGamePanel>();
            settings.SaveTestPanel = saveTest.gameObject.AddComponent<CanvasGroup>();
            Fill(settings);
            // Volume sliders go up to 100. Vibration is switched on before the listeners are
            // attached, so setting it here calls no handler.
            settings.MusicVolumeSlider.maxValue = 100f;
            settings.SfxVolumeSlider.maxValue = 100f;
            settings.VibrateToggle.isOn = true;
            // The handlers take no argument, so each listener drops the new value.
            settings.PowerSaveToggle.onValueChanged.AddListener(_ => settings.OnChangePowerSaveToggle());
            settings.VibrateToggle.onValueChanged.AddListener(_ => settings.OnChangeVribrateToggle());
            settings.MusicVolumeSlider.onValueChanged.AddListener(_ => settings.OnChangeMusicVolumeSlider());
            settings.SfxVolumeSlider.onValueChanged.AddListener(_ => settings.OnChangeSfxVolumeSlider());
            // Back hides and shows nothing itself and only sends CloseSettingsMenu; settings is
            // reached from both the main menu and the pause menu.
            OnClick(settings.BackButton, settings.OnButtonPress, settings.OnLeave, () => UIManager.SendGameEvent("CloseSettingsMenu"));
            OnClick(settings.RestorePurchase, settings.OnRestorePurchases);
            OnClick(settings.SaveGamesButton, settings.OnButtonPress, settings.ShowSavegames);
            OnClick(settings.CheatButton, settings.ToggleCheatMenu);
            // This button has no field on the panel; only its click ties it to settings.
            OnClick(NewButton("CrossPromoButton", settings.transform), settings.IdleMinerTycoonStoreLink);
            OnClick(NewButton("ResetSaveButton", settings.DebugPanel.transform), settings.ResetSaveGame);
            Button showSaveTest = NewButton("SaveTestButton", settings.DebugPanel.transform);
            // The lambda captures showSaveTest and reads its position when clicked, not when the
            // listener is added.
            OnClick(showSaveTest, () => saveTest.Show(showSaveTest.transform.position));
            // Fourteen buttons, Button0 to Button13, each get their own StringCall. Clicking
            // Button5 calls saveTest.PressedButton("5"), and the method is found by name at each
            // click.
            for (int i = 0; i < 14; i++)
            {
                OnClick(NewButton("Button" + i, saveTest.transform), saveTest, "PressedButton", i.ToString());
            }

            FeedbackPanel feedback = _scene.Feedback = Element("FeedbackMenu", root).AddComponent<FeedbackPanel>();
            Fill(feedback);
            OnClick(feedback.SendButton, feedback.OnButtonPress, feedback.SendEmail);
            OnClick(feedback.BackButton, feedback.OnButtonPress, Switch("FeedbackMenu", "MainMenu", "MainMenu"));

            // The result buttons are elements of their own below the result menu, shown once counting is done.
            ResultPanel result = _scene.Result = Element("ResultMenu", root).AddComponent<ResultPanel>();
            // The top bar and the three result buttons are UIElements of their own, named to match
            // the list toMainMenu hides.
            Element("ResultMenuTopBar", result.transform);
            result.ButtonContinueBig = Element("Continue", result.transform).AddComponent<Button>();
            result.ButtonContinueSmall = Element("ContinueSmall", result.transform).AddComponent<Button>();
            result.ButtonDouble = Element("ShowRewardedAd", result.transform).AddComponent<Button>();
            // Ten result item slots.
            result.Items = Many(10, _ => Blank());
            GameObject juiceBar = Go("JuiceBar", result.transform);
            juiceBar.AddComponent<MeshRenderer>().sharedMaterial = Mat("JuiceBar");
            result.UnoShaderHelper = juiceBar.AddComponent<UNOShaderHelper>();
            // One material entry, whose animation targets the _MainTex property of the juice bar's
            // material.
            UNOShaderHelper.UNOShaderHelperData juice = new UNOShaderHelper.UNOShaderHelperData();
            juice.animate.Add(new UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData { propertyName = "_MainTex" });
            result.UnoShaderHelper.materialsList.Add(juice);
            result.CountDuration = 2f;
            result.MinJuicePerSecond = 25f;
            result.MinMetersPerSecond = 100f;
            Fill(result);
            UnityAction toMainMenu = () =>
            {
                // Each of the five is hidden by name because each is its own UIElement. MainMenu
                // is then shown and the MainMenu game event sent.
                foreach (string element in new[] { "ResultMenu", "ResultMenuTopBar", "Continue", "ContinueSmall", "ShowRewardedAd" })
                {
                    UIManager.HideUiElement(element);
                }
                UIManager.ShowUiElement("MainMenu");
                UIManager.SendGameEvent("MainMenu");
            };
            // Both continue buttons share one path: hide notifications, then go back to the main
            // menu.
            OnClick(result.ButtonContinueBig, result.OnButtonPress, game.HideAllNotifications, toMainMenu);
            OnClick(result.ButtonContinueSmall, result.OnButtonPress, game.HideAllNotifications, toMainMenu);
            OnClick(result.ButtonDouble, result.OnButtonPress, result.ShowRewardedAd);
            // The Button is added to the panel's FakeButton object here, and tapping it speeds up
            // the count tweens.
            OnClick(result.FakeButton.AddComponent<Button>(), result.SpeedUpTweens);

            GetHeartPanel heart = _scene.ExtraHeart = Element("GetExtraHeart", root).AddComponent<GetHeartPanel>();
            heart.TakeHeartFx = Fx("TakeHeartFx", heart.transform);
            heart.SpinTime = 2f;
            Fill(heart);
            // Both heart buttons hide the panel and show nothing. The event they send,
            // ShowRewardedAd or CloseExtraHeartMenu, decides what follows.
            OnClick(heart.GetHeartButton, Switch("GetExtraHeart", null, "ShowRewardedAd"));
            OnClick(heart.ContinueButton, Switch("GetExtraHeart", null, "CloseExtraHeartMenu"));

            // HeartAnimation is not a UIElement, so it is not given StartHidden below.
            Fill(Go("HeartAnimation", root).AddComponent<HeartAnimation>());

            // Listeners on an always active object, so they hear events while their panels are hidden.
            GameObject listeners = Go("GameEventListeners", root);
            // A null event name sets dispatchAll, so the game, the heart panel and the
            // notification test hear every game event. The result and settings panels hear only
            // their own name, and the settings listener drops the string.
            Listen(listeners, null, game.OnGameEvent);
            Listen(listeners, null, heart.OnGameEvent);
            Listen(listeners, "ResultMenu", result.OnUITrigger);
            Listen(listeners, "SettingsMenu", _ => settings.OnUITrigger());
            Listen(listeners, null, listeners.AddComponent<DoozyNotifcationTest>().GameEvent);

            // The true argument includes inactive objects, so nested elements such as the result
            // buttons and the top bar are reached too. StartHidden goes on after every other
            // component the element got, and it deactivates the object in its Awake.
            foreach (UIElement element in ui.GetComponentsInChildren<UIElement>(true))
            {
                element.gameObject.AddComponent<StartHidden>();
            }
        }

        /// <summary>The notification prefabs, registered as UI/&lt;name&gt;; wait panels start hidden.</summary>
        private static void RegisterNotifications(Game _game)
        {
            // WaitPanel and the buttons are read only after Fill, and the wait panel is then
            // switched off.
            DieOrLiveNotification dieOrLive = NotificationPrefab<DieOrLiveNotification>("Notification_DieOrLive");
            Fill(dieOrLive);
            dieOrLive.WaitPanel.SetActive(false);
            dieOrLive.BeatPulseObjects = new[] { dieOrLive.GiveUpButton.transform, dieOrLive.ShopButton.transform };
            dieOrLive.NormalColor = Color.white;
            dieOrLive.RecordColor = new Color(1f, 0.8f, 0f, 1f);
            OnClick(dieOrLive.ContinueButton, dieOrLive.OnButtonPressed, dieOrLive.ContinueWithHeart);
            OnClick(dieOrLive.GiveUpButton, dieOrLive.OnButtonPressed, _game.HideAllNotifications, dieOrLive.OnClose);
            OnClick(dieOrLive.ShopButton, dieOrLive.OnButtonPressed, dieOrLive.OpenShop);
            // Two listeners on one button: OnButtonPressed first, then ShowRewardedVideo("0")
            // through a StringCall.
            OnClick(dieOrLive.ShowRewardedAdButton, dieOrLive.OnButtonPressed);
            OnClick(dieOrLive.ShowRewardedAdButton, dieOrLive, "ShowRewardedVideo", "0");
            Register(dieOrLive);

            // Buy buttons: the four packs (ProductIdsConsumable), then Double Juice and Jelly Friends.
            ShopNotification shop = NotificationPrefab<ShopNotification>("Notification_Shop");
            // Four entries, one per consumable pack button.
            shop.PackageItems = new ObscuredInt[] { 3, 8, 20, 3 };
            shop.NonCosumablesGrid = Go("NonConsumablesGrid", shop.transform);
            // Buttons 0 to 3 are the packs on the shop root; buttons 4 and 5 go under the
            // non-consumables grid.
            shop.BuyProductButtons = Many(6, i => NewButton("BuyProduct" + i, i < 4 ? shop.transform : shop.NonCosumablesGrid.transform));
            // Price i sits on button i + 1, so the five prices cover BuyProduct1 to BuyProduct5
            // and button 0 has none.
            shop.PriceTexts = Many(5, i => Go("Price", shop.BuyProductButtons[i + 1].transform).AddComponent<TextMeshProUGUI>());
            Fill(shop);
            shop.WaitPanel.SetActive(false);
            // Each pack button calls PurchaseProduct with its index as text, e.g. BuyProduct2
            // calls PurchaseProduct("2").
            for (int i = 0; i < 4; i++)
            {
                OnClick(shop.BuyProductButtons[i], shop.OnButtonPress);
                OnClick(shop.BuyProductButtons[i], shop, "PurchaseProduct", i.ToString());
            }
            OnClick(shop.BuyProductButtons[4], shop.OnButtonPress, shop.OnPurchaseDoubleJuice);
            OnClick(shop.BuyProductButtons[5], shop.OnButtonPress, shop.OnPurchaseJellyFriends);
            OnClick(shop.ShowRewardedAd, shop.OnButtonPress);
            OnClick(shop.ShowRewardedAd, shop, "ShowRewardedVideo", "0");
            OnClick(shop.BackButton, shop.OnButtonPress, shop.OnClose);
            Register(shop);

            // One ad button per offer type, in the order of SpecialOffer.OfferType.
            foreach (string name in new[] { "Notification_SpecialOffer", "Notification_DailyReward" })
            {
                // Both prefabs get the same setup and differ only in name.
                SpecialOfferNotification offer = NotificationPrefab<SpecialOfferNotification>(name);
                offer.HeartsAdd = 5;
                offer.AimsAdd = 5;
                offer.HelmetAdd = 1;
                // Button i is named after SpecialOffer.OfferType value i, for i from 0 to 4.
                offer.ShowRewardedAdButtons = Many(5, i => NewButton(((SpecialOffer.OfferType)i).ToString(), offer.transform));
                Fill(offer);
                foreach (Button button in offer.ShowRewardedAdButtons)
                {
                    OnClick(button, offer.OnButtonPressed, offer.ShowRewardedVideo);
                }
                OnClick(offer.ContinueButton, offer.OnClose);
                Register(offer);
            }

            DressingRoomNotification room = NotificationPrefab<DressingRoomNotification>("Notification_DressingRoom");
            // Toggles are made before the ad-icon and icon children that index them. Toggle i
            // calls OnToggleJelly with i as text, both when switched on and when switched off.
            room.JellyToggles = Many(Jellies, i => NewToggle("Jelly" + i, room, "OnToggleJelly", i));
            room.JellyUnlocks = Many(Jellies, i => Go("JellyLocked" + i, room.transform));
            room.JellyAdIcons = Many(Jellies, i => Go("AdIcon", room.JellyToggles[i].transform));
            room.JellyIcon = Many(Jellies, i => Go("Icon", room.JellyToggles[i].transform).AddComponent<Image>());
            room.JellyUnlockHeights = Many(Jellies, i => Go("UnlockHeight", room.JellyUnlocks[i].transform).AddComponent<TextMeshProUGUI>());
            // Colour toggles follow the jelly pattern and call OnToggleColor with their index.
            room.ColorToggles = Many(Colours, i => NewToggle("Color" + i, room, "OnToggleColor", i));
            room.ColorUnlocks = Many(Colours, i => Go("ColorLocked" + i, room.transform));
            room.ColorAdIcons = Many(Colours, i => Go("AdIcon", room.ColorToggles[i].transform));
            room.UnlockFx = Fx("UnlockFx", room.transform);
            Fill(room);
            OnClick(room.CloseButton, room.OnButtonPressed, room.OnClose);
            Register(room);

            RatingNotification rating = NotificationPrefab<RatingNotification>("Notification_Rating");
            // Later runs OnLater, then hides the notification and destroys it after the
            // notification's out-animation delay.
            OnClick(NewButton("LaterButton", rating.transform), rating.OnLater, HideButton(rating));
            OnClick(NewButton("RateButton", rating.transform), rating.RateGame);
            Register(rating);

            GameServiceNotification connect = NotificationPrefab<GameServiceNotification>("Notification_ConnectToService");
            Fill(connect);
            connect.WaitingPanel.SetActive(false);
            OnClick(connect.ConnectButton, connect.OnButtonPressed, connect.OnSignIn);
            OnClick(connect.LaterButton, connect.OnButtonPressed, connect.OnLater);
            Register(connect);

            TutorialNotification tutorial = NotificationPrefab<TutorialNotification>("Notification_Tutorial");
            Fill(tutorial);
            OnClick(NewButton("CloseButton", tutorial.transform), tutorial.OnClose);
            Register(tutorial);

            // Five notifications, including the plain Notification, are registered with no
            // buttons.
            foreach (string name in new[] { "Notification_ThankYou", "Notification_Record", "Notification_PurchasesRestored", "Notification_NoPurchases", "Notification" })
            {
                Register(NotificationPrefab<UINotification>(name));
            }
            // Its single button only hides and destroys the notification.
            UINotification withButton = NotificationPrefab<UINotification>("Notification_Button");
            OnClick(NewButton("Button", withButton.transform), HideButton(withButton));
            Register(withButton);
        }

        /// <summary>A notification prefab's root: its own element (out animation 0.25 s) and a title text.</summary>
        private static T NotificationPrefab<T>(string _name) where T : Component
        {
            GameObject root = Go(_name);
            UIElement element = root.AddComponent<UIElement>();
            element.elementName = _name;
            // 0.25 s is the out-animation time set on the notification's container element.
            element.outAnimationsTimeAndDelay = 0.25f;
            UINotification notification = root.AddComponent<UINotification>();
            notification.notificationContainer = element;
            notification.title = Go("Title", root.transform);
            notification.title.AddComponent<TextMeshProUGUI>();
            // When T is UINotification, the component added above is returned rather than a second
            // one. Otherwise T is added beside it, e.g. a ShopNotification on the same root.
            return root.GetComponent<T>() ?? root.AddComponent<T>();
        }

        private static void Register(Component _notification)
        {
            // The key is UI/ followed by the root object's name, e.g. UI/Notification_Shop.
            Engine.AddResource("UI/" + _notification.name, _notification.gameObject);
        }

        private static UnityAction HideButton(Component _notification)
        {
            // Each call adds one HideNotification to the root, points it at the root's
            // UINotification and returns its Hide as the click action.
            HideNotification hide = _notification.gameObject.AddComponent<HideNotification>();
            hide.Notification = _notification.GetComponent<UINotification>();
            return hide.Hide;
        }

        private static GameObject Element(string _name, Transform _parent)
        {
            GameObject go = Go(_name, _parent);
            // elementName equals the object's name, and that is the name Switch and the UIManager
            // calls use to show and hide the element.
            go.AddComponent<UIElement>().elementName = _name;
            return go;
        }

        private static Button NewButton(string _name, Transform _parent)
        {
            return Go(_name, _parent).AddComponent<Button>();
        }

        /// <summary>A toggle whose changes call _method of _target with its index as text.</summary>
        private static GameObject NewToggle(string _name, MonoBehaviour _target, string _method, int _index)
        {
            GameObject go = Go(_name, _target.transform);
            StringCall call = go.AddComponent<StringCall>();
            call.Target = _target;
            call.Method = _method;
            call.Argument = _index.ToString();
            // The toggle passes its bool to OnValueChanged, which ignores it, so the method runs
            // on every change, on or off.
            go.AddComponent<Toggle>().onValueChanged.AddListener(call.OnValueChanged);
            return go;
        }

        private static void OnClick(Button _button, params UnityAction[] _calls)
        {
            foreach (UnityAction call in _calls)
            {
                // Listeners go on in argument order and are called in that order.
                _button.onClick.AddListener(call);
            }
        }

        /// <summary>A click that calls _method of _target with a text argument (the button's id).</summary>
        private static void OnClick(Button _button, MonoBehaviour _target, string _method, string _argument)
        {
            StringCall call = _button.gameObject.AddComponent<StringCall>();
            call.Target = _target;
            call.Method = _method;
            call.Argument = _argument;
            // Delegate.CreateDelegate runs at each click and needs an instance method of Target
            // that takes one string, or it throws.
            _button.onClick.AddListener(call.Invoke);
        }

        /// <summary>Hides one element, shows another (either may be null) and sends the game event.</summary>
        private static UnityAction Switch(string _hide, string _show, string _gameEvent)
        {
            return () =>
            {
                // Null names are skipped, but the game event is always sent, as for the
                // extra-heart buttons that only hide.
                if (_hide != null)
                {
                    UIManager.HideUiElement(_hide);
                }
                if (_show != null)
                {
                    UIManager.ShowUiElement(_show);
                }
                UIManager.SendGameEvent(_gameEvent);
            };
        }

        private static void Listen(GameObject _listeners, string _gameEvent, System.Action<string> _onEvent)
        {
            // Each listener is its own UITrigger on the shared object. A null event name means
            // dispatchAll, and any other name limits the trigger to that event.
            UITrigger trigger = _listeners.AddComponent<UITrigger>();
            trigger.gameEvent = _gameEvent;
            trigger.dispatchAll = _gameEvent == null;
            trigger.onTriggerEvent = _onEvent;
        }
    }
}
