/*
 * Offers a heart reward for connecting to the platform game service and runs the sign-in flow.
 * OnSignIn shows a waiting panel and starts sign-in. SignInDone either reports a localized error
 * or reloads the player through STATE_LOAD. Update then grants the reward once that state has
 * ended. Choosing later raises the stored connect reward by one. A beat-synced pulse can scale the
 * heart container through a self-restarting DOTween punch.
 */
using UnityEngine;
using UnityEngine.UI;
using GameServices;
using TMPro;
using DG.Tweening;
using GarneRa;
using I2.Loc;
using DoozyUI;
using DarkTonic.MasterAudio;


namespace CannonRun
{
	public class GameServiceNotification : MonoBehaviour 
	{
        private const string SIGN_IN_ERROR_MESSAGE = "Player authentication failed! Check your settings";

        public Button ConnectButton;
        public Button LaterButton;
        public Image GooglePlayIcon;
        public Image GameCenterIcon;
        public Image GameCircleIcon;
        public TextMeshProUGUI NumRewardText;
        public GameObject HeartContainer;
        public GameObject WaitingPanel;

        private Tweener m_bpmTweenerBeat;
        private Transform m_beatTransform;

        /// <summary>
        /// The pending delayed re-enable is kept so a newer SetButtonState call or OnDestroy can
        /// cancel it.
        /// </summary>
        private Tween m_buttonEnabler;

        /// <summary>
        /// Set from OnSignIn until SignInDone. While it is true, Update waits even though the
        /// waiting panel is shown.
        /// </summary>
        private bool m_signingIn;



        public void OnButtonPressed()
        {
            SetButtonState(false, .5f);
        }

        /// <summary>
        /// Each disable kills the previous re-enable, so the latest delay wins. Example: a press
        /// schedules a re-enable after 0.5 s. A successful sign-in then calls with 10, killing that
        /// call, so the buttons stay off for 10 seconds.
        /// </summary>
        public void SetButtonState(bool _enable, float _resetDelay)
        {
            ConnectButton.interactable = _enable;
            LaterButton.interactable = _enable;

            if (_enable)
                return;

            if (m_buttonEnabler != null)
                m_buttonEnabler.Kill();
            m_buttonEnabler = DOVirtual.DelayedCall(_resetDelay, delegate()
            {
                SetButtonState(true, 0f);
            });
        }

        public void OnLater()
        {
            // This is saved at once so the raised reward survives a restart. Analytics records the
            // game state in which the choice was made.
            Game.Instance.Player.PersistentData.GameServiceConnectReward += 1;
            Game.Instance.Player.Save();

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Game Service Connect Later", Game.Instance.GameFsm.GetStateName(), 1);
            Game.Instance.HideAllNotifications();
        }

        public void OnSignIn()
        {                
            WaitingPanel.SetActive(true);
            m_signingIn = true;

            GameServiceManager.Instance.SignIn(SignInDone);                
        }

        /// <summary>
        /// On success the player is reloaded through STATE_LOAD; the reward is granted in
        /// Update once that state has ended.
        /// </summary>
        private void SignInDone(bool _success)
        {                
            m_signingIn = false;

            if (!_success)
            {                                            
                WaitingPanel.SetActive(false);

                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "SignIn To GameService failed", Game.Instance.GameFsm.GetStateName(), 1);
                GameServiceManager.Instance.ShowMessage(ScriptLocalization.Get(SIGN_IN_ERROR_MESSAGE), "Error");

                return;
            }

           
            // The buttons are held off for up to 10 seconds while the reload runs.
            Game.Instance.Player.ResetLoadingDone();        
            Game.Instance.GameFsm.SetState(Game.STATE_LOAD);
            SetButtonState(false, 10f);
        }

        private void Update()
        {        
            // Waits until the reload after sign-in has left STATE_LOAD.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_LOAD)
                return;

            // An active panel with m_signingIn cleared means sign-in succeeded, because the
            // failure path hides the panel.
            if (WaitingPanel.gameObject.activeSelf)
            {
                if (m_signingIn)
                    return;
                
                
                
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "SignIn To GameService successful", Game.Instance.GameFsm.GetStateName(), 1);

                // on Succes display new Window                       
                WaitingPanel.SetActive(false);

                Player player = Game.Instance.Player;
                PersistentPlayerData data = player.PersistentData;
                // Adds the reward shown in Awake to the hearts. It then sets the stored reward to
                // AmountForConnectionRequest, replacing any value built up by OnLater.
                data.Hearts += player.GameServiceConnectReward;
                data.GameServiceConnectReward = player.AmountForConnectionRequest;

                player.Save();                    

                player.UpdateAchievementsAndLeaderboards();
                
                Game.Instance.HideAllNotifications();              
                UIManager.ShowNotification("UI/Notification_ThankYou", 2f, true);        
            }
        }
        
        /// <summary>
        /// All three platform icons are hidden and only the Google Play one is shown. The reward is
        /// printed like "+3".
        /// </summary>
        private void Awake()
        {      
            GooglePlayIcon.gameObject.SetActive(false);
            GameCenterIcon.gameObject.SetActive(false);
            GameCircleIcon.gameObject.SetActive(false);                        

            GooglePlayIcon.gameObject.SetActive(true);  

            Player player = Game.Instance.Player;
            NumRewardText.text = "+" + player.GameServiceConnectReward.ToString();
        }

        /// <summary>
        /// Kills the pulse and the pending button re-enable so neither tween touches this panel
        /// after destruction.
        /// </summary>
        private void OnDestroy()
        {
            StopBeatPulse();            

            if (m_buttonEnabler != null)
                m_buttonEnabler.Kill();
        }

        /// <summary>
        /// Punches the container scale by 0.25 for 0.3 s, delayed to the next audio beat and run on
        /// unscaled time. On completion it restarts, giving a pulse every beat until StopBeatPulse.
        /// </summary>
        private void TriggerBeatPulse()
        {
            if (m_beatTransform != null)
            { 
                m_beatTransform.localScale = Vector3.one;
                m_beatTransform = null;
            }

            m_beatTransform = HeartContainer.transform;  
            m_beatTransform.localScale = Vector3.one;           

            m_bpmTweenerBeat = m_beatTransform.DOPunchScale(Vector3.one * .25f, .3f, 0, 1f).SetDelay(AudioSystem.Instance.GetTimeToNextBeat()).SetUpdate(true).SetRecyclable().OnComplete(delegate()
            {
                RestartTriggerBeat();
            });
        }

        private void RestartTriggerBeat()
        {
            StopBeatPulse();
            TriggerBeatPulse();
        }

        private void StopBeatPulse()
        {
            if (m_bpmTweenerBeat != null)
                m_bpmTweenerBeat.Kill();
            if (m_beatTransform != null)
                m_beatTransform.localScale = Vector3.one;
        }
	}
}
