/*
 * Popup shown when the player fails, offering four choices: spend hearts to continue, watch a
 * rewarded ad for more hearts and aims, open the shop, or give up. Awake fills in the record text
 * and calls UpdateButtons, which takes the heart cost from RESPAWN_COSTS by the player's respawn
 * count and starts a pulse timed to the music beat. The pulse re-arms itself on every completion
 * until StopBeatPulse kills it. That happens before leaving for an ad or the shop, and in
 * OnDestroy. The cost stored in m_numHeartsNeededForRespawn is shared by ContinueWithHeart and by
 * the choice of which object pulses.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

namespace CannonRun
{
public class DieOrLiveNotification : MonoBehaviour
{
	/// <summary>
	/// Heart cost per respawn, indexed by how many respawns the player already had; counts past the
	/// end reuse the last entry.
	/// </summary>
	public static readonly ObscuredInt[] RESPAWN_COSTS = { 1, 2, 4, 6, 8, 10 };	

	private const string PREVIEW_RECORD_TEXT = "Meters To New Record";
	private const string NEW_RECORD_TEXT = "Current Record Meters";
	private const string GIVE_UP_TEXT = "Give Up";
	private const string CONTINUE_TEXT1 = "Continue";
	private const string CONTINUE_TEXT2 = "Last Try";

	public Button ShowRewardedAdButton;
	public Button ContinueButton;
	public Button GiveUpButton;
	public Button ShopButton;

	public GameObject WaitPanel;

	public TextMeshProUGUI NumHeartsText;
	public TextMeshProUGUI MetersToRecord;
	public TextMeshProUGUI GiveUpText;
	public TextMeshProUGUI ContinueText;
	public Color RecordColor;
	public Color NormalColor;

	public TextMeshProUGUI HeartsCollected;
	public TextMeshProUGUI AimsCollected;
	public TextMeshProUGUI HelmetsCollected;

	public Transform PurchaseButtons;

	public Transform[] BeatPulseObjects;
	private Tweener m_bpmTweenerBeat;
	private Transform m_beatTransform;

	private int m_numHeartsNeededForRespawn;
	private Tween m_buttonEnabler;

	public void OnClose()
	{
		Player player = Singleton<Game>.Instance.Player;

		player.DieOrLiveNotificationVisible = false;
		// Closing counts as giving up: the visibility flag is cleared before the player dies.
		player.Die();
	}		

	public void ShowRewardedVideo(string _index)
	{		
		StopBeatPulse();
		// The pulse is stopped while the ad plays; ShowRewardedAdDone receives the ad's result.
		Singleton<AdMediation>.Instance.ShowRewardedAd( ShowRewardedAdDone );
	}

	public void OnButtonPressed()
	{
		SetButtonState (false, 0.5f);
	}

	/* disables all buttons for a short delay to prevent multiple clicks
	*/
	public void SetButtonState(bool _enable, float _resetDelay)
	{
		ContinueButton.interactable = _enable;
		GiveUpButton.interactable = _enable;
		ShopButton.interactable = _enable;
		ShowRewardedAdButton.interactable = _enable;

		// Only disabling schedules a re-enable; the delayed call passes true, so it never
		// schedules another. The handle is kept so OnDestroy can kill a pending call.
		if (!_enable)
			m_buttonEnabler = DOVirtual.DelayedCall(_resetDelay, () => { SetButtonState(true, 0.0f); });
	}

	public void ContinueWithHeart()
	{
		Player player = Singleton<Game>.Instance.Player;

		// show shop
		if (m_numHeartsNeededForRespawn > player.PersistentData.Hearts)
		{
			// Not enough hearts redirects to the shop instead of respawning, e.g. after two
			// respawns the cost is 4, so a player holding 3 hearts sees the shop.
			OpenShop();
		}
		else
		{
			Singleton<Game>.Instance.HideAllNotifications();

			// sub the number of hearts needed for respawn from current hearts
			player.PersistentData.Hearts -= m_numHeartsNeededForRespawn;
			// The visibility flag is cleared and the reduced heart count saved before RemoveHeart
			// respawns the player.
			player.DieOrLiveNotificationVisible = false;
			player.Save();

			// respawn player
			player.RemoveHeart();

			// analytics
			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "ContinueHeartsUsed" + m_numHeartsNeededForRespawn, string.Empty, (long)m_numHeartsNeededForRespawn);
		}
	}

	public void OpenShop()
	{
		Player player = Singleton<Game>.Instance.Player;

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "OpenShopInGame", string.Empty, (long)player.PersistentData.Hearts);
		StopBeatPulse();
		Singleton<Game>.Instance.HideAllNotifications();
		DoozyUI.UIManager.ShowNotification("UI/Notification_Shop");
	}

	private void UpdateButtons()
	{
		Player player = Singleton<Game>.Instance.Player;

		// Example: Respawns 0 costs 1 heart, 3 costs 6, and 5 or more costs 10.
		m_numHeartsNeededForRespawn = (player.Respawns < RESPAWN_COSTS.Length) ? RESPAWN_COSTS[player.Respawns] : RESPAWN_COSTS[RESPAWN_COSTS.Length-1];
		// The "Last Try" label appears only when Respawns equals 5, the index of the final cost;
		// every other count, including counts above 5, shows "Continue". The constants are
		// localization keys.
		ContinueText.text = I2.Loc.ScriptLocalization.Get((player.Respawns == (RESPAWN_COSTS.Length-1)) ? CONTINUE_TEXT2 : CONTINUE_TEXT1);
		NumHeartsText.text = m_numHeartsNeededForRespawn.ToString ();

		// The ad button is shown only if an ad is ready at the moment of this refresh.
		ShowRewardedAdButton.gameObject.SetActive (Singleton<AdMediation>.Instance.IsRewardedAdReady());

		// These labels show the player's stored totals, read from persistent data.
		HeartsCollected.text = "+" + player.PersistentData.Hearts.ToString();
		AimsCollected.text = "+" + player.PersistentData.AimHelper.ToString();
		HelmetsCollected.text = "+" + player.PersistentData.Helmets.ToString();

		RestartTriggerBeat();
	}
		
	private void ShowRewardedAdDone(bool _success)
	{
		// A failed ad grants nothing.
		if (!_success)
			return;

		Player player = Singleton<Game>.Instance.Player;

		// update player's data
		player.PersistentData.Hearts += player.StandardRewardedadHearts;
		player.PersistentData.AimHelper += player.StandardRewardedadAims;
		player.Save ();
		// UpdateButtons recomputes the cost, the labels and the ad button with the new totals, and
		// restarts the pulse.
		UpdateButtons ();			

		// analytics
		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideo Hearts", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

		// show animation
		HeartAnimation heartAnimation = Singleton<Game>.Instance.UIContainer.GetComponentInChildren<HeartAnimation>(true);
		// The 1.5 s heart animation ends in HeartAnimationDone, which punches the heart count and
		// shows a thank-you notification.
		heartAnimation.PlayAnimation(HeartAnimationDone, 1.5f, false);

		RestartTriggerBeat ();
	}

	private void HeartAnimationDone()
	{		
		NumHeartsText.transform.DOPunchScale(Vector3.one * 1.5f, 0.5f, 10, 1.0f);
		DoozyUI.UIManager.ShowNotification("UI/Notification_ThankYou", 2.0f, true);
	}

	/* Unity methods
	 */
	void Awake()
	{			
		Player player = Singleton<Game>.Instance.Player;

		int recordHeight = player.PersistentData.MaxHeight;
		int currentHeight = (int)((float)player.MaxHeight);
		ChangeText(currentHeight, recordHeight);

		UpdateButtons();

		RestartTriggerBeat ();

		// analytics
		GoogleAnalyticsV4.instance.LogScreen("LiveOrDiePopup");
	}		

	void ChangeText(int _currentHeight, int _currentRecord)
	{			
		// Below the record, the remaining distance is shown, e.g. record 120 and height 95 give
		// 25. Otherwise the current height is shown as the record, in RecordColor.
		if (_currentHeight < _currentRecord)
		{
			// Only this branch activates the label; the other branch leaves its active state as it
			// was.
			MetersToRecord.gameObject.SetActive (true);
			string diff = ( _currentRecord - _currentHeight).ToString();
			MetersToRecord.text = string.Format(I2.Loc.ScriptLocalization.Get(PREVIEW_RECORD_TEXT), diff);
		}
		else
		{
			MetersToRecord.text = string.Format(I2.Loc.ScriptLocalization.Get(NEW_RECORD_TEXT), _currentHeight);
		}

		GiveUpText.text = string.Format(I2.Loc.ScriptLocalization.Get(GIVE_UP_TEXT));

		MetersToRecord.color = (_currentHeight < _currentRecord) ? NormalColor : RecordColor;
	}

	void OnDestroy()
	{
		StopBeatPulse ();

		if (m_buttonEnabler != null)
			m_buttonEnabler.Kill ();
	}

	// BEAT PULSE
	private void TriggerBeatPulse()
	{			
		// The previous target's scale is restored before a new one is picked, so an interrupted
		// punch does not leave it enlarged.
		if (m_beatTransform != null)
		{
			m_beatTransform.localScale = Vector3.one;
			m_beatTransform = null;
		}

		// If the player can afford to continue, the continue button pulses. Otherwise a random
		// entry of BeatPulseObjects pulses; the integer Random.Range excludes its upper bound, and
		// the array must not be empty.
		m_beatTransform = (m_numHeartsNeededForRespawn <= Singleton<Game>.Instance.Player.PersistentData.Hearts) ?
			ContinueButton.gameObject.transform : BeatPulseObjects[UnityEngine.Random.Range(0, BeatPulseObjects.Length)];

		m_beatTransform.localScale = Vector3.one;

		// The delay aligns the punch with the next music beat. SetUpdate with true makes it ignore
		// Time.timeScale, and OnComplete re-arms the loop.
		m_bpmTweenerBeat = m_beatTransform
			.DOPunchScale(Vector3.one * 0.25f, 0.3f, 0, 1.0f)
			.SetDelay(Singleton<GarneRa.AudioSystem>.Instance.GetTimeToNextBeat())
			.SetRecyclable(true)
			.OnComplete(RestartTriggerBeat)
			.SetUpdate(UpdateType.Normal, true);		
	}

	private void RestartTriggerBeat()
	{
		StopBeatPulse ();
		TriggerBeatPulse ();
	}

	private void StopBeatPulse()
	{
		// Kill(false) does not complete the tween, so its OnComplete never fires and the beat loop
		// ends here.
		if (m_bpmTweenerBeat != null)
			m_bpmTweenerBeat.Kill (false);

		if (m_beatTransform != null)
			m_beatTransform.localScale = Vector3.one;
	}
}
}
