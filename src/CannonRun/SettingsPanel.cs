/*
 * Backs the settings screen. It handles the music and effects volume sliders, the power-save and
 * vibrate toggles, restoring purchases, the saved-game picker and a debug panel. OnUITrigger loads
 * the controls from the player's persistent data. The change handlers write the values back to
 * that data and the audio system, and OnLeave saves the player and reapplies the power-save
 * settings. The debug panel, the currency labels and the save reset only act in debug builds.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

using DG.Tweening;
using DoozyUI;
using DarkTonic.MasterAudio;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GarneRa;
using TMPro;
using GoogleMobileAds.Api;
using CodeStage.AntiCheat.ObscuredTypes;


namespace CannonRun
{
	public class SettingsPanel : MonoBehaviour
	{
		#region constants
		public const int MOBILE_ANTIALIASING_LOW_QUALITY 	= 0;
		public const int MOBILE_ANTIALIASING_HIGH_QUALITY 	= 2;
		public const int MOBILE_FRAMERATE_BATTERY_SAVE		= 30;
		public const int MOBILE_FRAMERATE_NOBATTERY_SAVE	= 60;

		public const int PC_ANTIALIASING_LOW_QUALITY 	= 2;
		public const int PC_ANTIALIASING_HIGH_QUALITY 	= 8;
		#endregion

		#region Editor Variables

		public GameObject 		DebugPanel;
		public Toggle 			PowerSaveToggle;
		public Toggle 			VibrateToggle;
		public TextMeshProUGUI 	VersionNumber;
		public TextMeshProUGUI	HeartsLabel;
		public TextMeshProUGUI	JuiceLabel;
		public TextMeshProUGUI 	AimLabel;
		public Button 			CheatButton;
		public Button 			SaveGamesButton;
		public Button			BackButton;
		public Button			RestorePurchase;

		public Slider 			MusicVolumeSlider;
		public Slider 			SfxVolumeSlider;
		public TextMeshProUGUI 	MusicVolumeSliderLabel;
		public TextMeshProUGUI 	SfxVolumeSliderLabel;
		public CanvasGroup 		SaveTestPanel;

		#endregion

		#region Public Methods

		public void OnLeave()
		{
			Singleton<Game>.Instance.Player.Save();
			Singleton<Game>.Instance.UpdatePowerSaveSettings();
		}

		public void OnButtonPress()
		{
			SetButtonState(false, 1.0f);
		}

		/// <summary>
		/// Disabling the buttons schedules them to be re-enabled after _resetDelay. Enabling them
		/// schedules nothing further.
		/// </summary>
		public void SetButtonState(bool _enable, float _resetDelay)
		{
			BackButton.interactable 	= _enable;
			SaveGamesButton.interactable = _enable;
			if(!_enable)
			{
				DOVirtual.DelayedCall(_resetDelay, () => 
				{
					SetButtonState(true, 0.0f);
				});
			}
		}

		////////////////////////////////////
		// DEBUG STUFF FROM HERE
		////////////////////////////////////

		public void CheatHearts()
		{
		}

		public void CheatJuice()
		{
		}

		public void CheatAim()
		{
		}

		public void ToggleCheatMenu()
		{
			DebugPanel.SetActive(!DebugPanel.activeSelf);
		}

		public void IdleMinerTycoonStoreLink()
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.idleminertycoon&referrer=utm_source%3Djjbbcrosspromo%26utm_medium%3Dbutton%26utm_campaign%3Djjbb");
		}

		/// <summary>
		/// Outside debug builds this does nothing.
		/// </summary>
		public void ResetSaveGame()
		{
			if(Debug.isDebugBuild)
			{	
				Singleton<Game>.Instance.Player.ResetSave();
				Singleton<AchievementManager>.Instance.ResetAchievement(string.Empty);
				CheatUpdateCurrencies();
			}
		}

		public void OnChangeMusicVolumeSlider()
		{
			// The slider works in 0–100 while the audio system takes 0–1. For example, 75 becomes
			// 0.75 and the label reads the localized "Music Volume" followed by "75%".
			Singleton<AudioSystem>.Instance.SetMusicVolume(MusicVolumeSlider.value / 100.0f);
			MusicVolumeSliderLabel.text = ScriptLocalization.Get("Music Volume") + " " + (int)MusicVolumeSlider.value + "%";
		}

		public void OnChangeSfxVolumeSlider()
		{
			Singleton<AudioSystem>.Instance.SetSfxVolume(SfxVolumeSlider.value / 100.0f);
			SfxVolumeSliderLabel.text = ScriptLocalization.Get("SFX Volume") + " " + (int)SfxVolumeSlider.value + "%"; 
		}

		public void ShowSavegames()
		{
			// Opens the Play Games picker with a title, at most 10 saves shown, no option to
			// create a save and deleting allowed.
			PlayGamesPlatform.Instance.SavedGame.ShowSelectSavedGameUI("Select saved game", 10, false, 
				true,
				OnSavedGameSelected);
		}

		public void TestSave()
		{
		}

		public void OnSavedGameSelected(SelectUIStatus _status, ISavedGameMetadata _game)
		{
		}

		public void OnChangePowerSaveToggle()
		{
			// PowerSave and BestQuality are always stored as opposites.
			Singleton<Game>.Instance.Player.PersistentData.PowerSave = PowerSaveToggle.isOn;
			Singleton<Game>.Instance.Player.PersistentData.BestQuality = !PowerSaveToggle.isOn;
			Singleton<Game>.Instance.UpdatePowerSaveSettings();
		}

		public void OnChangeVribrateToggle()
		{
			Singleton<Game>.Instance.Player.PersistentData.Vibrate = VibrateToggle.isOn;
			// Vibrates once as feedback, but only when the toggle is switched on.
			if(VibrateToggle.isOn)
				Handheld.Vibrate();
		}

		public void OnUITrigger()
		{
			UpdatePersistentData();
			CheatButton.gameObject.SetActive(false);
			DebugPanel.SetActive(false);
		}

		public void OnRestorePurchases()
		{
			// A player who already holds either non-consumable skips the store query and is
			// reported as restored.
			if(Singleton<Game>.Instance.Player.PersistentData.DoubleJuice 
				|| Singleton<Game>.Instance.Player.PersistentData.JellyPackage)
			{
				OnRestorePurchaseDone(true);
				return;
			}

			Singleton<InAppPurchasesManager>.Instance.RestoreTransactions(OnRestorePurchaseDone);
		}

		public void OnRestorePurchaseDone(bool _restored)
		{
			if(_restored)
			{
				// restore purchases
				Singleton<Game>.Instance.Player.RestoreNonConsumables(false);
			}

			// The notification shows for 3 seconds and its text depends on the result.
			UIManager.ShowNotification(_restored ? 
				"UI/Notification_PurchasesRestored" : "UI/Notification_NoPurchases",
				3.0f,
				true);
		}
			
		#endregion

		#region Private Methods

		private void Awake () 
		{
			// The restore button starts hidden and is not shown again anywhere in this class.
			RestorePurchase.gameObject.SetActive(false);
		}

		private void Update()
		{
			// In debug builds, releasing Space toggles the debug panel.
			if(Debug.isDebugBuild && Input.GetKeyUp(KeyCode.Space))
			{
				ToggleCheatMenu();
			}	
		}

		private void UpdatePersistentData()
		{
			VersionNumber.text = "V1.0.4.62";

			// Until the player's data has loaded, the controls keep their current values and only
			// the version label is set.
			if(!Singleton<Game>.Instance.Player.LoadingDone)
				return;

			CheatUpdateCurrencies();

			float musicValue = Singleton<AudioSystem>.Instance.GetMusicVolume();
			float sfxValue = Singleton<AudioSystem>.Instance.GetSfxVolume();

			// Converts the stored 0–1 volumes to the slider's 0–100 range.
			MusicVolumeSlider.value = musicValue * 100.0f;
			SfxVolumeSlider.value = sfxValue * 100.0f;

	
			PowerSaveToggle.isOn = Singleton<Game>.Instance.Player.PersistentData.PowerSave;
			VibrateToggle.isOn = Singleton<Game>.Instance.Player.PersistentData.Vibrate;

			// Calls the change handlers so the labels and audio volumes match the restored slider
			// values.
			OnChangeMusicVolumeSlider();
			OnChangeSfxVolumeSlider();
		}

		private void CheatUpdateCurrencies()
		{
			// The currency labels are only filled in debug builds.
			if(!Debug.isDebugBuild)
				return;

			PersistentPlayerData data = Singleton<Game>.Instance.Player.PersistentData;
			JuiceLabel.text = "Juice: " 	+ data.Juice.ToString();
			HeartsLabel.text = "Hearts: " + data.Hearts.ToString();
			AimLabel.text = "Aims: " 	+ data.AimHelper.ToString();

		}

		#endregion
	}
}
