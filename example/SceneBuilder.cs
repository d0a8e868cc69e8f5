// The example scene: what CannonRun's Unity scene holds, built in code with blank placeholders for art.
namespace CannonRun.Example
{
    using System;
    using System.Reflection;
    using Com.LuisPedroFonseca.ProCamera2D;
    using DarkTonic.MasterAudio;
    using GarneRa;
    using UnityEngine;

    /// <summary>The built scene's main objects, for the host and the tests.</summary>
    public sealed class BuiltScene
    {
        /// <summary>
        /// Build fills these fields; Player, Level and Background are also stored in Game's own
        /// fields, so the host and the game refer to the same instances.
        /// </summary>
        public Game Game;
        public Player Player;
        public EndlessLevel Level;
        public EndlessBackground Background;
        public Camera Camera;
        public GameObject UI;
        public TorvaTec.UI.MainMenuPanel MainMenu;
        public InGameHud Hud;
        public PausePanel Pause;
        public SettingsPanel Settings;
        public TestSaveGamePanel SaveTest;
        public FeedbackPanel Feedback;
        public ResultPanel Result;
        public GetHeartPanel ExtraHeart;
    }

    /// <summary>
    /// Builds the scene and registers the prefabs, sounds and playlists it uses, on an engine just reset; the host
    /// then calls Engine.LoadScene. A standard cannon's shot (force 600 on a jelly of mass 1: 12 m/s, 7.3 m high)
    /// reaches a cannon 5 m above it (or 3.5 m above, the gap between level parts); the start cannon's (1500:
    /// 30 m/s, 46 m high) reaches the first level part, 40 m up.
    /// </summary>
    public static partial class SceneBuilder
    {
        /// <summary>
        /// Every standard cannon keeps this force; Build gives only the start cannon
        /// StartCannonForce instead.
        /// </summary>
        public const float CannonForce = 600f;
        public const float StartCannonForce = 1500f;
        /// <summary>
        /// Sizes the jelly sprites, fresnel values and jelly meshes (plus one helmet mesh), and
        /// matches the five entries of Player.JellyUnlockHeight and DifficultyFactors; Colours
        /// likewise matches the six of ColorUnlockHeight.
        /// </summary>
        public const int Jellies = 5;
        public const int Colours = 6;

        /// <summary>
        /// The assembly that holds the game's types; Fill touches only fields declared there and
        /// recurses only into components from it.
        /// </summary>
        private static readonly Assembly s_game = typeof(Game).Assembly;

        /// <summary>
        /// Order matters: audio is registered before the PlaylistController names its start
        /// playlist, the camera exists before BuildPlayer adds the player as its target, and the UI
        /// exists before Game.UIContainer takes it.
        /// </summary>
        public static BuiltScene Build()
        {
            BuiltScene scene = new BuiltScene();
            Game game = scene.Game = Go("Game").AddComponent<Game>();
            // Registers "menu playlist", which the PlaylistController below names as its start
            // playlist.
            RegisterAudio();
            RegisterResources(game);
            PlaylistController playlist = game.PlaylistController = Go("PlaylistController").AddComponent<PlaylistController>();
            playlist.startPlaylistName = "menu playlist";
            // Takes the playlist so AudioSystem gets it directly rather than searching the scene
            // for one.
            BuildManagers(playlist);
            scene.Camera = BuildCamera();
            BuildUI(scene);
            game.UIContainer = scene.UI;
            // Parented under Game with worldPositionStays false, so its local position stays as
            // Standard placed it.
            Cannon start = Standard(0f, 0f);
            start.name = "StartCannon";
            start.Force = StartCannonForce;
            start.transform.SetParent(game.transform, false);
            // Needs the camera, because BuildPlayer looks up its ProCamera2D to follow the player.
            game.Player = scene.Player = BuildPlayer(scene.Camera);
            game.EndlessLevel = scene.Level = BuildLevel();
            game.EndlessBackground = scene.Background = BuildBackground();
            return scene;
        }

        private static void RegisterAudio()
        {
            // Each of these sound groups is added at volume 0.5.
            foreach (string sound in new[] { "Banner", "unlockJuicemeter", "Crackboxes", "bing", "eatFruit", "falling", "loadCannon", "Shot", "Swoosh", "klonk", "playerDies", "transformIntoHelmet", "TransformIntoPlayer" })
            {
                MasterAudio.AddSoundGroup(sound, 0.5f);
            }
            // Added apart from the loop: full volume and an extra true argument that the other
            // groups do not get.
            MasterAudio.AddSoundGroup("pouringJuice", 1f, true);
            MasterAudio.AddPlaylist("menu playlist", new MusicSetting("Menu Theme", 96f));
            MasterAudio.AddPlaylist("game playlist", new MusicSetting("Run Theme 1", 120f), new MusicSetting("Run Theme 2", 110f));
            MasterAudio.AddPlaylist("superfruit playlist", new MusicSetting("Super Fruit", 60f));
        }

        private static void BuildManagers(PlaylistController _playlist)
        {
            GameServiceManager services = Go("GameServiceManager").AddComponent<GameServiceManager>();
            services.GooglePlayIcon = Blank();
            services.GameCenterIcon = Blank();
            services.GameCircleIcon = Blank();
            Go("AchievementManager").AddComponent<AchievementManager>();
            Go("LeaderboardManager").AddComponent<LeaderboardManager>();
            Go("SaveGameManager").AddComponent<SaveGameManager>().SaveIcon = new Texture2D(1, 1);
            AudioSystem audio = Go("AudioSystem").AddComponent<AudioSystem>();
            audio.Bpm = 120f;
            // Set here so GetSongPosition reads this controller instead of looking one up with
            // FindObjectOfType.
            audio.Playlist = _playlist;

            AdMediation ads = Go("AdMediation").AddComponent<AdMediation>();
            ads.RewardedAds = Go("RewardedAds", ads.transform).AddComponent<RewardedAds>();
            // Created inactive under its ads component, and likewise for the interstitial one
            // below.
            ads.RewardedAds.DummyScreen = Go("DummyScreen", ads.RewardedAds.transform, false);
            ads.InterstitialAds = Go("InterstitialAds", ads.transform).AddComponent<InterstitialAds>();
            ads.InterstitialAds.DummyScreen = Go("DummyScreen", ads.InterstitialAds.transform, false);

            InAppPurchasesManager store = Go("InAppPurchasesManager").AddComponent<InAppPurchasesManager>();
            store.ProductIdsConsumable = new[] { "cannonrun.hearts_small", "cannonrun.hearts_medium", "cannonrun.hearts_large", "cannonrun.helmets" };
            store.ProductIdsNonConsumable = new[] { "cannonrun.double_juice", "cannonrun.jelly_friends" };
            // The store's catalogue: what the store answers as each product's price.
            foreach ((string id, decimal price) in new[] { ("hearts_small", 0.99m), ("hearts_medium", 1.99m), ("hearts_large", 4.99m), ("helmets", 2.99m), ("double_juice", 3.49m), ("jelly_friends", 5.99m) })
            {
                // With the "cannonrun." prefix each key equals one id in the two product arrays
                // above, so all six products get a price.
                UnityEngine.Purchasing.UnityPurchasing.Prices["cannonrun." + id] = price;
            }

            // The enum's NUM member counts the pickup types, so fruit colours, meshes and sprites
            // get one entry per type.
            int fruits = (int)Pickup.PickupType.NUM;
            GraphicsManager graphics = Go("GraphicsManager").AddComponent<GraphicsManager>();
            graphics.BarrelColors = Colors(4);
            graphics.FruitColors = Colors(fruits);
            graphics.BG_Material = Mat("Background");
            graphics.BG_Colors = Colors(4);
            // Casting each index back to the enum names every mesh after its pickup type.
            graphics.FruitMesh = Many(fruits, i => new Mesh { name = ((Pickup.PickupType)i).ToString() });
            graphics.FruitSprite = Many(fruits, _ => Blank());
            graphics.JellySprites = Many(Jellies, _ => Blank());
            graphics.ColorSprite = Blank();
            // Index 0 to 4 gives "Jelly0" to "Jelly4"; index Jellies (5) gives "Helmet", so the
            // array holds Jellies + 1 meshes.
            graphics.PlayerCharacters = Many(Jellies + 1, i => new Mesh { name = i < Jellies ? "Jelly" + i : "Helmet" });
            // Rises by 0.1 per jelly: 0.4, 0.5, 0.6, 0.7, 0.8.
            graphics.FresnelValues = Many(Jellies, i => 0.4f + 0.1f * i);
            graphics.PlayerMaterials = Many(3, _ => Mat("Jelly"));
            graphics.JellyColors = Colors(Colours);
            graphics.FresnelColors = Colors(Colours);
            graphics.DefaultMaterial = Mat("Default");

            BonusStarMeter meter = Go("BonusStarMeter").AddComponent<BonusStarMeter>();
            meter.BonusMeterStar = Go("BonusMeterStar", meter.transform);
        }

        private static Camera BuildCamera()
        {
            GameObject go = Go("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 8f;
            // The camera climbs with the jelly but stays centred on the column of cannons (the backgrounds are
            // laid out around x 0).
            go.AddComponent<ProCamera2D>().FollowHorizontal = false;
            go.AddComponent<ProCamera2DForwardFocus>();
            go.AddComponent<ProCamera2DShake>();
            return camera;
        }

        private static Player BuildPlayer(Camera _camera)
        {
            GameObject go = Go("Player");
            go.AddComponent<SphereCollider>().radius = 0.5f;
            go.AddComponent<Rigidbody>().mass = 1f;
            Player player = go.AddComponent<Player>();
            player.StandardRewardedadHearts = 2;
            player.StandardRewardedadAims = 1;
            player.MultipliersForStar = 2;
            player.HelmetStrength = 1;
            player.HelmetCooldownTime = 10f;
            player.HelmetStartCooldownTime = 3f;
            player.HelmetTime = 5f;
            player.HelmetFallHeight = 15f;
            player.NormalFallHeight = 10f;
            player.PlayTimeForRating = 20;
            player.AmountForRating = 3;
            player.PlayTimeForConnectionRequest = 3;
            player.AmountForConnectionRequest = 3;
            player.MinPickupsUnlockedForDailyReward = 3;
            // 24 * 60 * 60 * 1000 = 86,400,000, one day in milliseconds; the L literal makes the
            // product a long.
            player.NextDailyReward = 24L * 60 * 60 * 1000;
            player.DailyReward = 1;
            player.GameServiceConnectReward = 5;
            player.MaxLostHeartsToSpecialOffer = 3;
            // Five entries, one per jelly (Jellies); ColorUnlockHeight below has six, one per
            // colour (Colours).
            player.JellyUnlockHeight = new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] { -1, 50, 150, 300, 500 };
            player.ColorUnlockHeight = new CodeStage.AntiCheat.ObscuredTypes.ObscuredInt[] { -1, 25, 100, 200, 400, 750 };
            player.DifficultyFactors = new[] { 1f, 0.9f, 0.8f, 0.7f, 0.6f };
            player.MainMenuCamPos = -10f;
            player.StartGameCamPos = -12f;

            // The visual and its children hang under the Player object, so they move with its
            // rigidbody.
            PlayerVisual visual = player.Visual = Go("Visual", go.transform).AddComponent<PlayerVisual>();
            visual.PlayerAsset = Go("PlayerAsset", visual.transform);
            visual.PlayerAsset.AddComponent<Animator>();
            visual.MeshRenderer = visual.PlayerAsset.AddComponent<SkinnedMeshRenderer>();
            visual.MeshRenderer.sharedMaterials = new[] { Mat("JellyFace"), Mat("Jelly") };
            visual.TrailRenderer = Go("Trail", visual.transform).AddComponent<TrailRenderer>();
            visual.TrailRenderer.sharedMaterial = Mat("Trail");
            visual.PaintSplat = Go("PaintSplat", visual.transform);
            visual.PaintSplat.AddComponent<Projector>().material = Mat("Splat");
            visual.DieFX = Fx("DieFX", visual.transform);
            visual.ChangePlayerFX = Fx("ChangePlayerFX", visual.transform);

            TrajectoryVisual trajectory = Go("Trajectory").AddComponent<TrajectoryVisual>();
            // Twelve points under the Trajectory object, each given a blank sprite so it can
            // render.
            trajectory.TrajectoryPoints = Many(12, i =>
            {
                GameObject point = Go("Point" + i, trajectory.transform);
                point.AddComponent<SpriteRenderer>().sprite = Blank();
                return point.transform;
            });
            // The player and its visual share this one TrajectoryVisual instance.
            visual.Trajectory = player.TrajectoryVisual = trajectory;
            player.PlayerControl = Go("PlayerControl").AddComponent<PlayerControl>();
            // Makes the camera follow the player; the camera's ProCamera2D was added in
            // BuildCamera.
            _camera.GetComponent<ProCamera2D>().AddCameraTarget(go.transform);
            return player;
        }

        private static EndlessLevel BuildLevel()
        {
            EndlessLevel level = Go("EndlessLevel").AddComponent<EndlessLevel>();
            level.TutorialLevelPrefabs = TutorialParts();
            level.LevelPartPrefabs = LevelParts();
            level.HeightLevels = new[] { 100, 250, 500, 1000 };
            level.AimProbability = 0.1f;

            // The count-down banners stand between the start cannon and the first part, outside the level
            // (DestroyAllLevelParts removes the level's children).
            Transform start = Go("StartBanners").transform;
            // Index 0, 1, 2 gives "CountDown3" at y 10, "CountDown2" at y 20 and "CountDown1" at y
            // 30, all under StartBanners at the origin.
            level.StartBanners = Many(3, i => Banner(Go("CountDown" + (3 - i), start, 0f, 10f * (i + 1)).transform));

            HeightSign sign = Go("HeightSign").AddComponent<HeightSign>();
            sign.Distance = 50;
            Fill(sign);
            // Fill runs before Template, so the prefab already holds its blank children.
            level.HeightSignPrefab = Template(sign);
            // Each callback sets the banner's Visual before Fill runs, so Fill finds that field
            // set and skips it.
            level.RecordBannerPrefab = BannerPrefab<RecordBanner>(b => b.Visual = Banner(b.transform));
            level.FruityBannerPrefab = BannerPrefab<FruityBanner>(b => b.Visual = Banner(b.transform));
            level.JellyBannerPrefab = BannerPrefab<JellyBanner>(b => b.Visual = Banner(b.transform));
            level.ColorBannerPrefab = BannerPrefab<ColorBanner>(b => b.Visual = Banner(b.transform));
            return level;
        }

        private static T BannerPrefab<T>(Action<T> _setVisual) where T : MonoBehaviour
        {
            T banner = Go(typeof(T).Name).AddComponent<T>();
            // Runs before Fill, so the visual set here is kept and not replaced by a blank child.
            _setVisual(banner);
            Fill(banner);
            return Template(banner);
        }

        /// <summary>A banner the player flies through: the trigger beside BannerVisuals, which hears it.</summary>
        private static BannerVisuals Banner(Transform _parent)
        {
            GameObject go = Go("Visual", _parent);
            BannerVisuals banner = go.AddComponent<BannerVisuals>();
            // The trigger sits on the same object as BannerVisuals and is 20 m wide, so a player
            // anywhere across the column passes through it without colliding.
            banner.BannerTrigger = go.AddComponent<BoxCollider>();
            banner.BannerTrigger.isTrigger = true;
            banner.BannerTrigger.size = new Vector3(20f, 1f, 2f);
            banner.BannerAsset = Go("BannerAsset", go.transform);
            banner.BannerAsset.AddComponent<MeshRenderer>().sharedMaterial = Mat("Banner");
            banner.Particles = Fx("Particles", go.transform);
            banner.Icons = Many(2, i => Go("Icon" + i, go.transform).AddComponent<SpriteRenderer>());
            // Runs after the explicit fields are set, so only fields still left empty get blank
            // children.
            Fill(banner);
            return banner;
        }

        /// <summary>Three tiles of 16 x 24 m, each placed by its top-left corner, behind the level (z 10).</summary>
        private static EndlessBackground BuildBackground()
        {
            EndlessBackground background = Go("EndlessBackground").AddComponent<EndlessBackground>();
            background.BackgroundSizeX = 16f;
            background.BackgroundSizeY = 24f;
            background.Backgrounds = Many(3, i =>
            {
                GameObject tile = Go("Background" + i, background.transform);
                // Tile i has its top-left corner at x -8, y 24i: tile 0 covers y -24 to 0, tile 1
                // covers 0 to 24, tile 2 covers 24 to 48.
                tile.transform.position = new Vector3(-8f, i * 24f, 10f);
                BoxCollider bounds = tile.AddComponent<BoxCollider>();
                // The offset centres the bounds on the tile: with the corner at (-8, 0), the
                // centre is at (0, -12).
                bounds.center = new Vector3(8f, -12f, 0f);
                bounds.size = new Vector3(16f, 24f, 1f);
                BackgroundVariations variations = tile.AddComponent<BackgroundVariations>();
                // Variation0 starts active and Variation1 inactive; for the originals it is the
                // other way round.
                variations.Variations = Many(2, j => Go("Variation" + j, tile.transform, j == 0));
                variations.Originals = Many(2, j => Go("Original" + j, tile.transform, j != 0));
                return tile;
            });
            return background;
        }

        // ---- helpers ----

        private static GameObject Go(string _name, Transform _parent = null, bool _active = true)
        {
            GameObject go = new GameObject(_name);
            if (_parent != null)
            {
                // worldPositionStays false keeps the child at its parent's origin, so positions
                // set later are relative to the parent.
                go.transform.SetParent(_parent, false);
            }
            // Runs after parenting; a child made inactive stays inactive even when its parent is
            // active.
            go.SetActive(_active);
            return go;
        }

        private static GameObject Go(string _name, Transform _parent, float _x, float _y)
        {
            GameObject go = Go(_name, _parent);
            // A local position, so the placement is measured from _parent's origin with z 0.
            go.transform.localPosition = new Vector3(_x, _y, 0f);
            return go;
        }

        private static GameObject Fx(string _name, Transform _parent)
        {
            GameObject go = Go(_name, _parent);
            go.AddComponent<ParticleSystem>();
            return go;
        }

        /// <summary>Takes the tree out of the scene as a prefab.</summary>
        private static T Template<T>(T _component) where T : Component
        {
            Engine.MakePrefab(_component.gameObject);
            return _component;
        }

        /// <summary>
        /// Calls _make once per index, from 0 up; a count of 0 gives an empty array.
        /// </summary>
        private static T[] Many<T>(int _count, Func<int, T> _make)
        {
            T[] items = new T[_count];
            for (int i = 0; i < _count; i++)
            {
                items[i] = _make(i);
            }
            return items;
        }

        private static Color[] Colors(int _count)
        {
            // Each channel steps by a fixed amount and wraps at 1: i 0 gives (0.2, 0.5, 0.8); i 1
            // gives (0.57, 0.11, 0.63).
            return Many(_count, i => new Color((0.2f + 0.37f * i) % 1f, (0.5f + 0.61f * i) % 1f, (0.8f + 0.83f * i) % 1f, 1f));
        }

        private static Material Mat(string _name)
        {
            // A Standard-shader material named for its use, white with no texture offset.
            Material material = new Material(Shader.Find("Standard")) { name = _name };
            material.SetColor("_Color", Color.white);
            material.SetTextureOffset("_MainTex", Vector2.zero);
            return material;
        }

        private static Sprite Blank()
        {
            // A 1 by 1 texture with the pivot at its centre.
            return Sprite.Create(new Texture2D(1, 1), new Rect { x = 0f, y = 0f, xMax = 1f, yMax = 1f }, new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Gives each still-empty public field of the game's component that holds an object (GameObject,
        /// Transform, a control, a text, an effect...) a blank child named after the field, and sprites, meshes and
        /// materials a blank asset; the game's own components made so are filled the same way.
        /// </summary>
        private static void Fill(Component _owner)
        {
            foreach (FieldInfo field in _owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                // Skips fields declared outside the game's assembly and fields that already hold
                // an object; fields of non-object types give null from the cast and fall through,
                // but none of the branches below match them.
                if (field.DeclaringType.Assembly != s_game || field.GetValue(_owner) as UnityEngine.Object != null)
                {
                    continue;
                }
                object value = null;
                // Abstract component types are skipped, because AddComponent cannot make them.
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    GameObject child = Go(field.Name, _owner.transform);
                    // A GameObject field gets the child itself, a Transform field gets the child's
                    // transform, and any other component type is added to the child.
                    Component component = type == typeof(GameObject) ? null : type == typeof(Transform) ? child.transform : child.AddComponent(type);
                    if (component != null && type.Assembly == s_game)
                    {
                        // Recursion fills the new component's own fields in the same way;
                        // components from other assemblies are left as they come.
                        Fill(component);
                    }
                    // For a GameObject field the component is null, so the child itself is stored.
                    value = (object)component ?? child;
                }
                else if (type == typeof(Sprite))
                {
                    value = Blank();
                }
                else if (type == typeof(Mesh))
                {
                    value = new Mesh { name = field.Name };
                }
                else if (type == typeof(Material))
                {
                    value = Mat(field.Name);
                }
                // Fields of other types leave value null and are not written.
                if (value != null)
                {
                    field.SetValue(_owner, value);
                }
            }
        }
    }
}
