/*
 * Runs one interstitial ad through the Supersonic SDK as a small state machine driven by SDK
 * events and Update. Init registers the event handlers and requests SDK initialisation, and State
 * stays invalid until the init-success handler sets it to idle. Show stores the caller's callback,
 * pauses the UI, mutes audio, and sets Open and the play state. SDK events then record success or
 * failure, and the close or failure handler clears Open, restores audio and unpauses. Update waits
 * for Open to clear, calls the stored callback once with the result, and returns to idle. In the
 * editor a dummy screen is shown instead, and the DebugTrigger methods close it.
 */
using DoozyUI;
using GarneRa;
using System;
using UnityEngine;
using CannonRun;

namespace CannonRun
{

public class InterstitialAds : MonoBehaviour
{
	private const int STATE_INVALID = 0;
	private const int STATE_PLAY = 1;
	private const int STATE_FAILED = 2;
	private const int STATE_SUCCESS = 3;
	private const int STATE_IDLE = 5;

	/// <summary>
	/// Counted down with unscaled frame time, starting at CloseEvent, so a close that comes without
	/// a success or failure event still ends the play state.
	/// </summary>
	private const float INTERSTITIAL_TIME_OUT = 3.0f; //number in seconds for the timeout of the interstitial

	public GameObject DummyScreen;

	/// <summary>
	/// Holds one of the STATE_ constants; Update only reaches its switch in the play, failed or
	/// success state.
	/// </summary>
	public int State { get; private set; }
	public bool Open  { get; private set; }

	/// <summary>
	/// Set only by a Show that gets past the readiness check; Update invokes it once per such show.
	/// </summary>
	private Action<bool> m_callback;

	private float m_musicVolume;
	private float m_sfxVolume;

	private float m_interstitialTimeout;

	public void Init(string _appkey, string _uniqueID)
	{
		// Captured here so the init handlers can restore these volumes; Show captures them again
		// before muting, so volume changes made after Init are kept.
		m_musicVolume = Singleton <AudioSystem>.Instance.GetMusicVolume();
		m_sfxVolume = Singleton <AudioSystem>.Instance.GetSfxVolume();


		// set events
		SupersonicEvents.onInterstitialInitSuccessEvent += InitSuccessEvent;					// INTERSTITIAL
		SupersonicEvents.onInterstitialInitFailedEvent += InitFailEvent;					// INTERSTITIAL
		SupersonicEvents.onInterstitialReadyEvent += ReadyEvent;								// INTERSTITIAL
		SupersonicEvents.onInterstitialLoadFailedEvent += LoadFailedEvent;					// INTERSTITIAL
		SupersonicEvents.onInterstitialShowSuccessEvent += ShowSuccessEvent;					// INTERSTITIAL
		SupersonicEvents.onInterstitialShowFailedEvent += ShowFailEvent;						// INTERSTITIAL
		SupersonicEvents.onInterstitialClickEvent += AdClickedEvent;							// INTERSTITIAL
		SupersonicEvents.onInterstitialCloseEvent += CloseEvent;							// INTERSTITIAL

		State = STATE_INVALID;

		Supersonic.Agent.initInterstitial(_appkey, _uniqueID);
	}

	public void Cache()
	{
		// There is no SDK in the editor, and in the invalid state the SDK isn't initialised, so
		// loading is skipped in both cases.
		if (Application.isEditor)
			return;

		if (State == STATE_INVALID)
			return;

		Supersonic.Agent.loadInterstitial ();
	}

	public bool IsReady()
	{
		// Always ready in the editor, so Show takes the dummy-screen path.
		if (Application.isEditor)
			return true;

		if (State == STATE_INVALID)
			return false;


		// If the SDK has nothing loaded, a load is requested and false is returned now; a later
		// check can succeed once the load completes.
		if (!Supersonic.Agent.isInterstitialReady())
		{
			// cache intersttitial, so it gets loaded if not ready.
			Cache();
			return false;
		}

		return true;
	}

	public void Show(Action<bool> _callback)
	{
		if (_callback == null)
			throw new ApplicationException("_rewardedVideoDone callback has to be set!");

		// When the ad isn't ready, the callback fires at once with false, and State, Open and the
		// pause are left untouched.
		if (!IsReady())
		{
			Debug.Log("not playing ads, as they are not ready!");
			_callback (false);
			return;
		}

		m_callback = _callback;

		Open = true;
		State = STATE_PLAY;

		// Pauses only if not already paused; the close, fail and debug handlers toggle back only
		// if the game is paused.
		if (UIManager.gamePaused == false)
			UIManager.TogglePause();

		if (Application.isEditor)
		{
			// ads in editor are not supported, simply show the dummy screen
			DummyScreen.SetActive(true);
		}
		else
		{
			// DISABLE SFX AND MUSIC
			m_musicVolume = Singleton <AudioSystem>.Instance.GetMusicVolume();
			m_sfxVolume = Singleton <AudioSystem>.Instance.GetSfxVolume();
			
			Singleton <AudioSystem>.Instance.SetMusicVolume (0);
			Singleton <AudioSystem>.Instance.SetSfxVolume (0);

			Supersonic.Agent.showInterstitial();
		}
	}


	/// <summary>
	/// Editor ending that counts the ad as watched, as ShowSuccessEvent does, but without the
	/// leaderboard submit; it is ignored when no ad is open.
	/// </summary>
	public void DebugTriggerSuccessful()
	{
		if (Open == false)
			return;

		if (UIManager.gamePaused == true)
			UIManager.TogglePause();

		Player player = Singleton <Game>.Instance.Player;

		player.PersistentData.AdsWatched++;
		player.PersistentData.LastSpecialOffer = 0;
		player.Save ();
	
		Open = false;
		State = STATE_SUCCESS;
		
		DummyScreen.SetActive(false);
	}

	/// <summary>
	/// Ends the dummy ad as failed, so the next Update calls back with false.
	/// </summary>
	public void DebugTriggerFailed()
	{
		if (Open == false)
			return;

		if (UIManager.gamePaused == true)
			UIManager.TogglePause();

		Open = false;
		State = STATE_FAILED;
		
		DummyScreen.SetActive(false);
	}

	///////// EVENTS //////////////////////////////////////////

	//// INTERSTITIALS //

	//Invoked when the initialization process has succeeded
	void InitSuccessEvent()  
	{
		Singleton <AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
		Singleton <AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

		State = STATE_IDLE;

		if (Debug.isDebugBuild)
			Debug.Log ("InterstitialInitSuccessEvent");

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialInitSuccess", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

	}

	//Invoked when the initialization process has failed. 
	//Use SupersonicError parameter to get the failure reason 
	void InitFailEvent(SupersonicError _error) 
	{
		Singleton <AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
		Singleton <AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

		State = STATE_INVALID;

		if (Debug.isDebugBuild)
			Debug.Log ("InterstitialInitFailEvent, code: " + _error.getCode () + ", description : " + _error.getDescription ());

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialInitFailed", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

	}

	//Invoked when the Interstitial is Ready to shown after load function is called. 
	void ReadyEvent() 
	{
		if (Debug.isDebugBuild)
			Debug.Log ("InterstitialReadyEvent");

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialLoadSuccess", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);
	}

	//Invoked when the load process has failed. 
	// @param description - string - contains information about the failure.
	void LoadFailedEvent(SupersonicError _error) 
	{
		if (Debug.isDebugBuild)
			Debug.Log ("InterstitialLoadFailedEvent, code: " + _error.getCode () + ", description : " + _error.getDescription ());

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialLoadFailed", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);
	}

	//Invoked when the interstitial ad was shown successfully
	void ShowSuccessEvent() 
	{
		if (Debug.isDebugBuild)
			Debug.Log("InterstitialShowSuccessEvent");

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialShowSuccess", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

		// Open stays true here, so the callback waits until CloseEvent clears it; Update then
		// reports true.
		State = STATE_SUCCESS;
		Player player = Singleton <Game>.Instance.Player;

		player.PersistentData.AdsWatched++;
		player.PersistentData.LastSpecialOffer = 0;
		player.Save ();

		Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard("LEADERBOARD_ID_ADS_WATCHED",(int)player.PersistentData.AdsWatched);
	}

	//Called after the Interstitial window has closed 
	void CloseEvent()  
	{ 
		Open = false;
		// Restarts the countdown: if no success or failure event has set the state, Update reports
		// false after 3 seconds, about 180 frames at 60 fps.
		m_interstitialTimeout = INTERSTITIAL_TIME_OUT;
		Singleton <AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
		Singleton <AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

		// unpause if paused
		if (UIManager.gamePaused == true)
			UIManager.TogglePause();
	}

	//Invoked when the interstitial ad failed to show.
	// @param description - string - contains information about the failure.
	void ShowFailEvent(SupersonicError _error) 
	{
		Singleton <AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
		Singleton <AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

		if (UIManager.gamePaused == true)
			UIManager.TogglePause();

		if (Debug.isDebugBuild)
			Debug.Log ("InterstitialShowFailEvent, code :  " + _error.getCode () + ", description : " + _error.getDescription ());

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialShowFailed", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

		Open = false;
		State = STATE_FAILED;
	}


	//Invoked when end user clicked on the interstitial ad
	void AdClickedEvent() 
	{
		if (Debug.isDebugBuild)
			Debug.Log("InterstitialAdClickedEvent");

		GoogleAnalyticsV4.instance.LogEvent("GameEvent", "InterstitialClicked", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);

		// A click counts as success and clears Open, so the callback gets true on the next Update,
		// even before CloseEvent.
		Open = false;
		State = STATE_SUCCESS;
	}

	private void Update()
	{
		// Nothing is pending while idle or invalid, and nothing is reported while the ad is still
		// open.
		if (State == STATE_INVALID || State == STATE_IDLE)
			return;

		if (Open)
			return;

		switch(State)
		{
		case STATE_PLAY:
			
			m_interstitialTimeout -= Time.unscaledDeltaTime;

			if(m_interstitialTimeout <= 0)
			{
				m_callback(false);
				State = STATE_IDLE;
			}
			break;

		case STATE_FAILED:
			
			m_callback(false);
			State = STATE_IDLE;
			break;
			
		case STATE_SUCCESS:
			
			m_callback(true);
			State = STATE_IDLE;
			break;
			
		default:
			// Only reachable if State holds a value outside the handled constants.
			throw new ApplicationException("this should never happen!");
		}
	}

}

}
