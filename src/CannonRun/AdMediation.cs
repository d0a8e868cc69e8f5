/*
 * Starts the Supersonic agent, then hands one app key and the device's unique identifier to the
 * rewarded and interstitial components, and forwards show, cache and readiness calls to them. Init
 * must come first: the interstitial side stays invalid, and so reports not ready, until its own
 * init succeeds.
 */
using System;
using UnityEngine;
using DoozyUI;

namespace CannonRun
{

public class AdMediation : Singleton <AdMediation>
{

	private const string SUPER_SONIC_APP_KEY_ANDROID = "YOUR_ANDROID_APP_KEY";
	private const string SUPER_SONIC_APP_KEY_IOS = "YOUR_IOS_APP_KEY";

	public RewardedAds RewardedAds;
	public InterstitialAds InterstitialAds;

	private string m_uniqueId;
	
	/// <summary>
	/// Starts the Supersonic agent before handing the app key and device id on to the rewarded and interstitial ads.
	/// </summary>
	public void Init()
	{
		string appKey = SUPER_SONIC_APP_KEY_ANDROID;

		Supersonic.Agent.start();
		Supersonic.Agent.shouldTrackNetworkState(true);
		Supersonic.Agent.validateIntegration();

		m_uniqueId = SystemInfo.deviceUniqueIdentifier;

		RewardedAds.Init(appKey, m_uniqueId);
		InterstitialAds.Init(appKey, m_uniqueId);
	}

	public void ShowRewardedAd(Action<bool> _callback)
	{
		RewardedAds.Show(_callback);
	}

	public bool IsRewardedAdReady()
	{
		return RewardedAds.IsReady();
	}

	public void ShowInterstitial(Action<bool> _callback)
	{
		InterstitialAds.Show(_callback);
	}

	public void CacheInterstitial()
	{
		InterstitialAds.Cache();
	}

	public bool IsInterstitialReady()
	{
		return InterstitialAds.IsReady();
	}

	/// <summary>
	/// True while either component reports an open ad.
	/// </summary>
	public bool IsAdShowing()
	{
		return InterstitialAds.Open 
			|| RewardedAds.Open;
	}
}

}
