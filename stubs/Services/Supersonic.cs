// Stand-in for the Supersonic ad mediation SDK (Supersonic.Agent, SupersonicEvents): ads that load, show and close on later frames, with no network behind them.
using System;
using UnityEngine;

/// <summary>
/// The SDK's agent. After init, a rewarded video is loaded and an interstitial loads when asked;
/// showing one sends its events on the following frames. With NoAdsAvailable set (host side)
/// nothing loads.
/// </summary>
public class Supersonic
{
    private bool m_rewardedVideoInitialized;
    private bool m_rewardedVideoLoaded;
    private bool m_interstitialInitialized;
    private bool m_interstitialLoaded;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HookEngine()
    {
        Engine.Resetting += () =>
        {
            Agent = new Supersonic();
            NoAdsAvailable = false;
            SkipsNextVideo = false;
        };
    }

    /// <summary>Host side: no ad network has an ad to fill (videos and interstitials do not load).</summary>
    public static bool NoAdsAvailable { get; set; }

    /// <summary>Host side: the player closes the next rewarded video before its end, so it is closed unrewarded.</summary>
    public static bool SkipsNextVideo { get; set; }

    public static Supersonic Agent { get; private set; } = new Supersonic();

    /// <summary>What the game told the agent: started, tracking the network state, app paused.</summary>
    public bool Started { get; private set; }
    public bool TracksNetworkState { get; private set; }
    public bool Paused { get; private set; }

    public void start()
    {
        Started = true;
    }

    public void shouldTrackNetworkState(bool _track)
    {
        TracksNetworkState = _track;
    }

    /// <summary>Prints what the SDK's integration check would: the ad units and their state.</summary>
    public void validateIntegration()
    {
        Debug.Log("Supersonic integration: started " + Started + ", rewarded video " + (m_rewardedVideoInitialized ? "initialised" : "not initialised")
            + ", interstitial " + (m_interstitialInitialized ? "initialised" : "not initialised") + ", ad networks: none (stand-in)");
    }

    public void onPause()
    {
        Paused = true;
    }

    public void onResume()
    {
        Paused = false;
    }

    public void initRewardedVideo(string _appKey, string _userId)
    {
        ServiceAnswers.Later(() =>
        {
            m_rewardedVideoInitialized = true;
            m_rewardedVideoLoaded = !NoAdsAvailable;
            SupersonicEvents.RewardedVideoInitSuccess();
        });
    }

    public bool isRewardedVideoAvailable()
    {
        return m_rewardedVideoLoaded && !NoAdsAvailable;
    }

    /// <summary>Opened, rewarded (unless skipped) and closed on the next three frames; then the next video is loaded.</summary>
    public void showRewardedVideo()
    {
        if (!isRewardedVideoAvailable())
        {
            ServiceAnswers.Later(() => SupersonicEvents.RewardedVideoShowFail(new SupersonicError(509, "No ads to show")));
            return;
        }

        m_rewardedVideoLoaded = false;
        bool skipped = SkipsNextVideo;
        SkipsNextVideo = false;
        ServiceAnswers.Later(() =>
        {
            SupersonicEvents.RewardedVideoAdOpened();
            ServiceAnswers.Later(() =>
            {
                if (!skipped)
                    SupersonicEvents.RewardedVideoAdRewarded(new SupersonicPlacement());
                ServiceAnswers.Later(() =>
                {
                    SupersonicEvents.RewardedVideoAdClosed();
                    m_rewardedVideoLoaded = !NoAdsAvailable;
                });
            });
        });
    }

    public void initInterstitial(string _appKey, string _userId)
    {
        ServiceAnswers.Later(() =>
        {
            m_interstitialInitialized = true;
            SupersonicEvents.InterstitialInitSuccess();
        });
    }

    public void loadInterstitial()
    {
        ServiceAnswers.Later(() =>
        {
            if (!m_interstitialInitialized)
            {
                SupersonicEvents.InterstitialLoadFailed(new SupersonicError(510, "Interstitial not initialised"));
            }
            else if (NoAdsAvailable)
            {
                SupersonicEvents.InterstitialLoadFailed(new SupersonicError(509, "No ads to show"));
            }
            else
            {
                m_interstitialLoaded = true;
                SupersonicEvents.InterstitialReady();
            }
        });
    }

    public bool isInterstitialReady()
    {
        return m_interstitialLoaded && !NoAdsAvailable;
    }

    /// <summary>Show success, then close on the next frame; the interstitial must be loaded again after.</summary>
    public void showInterstitial()
    {
        if (!isInterstitialReady())
        {
            ServiceAnswers.Later(() => SupersonicEvents.InterstitialShowFailed(new SupersonicError(509, "No ads to show")));
            return;
        }

        m_interstitialLoaded = false;
        ServiceAnswers.Later(() =>
        {
            SupersonicEvents.InterstitialShowSuccess();
            ServiceAnswers.Later(SupersonicEvents.InterstitialClose);
        });
    }
}

/// <summary>The SDK's events, raised by the agent (here no init fails and no ad is clicked, so those never fire).</summary>
public static class SupersonicEvents
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent { add { } remove { } }
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<SupersonicError> onRewardedVideoShowFailEvent;

    public static event Action onInterstitialInitSuccessEvent;
    public static event Action<SupersonicError> onInterstitialInitFailedEvent { add { } remove { } }
    public static event Action onInterstitialReadyEvent;
    public static event Action<SupersonicError> onInterstitialLoadFailedEvent;
    public static event Action onInterstitialShowSuccessEvent;
    public static event Action<SupersonicError> onInterstitialShowFailedEvent;
    public static event Action onInterstitialClickEvent { add { } remove { } }
    public static event Action onInterstitialCloseEvent;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HookEngine()
    {
        Engine.Resetting += () =>
        {
            onRewardedVideoInitSuccessEvent = null;
            onRewardedVideoAdOpenedEvent = null;
            onRewardedVideoAdRewardedEvent = null;
            onRewardedVideoAdClosedEvent = null;
            onRewardedVideoShowFailEvent = null;
            onInterstitialInitSuccessEvent = null;
            onInterstitialReadyEvent = null;
            onInterstitialLoadFailedEvent = null;
            onInterstitialShowSuccessEvent = null;
            onInterstitialShowFailedEvent = null;
            onInterstitialCloseEvent = null;
        };
    }

    internal static void RewardedVideoInitSuccess() => onRewardedVideoInitSuccessEvent?.Invoke();
    internal static void RewardedVideoAdOpened() => onRewardedVideoAdOpenedEvent?.Invoke();
    internal static void RewardedVideoAdRewarded(SupersonicPlacement _placement) => onRewardedVideoAdRewardedEvent?.Invoke(_placement);
    internal static void RewardedVideoAdClosed() => onRewardedVideoAdClosedEvent?.Invoke();
    internal static void RewardedVideoShowFail(SupersonicError _error) => onRewardedVideoShowFailEvent?.Invoke(_error);
    internal static void InterstitialInitSuccess() => onInterstitialInitSuccessEvent?.Invoke();
    internal static void InterstitialReady() => onInterstitialReadyEvent?.Invoke();
    internal static void InterstitialLoadFailed(SupersonicError _error) => onInterstitialLoadFailedEvent?.Invoke(_error);
    internal static void InterstitialShowSuccess() => onInterstitialShowSuccessEvent?.Invoke();
    internal static void InterstitialShowFailed(SupersonicError _error) => onInterstitialShowFailedEvent?.Invoke(_error);
    internal static void InterstitialClose() => onInterstitialCloseEvent?.Invoke();
}

public class SupersonicError
{
    private readonly int m_code;
    private readonly string m_description;

    public SupersonicError(int _code, string _description)
    {
        m_code = _code;
        m_description = _description;
    }

    public int getCode()
    {
        return m_code;
    }

    public string getDescription()
    {
        return m_description;
    }

    public override string ToString()
    {
        return m_code + " : " + m_description;
    }
}

/// <summary>The placement a reward was given for (the game reads nothing of it).</summary>
public class SupersonicPlacement
{
}
