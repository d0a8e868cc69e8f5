/*
 * Drives the extra-heart offer during play, reacting to three game event strings and ignoring any
 * other. Opening pauses the game and spins the heart. Accepting shows a rewarded ad; on success
 * the heart shakes, is added to the player and the panel closes. An ad failure or a close event
 * unpauses and stops the tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using DG.Tweening;
using I2.Loc;


namespace CannonRun
{
	public class GetHeartPanel : MonoBehaviour 
	{            
        public GameObject HeartAsset;
        public GameObject TakeHeartFx;
        public Button ContinueButton;
        public Button GetHeartButton;
        public GameObject Title;
        public float SpinTime;

        /// <summary>
        /// The heart's scale is captured in Awake and restored on close, since the shake tween
        /// changes it.
        /// </summary>
        private Vector3 m_originalScale;



        public void OnGameEvent(string _gameEvent)
        {
            if (_gameEvent == "OpenExtraHeartMenu")
            {
                OnUITriggerOpen();
                return;
            }

            if (_gameEvent == "ShowRewardedAd")
            {
                if (!UIManager.gamePaused)
                    UIManager.TogglePause();

                AdMediation.Instance.ShowRewardedAd(RewardedAdDone);
                return;
            }

            if (_gameEvent == "CloseExtraHeartMenu")
            {
                OnUITriggerClose();
                return;
            }
        }

        /// <summary>
        /// Does nothing once the player is dead. The spin loops forever in late update, independent
        /// of time scale so it keeps turning while paused. It is tagged HeartSpin so the close can
        /// kill it.
        /// </summary>
        private void OnUITriggerOpen()
        {
            if (Game.Instance.Player.Dead)
                return;

            if (!UIManager.gamePaused)
                UIManager.TogglePause();           

            Title.gameObject.SetActive(true);
            ContinueButton.gameObject.SetActive(true);
            GetHeartButton.gameObject.SetActive(true);

            TakeHeartFx.SetActive(false);
            HeartAsset.transform.DORotate(Vector3.up * 360f, SpinTime, RotateMode.FastBeyond360).SetId("HeartSpin").SetEase(Ease.Linear).SetUpdate(UpdateType.Late, true).SetLoops(-1, LoopType.Restart);
        }

        private void OnUITriggerClose()
        {
            if (UIManager.gamePaused)
                UIManager.TogglePause();            

            // Both tagged tweens are killed with complete set to true. Scale and rotation are then
            // reset explicitly.
            DOTween.Kill("HeartSpin", true);
            DOTween.Kill("HeartShake", true);
            HeartAsset.transform.localScale = m_originalScale;
            HeartAsset.transform.eulerAngles = Vector3.zero;
        }

        private void ShowHeart()
        {          
            Title.gameObject.SetActive(false);
            ContinueButton.gameObject.SetActive(false);
            GetHeartButton.gameObject.SetActive(false);

            HeartAsset.transform.DOShakeScale(1.5f, 2.5f, 10, 90f).SetId("HeartShake").SetUpdate(UpdateType.Late, true).OnComplete(OnCompleteShowHeart);
            TakeHeartFx.SetActive(true);
            TakeHeartFx.GetComponentInChildren<ParticleSystem>().Play();
        }

        private void OnCompleteShowHeart()
        {
            // The heart is granted only after the shake finishes. The UI element is then hidden
            // and OnUITriggerClose unpauses the game.
            Game.Instance.Player.AddHeart();
            UIManager.HideUiElement("GetExtraHeart");
            OnUITriggerClose();
        }

        private void Awake()
        {
            m_originalScale = HeartAsset.transform.localScale;
        }

        private void RewardedAdDone(bool _success)        
        {                        
            if (_success)
            {
                UIManager.ShowUiElement("GetExtraHeart");
                ShowHeart();
                return;
            }            

            OnUITriggerClose();
        }
	}
}
