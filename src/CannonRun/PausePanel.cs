/*
 * Locks all three pause-menu buttons when one is pressed, then unlocks them after a delay. This
 * stops a second press from landing during the transition the first one started.
 */
namespace CannonRun
{
    using DG.Tweening;
    using UnityEngine.UI;

    public class PausePanel : UnityEngine.MonoBehaviour
    {
        public Button MainMenuButton;
        public Button SettingsButton;
        public Button ContinueButton;

        public void OnButtonPress()
        {
            SetButtonState(false, 1f);
        }

        public void SetButtonState(bool _enable, float _resetDelay)
        {
            MainMenuButton.interactable = _enable;
            SettingsButton.interactable = _enable;
            ContinueButton.interactable = _enable;
            // Re-enabling ends here. Disabling always schedules a re-enable after _resetDelay; on
            // each call, so repeated presses queue several.
            if (_enable == true) return;
            DOVirtual.DelayedCall(_resetDelay, () =>
            {
                SetButtonState(true, 0f);
            });
        }
    }
}
