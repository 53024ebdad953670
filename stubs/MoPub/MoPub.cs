// Stand-in for the MoPub Unity SDK (MoPubBase, MoPubAndroid, MoPubManager): ads that load and show
// nothing. Each request and show reports, on a later frame through MoPubManager's events, the result
// it is set to: by default the ad fills and a rewarded video is watched to the end.
using System;
using System.Collections.Generic;

public class MoPubBase
{
    public enum LogLevel
    {
        MPLogLevelDebug
    }

    public class MediatedNetwork
    {
    }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public LogLevel LogLevel;
        public MediatedNetwork[] MediatedNetworks;
    }

    public class Reward
    {
        public string Label;
        public int Amount;
    }
}

public class MoPubAndroid : MoPubBase
{
    /// <summary>Whether ad requests fill; when false they fail with no fill.</summary>
    public static bool Fills = true;

    /// <summary>Whether a shown rewarded video is watched to the end and rewarded; when false it is closed early.</summary>
    public static bool WatchedToEnd = true;

    /// <summary>
    /// The rewards each rewarded video ad unit offers, as its ad server would set them; a unit with
    /// none rewards the empty label and 0.
    /// </summary>
    public static readonly Dictionary<string, List<Reward>> Rewards = new Dictionary<string, List<Reward>>();

    const string RewardedVideoClass = "com.mopub.mobileads.MoPubRewardedVideo";
    const string InterstitialClass = "com.mopub.mobileads.HtmlInterstitial";
    static readonly HashSet<string> s_loaded = new HashSet<string>();

    public static void InitializeSdk(SdkConfiguration sdkConfiguration)
    {
        // A new start of the app has no ad loaded.
        s_loaded.Clear();
        VendorFrames.Later(() => MoPubManager.OnSdkInitializedEvent?.Invoke(sdkConfiguration.AdUnitId));
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void RequestRewardedVideo(string adUnitId, object mediationSettings = null, string keywords = null,
        string userDataKeywords = null, double latitude = 99999.0, double longitude = 99999.0, string customerId = null)
    {
        bool fills = Fills;
        VendorFrames.Later(() =>
        {
            if (fills)
            {
                s_loaded.Add(adUnitId);
                MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId, RewardedVideoClass);
            }
            else
            {
                MoPubManager.OnRewardedVideoFailedEvent?.Invoke(adUnitId, RewardedVideoClass, "No fill");
            }
        });
    }

    public static bool HasRewardedVideo(string adUnitId)
    {
        return s_loaded.Contains(adUnitId);
    }

    public static List<Reward> GetAvailableRewards(string adUnitId)
    {
        List<Reward> rewards;
        return Rewards.TryGetValue(adUnitId ?? string.Empty, out rewards) ? new List<Reward>(rewards) : new List<Reward>();
    }

    public static void ShowRewardedVideo(string adUnitId)
    {
        if (!s_loaded.Remove(adUnitId))
        {
            VendorFrames.Later(() => MoPubManager.OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, RewardedVideoClass, "No ad loaded"));
            return;
        }
        bool watched = WatchedToEnd;
        List<Reward> rewards = GetAvailableRewards(adUnitId);
        Reward reward = rewards.Count > 0 ? rewards[0] : new Reward { Label = string.Empty };
        VendorFrames.Later(() =>
        {
            MoPubManager.OnRewardedVideoShownEvent?.Invoke(adUnitId, RewardedVideoClass);
            if (watched)
            {
                MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, reward.Label, reward.Amount);
            }
            MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId);
        });
    }

    public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "")
    {
        bool fills = Fills;
        VendorFrames.Later(() =>
        {
            if (fills)
            {
                s_loaded.Add(adUnitId);
                MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId, InterstitialClass);
            }
            else
            {
                MoPubManager.OnInterstitialFailedEvent?.Invoke(adUnitId, InterstitialClass, "No fill");
            }
        });
    }

    /// <summary>Shows a loaded interstitial; one that is not loaded is not shown.</summary>
    public static void ShowInterstitialAd(string adUnitId)
    {
        if (s_loaded.Remove(adUnitId))
        {
            VendorFrames.Later(() => MoPubManager.OnInterstitialShownEvent?.Invoke(adUnitId, InterstitialClass));
        }
    }
}

/// <summary>The SDK's events (kept as delegate fields, raised by MoPubAndroid).</summary>
public static class MoPubManager
{
    public static Action<string> OnSdkInitializedEvent;
    public static Action<string, float> OnAdLoadedEvent;
    public static Action<string, string> OnAdFailedEvent;
    public static Action<string> OnAdClickedEvent;
    public static Action<string> OnAdExpandedEvent;
    public static Action<string> OnAdCollapsedEvent;
    public static Action<string, string> OnInterstitialLoadedEvent;
    public static Action<string, string, string> OnInterstitialFailedEvent;
    public static Action<string, string> OnInterstitialShownEvent;
    public static Action<string, string> OnRewardedVideoLoadedEvent;
    public static Action<string, string, string> OnRewardedVideoFailedEvent;
    public static Action<string> OnRewardedVideoExpiredEvent;
    public static Action<string, string> OnRewardedVideoShownEvent;
    public static Action<string> OnRewardedVideoClickedEvent;
    public static Action<string, string, string> OnRewardedVideoFailedToPlayEvent;
    public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static Action<string> OnRewardedVideoClosedEvent;
    public static Action<string> OnRewardedVideoLeavingApplicationEvent;
}
