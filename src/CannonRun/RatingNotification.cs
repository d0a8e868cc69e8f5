/*
 * Handles the two choices on the rating popup. "Later" bumps a saved counter. "Rate" opens this
 * app's store page and sets the counter to the player's rating threshold. Either way, the UI is
 * unpaused if it was paused.
 */
namespace CannonRun
{
    using UnityEngine;

    public class RatingNotification : MonoBehaviour
    {
        public void OnLater()
        {
            var player = Singleton<Game>.Instance.Player;
            // Counts how many times the player postponed; the value is saved at once.
            player.PersistentData.RatingPopup++;
            player.Save();
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RatingLater", string.Empty, 1L);
            Hide();
        }

        public void RateGame()
        {
            Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
            var player = Singleton<Game>.Instance.Player;
            // Setting the counter to the threshold marks the rating as done.
            player.PersistentData.RatingPopup = player.AmountForRating;
            player.Save();
            Singleton<Game>.Instance.HideAllNotifications();
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RatingLinkClicked", string.Empty, 1L);
            Hide();
        }

        private void Hide()
        {
            if (DoozyUI.UIManager.gamePaused) DoozyUI.UIManager.TogglePause();
        }
    }
}
