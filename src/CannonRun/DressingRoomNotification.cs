/*
 * Runs the dressing room panel, where the player picks a jelly and a colour and watches new ones
 * unlock. Awake sets up the toggles from the player's persistent data. One second later
 * UnlockJellys reveals newly reached jellies one per second, then chains into UnlockColors, which
 * saves and re-enables the close button. Without JellyPackage, a new choice is parked in
 * m_newJellyId or m_newColorId while a rewarded ad plays. ShowRewardedAdDone then commits or
 * reverts it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using CodeStage.AntiCheat.Utils;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DoozyUI;


namespace CannonRun
{
    public class DressingRoomNotification : MonoBehaviour 
    {
        public Button CloseButton;
        public GameObject[] JellyToggles;
        public GameObject[] JellyUnlocks;
        public GameObject[] ColorToggles;
        public GameObject[] ColorUnlocks;
        public GameObject[] JellyAdIcons;
        public GameObject[] ColorAdIcons;
        public TextMeshProUGUI[] JellyUnlockHeights;
        public Image[] JellyIcon;
        public GameObject UnlockFx;

        /// <summary>
        /// These hold a choice waiting on the rewarded ad, with -1 meaning none. At most one is
        /// set, because each toggle handler clears the other before showing the ad.
        /// </summary>
        private int m_newJellyId = -1;
        private int m_newColorId = -1;


     	public void OnClose()
     	{
			Game.Instance.HideAllNotifications();
     		Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
            Game.Instance.Player.Visual.ChangePlayerMesh(Player.PlayerType.NORMAL);
     	}

        public void OnButtonPressed()
        {
            SetButtonState(false, 1f);
        }

        /// <summary>
        /// Disabling schedules a re-enable after _resetDelay seconds. The delayed call passes true
        /// with 0, which returns at the first check and does not reschedule. A delay of 0 or less
        /// leaves the button off until something else enables it.
        /// </summary>
        public void SetButtonState(bool _enable, float _resetDelay)
        {
            CloseButton.interactable = _enable;

            if (_enable)
                return;

            if (_resetDelay <= 0f)
                return;

            DOVirtual.DelayedCall(_resetDelay, delegate()
            {
                SetButtonState(true, 0f);
            });
        }

        /// <summary>
        /// _id arrives as text and is parsed as the toggle index, so non-numeric text throws. The
        /// method acts only when that toggle is switched on to a jelly other than the current one.
        /// </summary>
        public void OnToggleJelly(string _id)
        {
            int index = Int32.Parse(_id);

            if (!JellyToggles[index].GetComponent<Toggle>().isOn)
                return;

            Player player = Game.Instance.Player;

            if (index == player.PersistentData.SelectedJelly)
                return;

            m_newColorId = -1;
            m_newJellyId = index;

            // Without JellyPackage every change costs a rewarded ad. All toggles are locked so no
            // second choice can start while the ad runs.
            if (!player.PersistentData.JellyPackage)
            {
                EnableToggles(false);
                AdMediation.Instance.ShowRewardedAd(ShowRewardedAdDone);
                return;
            }

            player.PersistentData.SelectedJelly = index;
            player.Save();       
        }

        public void OnToggleColor(string _id)
        {
            int index = Int32.Parse(_id);

            if (!ColorToggles[index].GetComponent<Toggle>().isOn)
                return;       

            Player player = Game.Instance.Player;

            if (index == player.PersistentData.SelectedColor)
                return;

            // The colour is applied only after a successful ad; ShowRewardedAdDone reads the
            // pending index from m_newColorId.
            if (!player.PersistentData.JellyPackage)
            {
                AdMediation.Instance.ShowRewardedAd(ShowRewardedAdDone);       
                m_newJellyId = -1;       
                m_newColorId = index;
                return;
            }
            
            player.PersistentData.SelectedColor = index;

            SetJellyColor(index);       
            player.Save();
        }

        /// <summary>
        /// Both toggle handlers use this as their ad callback. On success it commits the pending
        /// jelly or colour, saves, and plays the heart animation that leads to the thank-you
        /// notification.
        /// </summary>
        private void ShowRewardedAdDone(bool _success)
        {
            EnableToggles(true);

            Player player = Game.Instance.Player;

            // On failure the stored jelly and colour toggles are switched back on. If the toggle
            // handlers run for this change, they return early because the index equals the stored
            // one, so no new ad starts.
            if (!_success)
            {
                JellyToggles[player.PersistentData.SelectedJelly].GetComponent<Toggle>().isOn = true;
                ColorToggles[player.PersistentData.SelectedColor].GetComponent<Toggle>().isOn = true;                    
                return;
            }
            

            if (m_newJellyId != -1)
            {
                if (!player.PersistentData.JellyPackage)
                {
                    // The ad marker moves from the new choice to the old one. Example: switching
                    // from jelly 0 to jelly 2 turns JellyAdIcons[0] on and JellyAdIcons[2] off.
                    JellyAdIcons[player.PersistentData.SelectedJelly].SetActive(true);
                    JellyAdIcons[m_newJellyId].SetActive(false);   
                }               
                player.PersistentData.SelectedJelly = m_newJellyId;
            }
            else if (m_newColorId != -1)
            {
                if (!player.PersistentData.JellyPackage)
                {
                    ColorAdIcons[player.PersistentData.SelectedColor].SetActive(true);
                    ColorAdIcons[m_newColorId].SetActive(false);   
                }   

                player.PersistentData.SelectedColor = m_newColorId;

                SetJellyColor(m_newColorId);
            }

            m_newColorId = -1;
            m_newJellyId = -1;

            player.Save();

            // includeInactive is true because HeartAnimation deactivates itself in Awake. After
            // 1.5 seconds it slides away and calls HeartAnimationDone.
            HeartAnimation heartAnimation = Game.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
            heartAnimation.PlayAnimation(HeartAnimationDone, 1.5f, false);        
        }

        private void HeartAnimationDone()    
        {
            UIManager.ShowNotification("UI/Notification_ThankYou", 2f, true);
        }


        /// <summary>
        /// The toggles are set up synchronously, and the unlock reveal waits one second through a
        /// DOTween delayed call.
        /// </summary>
        private void Awake()
        {
            InitJellys();
            InitColors();

            DOVirtual.DelayedCall(1f, delegate()
            {
                StartCoroutine(UnlockJellys());            
            });
        }

        /// <summary>
        /// Every slot is first locked and labelled with its unlock height; for example, 250 becomes
        /// "250 m".
        /// </summary>
        private void InitJellys()
        {
            Player player = Game.Instance.Player;

            // The selected toggle is switched on before the loop hides every toggle, so it is
            // already marked when it reappears.
            JellyToggles[player.PersistentData.SelectedJelly].GetComponent<Toggle>().isOn = true;

            for (int i = 0; i < JellyToggles.Length; ++i)
            {
                JellyUnlocks[i].SetActive(true);  
                JellyToggles[i].SetActive(false);           
                JellyUnlockHeights[i].text = player.JellyUnlockHeight[i].ToString() + " m";  
            }

            for (int i = 0; i < JellyToggles.Length; ++i)
            {
                // Only indices below JellyUnlocksViewed are revealed here; the rest stay locked
                // until UnlockJellys plays their effect. With JellyUnlocksViewed 2, indices 0 and 1
                // are evaluated.
                if (player.PersistentData.JellyUnlocksViewed > i)
                {                    
                    // A slot is unlocked when the best height reaches its threshold or
                    // JellyPackage is owned. Example: MaxHeight 120 against a threshold of 100
                    // unlocks it. Against 150 it stays locked unless JellyPackage is set.
                    bool unlocked = player.PersistentData.MaxHeight >= player.JellyUnlockHeight[i] || player.PersistentData.JellyPackage;

                    JellyToggles[i].SetActive(unlocked);
                    JellyUnlocks[i].SetActive(!unlocked);
                    JellyAdIcons[i].gameObject.SetActive(!player.PersistentData.JellyPackage);
                }
            }

            JellyAdIcons[player.PersistentData.SelectedJelly].SetActive(false);
        }

        private void EnableToggles(bool _enable)
        {
            for (var i = 0; i < JellyToggles.Length; ++i)
            {
                JellyToggles[i].GetComponent<Toggle>().interactable = _enable;      
            }  
            for (var i = 0; i < ColorToggles.Length; ++i)
            {
                ColorToggles[i].GetComponent<Toggle>().interactable = _enable;      
            }  
        }

        /// <summary>
        /// Works like InitJellys for colours, using ColorUnlocksViewed and ColorUnlockHeight,
        /// without labels. It ends by tinting the jelly icons with the selected colour.
        /// </summary>
        private void InitColors()
        {
            Player player = Game.Instance.Player;

            ColorToggles[player.PersistentData.SelectedColor].GetComponent<Toggle>().isOn = true;

            for (int i = 0; i < ColorToggles.Length; ++i)
            {
                ColorUnlocks[i].SetActive(true);  
                ColorToggles[i].SetActive(false);           
            }

            for (int i = 0; i < ColorToggles.Length; ++i)
            {
                if (player.PersistentData.ColorUnlocksViewed > i)
                {                    
                    bool unlocked = player.PersistentData.MaxHeight >= player.ColorUnlockHeight[i] || player.PersistentData.JellyPackage;

                    ColorToggles[i].SetActive(unlocked);
                    ColorUnlocks[i].SetActive(!unlocked);
                    ColorAdIcons[i].gameObject.SetActive(!player.PersistentData.JellyPackage);
                }
            }

            ColorAdIcons[player.PersistentData.SelectedColor].SetActive(false);
            
            SetJellyColor(player.PersistentData.SelectedColor);
        }

        /// <summary>
        /// Reveals reached but unviewed jellies with particles at the icon and a sound. The close
        /// button stays off through both reveal coroutines.
        /// </summary>
        private IEnumerator UnlockJellys()
        {
            CloseButton.interactable = false;
            
            Player player = Game.Instance.Player;

            ParticleSystem particelSystem = UnlockFx.GetComponent<ParticleSystem>();

            // The loop starts at the first unviewed index. A reached slot sets JellyUnlocksViewed
            // to i + 1, and a locked slot is skipped without advancing. Example: with viewed at 2
            // and slot 2 reached, viewed becomes 3.
            for (int i = player.PersistentData.JellyUnlocksViewed; i < JellyToggles.Length; ++i)
            {
                bool unlocked = player.PersistentData.MaxHeight >= player.JellyUnlockHeight[i] || player.PersistentData.JellyPackage;

                if (!unlocked)
                    continue;

                UnlockFx.SetActive(true);
                JellyToggles[i].SetActive(true);
                JellyUnlocks[i].SetActive(false);
                JellyAdIcons[i].gameObject.SetActive(!player.PersistentData.JellyPackage && player.PersistentData.SelectedJelly != i);
                player.PersistentData.JellyUnlocksViewed = i + 1;

                UnlockFx.transform.position = JellyIcon[i].transform.position;
                particelSystem.Clear();
                particelSystem.Play();
                MasterAudio.PlaySoundAndForget("unlockJuicemeter");
                yield return new WaitForSeconds(1f);
            }

            StartCoroutine(UnlockColors());
        }

        private IEnumerator UnlockColors()
        {
            Player player = Game.Instance.Player;

            ParticleSystem particelSystem = UnlockFx.GetComponent<ParticleSystem>();

            for (int i = player.PersistentData.ColorUnlocksViewed; i < ColorToggles.Length; ++i)
            {
                bool unlocked = player.PersistentData.MaxHeight >= player.ColorUnlockHeight[i] || player.PersistentData.JellyPackage;

                if (!unlocked)
                    continue;

                UnlockFx.SetActive(true);
                ColorToggles[i].SetActive(true);
                ColorUnlocks[i].SetActive(false);
                ColorAdIcons[i].gameObject.SetActive(!player.PersistentData.JellyPackage && player.PersistentData.SelectedColor != i);
                UnlockFx.transform.position = ColorToggles[i].transform.position;
                player.PersistentData.ColorUnlocksViewed = i + 1;

                particelSystem.Clear();
                particelSystem.Play();
                MasterAudio.PlaySoundAndForget("unlockJuicemeter");
                yield return new WaitForSeconds(1f);
            }

            // Both viewed counters change only in memory during the reveals and are persisted here
            // once, after the last colour.
            player.Save();

            CloseButton.interactable = true;
        }

        /// <summary>
        /// Applies GraphicsManager colour _id at full opacity to unlocked jelly icons only; locked
        /// icons keep their colour.
        /// </summary>
        private void SetJellyColor(int _id)
        {
            Player player = Game.Instance.Player;

            for (int i = 0; i < JellyToggles.Length; ++i)
            {
                bool unlocked = player.PersistentData.MaxHeight >= player.JellyUnlockHeight[i] || player.PersistentData.JellyPackage; 

                if (!unlocked)
                    continue;

                Color color = GraphicsManager.Instance.JellyColors[_id];
                color.a = 1f;

                JellyIcon[i].color = color;
            }
        }

	
    	private void OnDestroy() 
     	{
     	}
    }
}
