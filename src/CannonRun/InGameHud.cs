/*
 * Drives the in-game HUD. Every frame it copies the player's bottles, hearts, helmets and height
 * into text fields. It also plays punch, slide and fade tweens when hearts, juice or stars change.
 * The helmet button runs a cycle: EnableHelmetButton slides it in, ActivateHelmet uses a helmet
 * and hides the button, and DeactivateHelmet starts a cooldown fill that re-arms it. StartLevel
 * resets the star count and the cooldown for a new run.
 */
namespace CannonRun
{
    using DG.Tweening;
    using GarneRa;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class InGameHud : MonoBehaviour
    {
        public TextMeshProUGUI JuiceText;
        public TextMeshProUGUI HeartsText;
        public TextMeshProUGUI MeterText;
        public GameObject Heart;
        public Button PauseButton;
        public Color MeterRecordColor;
        public Color MeterNormalColor;
        public PunchScale JuiceBarPunchScale;
        public GameObject JuiceCounter;
        public TextMeshProUGUI HelmetText;
        public Button HelmetButton;
        public GameObject HelmetActiveIcon;
        public Image HelmetCooldownFill;
        public GameObject ButtonVisuals;
        public GameObject[] Stars;
        /// <summary>
        /// Index of the next star to light, from 0 up to Stars.Length.
        /// </summary>
        private int m_stars;
        /// <summary>
        /// Each star's layout position, captured in Awake, so AddStar can put a star back after
        /// RemoveStars has moved it off screen.
        /// </summary>
        private Vector3[] m_startPositions;
        /// <summary>
        /// True while the cooldown fill is running. It blocks ActivateHelmet and a second
        /// SetHelmetCooldown.
        /// </summary>
        private bool m_coolDownActive;
        private Tween m_coolDownTween;

        public void StartLevel()
        {
            m_stars = 0;
            JuiceBarPunchScale.Reset();
            RewindHelmetCooldown();
        }

        public void AddHeart()
        {
            // The scale goes back to one first, because a punch works from the current scale and
            // an interrupted punch would otherwise leave a larger base.
            Heart.transform.localScale = Vector3.one;
            HeartsText.transform.localScale = Vector3.one;
            // The gain punch waits 0.5 s, while RemoveHeart punches at once.
            HeartsText.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f).SetDelay(0.5f);
            Heart.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f).SetDelay(0.5f);
        }

        public void RemoveHeart()
        {
            Heart.transform.localScale = Vector3.one;
            HeartsText.transform.localScale = Vector3.one;
            HeartsText.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f);
            Heart.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f);
        }

        public void AddJuice()
        {
            JuiceBarPunchScale.Punchscale();
        }

        public void AddStar()
        {
            // Once all stars are lit, further calls do nothing until RemoveStars or StartLevel
            // sets the count back to 0.
            if (m_stars >= Stars.Length)
            {
                return;
            }

            // RemoveStars leaves a star active but moved down 1000 units and faded. So any running
            // tweens are killed, and position, colour and scale are restored before the punch.
            Stars[m_stars].transform.DOKill();
            Stars[m_stars].SetActive(true);
            Stars[m_stars].GetComponent<Image>().color = Color.white;
            Stars[m_stars].transform.localPosition = m_startPositions[m_stars];
            Stars[m_stars].transform.localScale = Vector3.one;
            Stars[m_stars].transform.DOPunchScale(Vector3.one * 2.5f, 0.5f);
            ++m_stars;
            
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("bing");
        }

        public void RemoveStars()
        {
            for (int i = 0; i < Stars.Length; ++i)
            {
                // Only lit stars animate. Each drops with a 0.1 s stagger by index, e.g. the third
                // star starts at 0.2 s.
                if (!Stars[i].activeSelf) continue;
                Stars[i].transform.DOPunchScale(Vector3.one * 2f, .25f).SetEase(Ease.InBack);
                Stars[i].transform.DOLocalMoveY(-1000f, 1f, false).SetDelay(i * .1f);
                Stars[i].GetComponent<Image>().DOFade(0f, 1f);
            }

            // The stars stay active while they fall; the next AddStar starts again at index 0 and
            // resets them.
            m_stars = 0;
        }

        public void OnEnable()
        {
            for (int i = 0; i < Stars.Length; ++i)
            {
                Stars[i].SetActive(false);
            }
        }

        public void EnableHelmetButton(bool _enable)
        {
            var player = Singleton<Game>.Instance.Player;
            // The button stays untouched until more than five tutorial parts have been played.
            // Enabling it also needs at least one helmet, while disabling does not.
            if (player.PersistentData.TutorialPartsPlayed <= 5) return;
            if (_enable && player.PersistentData.Helmets <= 0) return;

            HelmetActiveIcon.SetActive(false);
            // Image.fillAmount is clamped to 0..1, so this shows a full fill.
            HelmetCooldownFill.fillAmount = 100f;
            HelmetButton.interactable = _enable;
            if (_enable)
            {
                ButtonVisuals.SetActive(true);
                ButtonVisuals.transform.DOLocalMoveX(100f, .75f).OnComplete(() =>
                {
                    // ShowHelmetTutorial runs 0.5 s after the slide-in ends. When the slide-in
                    // comes from SetHelmetCooldown, the button is not yet interactable by then, so
                    // no tutorial appears during a cooldown.
                    DOVirtual.DelayedCall(.5f, ShowHelmetTutorial);
                });
            }
            else
            {
                ButtonVisuals.transform.DOLocalMoveX(-500f, .75f).OnComplete(() =>
                {
                    ButtonVisuals.SetActive(false);
                });
            }
        }

        public void ActivateHelmet()
        {
            var player = Singleton<Game>.Instance.Player;
            if (player.PersistentData.Helmets <= 0) return;
            if (player.HelmetOn) return;
            if (m_coolDownActive) return;

            player.ActivateHelmet();
            HelmetText.transform.DOPunchScale(Vector3.one * 1.25f, .25f);
            // Hides the button while the helmet is on; it still depends on the tutorial gate in
            // EnableHelmetButton.
            EnableHelmetButton(false);
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "ActivateHelmet", string.Empty, 0L);
        }

        public void DeactivateHelmet()
        {
            var player = Singleton<Game>.Instance.Player;

            HelmetActiveIcon.SetActive(false);
            // The cooldown runs only if helmets remain, so with none left the button stays slid
            // out.
            if (player.PersistentData.Helmets > 0)
            {
                SetHelmetCooldown(player.HelmetCooldownTime);
            }
        }

        private void SetHelmetCooldown(float _coolDownTime)
        {
            // Guards against restarting a fill that is already running.
            if (m_coolDownActive) return;
            m_coolDownActive = true;
            HelmetActiveIcon.SetActive(false);
            // The slide-in sets interactable and a full fill, so both are overridden by the next
            // two lines. This order matters.
            EnableHelmetButton(true);
            HelmetButton.interactable = false;
            HelmetCooldownFill.fillAmount = 0f;
            // The tween fills from 0 to 1 over the cooldown time, e.g. 0.5 after half of it. On
            // completion it shows the icon, punches the button and re-arms it.
            m_coolDownTween = DOTween.To(() => HelmetCooldownFill.fillAmount, (x) => HelmetCooldownFill.fillAmount = x, 1f, _coolDownTime).OnComplete(() =>
            {
                HelmetActiveIcon.SetActive(true);
                ButtonVisuals.transform.DOPunchScale(Vector3.one * 1.25f, .25f);
                HelmetButton.interactable = true;
                m_coolDownActive = false;
            });

            m_coolDownTween.Play();
        }

        public void RewindHelmetCooldown()
        {
            // The flag and the button are reset here directly, so a new level does not start
            // locked in a cooldown.
            m_coolDownTween.Rewind();
            m_coolDownActive = false;
            HelmetButton.interactable = true;
        }

        private void ShowHelmetTutorial()
        {
            // Skipped during a cooldown, while dying, or once the helmet tutorial has been seen.
            // The seen flag is saved before the notification shows, so it appears at most once.
            if (!HelmetButton.interactable) return;
            var player = Singleton<Game>.Instance.Player;
            if (player.Dying) return;
            if (player.PersistentData.TutorialHelmet) return;

            player.PersistentData.TutorialHelmet = true;
            player.Save();
            DoozyUI.UIManager.ShowNotification("UI/Notification_Tutorial");
            TutorialNotification tutorial = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<TutorialNotification>();
            if (tutorial)
            {
                tutorial.SetTutorial(TutorialNotification.TypeEnum.HELMET);
            }
        }

        private void LateUpdate()
        {
            var player = Singleton<Game>.Instance.Player;
            // Skips the frame until persistent data has loaded.
            if (player.PersistentData == null) return;

            PauseButton.interactable = !player.Dying;

            JuiceText.text = player.NumBottles.ToString();
            HeartsText.text = player.PersistentData.Hearts.ToString();
            // The stored record is truncated to an int before it is compared with the current
            // height.
            SetHeightText(MeterText, player.MaxHeight, (int)player.PersistentData.MaxHeight);
            HelmetText.text = player.PersistentData.Helmets.ToString();
        }

        private void SetHeightText(TextMeshProUGUI _textField, float _currentHeight, float _persistentHeight)
        {
            // Normal colour while below the record, record colour at or above it. For example,
            // current 42.7 with record 50 gives "42/50m" in the normal colour, and current 60
            // gives "60m" in the record colour. If they are equal, e.g. 50 and 50, the record
            // colour is used but the text is "50/50m".
            _textField.color = _persistentHeight > _currentHeight ? MeterNormalColor : MeterRecordColor;
            var meterText = _persistentHeight < _currentHeight ? ((int)_currentHeight).ToString() : ((int)_currentHeight).ToString() + "/" + ((int)_persistentHeight).ToString();
            _textField.text = meterText + "m";
        }

        private void Awake()
        {
            // The button starts locked and is armed only through EnableHelmetButton or the
            // cooldown.
            HelmetButton.interactable = false;
            HelmetActiveIcon.SetActive(false);
            m_startPositions = new Vector3[Stars.Length];
            
            for (int i = 0; i < Stars.Length; ++i)
            {
                m_startPositions[i] = Stars[i].transform.localPosition;
            }
        }
    }
}
