/*
 * A debug panel whose buttons delete save copies or write deliberately corrupted ones through
 * SaveGameManager, either one location and file name per button or all at once. Show fades the
 * panel in, and a tap outside any UI element fades it out and then deactivates it. The tap handler
 * is attached while the panel is enabled and removed in OnDisable.
 */
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using JetBrains.Annotations;
using UnityEngine;

namespace CannonRun
{
    public class TestSaveGamePanel : MonoBehaviour
    {
        /// <summary>
        /// Button ids; each button passes its id as a string to PressedButton. DEL buttons delete
        /// one copy, CRR buttons write a corrupted one, and BK marks the backup file.
        /// </summary>
        private const int BUTTON_DEL_ALL = 0;
        private const int BUTTON_DEL_BK_CLOUD = 1;
        private const int BUTTON_DEL_BK_PREF = 2;
        private const int BUTTON_DEL_BK_FILE = 3;
        private const int BUTTON_DEL_CLOUD = 4;
        private const int BUTTON_DEL_PREF = 5;
        private const int BUTTON_DEL_FILE = 6;
        private const int BUTTON_CRR_ALL = 7;
        private const int BUTTON_CRR_BK_CLOUD = 8;
        private const int BUTTON_CRR_BK_PREF = 9;
        private const int BUTTON_CRR_BK_FILE = 10;
        private const int BUTTON_CRR_CLOUD = 11;
        private const int BUTTON_CRR_PREF = 12;
        private const int BUTTON_CRR_FILE = 13;

        private CanvasGroup m_canvasGroup;

        /// <summary>
        /// Caches the CanvasGroup on first use, and restarts the fade from 0 on each call over 0.25
        /// seconds.
        /// </summary>
        public void Show(Vector3 _position)
        {
            if (m_canvasGroup == null)
                m_canvasGroup = GetComponent<CanvasGroup>();

            gameObject.SetActive(true);
            m_canvasGroup.alpha = 0;
            m_canvasGroup.DOFade(1, 0.25f);
        }

        // called after hitting one button
        public void PressedButton(string _button)
        {
            // int.Parse throws on text that is not a whole number, and ids without a case do
            // nothing. The player data is read before the switch, so every corrupt button writes
            // the live data.
            int buttonId = int.Parse(_button);
            PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
            switch (buttonId)
            {
                case BUTTON_DEL_ALL:
                    // Deletes nothing unless SaveGameManager is idle.
                    SaveGameManager.Instance.StartNewSaveGame();
                    break;
                case BUTTON_DEL_BK_CLOUD:
                    // Each delete shows a message, whether or not the copy was found.
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, true);
                    break;
                case BUTTON_DEL_BK_PREF:
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    break;
                case BUTTON_DEL_BK_FILE:
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.FILE_DATA, true);
                    break;
                case BUTTON_DEL_CLOUD:
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, true);
                    break;
                case BUTTON_DEL_PREF:
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    break;
                case BUTTON_DEL_FILE:
                    SaveGameManager.Instance.DeleteFile(SaveGameManager.SAVE_GAME_FILE, SaveGameManager.FILE_DATA, true);
                    break;
                case BUTTON_CRR_ALL:
                    // Cloud backup and file copies are written without star corruption; prefs
                    // copies and the cloud copy are written with it.
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, false);
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, true);
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.FILE_DATA, false);
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.FILE_DATA, false);
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    break;
                case BUTTON_CRR_BK_CLOUD:
                    // The star flag differs per button: the cloud backup and the main file copy
                    // are written with false, and the others with true.
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, false);
                    break;
                case BUTTON_CRR_BK_PREF:
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    break;
                case BUTTON_CRR_BK_FILE:
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.BACKUP_SAVE_GAME_FILE, SaveGameManager.FILE_DATA, true);
                    break;
                case BUTTON_CRR_CLOUD:
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.CLOUD_DATA, true);
                    break;
                case BUTTON_CRR_PREF:
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.PREFS_DATA, true);
                    break;
                case BUTTON_CRR_FILE:
                    SaveGameManager.Instance.SaveCorrupted(playerData, SaveGameManager.SAVE_GAME_FILE, SaveGameManager.FILE_DATA, false);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the panel is already inactive, and relies on Show having cached
        /// m_canvasGroup; deactivation waits for the fade to finish.
        /// </summary>
        public void Hide()
        {
            if (!gameObject.activeSelf)
                return;

            m_canvasGroup.DOFade(0, 0.25f).OnComplete(OnHideComplete);
        }

        private void OnHideComplete()
        {
            // Deactivating triggers OnDisable, which removes the tap handler.
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // The tap handler is subscribed after a 0.25s delay, so the tap that opened the panel
            // does not close it at once. OnDisable removes it again.
            DOVirtual.DelayedCall(0.25f, () =>
            {
                EasyTouch.On_SimpleTap += OnSimpleTap;
            });
        }

        private void OnDisable()
        {
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        private void OnSimpleTap(Gesture _gesture)
        {
            // Taps on UI, such as the panel's own buttons, are ignored, so only a tap elsewhere
            // hides the panel.
            if (_gesture.IsOverUIElement())
                return;
            Hide();
        }
    }
}
