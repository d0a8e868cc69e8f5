/*
 * Tests four small pieces of game code. They check the Enum counter behind the save-state
 * constants, the animation event that shakes the camera, resizing an image to its sprite's native
 * size, and the notification listener reacting to game events. Each test either loads the built
 * scene through Host or builds its objects by hand and then steps the Engine.
 */
namespace CannonRun.Tests
{
    using System.Linq;
    using CannonRun.Example;
    using Com.LuisPedroFonseca.ProCamera2D;
    using DoozyUI;
    using UnityEngine;
    using UnityEngine.UI;
    using Xunit;
    using Enum = GarneRa.utility.Enum;

    /// <summary>
    /// The small utilities the scene uses that no other job runs through: Enum ids, the animation event that
    /// shakes the camera, native-size images and the Doozy notification test listener.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void Enum_NumbersTheSaveStatesInOrder_AndRestartsFromInit()
        {
            // The six save-state constants are expected to be consecutive from 0, in the order
            // they are listed here.
            int[] states =
            {
                SaveGameManager.STATE_FETCH_CLOUD, SaveGameManager.STATE_LOAD_CLOUD, SaveGameManager.STATE_LOAD_LOCAL,
                SaveGameManager.STATE_LOADBACKUP_CLOUD, SaveGameManager.STATE_LOADBACKUP_LOCAL, SaveGameManager.STATE_IDLE,
            };
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, states);

            // Init(10) sets the counter and returns 10, and each later Inc adds one, giving 11 and
            // then 12.
            Assert.Equal(10, Enum.Init(10));
            Assert.Equal(11, Enum.Inc());
            Assert.Equal(12, Enum.Inc());
        }

        [Fact]
        public void AnimationEvent_ShakesTheMainCamera()
        {
            BuiltScene scene = Host.LoadScene();
            ProCamera2DShake shake = scene.Camera.GetComponent<ProCamera2DShake>();
            // The count is read before the call, so the test checks for exactly one added shake
            // rather than an absolute number.
            int shakes = shake.ShakeCount;

            // The event sits on a new object outside the camera's hierarchy, yet it still reaches
            // the camera's shake component.
            new GameObject("Animated").AddComponent<AnimationTimelineEvents>().ShakeCamera();

            Assert.Equal(shakes + 1, shake.ShakeCount);
        }

        [Fact]
        public void ResizeToNativeSize_SizesTheImageToItsSpriteOnStart()
        {
            Host.Fresh();
            GameObject icon = new GameObject("Icon");
            RectTransform rect = icon.AddComponent<RectTransform>();
            Image image = icon.AddComponent<Image>();
            image.sprite = Sprite.Create(new Texture2D(48, 32), new Rect { x = 0, y = 0, xMax = 48, yMax = 32 }, Vector2.zero);
            icon.AddComponent<ResizeToNativeSize>();
            Engine.LoadScene();
            // Right after the scene loads, sizeDelta is still zero because the resize waits for
            // Start, which runs on the first Step.
            Assert.Equal(Vector2.zero, rect.sizeDelta);

            Engine.Step();

            Assert.Equal(new Vector2(48, 32), rect.sizeDelta);
        }

        [Fact]
        public void NotificationTest_ShowsItsNotificationForEachKnownEventOnly()
        {
            BuiltScene scene = Host.LoadScene();

            // An event name the listener doesn't know creates no notification.
            UIManager.SendGameEvent("Something else");
            Assert.Empty(scene.UI.GetComponentsInChildren<UINotification>());

            UIManager.SendGameEvent("GetHeart");
            UIManager.SendGameEvent("Unlocked");
            // Each known event adds one notification clone under the UI.
            Assert.Equal(new[] { "Notification_Button(Clone)", "Notification(Clone)" },
                scene.UI.GetComponentsInChildren<UINotification>().Select(_n => _n.name));

            // The plain notification goes after its 2 s, the one with a button stays its 5 s.
            Host.Seconds(3f);
            Assert.Equal(new[] { "Notification_Button(Clone)" }, scene.UI.GetComponentsInChildren<UINotification>().Select(_n => _n.name));
        }
    }
}
