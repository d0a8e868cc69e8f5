/*
 * Drives game components frame by frame through the Engine and Host helpers, then checks what they
 * leave behind: time-scale toggling, particle cleanup, background tiles and looks, hierarchy
 * searches, material UV animation and a banner trigger. Each test resets with Host.Fresh, builds
 * its objects and only then calls Engine.LoadScene before stepping frames. The private builders at
 * the end make the camera, backgrounds, effects, banner and balls with fixed sizes, and the
 * asserted numbers depend on those sizes. Each step is 1/60 s, as the UV animation test's numbers
 * show.
 */
namespace CannonRun.Tests
{
    using System.Linq;
    using DarkTonic.MasterAudio;
    using UnityEngine;
    using Xunit;
    using AnimData = UNOShaderHelper.UNOShaderHelperData.UNOShaderAnimData;

    /// <summary>
    /// The game's utilities that live on the engine's loop: key input and time scale, coroutines and
    /// destruction, the camera's view, hierarchy searches, per-frame material animation and triggers.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void TimeFreeze_PTogglesTheTimeScaleAndRestoresTheOneFromBeforeTheFirstPress()
        {
            Host.Fresh();
            new GameObject("Freeze").AddComponent<TimeFreeze>();
            Engine.LoadScene();
            Time.timeScale = 0.5f;

            // Ten frames after a single press the scale still reads 0, so one press toggles once
            // and not on every frame that follows it.
            Engine.PressKey(KeyCode.P);
            Engine.Step(10);
            Assert.Equal(0f, Time.timeScale);

            Engine.PressKey(KeyCode.P);
            Engine.Step();
            Assert.Equal(0.5f, Time.timeScale);

            // Setting 2 while running does not replace the remembered scale. The pause and unpause
            // that follow return to 0.5, the value from before the first press.
            Time.timeScale = 2f;
            Engine.PressKey(KeyCode.P);
            Engine.Step();
            Engine.PressKey(KeyCode.P);
            Engine.Step();
            Assert.Equal(0.5f, Time.timeScale);
        }

        [Fact]
        public void DeactivateParticleSystem_RemovesTheObjectAtTheFirstHalfSecondCheckAfterItsParticlesDie()
        {
            Host.Fresh();
            GameObject destroyed = MakeEffect("Destroyed", false);
            GameObject pooled = MakeEffect("Pooled", true);
            Engine.LoadScene();

            // The lifetime is 0.7 s and the checks come every half second. Step 54 (0.9 s) is past
            // the lifetime but before the 1.0 s check, so both effects remain. The 6 further steps
            // reach that check.
            Engine.Step(54);
            Assert.True(destroyed != null);
            Assert.True(pooled.activeSelf);

            Engine.Step(6);
            Assert.True(destroyed == null);
            // OnlyDeactivate keeps the object alive and only turns it off.
            Assert.True(pooled != null);
            Assert.False(pooled.activeSelf);

            // Reactivated, the pooled effect runs the same cycle again: still on 0.9 s later and
            // off at 1.0 s.
            pooled.SetActive(true);
            Engine.Step(54);
            Assert.True(pooled.activeSelf);
            Engine.Step(6);
            Assert.False(pooled.activeSelf);
        }

        [Fact]
        public void BackgroundVariations_Shuffle_NeverSwapsWhileTheBackgroundIsOnScreen()
        {
            Host.Fresh();
            MakeCamera(0f);
            BackgroundVariations background = MakeBackground(0f, 3);
            Engine.LoadScene();

            // The camera at y = 0 sees y -5 to 5. That overlaps the background's span of y -20 to
            // 0, so the background is on screen and no shuffle may change a look.
            for (int i = 0; i < 10; i++)
            {
                background.Shuffle();
            }
            Assert.All(background.Originals, _go => Assert.True(_go.activeSelf));
            Assert.All(background.Variations, _go => Assert.False(_go.activeSelf));

            // Moved up, the background spans y 20 to 40, wholly above the camera's view. Each pair
            // must then show exactly one look, and across ten shuffles at least one variation must
            // appear.
            background.transform.position = new Vector3(0f, 40f, 0f);
            bool varied = false;
            for (int i = 0; i < 10; i++)
            {
                background.Shuffle();
                for (int j = 0; j < 3; j++)
                {
                    Assert.NotEqual(background.Originals[j].activeSelf, background.Variations[j].activeSelf);
                    varied |= background.Variations[j].activeSelf;
                }
            }
            Assert.True(varied);
        }

        [Fact]
        public void EndlessBackground_KeepsATileAboveAndBelowTheOneHoldingTheCamera()
        {
            Host.Fresh();
            Camera camera = MakeCamera(-10f);
            EndlessBackground endless = new GameObject("EndlessBackground").AddComponent<EndlessBackground>();
            endless.BackgroundSizeX = 10f;
            endless.BackgroundSizeY = 20f;
            endless.Backgrounds = Enumerable.Range(0, 3).Select(_i => MakeBackground(0f, 0).gameObject).ToArray();
            Engine.LoadScene();
            // StartLevel is called after LoadScene, once the three tiles and the camera exist.
            endless.StartLevel();

            // The climb goes -10, -3, 4 and so on up to 144 in steps of 7, which is smaller than a
            // tile's 20. Each frame, the tile holding the camera must have its top edge at or
            // above y and its bottom edge 20 lower. One tile must sit directly under it and one
            // directly over it.
            for (float y = -10f; y < 150f; y += 7f)
            {
                camera.transform.position = new Vector3(5f, y, -10f);
                Engine.Step();

                float current = endless.CurrentBackground.transform.position.y;
                Assert.InRange(y, current - 20f, current);
                float[] tiles = endless.Backgrounds.Select(_go => _go.transform.position.y).OrderBy(_t => _t).ToArray();
                Assert.Equal(new[] { current - 20f, current, current + 20f }, tiles);
            }

            // From y 144 the camera drops to -95 in one frame, and a single step must bring a tile
            // around it.
            camera.transform.position = new Vector3(5f, -95f, -10f);
            Engine.Step();
            Assert.InRange(-95f, endless.CurrentBackground.transform.position.y - 20f, endless.CurrentBackground.transform.position.y);

            // Restarted on tile 0, a jump below every tile, then a climb onto the next tile; then jumps onto a
            // tile's top edge and beside the tiles.
            endless.StartLevel();
            // 200 is a multiple of 20, so the camera sits exactly on a tile's top edge, which the
            // inclusive InRange accepts. x 15 is past the tiles' 0 to 10 width, and the asserts
            // check only y.
            foreach (Vector2 at in new[] { new Vector2(5f, -10f), new Vector2(5f, -50f), new Vector2(5f, -30f), new Vector2(5f, 200f), new Vector2(15f, 200f) })
            {
                camera.transform.position = new Vector3(at.x, at.y, -10f);
                Engine.Step();

                float current = endless.CurrentBackground.transform.position.y;
                Assert.InRange(at.y, current - 20f, current);
                float[] tiles = endless.Backgrounds.Select(_go => _go.transform.position.y).OrderBy(_t => _t).ToArray();
                Assert.Equal(new[] { current - 20f, current, current + 20f }, tiles);
            }
        }

        [Fact]
        public void GameObjectExtensions_SearchOwnThenLaterChildrenFirstAndFindOnlySceneRoots()
        {
            Host.Fresh();
            GameObject root = new GameObject("Root");
            Child(root, "First").AddComponent<BoxCollider>();
            GameObject deep = Child(Child(root, "Last"), "Deep");
            BoxCollider deepCollider = deep.AddComponent<BoxCollider>();
            Child(root, "Child");
            // This is a second root with the same name, made later, so FindSceneRoot must return
            // the first one.
            new GameObject("Root");
            // A prefab is not in the scene, so it must not be returned as a root.
            Engine.MakePrefab(new GameObject("Template"));
            Engine.LoadScene();

            // Deep sits under Last, the later child, and is returned ahead of First's collider
            // even though it is a level deeper.
            Assert.Same(deepCollider, GameObjectExtensions.GetComponentInChildrenAll<BoxCollider>(root));
            BoxCollider own = root.AddComponent<BoxCollider>();
            // Once the root has its own collider, that collider is returned ahead of any child's.
            Assert.Same(own, GameObjectExtensions.GetComponentInChildrenAll<BoxCollider>(root));
            Assert.Null(GameObjectExtensions.GetComponentInChildrenAll<SphereCollider>(root));

            Assert.Same(root, GameObjectExtensions.FindSceneRoot("Root"));
            // Child is under Root, so it is not a scene root.
            Assert.Null(GameObjectExtensions.FindSceneRoot("Child"));
            Assert.Null(GameObjectExtensions.FindSceneRoot("Template"));
        }

        [Fact]
        public void UNOShaderUVAnimate_ScrollsItsOwnMaterialCopyBySpeedTimesTime()
        {
            Host.Fresh();
            GameObject water = new GameObject("Water");
            Material shared = new Material(Shader.Find("UNOShader"));
            shared.SetTextureOffset("_MainTex", new Vector2(0.25f, 0f));
            water.AddComponent<MeshRenderer>().sharedMaterial = shared;
            UNOShaderHelper helper = water.AddComponent<UNOShaderHelper>();
            // With instantiate set to true, the scroll works on a copy of the material, so the
            // shared one keeps its 0.25 offset.
            AnimData scroll = new AnimData { AnimateUV = AnimData.AnimateUVs.Scroll, propertyName = "_MainTex", ScrollSpeed = new Vector2(0.5f, 0f), instantiate = true };
            AnimData rotate = new AnimData { AnimateUV = AnimData.AnimateUVs.Rotate, matrix = "_Rotation", RotateSpeed = 90f };
            // The collection initializer adds both entries to the existing animate list instead of
            // assigning a new list.
            helper.materialsList.Add(new UNOShaderHelper.UNOShaderHelperData { animate = { scroll, rotate } });
            UNOShaderUVAnimate animate = water.AddComponent<UNOShaderUVAnimate>();
            animate.compUNOShaderHelper = helper;
            Engine.LoadScene();

            // 30 steps of 1/60 s make 0.5 s. The copy's offset goes from 0.25 to 0.25 + 0.5 × 0.5
            // = 0.5, and the rotation reaches 90 × 0.5 = 45 degrees.
            Engine.Step(30);

            Material own = water.GetComponent<Renderer>().sharedMaterial;
            Assert.NotSame(shared, own);
            Assert.Equal(0.5f, own.GetTextureOffset("_MainTex").x, 4);
            Assert.Equal(0.25f, shared.GetTextureOffset("_MainTex").x);
            Assert.Equal(45f, rotate.UVRotate, 3);
        }

        [Fact]
        public void BannerVisuals_OnlyThePlayerFallingThroughItsTriggerSetsItOff()
        {
            Host.Fresh();
            MasterAudio.AddSoundGroup("Banner", 2f);
            BannerVisuals banner = MakeBanner();
            // Both balls are inside the trigger's x span of -2 to 2, and the stone starts 3 units
            // lower, so it falls through first. The 40-frame check shows that the stone sets
            // nothing off.
            MakeBall("Stone", new Vector3(-1f, 0f, 0f));
            MakeBall("Player", new Vector3(1f, 3f, 0f));
            Engine.LoadScene();
            banner.Init(BannerVisuals.TypeEnum.RECORD);

            Engine.Step(40);
            Assert.True(banner.BannerTrigger.enabled);
            Assert.False(MasterAudio.IsSoundGroupPlaying("Banner"));

            // By frame 70 the player has fallen through. The trigger is now off, the particles and
            // sound are on, and the animator is in PlayerPassing.
            Engine.Step(30);
            Assert.False(banner.BannerTrigger.enabled);
            Assert.True(banner.Particles.activeSelf);
            Assert.True(MasterAudio.IsSoundGroupPlaying("Banner"));
            Assert.True(banner.BannerAnimator.GetCurrentAnimatorStateInfo(0).IsName("PlayerPassing"));
        }

        /// <summary>A banner with a 4 x 1 trigger around y = -2 and its animators, art and particles.</summary>
        private static BannerVisuals MakeBanner()
        {
            GameObject go = new GameObject("Banner");
            go.transform.position = new Vector3(0f, -2f, 0f);
            BannerVisuals banner = go.AddComponent<BannerVisuals>();
            banner.BannerTrigger = go.AddComponent<BoxCollider>();
            banner.BannerTrigger.isTrigger = true;
            // Centred on the object at y = -2, the trigger covers x -2 to 2 and y -2.5 to -1.5.
            banner.BannerTrigger.size = new Vector3(4f, 1f, 1f);
            banner.BannerAsset = Child(go, "Asset");
            banner.BannerAsset.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Banner"));
            banner.BannerAnimator = banner.BannerAsset.AddComponent<Animator>();
            banner.BannerTextAnimator = Child(go, "Text").AddComponent<Animator>();
            banner.Particles = Child(go, "Particles");
            banner.Particles.AddComponent<ParticleSystem>();
            return banner;
        }

        private static void MakeBall(string _name, Vector3 _position)
        {
            GameObject ball = new GameObject(_name);
            ball.transform.position = _position;
            ball.AddComponent<SphereCollider>();
            ball.AddComponent<Rigidbody>();
        }

        private static GameObject MakeEffect(string _name, bool _onlyDeactivate)
        {
            GameObject effect = new GameObject(_name);
            effect.AddComponent<DeactivateParticleSystem>().OnlyDeactivate = _onlyDeactivate;
            // The 0.7 s lifetime falls between the 0.5 s and 1.0 s checks, and the cleanup test's
            // frame counts rely on that.
            effect.GetComponent<ParticleSystem>().startLifetime = 0.7f;
            return effect;
        }

        /// <summary>An orthographic main camera 10 high and 5.6 wide, looking at the z = 0 plane from x = 5.</summary>
        private static Camera MakeCamera(float _y)
        {
            // The MainCamera tag is what Unity's Camera.main looks up.
            GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = new Vector3(5f, _y, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            // Orthographic size is half the view height, so the view spans y - 5 to y + 5.
            camera.orthographicSize = 5f;
            return camera;
        }

        /// <summary>A 10 x 20 background whose position is its top-left corner, with pairs of looks.</summary>
        private static BackgroundVariations MakeBackground(float _y, int _pairs)
        {
            GameObject go = new GameObject("Background");
            go.transform.position = new Vector3(0f, _y, 0f);
            BoxCollider box = go.AddComponent<BoxCollider>();
            // Center (5, -10) and size 10 x 20 give bounds of x 0 to 10 and y -20 to 0 relative to
            // the object. This puts the object's position at the top-left corner.
            box.center = new Vector3(5f, -10f, 0f);
            box.size = new Vector3(10f, 20f, 1f);
            BackgroundVariations background = go.AddComponent<BackgroundVariations>();
            background.Originals = Enumerable.Range(0, _pairs).Select(_i => Child(go, "Original")).ToArray();
            background.Variations = Enumerable.Range(0, _pairs).Select(_i => Child(go, "Variation")).ToArray();
            // Variations start hidden so each pair shows its original, and the on-screen shuffle
            // test expects them to stay that way.
            background.Variations.ToList().ForEach(_v => _v.SetActive(false));
            return background;
        }

        private static GameObject Child(GameObject _parent, string _name)
        {
            GameObject child = new GameObject(_name);
            // Passing false keeps the child's local position at zero, so the child sits at the
            // parent's position instead of keeping its own world position.
            child.transform.SetParent(_parent.transform, false);
            return child;
        }
    }
}
