/*
 * Drives the Android MoPub plugin for rewarded videos and reports ad activity. Init subscribes
 * handlers to MoPubManager's static events, then initialises the SDK and loads plugins for the
 * configured ad units. Loading or showing a video first records a source per ad unit with
 * PivStatManager. The event handlers read that source back when they log request, fill, impression
 * and failure events, which happens only while the "PivDataPipeline" experiment is above 0. Reward
 * events either add credits or reset the bonus timer, then queue dialogs through UILogic. Closing
 * a video requests the same unit again, so each rewarded unit keeps reloading after use.
 */
using System;
using Engine;
using UnityEngine;
using System.Collections.Generic;

public class MoPubAdManager : MonoBehaviour
{
  /// <summary>
  /// Set only by the constructor. DailyBonusRewardOKClickCallback reads it, while the other methods
  /// fetch the config through AdPlatformConstants.GetConfig each time.
  /// </summary>
  private MoPubConfig m_MoPubConfigData;
  /// <summary>
  /// Filled on the first reward event. DailyBonusRewardOKClickCallback and
  /// ShowMoreRewardedVideoDialog use this field, so they depend on a reward having arrived first.
  /// </summary>
  private UILogic UI;

  public MoPubAdManager(MoPubConfig config)
  {
    m_MoPubConfigData = config;
  }

  public void Init()
  {
    // Handlers are attached before the SDK is initialised, so they are in place for its first
    // events. Calling Init twice would subscribe every handler twice, and each event would then be
    // handled twice.
    AddEventListeners();
    // InterstitialAdUnits must hold at least one entry, or the [0] index throws. No mediated
    // networks are listed.
    var sdkConfiguration = new MoPubBase.SdkConfiguration
    {
      AdUnitId = m_MoPubConfigData.InterstitialAdUnits[0], // used for initialization; to configure more ad units, see MoPubAndroid.LoadInterstitialPluginsForAdUnits, MoPubAndroid.LoadBannerPluginsForAdUnits, and MoPubAndroid.LoadRewardedVideoPluginsForAdUnits
      LogLevel = MoPubBase.LogLevel.MPLogLevelDebug,
      MediatedNetworks = new MoPubBase.MediatedNetwork[] { }
    };

    Debug.Log("Mopub: Initializing Mopub....");
    MoPubAndroid.InitializeSdk(sdkConfiguration);
    // Plugins are loaded for every interstitial and every rewarded unit in the config, not just
    // the one used for initialisation.
    MoPubAndroid.LoadInterstitialPluginsForAdUnits(m_MoPubConfigData.InterstitialAdUnits);
    MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(m_MoPubConfigData.RewardedVideoAdUnits);
  }

  public void AddEventListeners()
  {
    MoPubManager.OnSdkInitializedEvent += OnSdkInitializedEvent;
    MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
    MoPubManager.OnAdFailedEvent += OnAdFailedEvent;
    MoPubManager.OnAdClickedEvent += OnAdClickedEvent;
    MoPubManager.OnAdExpandedEvent += OnAdExpandedEvent;
    MoPubManager.OnAdCollapsedEvent += OnAdCollapsedEvent;
    MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
    MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
    MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
    MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
    MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
    MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
    MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
    MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
    MoPubManager.OnRewardedVideoLeavingApplicationEvent += OnRewardedVideoLeavingApplicationEvent;
  }

  public void LoadRewardedVideo(string source, string rewardedVideoAdUnit)
  {
    // A null or empty unit, or a unit blocked by ShouldDisableAd, leads to no request.
    // ShouldDisableAd can write cooldown stamps, so calling it here has effects of its own.
    if (!string.IsNullOrEmpty(rewardedVideoAdUnit) && !ShouldDisableAd(rewardedVideoAdUnit))
    {
      // The source is stored before the request so that later events for this unit can look it up
      // with GetAdSource.
      PivStatManager.Instance.AddSource(rewardedVideoAdUnit, source);

      if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
      {
        PivStatManager.Instance.LogEvent(
          "ads",
          "ad_request",
          new System.Collections.Generic.Dictionary<string, object>()
          {
            { "domain", "mopub" },
            { "kingdom", source },
            { "phylum", "rewarded video" }
          });
      }
      MoPubAndroid.RequestRewardedVideo(rewardedVideoAdUnit, null, null, null, 37.7833, 122.4167, null);

      // The loop checks availability up to 4350 times in a row with no wait between checks. It
      // stops as soon as a video is reported or the count reaches 4350, and nothing after it uses
      // the outcome.
      var i = 0;
      while (!HasRewardedVideo(rewardedVideoAdUnit) && i < 4350)
      {
        i++;
      }
    }
  }

  public void ShowRewardedVideo(string source, string rewardedVideoAdUnit)
  {
    // Unlike loading, showing does not consult ShouldDisableAd; it only refreshes the stored
    // source.
    PivStatManager.Instance.AddSource(rewardedVideoAdUnit, source);
    MoPubAndroid.ShowRewardedVideo(rewardedVideoAdUnit);
  }

  public void ShowDailyBonusRewardedVideo()
  {
    // RewardedVideoAdUnits needs at least two entries, or this index throws. A null entry at index
    // 1 means nothing is shown.
    var rewardedVideoAdUnit = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[1];
    if (rewardedVideoAdUnit != null)
    {
      ShowRewardedVideo("lobby", rewardedVideoAdUnit);
    }
  }

  public bool CanShowDailyBonusRewardedVideo()
  {
    var rewardedVideoAdUnit = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[1];
    // True only when "RewardedVideo2" is exactly 1 and the index 1 unit reports a loaded video;
    // any other experiment value gives false.
    if (UserManager.Instance.GetExperiment("RewardedVideo2") == 1)
    {
      return HasDailyBonusRewardedVideo();
    }
    return false;
  }

  public bool HasDailyBonusRewardedVideo()
  {
    var rewardedVideoAdUnit = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[1];
    // Both the null check and HasRewardedVideo's empty check must pass before the plugin is asked.
    if (rewardedVideoAdUnit != null && HasRewardedVideo(rewardedVideoAdUnit))
    {
      return true;
    }
    return false;
  }

  public void LoadRewardedVideos(string source)
  {
    // Index 0 is requested only when it has no loaded video yet.
    var has1x = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[0];
    if (has1x != null && !HasRewardedVideo(has1x))
    {
      LoadRewardedVideo(source, has1x);
    }

    // With "RewardedVideo2" equal to 1, indices 1 and 2 are also read, so the array must then hold
    // at least three entries. Index 1 is skipped when already loaded, but index 2 is requested
    // even if it already holds a video.
    if (UserManager.Instance.GetExperiment("RewardedVideo2") == 1)
    {
      var hasDailyBonus = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[1];
      if (hasDailyBonus != null && !HasRewardedVideo(hasDailyBonus))
      {
        LoadRewardedVideo(source, hasDailyBonus);
      }

      var show4x = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[2];
      if (show4x != null)
      {
        LoadRewardedVideo(source, show4x);
      }
    }
  }

  public bool HasRewardedVideo(string rewardedVideoAdUnit)
  {
    // Null or empty units answer false without calling the plugin.
    if (!string.IsNullOrEmpty(rewardedVideoAdUnit))
    {
      if (MoPubAndroid.HasRewardedVideo(rewardedVideoAdUnit))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Returns true to block an ad. It blocks before the "Ftue_Has_Ended" flag is set and whenever
  /// the network is unavailable. When "AdRelief" is 1 it also applies a per-unit cooldown, counted
  /// from the stored time of the last allowed ad.
  /// </summary>
  public bool ShouldDisableAd(string adUnit)
  {
    Engine.User user = UserManager.Instance.User;
    bool shouldNotShow = !Util.NetworkAvailable();

    if (!(user.HasFlag("Ftue_Has_Ended")) || shouldNotShow)
    {
      return true;
    }

    if (UserManager.Instance.GetExperiment("AdRelief") == 1)
    {
      var adReliefUnits = user.Stats.AdReliefTimes;
      // On first use an empty map is created and the ad is allowed without a stamp, so the next
      // call for this unit takes the missing-key branch below.
      if (adReliefUnits == null)
      {
        UserManager.Instance.User.Stats.AdReliefTimes = new System.Collections.Generic.Dictionary<string, System.DateTime>();
        return false;
      }

      // The first time a unit is seen, its stamp is set to now and the ad is allowed, so the
      // cooldown starts at this call.
      if (!adReliefUnits.ContainsKey(adUnit))
      {
        Debug.Log("ShouldDisableAd: AdReliefTimes does not have " + adUnit);
        user.Stats.AdReliefTimes.Add(adUnit, System.DateTime.UtcNow);
        return false;
      }

      System.DateTime adReliefTS = user.Stats.AdReliefTimes[adUnit];

      ConfigManager config = ConfigManager.Instance;
      var AdReliefConfig = config.AdReliefConfig;
      // A unit that has a stamp but no config entry stays blocked for as long as the experiment is
      // on.
      if (AdReliefConfig == null || !AdReliefConfig.ContainsKey(adUnit))
      {
        Debug.Log("ShouldDisableAd: AdReliefConfig does not have " + adUnit);
        return true;
      }
      else
      {
        // The config value is added as seconds. For example, a stamp of 12:00:00 with a value of
        // 300 blocks until 12:05:00 UTC. Convert.ToInt32 throws if the value cannot be converted.
        int adReliefMin = Convert.ToInt32(AdReliefConfig[adUnit]);
        System.DateTime adReliefDisabledUntilTS = adReliefTS.AddSeconds(adReliefMin);
        if (System.DateTime.Compare(adReliefDisabledUntilTS, System.DateTime.UtcNow) < 0
          && AdReliefConfig.ContainsKey(adUnit))
        {
          Debug.Log("ShouldDisableAd: Starting new Cooldown AdUnit: " + adUnit + ", TS: " + adReliefDisabledUntilTS.ToString());
          // The stamp moves only when an ad is allowed, so blocked calls do not push the cooldown
          // further out.
          user.Stats.AdReliefTimes[adUnit] = System.DateTime.UtcNow;
          return false;
        }
        else
        {
          return true;
        }
        
      }
    }
    // With "AdRelief" off, passing the FTUE and network checks is enough to allow the ad.
    return false;
  }

  public string GetInterstitialNetworkName(string className)
  {
    // Only class names with exactly four dot-separated parts have their last part matched. For
    // example, "a.b.c.FacebookInterstitial" gives "facebook", while "b.FacebookInterstitial" falls
    // through to "mopub". A null className throws at Split.
    string[] split = className.Split('.');
    string lastWord = string.Empty;
    if (split.Length == 4) {
      lastWord = split[3];
    }

    switch (lastWord) {
      case "FacebookInterstitial":
        return "facebook";
      case "AppLovinInterstitial":
        return "appLovin";
      case "ChartboostInterstitial":
        return "chartboost";
      case "GooglePlayServicesInterstitial":
        return "admob";
    }
    return "mopub";
  }

  public string GetRewardedVideoNetworkName(string className)
  {
    // Uses the same four-part rule as GetInterstitialNetworkName, but matches the rewarded video
    // class names; anything unmatched is reported as "mopub".
    string[] split = className.Split('.');
    string lastWord = string.Empty;
    if (split.Length == 4) {
      lastWord = split[3];
    }

    switch (lastWord) {
      case "FacebookRewardedVideo":
        return "facebook";
      case "AppLovinRewardedVideo":
        return "appLovin";
      case "ChartboostRewardedVideo":
        return "chartboost";
      case "GooglePlayServicesRewardedVideo":
        return "admob";
    }

    return "mopub";
  }

  #region MoPub listeners

  // SDK initialized listener can be used to turn on ad loading
  private void OnSdkInitializedEvent(string adUnitId)
  {
    LogMessage("OnSdkInitializedEvent: " + adUnitId);
  }

  private void OnAdLoadedEvent(string adUnitId, float height)
  {
    LogMessage("OnAdLoadedEvent: " + adUnitId + " height: " + height);
  }

  private void OnAdFailedEvent(string adUnitId, string error)
  {
    // Banner load failures only produce a log line through AdFailed; no pipeline event is sent.
    AdFailed(adUnitId, "load banner", error);
  }

  private void OnAdClickedEvent(string adUnitId)
  {
    LogMessage("OnAdClickedEvent: " + adUnitId);
  }

  private void OnAdExpandedEvent(string adUnitId)
  {
    LogMessage("OnAdExpandedEvent: " + adUnitId);
  }

  private void OnAdCollapsedEvent(string adUnitId)
  {
    LogMessage("OnAdCollapsedEvent: " + adUnitId);
  }

  private void OnInterstitialLoadedEvent(string adUnitId, string className)
  {
  }

  private void OnInterstitialFailedEvent(string adUnitId, string className, string error)
  {
  }

  private void OnInterstitialShownEvent(string adUnitId, string className)
  {
  }

  private void OnInterstitialClickedEvent(string adUnitId)
  {
  }

  private void OnInterstitialDismissedEvent(string adUnitId, string className)
  {
  }

  private void OnInterstitialExpiredEvent(string adUnitId)
  {
  }

  private void OnRewardedVideoLoadedEvent(string adUnitId, string className)
  {
    if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
    {
      string Domain = string.Empty;
      // The network name comes from the MoPubListener held by AdManager.Instance, not from this
      // object.
      Domain = AdManager.Instance.MoPubListener.GetRewardedVideoNetworkName(className);
      Debug.Log("Mopub: ClassName: " + Domain);
      PivStatManager.Instance.LogEvent(
        "ads",
        "ad_fill",
        new System.Collections.Generic.Dictionary<string, object>()
        {
          { "domain", Domain },
          { "kingdom", PivStatManager.Instance.GetAdSource(adUnitId) },
          { "phylum", "rewarded video" },
          { "value4", adUnitId }
        });
    }
  }

  private void OnRewardedVideoFailedEvent(string adUnitId, string className, string error)
  {
    // The failure is always logged. The pipeline event, which carries the error as value5, is sent
    // only under the experiment.
    AdFailed(adUnitId, "load rewarded video", error);
    if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
    {
      string Domain = string.Empty;
      Domain = AdManager.Instance.MoPubListener.GetRewardedVideoNetworkName(className);
      Debug.Log("Mopub: ClassName: " + Domain);
      PivStatManager.Instance.LogEvent(
        "ads",
        "ad_not_filled",
        new System.Collections.Generic.Dictionary<string, object>()
        {
          { "domain", Domain },
          { "kingdom", PivStatManager.Instance.GetAdSource(adUnitId) },
          { "phylum", "rewarded video" },
          { "value4", adUnitId },
          { "value5", error }
        });
    }
  }

  private void OnRewardedVideoExpiredEvent(string adUnitId)
  {
    LogMessage("OnRewardedVideoExpiredEvent: " + adUnitId);
  }

  private void OnRewardedVideoShownEvent(string adUnitId, string className)
  {
    // The pipeline event and the log line at the end both sit inside this check, so with the
    // experiment off a shown video leaves no record here.
    if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
    {
      string Domain = string.Empty;
      Domain = AdManager.Instance.MoPubListener.GetRewardedVideoNetworkName(className);
      Debug.Log("Mopub: ClassName: " + Domain);
      PivStatManager.Instance.LogEvent(
        "ads",
        "ad_impression",
        new System.Collections.Generic.Dictionary<string, object>()
        {
          { "domain", Domain },
          { "kingdom", PivStatManager.Instance.GetAdSource(adUnitId) },
          { "phylum", "rewarded video" },
          { "value4", adUnitId }
        });
      LogMessage("OnRewardedVideoShownEvent: " + adUnitId);
    }
  }

  private void OnRewardedVideoClickedEvent(string adUnitId)
  {
    Debug.Log("OnRewardedVideoClickedEvent: " + adUnitId);
  }

  private void OnRewardedVideoFailedToPlayEvent(string adUnitId, string className, string error)
  {
    // Play failures are reported as "ad_not_filled", the same event name as load failures, but
    // without the error value.
    AdFailed(adUnitId, "play rewarded video", error);
    if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
    {
      string Domain = string.Empty;
      Domain = AdManager.Instance.MoPubListener.GetRewardedVideoNetworkName(className);
      Debug.Log("Mopub: ClassName: " + Domain);
      PivStatManager.Instance.LogEvent(
        "ads",
        "ad_not_filled",
        new System.Collections.Generic.Dictionary<string, object>()
        {
          { "domain", Domain },
          { "kingdom", PivStatManager.Instance.GetAdSource(adUnitId) },
          { "phylum", "rewarded video" },
          { "value4", adUnitId }
        });
    }
  }

  // Fires each time the user receives a reward from a rewarded video.
  // Use this event to add logic for rewarding the user after a video finishes.
  private void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
  {
    LogMessage("OnRewardedVideoReceivedRewardEvent for ad unit id " + adUnitId + " currency:" + label + " amount:" + amount);
    // The UILogic lookup runs once, and later rewards reuse the cached reference.
    if (UI == null)
    {
      UI = FindObjectOfType<UILogic>();
    }
    // Labels other than "credits" and "dailyBonus" produce only the log line above.
    switch (label)
    {
      case "credits":
        UI.ShowGenericDialog("Rewarded Video", "You have recieved " + amount + " credits!", CreditsRewardOKClickCallback, false, true);
        // The same amount is added to Credits, recorded as a heartbeat inflow and sent as a
        // resource update.
        UserManager.Instance.User.Credits += amount;
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "rewardedVideo", amount);
        UserManager.Instance.User.UpdateResource(new Resource{ Name = label, Count = amount });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
          PivStatManager.Instance.LogEvent(
            "gameplay",
            "collect_bonus",
            new System.Collections.Generic.Dictionary<string, object>()
            {
              { "domain", PivStatManager.Instance.GetAdSource(adUnitId) },
              { "kingdom", "rewardedVideo" },
              { "value1", amount }
            });
        }
        break;
      case "dailyBonus":
        // Sets the last collection one full duration back plus 3 seconds, in local time. For
        // example, a duration of 60 at 14:00:00 gives 13:00:03. The reward amount is logged but
        // changes nothing in this branch.
        UserManager.Instance.User.LastCollection = DateTime.Now - TimeSpan.FromMinutes(UserManager.Instance.User.DailyBonusMinuteDuration) + TimeSpan.FromSeconds(3);
        UI.ShowGenericDialog("Rewarded Video", "You have reset your hourly bonus!", DailyBonusRewardOKClickCallback, false, true);
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
          PivStatManager.Instance.LogEvent(
            "gameplay",
            "collect_bonus",
            new System.Collections.Generic.Dictionary<string, object>()
            {
              { "domain", PivStatManager.Instance.GetAdSource(adUnitId) },
              { "kingdom", "dailyBonusRewardedVideo" },
              { "value1", amount }
            });
        }
        break;
    }
  }

  private void OnRewardedVideoClosedEvent(string adUnitId)
  {
    LogMessage("OnRewardedVideoClosedEvent: " + adUnitId);
    // The closed unit is requested again under its stored source, so it passes through
    // ShouldDisableAd again and may be blocked by the AdRelief cooldown.
    LoadRewardedVideo(PivStatManager.Instance.GetAdSource(adUnitId), adUnitId);
  }

  private void OnRewardedVideoLeavingApplicationEvent(string adUnitId)
  {
    Debug.Log("OnRewardedVideoLeavingApplicationEvent: " + adUnitId);
  }

  #endregion

  #region Callbacks

  private void CreditsRewardOKClickCallback()
  {
    var lobby = Component.FindObjectOfType<LobbyOrthoLogic>();
    // Switching the prefab off and on again restarts it, and then a copy is placed at a fixed
    // world position.
    if (lobby != null && lobby.DailyBonusAnimationPrefab != null)
    {
      lobby.DailyBonusAnimationPrefab.SetActive(false);
      lobby.DailyBonusAnimationPrefab.SetActive(true);
      Instantiate(lobby.DailyBonusAnimationPrefab, new Vector3(-18f, 5.4f, 50f), Quaternion.identity);
    }

    // This local variable hides the UI field and is looked up fresh on every call.
    UILogic UI = Component.FindObjectOfType<UILogic>();
    if (UI != null)
    {
      if (UI.CurrentSlotMachineUI != null)
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
    }

    // The path is relative to a Resources folder, and a failed load or cast gives a null clip.
    SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f);
  }

  private void DailyBonusRewardOKClickCallback()
  {
    // Reads the config and UI fields directly; UI was set by the reward handler that opened the
    // dialog leading to this callback.
    var has4x = m_MoPubConfigData.RewardedVideoAdUnits[2];
    if (has4x != null && MoPubAndroid.HasRewardedVideo(has4x)) //4x video is loaded
    {
      SimpleDialog dialog = UI.DialogManager.CreateDialog<SimpleDialog>("RewardVideoExtraBonus", "DialogPrefabs/");
      if (dialog != null)
      {
        dialog.ClickAction += ShowMoreRewardedVideoCallback;
        UI.DialogManager.Queue(dialog, isHighPriority: false);
      }
    }
  }

  /// <summary>
  /// Checks that the index 1 unit has a loaded video, while the dialog's action shows the index 2
  /// unit through ShowMoreRewardedVideoCallback.
  /// </summary>
  private void ShowMoreRewardedVideoDialog()
  {
    if (UserManager.Instance.GetExperiment("RewardedVideo2") == 1)
    {
      var isDailyBonusLoaded = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[1];
      if (MoPubAndroid.HasRewardedVideo(isDailyBonusLoaded))
      {
        SimpleDialog dialog = UI.DialogManager.CreateDialog<SimpleDialog>("RewardVideoExtraBonus", "DialogPrefabs/");
        if (dialog != null)
        {
          dialog.ClickAction += ShowMoreRewardedVideoCallback;
          UI.DialogManager.Queue(dialog, isHighPriority: false);
        }
      }
    }
  }

  private void ShowMoreRewardedVideoCallback()
  {
    // Shows the index 2 unit under the "lobby" source without checking here that it is loaded.
    var show4x = AdPlatformConstants.GetConfig<MoPubConfig>().RewardedVideoAdUnits[2];
    ShowRewardedVideo("lobby", show4x);
  }
  #endregion

  #region LogMessage



  private void AdFailed(string adUnitId, string action, string error)
  {
    // For example, ("u1", "load banner", "timeout") logs "MoPub :: Failed to load banner ad unit
    // u1: timeout". A null or empty error leaves off the colon and the text after it.
    string message = "Failed to " + action + " ad unit " + adUnitId;
    if (!string.IsNullOrEmpty(error))
    {
      message += ": " + error;
    }
    LogMessage(message);
  }

  private void LogMessage(string message)
  {
    Debug.Log("MoPub :: " + message);
  }
  #endregion
}
