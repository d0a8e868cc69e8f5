/*
 * Drives the special-offer and daily-reward popup. SetOfferType must run first: it shows the
 * single rewarded-ad button for the offer, switches the game into the special-offer state, and
 * starts a pulse on that button timed to the music beat. Watching the ad grants the offer's reward
 * in ShowRewardedAdDone, and after the heart animation the game goes to the main menu for a daily
 * reward, or back to playing otherwise. Closing takes the same state change, and a daily reward
 * still grants hearts. Both exits hide all notifications and run the callback passed to
 * SetOfferType.
 */
namespace CannonRun
{
  using CodeStage.AntiCheat.ObscuredTypes;
  using DG.Tweening;
  using DoozyUI;
  using System;
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;

  public class SpecialOfferNotification : MonoBehaviour
  {
    /// <summary>
    /// Fixed amounts for the FIVE_HEARTS, FIVE_AIMS and HELMET offers, also shown in the add labels
    /// set in Awake.
    /// </summary>
    public ObscuredInt HeartsAdd;
    public ObscuredInt AimsAdd;
    public ObscuredInt HelmetAdd;

    public Button[] ShowRewardedAdButtons;
    public Button ContinueButton;

    public TextMeshProUGUI HeartsCollected;
    public TextMeshProUGUI AimsCollected;
    public TextMeshProUGUI HelmetsCollected;
    public TextMeshProUGUI AimHelperAddText;
    public TextMeshProUGUI HeartsAddText;
    public TextMeshProUGUI HelmetsAddText;

    /// <summary>
    /// The one offer button activated by SetOfferType. SetButtonState and the beat pulse both use
    /// it, so both need SetOfferType to have run.
    /// </summary>
    private Button m_activeButton;
    private System.Action m_callback;
    private SpecialOffer.OfferType m_offerType;

    /// <summary>
    /// Current punch-scale tween on m_beatTransform, killed and replaced on every beat.
    /// </summary>
    private DG.Tweening.Tweener m_bpmTweenerBeat;
    private Transform m_beatTransform;

    private Tween m_buttonEnabler;

    /// <summary>
    /// Chooses the main-menu exit, the daily hearts granted on close, and the analytics labels.
    /// </summary>
    private bool m_dailyReward;

    public void OnButtonPressed()
    {
      this.SetButtonState(false, 0.5f);
    }

    /// <summary>
    /// Only the continue button and the active offer button are toggled. A positive delay schedules
    /// a re-enable, while zero or a negative delay leaves them disabled.
    /// </summary>
    public void SetButtonState(bool _enable, float _resetDelay)
    {
      this.ContinueButton.interactable = _enable;
      this.m_activeButton.interactable = _enable;

      if (!_enable && _resetDelay > 0)
      {
        this.m_buttonEnabler = DG.Tweening.DOVirtual.DelayedCall(_resetDelay, () =>
        {
          this.SetButtonState(true, 0);
        }, true);
      }
    }

    public void SetOfferType(bool _dailyReward, SpecialOffer.OfferType _offerType, Action _callback)
    {
      if (_offerType == SpecialOffer.OfferType.NONE)
      {
        throw (new ApplicationException("SetOfferType - this should never happen!"));
      }

      this.m_callback = _callback;
      this.m_offerType = _offerType;
      this.m_dailyReward = _dailyReward;

      for (int i = 0; i < this.ShowRewardedAdButtons.Length; ++i)
      {
        this.ShowRewardedAdButtons[i].gameObject.SetActive(false);
      }

      // The enum value is used as an array index, so the buttons must be ordered to match
      // OfferType.
      this.m_activeButton = this.ShowRewardedAdButtons[(int)_offerType];
      this.m_activeButton.gameObject.SetActive(true);

      // The game stays in STATE_SPECIAL_OFFER until OnClose or HeartAnimationDone switches to
      // STATE_MAIN_MENU for a daily reward, or to STATE_PLAYING otherwise.
      Singleton<Game>.Instance.GameFsm.SetState(Game.STATE_SPECIAL_OFFER);

      GoogleAnalyticsV4.instance.LogScreen(this.m_dailyReward ? "DailyRewardScreen" : "SpecialOfferScreen");

      if (!this.m_dailyReward)
      {
       // For a special offer, the continue button appears only when the game reports it was
       // installed from the original store. Otherwise only the ad button is offered.
       this.ContinueButton.gameObject.SetActive(Singleton<Game>.Instance.InstalledFromOriginalStore);
      }
      else
      {
        this.ContinueButton.gameObject.SetActive(true);

        Player player = Singleton<Game>.Instance.Player;
        // Stored as local-time milliseconds since DateTime.MinValue. Opening the daily reward
        // marks it as given, however the popup is then closed.
        player.PersistentData.LastDailyReward = (DateTime.Now - DateTime.MinValue).TotalMilliseconds;
        player.Save();
      }

      this.TriggerBeatPulse();
      this.UpdateNumbers();
    }

    public void OnClose()
    {
      // Closing a daily reward grants player.DailyReward hearts, which the rewarded-ad path in
      // ShowRewardedAdDone does not add.
      if (this.m_dailyReward)
      {
        Player player = Singleton<Game>.Instance.Player;
        player.PersistentData.Hearts += player.DailyReward;
        player.Save();
      }

      Singleton<Game>.Instance.GameFsm.SetState(this.m_dailyReward ? Game.STATE_MAIN_MENU : Game.STATE_PLAYING);
      GoogleAnalyticsV4.instance.LogEvent("GameEvent", this.m_dailyReward ? "Daily Reward Offer Denied" : "Special Offer Denied", this.m_offerType.ToString(), 1);

      Singleton<Game>.Instance.HideAllNotifications();

      if (this.m_callback != null)
      {
        this.m_callback();
      }
    }

    public void ShowRewardedVideo()
    {
      // The pulse stops while the ad plays and restarts only after a successful reward.
      this.StopBeatPulse();
      Singleton<AdMediation>.Instance.ShowRewardedAd(this.ShowRewardedAdDone);
    }

    /// <summary>
    /// After a rewarded ad the buttons stay disabled from here on, because a reset delay of 0
    /// schedules no re-enable. A failed or skipped ad enables them again.
    /// </summary>
    private void ShowRewardedAdDone(bool _success)
    {
      this.SetButtonState(!_success, 0);

      if (!_success)
      {
        return;
      }

      Player player = Singleton<Game>.Instance.Player;

      switch (this.m_offerType)
      {
      case SpecialOffer.OfferType.DOUBLE_HEARTS:
        // Doubling adds the current count to itself, so 4 hearts become 8 and 0 stays 0.
        player.PersistentData.Hearts += player.PersistentData.Hearts;
        break;
      case SpecialOffer.OfferType.DOUBLE_AIMS:
        player.PersistentData.AimHelper += player.PersistentData.AimHelper;
        break;
      case SpecialOffer.OfferType.FIVE_AIMS:
        player.PersistentData.AimHelper += this.AimsAdd;
        break;
      case SpecialOffer.OfferType.FIVE_HEARTS:
        player.PersistentData.Hearts += this.HeartsAdd;
        break;
      case SpecialOffer.OfferType.HELMET:
        player.PersistentData.Helmets += this.HelmetAdd;
        break;
      }

      player.Save();

      this.UpdateNumbers();

      GoogleAnalyticsV4.instance.LogEvent("GameEvent", this.m_dailyReward ? "RewardedVideo Daily Reward" : "RewardedVideo Special Offer", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

      HeartAnimation anim = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
      // The end of the animation finishes the flow in HeartAnimationDone.
      anim.PlayAnimation(this.HeartAnimationDone, 1.5f, false);
      this.TriggerBeatPulse();
    }

    /// <summary>
    /// Same exit as OnClose but without the denied event or the daily hearts, plus a thank-you
    /// notification.
    /// </summary>
    private void HeartAnimationDone()
    {
      Singleton<Game>.Instance.GameFsm.SetState(this.m_dailyReward ? Game.STATE_MAIN_MENU : Game.STATE_PLAYING);
      Singleton<Game>.Instance.HideAllNotifications();
      UIManager.ShowNotification("UI/Notification_ThankYou", 2f, true);

      if (this.m_callback != null)
      {
        this.m_callback();
      }
    }

    /// <summary>
    /// Sets the add labels from the serialized amounts once. The collected counters are refreshed
    /// again by UpdateNumbers after each reward.
    /// </summary>
    private void Awake()
    {
      this.AimHelperAddText.text = "+" + this.AimsAdd.ToString();
      this.HeartsAddText.text = "+" + this.HeartsAdd.ToString();
      this.HelmetsAddText.text = "+" + this.HelmetAdd.ToString();

      this.UpdateNumbers();
    }

    private void UpdateNumbers()
    {
      Player player = Singleton<Game>.Instance.Player;

      this.HeartsCollected.text = "+" + player.PersistentData.Hearts.ToString();
      this.AimsCollected.text = "+" + player.PersistentData.AimHelper.ToString();
      this.HelmetsCollected.text = "+" + player.PersistentData.Helmets.ToString();
    }

    private void OnDestroy()
    {
      this.StopBeatPulse();

      if (this.m_buttonEnabler != null)
      {
        this.m_buttonEnabler.Kill();
      }
    }

    /// <summary>
    /// Resets the previously pulsed transform to normal scale, then punches the active button by a
    /// quarter of its size over 0.3 seconds. The delay waits for the next music beat from the audio
    /// system, the true update flag ignores time scale, and OnComplete restarts the tween, so the
    /// button pulses once per beat until StopBeatPulse.
    /// </summary>
    private void TriggerBeatPulse()
    {
      if (this.m_beatTransform != null)
      {
        this.m_beatTransform.localScale = Vector3.one;
        this.m_beatTransform = null;
      }

      this.m_beatTransform = this.m_activeButton.gameObject.transform;
      this.m_beatTransform.localScale = Vector3.one;

      this.m_bpmTweenerBeat = this.m_beatTransform.DOPunchScale(Vector3.one * 0.25f, 0.3f, 0, 1).SetUpdate(UpdateType.Normal, true).SetRecyclable(true).OnComplete(this.RestartTriggerBeat).SetDelay(Singleton<GarneRa.AudioSystem>.Instance.GetTimeToNextBeat());
    }

    private void RestartTriggerBeat()
    {
      this.StopBeatPulse();
      this.TriggerBeatPulse();
    }

    /// <summary>
    /// Resetting the scale keeps a killed pulse from leaving the button mid-punch.
    /// </summary>
    private void StopBeatPulse()
    {
      if (this.m_bpmTweenerBeat != null)
      {
        this.m_bpmTweenerBeat.Kill();
      }

      if (this.m_beatTransform != null)
      {
        this.m_beatTransform.localScale = Vector3.one;
      }
    }
  }
}
