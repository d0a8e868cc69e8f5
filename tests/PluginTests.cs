/*
 * Checks that a tutorial notification shown through UIManager pauses the game and that closing it
 * resumes play and removes it. MakeTutorialPrefab builds the notification object, and the test
 * registers it as a resource under the same path it later gives to ShowNotification. The test
 * first builds the canvas, the service manager and the game, then loads and steps the scene. Only
 * after that does it show the notification, which it then finds among the children of the object
 * set as the game's UIContainer.
 */
namespace CannonRun.Tests
{
    using DoozyUI;
    using UnityEngine;
    using Xunit;

    /// <summary>
    /// The game's notifications through DoozyUI's UIManager.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// A tutorial notification prefab as the scene's Resources hold it: the notification on an element
        /// of its own, and the three contents SetTutorial picks from.
        /// </summary>
        private static GameObject MakeTutorialPrefab()
        {
            GameObject root = new GameObject("Notification_Tutorial");
            UIElement element = root.AddComponent<UIElement>();
            element.elementName = "Notification";
            // The notification's container is the element on the same root, so the notification,
            // its element and the tutorial all sit on one object.
            root.AddComponent<UINotification>().notificationContainer = element;
            TutorialNotification tutorial = root.AddComponent<TutorialNotification>();
            tutorial.GeneralContent = new GameObject("General");
            tutorial.StarContent = new GameObject("Stars");
            tutorial.HelmetContent = new GameObject("Helmet");
            // The three contents are parented under the root, so they are part of the same object
            // tree as the tutorial that references them.
            tutorial.GeneralContent.transform.SetParent(root.transform);
            tutorial.StarContent.transform.SetParent(root.transform);
            tutorial.HelmetContent.transform.SetParent(root.transform);
            return root;
        }

        [Fact]
        public void TutorialNotification_PausesOnAwakeAndUnpausesOnClose()
        {
            Host.Fresh();
            GameObject ui = new GameObject("UIContainer");
            ui.AddComponent<UICanvas>();
            new GameObject("GameServiceManager").AddComponent<GameServiceManager>();
            new GameObject("Game").AddComponent<Game>().UIContainer = ui;
            // The key must match the path passed to ShowNotification below.
            Engine.AddResource("UI/Notification_Tutorial", MakeTutorialPrefab());
            Engine.LoadScene();
            Engine.Step();

            // As EndlessLevel shows the tutorial on a cannon change: no lifetime, not queued.
            UIManager.ShowNotification("UI/Notification_Tutorial", -1f, false);
            TutorialNotification tutorial = ui.GetComponentInChildren<TutorialNotification>();
            tutorial.SetTutorial(TutorialNotification.TypeEnum.STARS);

            // The pause is in force straight after showing, with gamePaused set and timeScale at
            // zero. SetTutorial(STARS) leaves only the star content active.
            Assert.True(UIManager.gamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(tutorial.StarContent.activeSelf);
            Assert.False(tutorial.GeneralContent.activeSelf);

            // With no lifetime (-1), ten frames must leave the same instance in place, so the
            // notification does not close on its own.
            Engine.Step(10);
            Assert.Same(tutorial, ui.GetComponentInChildren<TutorialNotification>());

            tutorial.OnClose();
            Engine.Step();

            Assert.False(UIManager.gamePaused);
            Assert.Equal(1f, Time.timeScale);
            // OnClose takes one step to remove the tutorial. Passing true includes inactive
            // children, so a copy that was only hidden would still fail this check.
            Assert.Null(ui.GetComponentInChildren<TutorialNotification>(true));
        }
    }
}
