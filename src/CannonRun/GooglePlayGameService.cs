/*
 * Implements IGameService on Android through the Google Play games plugin and Java calls into the
 * running activity. SignIn sets up the platform on first use and checks once whether Play services
 * are available. It then starts authentication against a 15-second DOTween timer, and whichever of
 * OnGooglePlayConnectionResult and SignInTimedOut runs first decides the outcome. The connection
 * result sets ConnectToGameServices and IsConnectedToCloud and is stored through
 * GameServiceManager.SaveStatus. The package and installer checks compare names reported by
 * Android with values held in ObscuredString fields.
 */
using System;
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SocialPlatforms;
using DG.Tweening;

namespace CannonRun
{
	public class GooglePlayGameService : MonoBehaviour, IGameService
	{
		public const float TIME_OUT = 15.0f;

		/// <summary>
		/// Holds the callback from the latest SignIn that started authentication. Both the timeout
		/// and the connection result call it.
		/// </summary>
		private Action<bool> m_signInCallback;

		private bool m_initalized;
		private bool m_serviceAvailable;
		/// <summary>
		/// Set by the timeout so that a connection result arriving later is discarded.
		/// </summary>
		private bool m_signInTimeOut;

		private Tween m_timeOutTween;

		private ObscuredString m_packageName = "net.zalrenia.cannonrun";
		private ObscuredString m_googlePlay = "com.android.vending";

		#region IGameService implementation

		public bool IsConnectedToCloud
		{
			get;
			set;
		}

		public bool ConnectToGameServices
		{
			get;
			set;
		}

		/// <summary>
		/// Needs both the availability found by Initalize and Social authentication. Before the
		/// first SignIn the availability flag is still false.
		/// </summary>
		public bool IsConnected()
		{
			return m_serviceAvailable && UnityEngine.Social.localUser.authenticated;
		}

		public string GetName()
		{
			return I2.Loc.ScriptLocalization.Get("Google Play Game Services");
		}

		public string GetUserName()
		{
			return PlayGamesPlatform.Instance.localUser.userName;
		}

		/// <summary>
		/// Re-keys both stored strings, then compares the running activity's package name with the
		/// stored one. A null name counts as a mismatch.
		/// </summary>
		public bool HasAppOriginalPackageName()
		{
			m_packageName.ApplyNewCryptoKey();
			m_googlePlay.ApplyNewCryptoKey();

			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

			string packageName = activity.Call<string>("getPackageName");

			if(packageName == null)
				return false;

			return (ObscuredString) packageName == m_packageName;
		}

		/// <summary>
		/// Asks Android's PackageManager which installer installed this package. It returns true
		/// when that name equals either stored value and false when Android reports no installer.
		/// </summary>
		public bool IsInstalledFromOriginalStore()
		{
			m_packageName.ApplyNewCryptoKey();
			m_googlePlay.ApplyNewCryptoKey();

			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

			string package = activity.Call<string>("getPackageName");

			AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
			string installerPackageName = packageManager.Call<string>("getInstallerPackageName", package);

			if(installerPackageName == null)
				return false;

			return (ObscuredString) installerPackageName == m_googlePlay || (ObscuredString) installerPackageName == m_packageName;
		}

		/// <summary>
		/// If the user is already authenticated, the callback gets true at once and no stored state
		/// changes. A null callback means nothing is reported.
		/// </summary>
		public void SignIn(Action<bool> _signInCallback)
		{
			if(!m_initalized)
			{
				Initalize();
			}

			// Without the Play services the failure callback fires here and nothing is
			// authenticated.
			if(!m_serviceAvailable)
			{
				if(_signInCallback != null) _signInCallback(false);
				return;
			}
			
			if(!UnityEngine.Social.localUser.authenticated)
			{
				if(Debug.isDebugBuild)
					Debug.Log("Start Google Play Authentication...");

				m_signInTimeOut = false;

				m_signInCallback = _signInCallback;

				// After 15 seconds without authentication, SignInTimedOut reports false. A result
				// that arrives later is then ignored and treated as not connected. The timeout
				// starts before Authenticate, so a result that arrives at once kills this tween.
				m_timeOutTween = DOVirtual.DelayedCall(TIME_OUT, SignInTimedOut);

				UnityEngine.Social.localUser.Authenticate(OnGooglePlayConnectionResult);
			}
			else if(_signInCallback != null)
			{
				_signInCallback(true);

				if(Debug.isDebugBuild)
					Debug.Log("Already signed into Google Play!");
			}
		}

		/// <summary>
		/// Signs out only when initialized, available and authenticated, and then stores
		/// ConnectToGameServices as false.
		/// </summary>
		public void SignOut()
		{
			if(!m_initalized)
				return;

			if(!m_serviceAvailable)
				return;

			if(!UnityEngine.Social.localUser.authenticated)
				return;

			if(Debug.isDebugBuild)
				Debug.Log("Signed out of Google Play!");

			PlayGamesPlatform.Instance.SignOut();

			ConnectToGameServices = false;

			Singleton<GameServiceManager>.Instance.SaveStatus();
		}

		#endregion

		/// <summary>
		/// GoogleApiAvailability returns 0 when Play services are usable, and any other code counts
		/// as unavailable.
		/// </summary>
		public bool IsServiceAvailable()
		{
			AndroidJavaClass api = new AndroidJavaClass ("com.google.android.gms.common.GoogleApiAvailability");
			AndroidJavaObject apiInstance = api.CallStatic<AndroidJavaObject>("getInstance");

			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

			int result = apiInstance.Call<int>("isGooglePlayServicesAvailable", activity);

			if(Debug.isDebugBuild)
				Debug.Log("Google Play Services is not available: " + result);

			return result == 0;
		}

		/// <summary>
		/// Does nothing if authentication has finished in the meantime. Otherwise it marks the
		/// sign-in as timed out and reports false.
		/// </summary>
		private void SignInTimedOut()
		{
			if(UnityEngine.Social.localUser.authenticated)
				return;
	
			m_signInTimeOut = true;

			if(Debug.isDebugBuild)
				Debug.Log("Connection to GPGS timed out!");

			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "Game Service Connect Timed out", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);

			if(m_signInCallback != null) m_signInCallback(false);
		}

		/// <summary>
		/// Runs at most once, even when services are missing, so availability is never checked
		/// again in this session. When services are missing it stores ConnectToGameServices as
		/// false. Otherwise it configures the platform with saved games and activates it for
		/// Social.
		/// </summary>
		private void Initalize()
		{
			if(m_initalized)
				return;

			m_initalized = true;

			m_serviceAvailable = IsServiceAvailable();

			if(!m_serviceAvailable) 
			{
				if(Debug.isDebugBuild)
					Debug.Log("Google Play services not available!");

				GoogleAnalyticsV4.instance.LogEvent("GameEvent", "GPGS not available", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);

				ConnectToGameServices = false;
				Singleton<GameServiceManager>.Instance.SaveStatus();
				return;
			}

			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				.EnableSavedGames() 
				.Build();

			PlayGamesPlatform.DebugLogEnabled = false;
			PlayGamesPlatform.InitializeInstance(config);
			PlayGamesPlatform.Activate();

			if(Debug.isDebugBuild) 
				Debug.Log("Google Play services initalized!");

			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "GPGS initalized", Singleton<Game>.Instance.GameFsm.GetStateName(), 1L);
		}

		/// <summary>
		/// After a timeout it clears both flags and returns without saving or calling back, because
		/// the callback has already received false. In the editor both flags stay false whatever
		/// _success is, yet the callback still gets _success.
		/// </summary>
		private void OnGooglePlayConnectionResult(bool _success)
		{
			if(m_signInTimeOut)
			{
				IsConnectedToCloud = false;
				ConnectToGameServices = false;
				return;
			}

			// Stops the pending timer so it cannot report a second result.
			m_timeOutTween.Kill();

			if(Application.isEditor)
			{
				IsConnectedToCloud = false;
				ConnectToGameServices = false;
			}
			else
			{
				IsConnectedToCloud = _success;
				ConnectToGameServices = _success;

				Debug.Log("Google Play services connection result: " + _success);
			}

			Singleton<GameServiceManager>.Instance.SaveStatus();

			if (m_signInCallback != null) m_signInCallback(_success);
		}
	}

}
