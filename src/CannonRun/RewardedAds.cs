/*
 * Wraps a rewarded-video SDK. Init subscribes to the SDK's events and starts loading videos; Show
 * pauses the UI, mutes audio and plays a video; the SDK events then set State and restore audio.
 * Update turns the final State into a single call of the callback given to Show, passing true only
 * after a reward event, and then returns to STATE_IDLE. In the editor a dummy screen replaces the
 * video, and the Debug trigger methods set the outcome.
 */
namespace CannonRun
{
    using UnityEngine;

    using System;

    /************************************************************************
    //
    //Class Name : RewardedAds
    //
    ***********************************************************************/
    public class RewardedAds : MonoBehaviour
    {
        #region CONST FIELDS

        /// <summary>
        /// STATE_INVALID means init has not succeeded yet or has failed; IsReady then reports false
        /// outside the editor. STATE_IDLE means ready with no result pending. Update ignores both
        /// states.
        /// </summary>
        const int STATE_INVALID = 0;
        const int STATE_PLAY = 1;
        const int STATE_FAILED = 2;
        const int STATE_SUCCESS = 3;

        const int STATE_IDLE = 5;

        /// <summary>
        /// Seconds Update waits after the ad closes for a reward event before reporting failure.
        /// </summary>
        const float REWARD_TIME_OUT = 3f;

        const string LEADERBOARD_ADS_WATCHED = "LEADERBOARD_ID_ADS_WATCHED";

        #endregion

        #region PUBLIC FIELDS

        public GameObject DummyScreen;

        #endregion

        #region PUBLIC PROPERTIES

        public bool Open { get; private set; }
        public int State { get; private set; }

        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// Callback from the latest Show; Update calls it once per result.
        /// </summary>
        Action<bool> m_rewardedVideoDone;

        /// <summary>
        /// Volumes saved before muting so they can be restored after init or playback.
        /// </summary>
        float m_musicVolume;
        float m_sfxVolume;

        /// <summary>
        /// Counted down in unscaled time, so it keeps running while the game is paused.
        /// </summary>
        float m_rewardTimeout;

        #endregion

        #region PUBLIC METHODS

        public void Init(string _appkey, string _uniqueID)
        {
            m_musicVolume = Singleton<GarneRa.AudioSystem>.Instance.GetMusicVolume();
            m_sfxVolume = Singleton<GarneRa.AudioSystem>.Instance.GetSfxVolume();

            State = STATE_INVALID;

            SupersonicEvents.onRewardedVideoInitSuccessEvent += InitSuccessEvent;
            SupersonicEvents.onRewardedVideoInitFailEvent += InitFailEvent;

            SupersonicEvents.onRewardedVideoAdOpenedEvent += AdOpenedEvent;
            SupersonicEvents.onRewardedVideoAdRewardedEvent += AdRewardedEvent;
            SupersonicEvents.onRewardedVideoAdClosedEvent += AdClosedEvent;
            SupersonicEvents.onRewardedVideoShowFailEvent += ShowFailEvent;


            Supersonic.Agent.initRewardedVideo(_appkey, _uniqueID);
        }

        /// <summary>
        /// Throws if the callback is null. When no video is ready, the callback gets false at once
        /// and nothing else changes. Otherwise the UI is paused and Open is set; outside the
        /// editor, the current volumes are saved again, both are set to 0, and the video is shown.
        /// </summary>
        public void Show(Action<bool> _rewardedVideoDone)
        {
            if (_rewardedVideoDone == null)
                throw new ApplicationException("_rewardedVideoDone callback has to be set!");

            if (!IsReady())
            {
                Debug.Log("not playing ads, as they are not ready!");
                _rewardedVideoDone(false);
                return;
            }

            m_rewardedVideoDone = _rewardedVideoDone;

            if (!DoozyUI.UIManager.gamePaused)
                DoozyUI.UIManager.TogglePause();

            Open = true;

            if (Application.isEditor)
            {
                DummyScreen.SetActive(true);
            }
            else
            {
                State = STATE_PLAY;

                m_musicVolume = Singleton<GarneRa.AudioSystem>.Instance.GetMusicVolume();
                m_sfxVolume = Singleton<GarneRa.AudioSystem>.Instance.GetSfxVolume();

                Singleton<GarneRa.AudioSystem>.Instance.SetMusicVolume(0);
                Singleton<GarneRa.AudioSystem>.Instance.SetSfxVolume(0);

                Supersonic.Agent.showRewardedVideo();
            }
        }

        public bool IsReady()
        {
            if (Application.isEditor)
                return true;

            // Avoids querying the SDK before init has succeeded.
            if (State == STATE_INVALID)
                return false;

            return Supersonic.Agent.isRewardedVideoAvailable();
        }

        /// <summary>
        /// In the editor, simulates a finished video: it unpauses, closes the dummy screen and sets
        /// STATE_SUCCESS, so the next Update calls the callback with true. It does nothing unless
        /// Show has set Open.
        /// </summary>
        public void DebugTriggerSuccessful()
        {
            if (!Open)
                return;

            if (DoozyUI.UIManager.gamePaused)
                DoozyUI.UIManager.TogglePause();

            Open = false;
            State = STATE_SUCCESS;

            DummyScreen.SetActive(false);
        }

        /// <summary>
        /// Same as the success trigger but sets STATE_FAILED, so the next Update calls the callback
        /// with false.
        /// </summary>
        public void DebugTriggerFailed()
        {
            if (!Open)
                return;

            if (DoozyUI.UIManager.gamePaused)
                DoozyUI.UIManager.TogglePause();

            Open = false;
            State = STATE_FAILED;

            DummyScreen.SetActive(false);
        }

        void InitSuccessEvent()
        {
            Singleton<GarneRa.AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
            Singleton<GarneRa.AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

            Debug.Log("Init rewarded video successful");
            State = STATE_IDLE;

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideoInitSuccess", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);
        }

        void InitFailEvent(SupersonicError _error)
        {
            Singleton<GarneRa.AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
            Singleton<GarneRa.AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

            Debug.Log("Init rewarded video error " + _error);
            State = STATE_INVALID;

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedVideoInitFailed", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);
        }

        void AdOpenedEvent()
        {
            State = STATE_PLAY;
        }

        /// <summary>
        /// Closing does not decide the result; it starts the REWARD_TIME_OUT countdown. If State is
        /// still STATE_PLAY, a reward event within 3 seconds switches it to STATE_SUCCESS;
        /// otherwise Update reports false after 3 seconds. A reward that arrived before the close
        /// is kept.
        /// </summary>
        void AdClosedEvent()
        {
            Open = false;
            m_rewardTimeout = REWARD_TIME_OUT;

            Singleton<GarneRa.AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
            Singleton<GarneRa.AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

            if (Debug.isDebugBuild)
                Debug.Log("Rewarded Ad Video closed");
        }

        /// <summary>
        /// Counts the watch in saved data, resets LastSpecialOffer to 0, posts the new total to the
        /// ads-watched leaderboard and logs to analytics. STATE_SUCCESS makes the first Update
        /// after the ad closes call back with true.
        /// </summary>
        void AdRewardedEvent(SupersonicPlacement _placement)
        {
            if (DoozyUI.UIManager.gamePaused)
                DoozyUI.UIManager.TogglePause();

            if (Debug.isDebugBuild)
                Debug.Log("Rewarded Video show video event successful");

            Player player = Singleton<Game>.Instance.Player;
            player.PersistentData.AdsWatched++;

            player.PersistentData.LastSpecialOffer = 0;

            Singleton<LeaderboardManager>.Instance.SubmitScoreToLeaderboard(LEADERBOARD_ADS_WATCHED, (int)player.PersistentData.AdsWatched);

            TrackAd(true);

            State = STATE_SUCCESS;
        }

        /// <summary>
        /// Restores audio and unpauses. STATE_FAILED with Open false makes the next Update call
        /// back with false.
        /// </summary>
        void ShowFailEvent(SupersonicError _error)
        {
            Singleton<GarneRa.AudioSystem>.Instance.SetMusicVolume(m_musicVolume);
            Singleton<GarneRa.AudioSystem>.Instance.SetSfxVolume(m_sfxVolume);

            if (DoozyUI.UIManager.gamePaused)
                DoozyUI.UIManager.TogglePause();

            if (Debug.isDebugBuild)
                Debug.Log("Rewarded Video show video event failed" + _error);

            Open = false;
            State = STATE_FAILED;

            TrackAd(false);
        }

        /// <summary>
        /// Nothing happens while idle, uninitialized or while the ad is still open. Each result
        /// branch ends by setting STATE_IDLE, so the callback fires once per result. Every
        /// assignment to State in this class uses one of the five constants.
        /// </summary>
        void Update()
        {
            if (State == STATE_INVALID || State == STATE_IDLE)
                return;

            if (Open)
                return;

            switch (State)
            {
            case STATE_PLAY:
                {
                    // Example: closing sets the countdown to 3, so at 60 fps about 180 frames pass
                    // before it reaches 0 and the callback gets false.
                    m_rewardTimeout -= Time.unscaledDeltaTime;
                    if (m_rewardTimeout <= 0)
                    {
                        m_rewardedVideoDone(false);
                        State = STATE_IDLE;
                    }
                }
                break;
            case STATE_FAILED:
                {
                    m_rewardedVideoDone(false);
                    State = STATE_IDLE;
                }
                break;
            case STATE_SUCCESS:
                {
                    m_rewardedVideoDone(true);
                    State = STATE_IDLE;
                }
                break;
            default:
                throw new ApplicationException("this should never happen!");
            }
        }

        void VideoEndEvent()
        {

        }

        /// <summary>
        /// Success events carry the value 1 and failures 0, both labelled with the current game
        /// state name.
        /// </summary>
        void TrackAd(bool _success)
        {
            if (_success)
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedAdWatchedFinished", Singleton<Game>.Instance.GameFsm.GetStateName(), 1);
            else
                GoogleAnalyticsV4.instance.LogEvent("GameEvent", "RewardedAdWatchedFailed", Singleton<Game>.Instance.GameFsm.GetStateName(), 0);
        }

        #endregion
    }
}
