/*
 * Collects session, purchase, economy and gameplay statistics for the current user and sends them
 * as analytics events through RocketAmplitude, with some also sent to Adjust, Facebook,
 * AppboyManager and PivStatManager. LogEvent is the single funnel: it adds a sum, builds user
 * properties with AppendSegmentationStats, runs the two hooks, then posts the event and any
 * matching Adjust token. SessionStart and SessionEnd bracket a session through the
 * LastPossibleSessionEnd timestamp, and a start after a gap longer than SESSION_TIMEOUT flushes
 * the previous session's buffers and captures new session-start stats. The heartbeat methods keep
 * in-memory buffers that callers read and clear.
 */
using Talvirio;
using Engine;
using System;
using System.Collections.Generic;
using com.adjust.sdk;
using Facebook.Unity;
using MiniJSON;
using UnityEngine;
using Json = MiniJSON.Json;
using Object = System.Object;
using System.Linq;

public class StatsManager {
	/// <summary>
	/// Measured in seconds: SessionStart compares it with TotalSeconds since
	/// LastPossibleSessionEnd, so a resume more than 30 seconds after SessionEnd counts as a new
	/// session.
	/// </summary>
	public static long SESSION_TIMEOUT = 30;
	private static StatsManager instance;
	/// <summary>
	/// Milestone names already passed to Milestone by FTUEMilestone. A name is sent again only if
	/// it is removed from this list, which outside code can do because the list is public.
	/// </summary>
	public List<string> TrackedFTUEMilestones = new List<string>();

	/// <summary>
	/// Together with InitializedByLoad this guards Init, and SessionStart clears it to make Init
	/// run its setup again after a timeout.
	/// </summary>
	private bool Initialized = false;

	private bool InitializedByLoad = false;

	/// <summary>
	/// Turned on by NewInstall. While it is false, every FTUE method returns without counting, so
	/// the counters only move after a fresh install in this run.
	/// </summary>
	public bool TrackFTUE = false;

    public string GameLocation {
        get;
        set;
    }
	/// <summary>
	/// Held only in these fields of the singleton, starting at zero. They build milestone names
	/// such as ftue_bigwin_3.
	/// </summary>
	private int FTUESpinCount = 0;
	private int FTUEBigWinCount = 0;
	private int FTUEFreeSpinCount = 0;
	private int FTUEBonusCount = 0;
	private double FTUEHighestCredits = 1;

	/// <summary>
	/// Replaced wholesale by SetSessionStartStats and SetSocialStats. AppendSegmentationStats
	/// copies both into every event's user properties last, so their keys win over same-named keys
	/// written before them.
	/// </summary>
	private Dictionary<string, object> sessionStartStats;
	private Dictionary<string, object> socialStats;

	/// <summary>
	/// Set by the first SendExperimentStats call, so later calls send nothing.
	/// </summary>
	private bool sentThisSession = false;

    /// <summary>
    /// LogEvent calls this with the event parameters before posting them, so a handler can add keys
    /// that end up in the sent event. SessionStart subscribes LogSeedStats here.
    /// </summary>
    public Action<string,Dictionary<string,object>> LogEventHook {
        get;
        set;
    }
    /// <summary>
    /// LogEvent calls this with the user-property dictionary from AppendSegmentationStats, just
    /// before those properties are set on RocketAmplitude.
    /// </summary>
    public Action<string,Dictionary<string,object>> UserPropertyHook {
        get;
        set;
    }

	private StatsManager() {
    }
    
	/// <summary>
	/// Sets up RocketAmplitude once: UseAdID before init, then a session start, with logging off.
	/// Without an AmplitudeConfig the setup is skipped, but the instance is still marked
	/// initialized. Once either flag is set, later calls do nothing until SessionStart clears
	/// Initialized.
	/// </summary>
	public void Init(bool byLoad = false) {
		if (!Initialized && !InitializedByLoad) {

            AmplitudeConfig amplitudeConfig = PlatformConstants.GetConfig<AmplitudeConfig>();
            if ( amplitudeConfig != null )
            {
                string amplitudeKey = amplitudeConfig.Key;

				bool loggingEnabled = false;

				RocketAmplitude.Instance.UseAdID();
				RocketAmplitude.Instance.init(amplitudeKey);
				RocketAmplitude.Instance.startSession();

				RocketAmplitude.Instance.logging = loggingEnabled;
			}
			Initialized = true;
			InitializedByLoad = byLoad;
		}
	}

	/// <summary>
	/// Creates the single StatsManager on first access. The private constructor keeps other code
	/// from making more.
	/// </summary>
	public static StatsManager Instance {
		get {
			if (instance == null) {
				instance = new StatsManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// The user ID is forwarded only when an AmplitudeConfig exists, the same condition under which
	/// Init sets up RocketAmplitude.
	/// </summary>
	public void SetUserId(string userId) {
        if ( PlatformConstants.GetConfig<AmplitudeConfig>() != null ) RocketAmplitude.Instance.setUserId(userId);
	}
	public void SetAge(int age) {
	}

	public void SetGender(int gender) {
	}
	
	/// <summary>
	/// Logs eventName with an empty parameter dictionary and passes primary on to LogEvent.
	/// </summary>
	public void QuickEvent(string eventName, bool primary = false, bool isJsonData = false) {
		LogEvent(eventName, new Dictionary<string, object>(), false, 0, primary);
	}

	/// <summary>
	/// Passes a name to Milestone only while FTUE tracking is on and the name is not yet recorded,
	/// then records it. Repeats of the same name are dropped.
	/// </summary>
	public void FTUEMilestone(string eventName) {
		if (TrackFTUE && !TrackedFTUEMilestones.Contains(eventName))
		{
			Milestone(eventName);
			TrackedFTUEMilestones.Add(eventName);
		}
	}

	/// <summary>
	/// Counts spins and reports a milestone on every 15th spin while the count is within
	/// GameConfig's MaxFtueSeedsSpins. With a limit of 60, spins 15, 30, 45 and 60 give
	/// ftue_spins_15 to ftue_spins_60, and spin 75 gives nothing.
	/// </summary>
	public void FTUESpin() {
		if (TrackFTUE) {
			FTUESpinCount++;
			if (FTUESpinCount % 15 == 0 && FTUESpinCount > 0 && FTUESpinCount <= GameConfig.Instance.MaxFtueSeedsSpins) {
				FTUEMilestone("ftue_spins_" + FTUESpinCount);
			}
		}
	}

	/// <summary>
	/// Each of the first ten big wins gets its own milestone, ftue_bigwin_1 to ftue_bigwin_10, and
	/// later wins only raise the counter. FTUEFreeSpin and FTUEBonus below follow the same pattern.
	/// </summary>
	public void FTUEBigWin() {
		if (TrackFTUE) {
			FTUEBigWinCount++;
			if (FTUEBigWinCount <= 10) {
				FTUEMilestone("ftue_bigwin_" + FTUEBigWinCount);
			}
		}
	}

	public void FTUEFreeSpin() {
		if (TrackFTUE) {
			FTUEFreeSpinCount++;
			if (FTUEFreeSpinCount <= 10) {
				FTUEMilestone("ftue_freespin_" + FTUEFreeSpinCount);
			}
		}
	}

	public void FTUEBonus() {
		if (TrackFTUE) {
			FTUEBonusCount++;
			if (FTUEBonusCount <= 10) {
				FTUEMilestone("ftue_bonus_" + FTUEBonusCount);
			}
		}
	}

	/// <summary>
	/// Receives names from FTUEMilestone and the retained_dN names from LogAdditionalPlayerStats.
	/// </summary>
	public void Milestone(String eventName) {
	}

	/// <summary>
	/// Copies each pair whose key and value are both non-null into a string dictionary with
	/// ToString, and logs an error for any other pair. The limit counts every visited pair, skipped
	/// ones included, and is checked after the pair is handled. With maxParams 2, the third pair is
	/// converted before the count reaches 3 and stops the loop. A maxParams of 0 or less means no
	/// limit.
	/// </summary>
	public Dictionary<string, string> ConvertParamsToString(Dictionary<string, object> parameters, int maxParams=0) {
		Dictionary<string, string> convertedParams = new Dictionary<string, string>();
		int numParams =0;
		foreach(KeyValuePair<string, object> pair in parameters) {
			if (pair.Key != null && pair.Value != null)
			{
				convertedParams[pair.Key] = pair.Value.ToString();
			}
			else
			{
				Debug.LogError(string.Format("Stats Null Param: key - {0}", pair.Key));
			}
			if (maxParams > 0) {
				if (++numParams > maxParams) {
					break;
				}
			}
		}
		return convertedParams;
	}

    /// <summary>
    /// Every event passes through here. The caller's dictionary is changed in place: "sum" is added
    /// with Add, which throws if the key is already present, and LogEventHook handlers may add more
    /// keys. A NullReferenceException while building the user properties is logged, and whatever
    /// was filled before it is still sent. Hooks run before RocketAmplitude so their additions
    /// reach the logged event, and ProcessAdjustEvents runs last with the same dictionary.
    /// </summary>
    public void LogEvent(string eventName, Dictionary<string,object> parameters = null, bool firebase = false, long CLV=0, bool primary=false, double sum=0, int numEvents = 1, bool endSession = false) {
		// A null argument gets a fresh dictionary, so "sum" is always part of what is sent.
		parameters = parameters ?? new Dictionary<string, object>();
		parameters.Add("sum", sum);
		
		Dictionary<string, object> eventNameStat = new Dictionary<string, object>();

		try {
			AppendSegmentationStats(eventNameStat);
		} catch (NullReferenceException ex) {
			Debug.LogError("Segmentation data NullReferenceError: " + ex);
		}

		if (LogEventHook != null) {
			LogEventHook(eventName, parameters);
		}
		
		if (UserPropertyHook != null) {
			UserPropertyHook(eventName, eventNameStat);
		}

		RocketAmplitude.Instance.setUserProperties(eventNameStat);
		RocketAmplitude.Instance.logEvent(eventName, parameters);
		ProcessAdjustEvents(eventName, parameters);
	}

	/// <summary>
	/// Maps three event names to Adjust tokens from AdjustPlatformConfig, and any other name tracks
	/// nothing. For levelUp the level must be stored as a string: "5" or "20" picks a token, while
	/// an int 5 fails the as-string cast and is ignored. A levelUp without a level key throws from
	/// the indexer. firstSpinClick fires only while Stats.SpinCount is exactly 1, a counter that
	/// SendSessionEndData resets to 0.
	/// </summary>
	public void ProcessAdjustEvents(string eventName, Dictionary<string, object> parameters)
	{
		string eventToken = string.Empty;
		switch (eventName)
		{
			case "levelUp":
				if ((parameters["level"] as string) == "5")
				{
					eventToken = AdPlatformConstants.GetConfig<AdjustPlatformConfig>().Level5Reached;
				}
				if ((parameters["level"] as string) == "20")
				{
					eventToken = AdPlatformConstants.GetConfig<AdjustPlatformConfig>().Level20Reached;
				}
				break;
			case "firstSpinClick":
				User _user = UserManager.Instance.User;
				if (_user.Stats.SpinCount == 1)
				{
					eventToken = AdPlatformConstants.GetConfig<AdjustPlatformConfig>().FirstSpinEver;
				}
				break;
			case "buyPageClickPackage":
				eventToken = AdPlatformConstants.GetConfig<AdjustPlatformConfig>().PurchaseAttempt;
				break;
			default:
				break;
		}
		if (eventToken != string.Empty)
		{
			AdjustEvent e = new AdjustEvent(eventToken);
			Adjust.trackEvent(e);
		}
	}

	/// <summary>
	/// A new session begins here on a first run (no InstallDate) or after a gap since SessionEnd
	/// longer than SESSION_TIMEOUT seconds. Only then does it flush the previous buffers, take
	/// session-start stats, count the session and log startSessionPlayerInfo once the app link
	/// lookup answers. Otherwise it only passes a pending UpdatedThisSession on to Updated.
	/// isFromResume goes only to PivStatManager.
	/// </summary>
	public void SessionStart(bool isFromResume = false) {
		User user = UserManager.Instance.User;
		bool sessionWasOff = false;
		// NewInstall sets InstallDate. Later lines read it through .Value, so this has to run
		// before the stats are built.
		if (!user.Stats.InstallDate.HasValue) {
			NewInstall();
			sessionWasOff = true;
		}

		// Initialized is cleared so Init passes its guard again, and InitializedByLoad is cleared
		// afterwards. Init repeats the RocketAmplitude setup only if InitializedByLoad was already
		// false on entry.
		if (user.Stats.LastPossibleSessionEnd.HasValue) {
            if ((DateTime.UtcNow - user.Stats.LastPossibleSessionEnd.Value).TotalSeconds > SESSION_TIMEOUT) {
				sessionWasOff = true;

                Initialized = false;
                Init();
                InitializedByLoad = false;
			}
		}

        // Removing before adding keeps exactly one LogSeedStats subscription however often
        // SessionStart runs. Removing a handler that is not attached leaves the delegate
        // unchanged.
        LogEventHook -= LogSeedStats;
        LogEventHook += LogSeedStats;

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.SessionStart(sessionWasOff, isFromResume);
		}
		if (sessionWasOff) {
            if ( UserManager.Instance.GetExperiment("Purchase_Protection") > 0 ) {
                PlatformConstants.PurchaseManager.EndPurchaseProtection();
            }

			// SessionEnd does not flush the buffered economy data, so it is sent here at the start
			// of the next session unless SendSessionEndData already ran and set
			// SessionDataFlushed. The flag is then cleared for the new session's buffers.
			if (!user.Stats.SessionDataFlushed) {
				SendSessionEndData();
			}
			user.Stats.SessionDataFlushed = false;
			user.Stats.HasSpunOnceThisSession = false;
			// Has to run before the events below so that AppendSegmentationStats merges this
			// session's starting values into them.
			SetSessionStartStats();
			ConfigManager.Instance.CheckInterventionStatus();
            UserManager.Instance.User.GetResource("Sessions").Count++;
            UserManager.Instance.SessionStartingCredits = UserManager.Instance.User.Credits;
            // Stage progress overrides the account level: the active stage's ID, or one past the
            // last stage's ID when none is active. With stages 1 to 5 and none active, level is 6.
            // levelBucket still uses the account level.
            int level = user.Level.LevelNum;
            if ( StageManager.Instance.Stages != null && StageManager.Instance.Stages.Count > 0 )
            {
                level = StageManager.Instance.GetActiveStage() != null ? StageManager.Instance.GetActiveStage().ID : StageManager.Instance.Stages.Last().ID + 1;
            }
			// Names of active promotion events go in as a list. When any eligible game events
			// exist, activeEvents is replaced by their keys joined with commas, so A, B and C give
			// "A,B,C".
			List<PromotionEvent> events = GameEventManager.Instance.ActivePromotionEvents(true);
			List<string> activeEventNames = new List<string>();
			if (events != null) {
				events.ForEach(ae => activeEventNames.Add(ae.Key));
			}

            Dictionary<string, object> sessionStats = new Dictionary<string, object>() {
                { "level", level.ToString() },
                { "UserID", user.UserID },
                { "levelBucket", getLevelBucket(user.Level.LevelNum) },
                { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
                { "payerStatus", user.Stats.PayerStatus.ToString() },
                { "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },								
				{ "playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString() },
                { "totalCredits", user.Credits.ToString() },
                { "totalCreditsBucket", getCreditsBucket(user.Credits) },
                { "pendingIncentives", user.PendingIncentives.Count.ToString() },
                { "currentSpins", user.GetResource(Engine.Machine.LobbyWheelMachine.SpinAmountKey).Count },
                { "activeEvents", activeEventNames },
                { "totalKeys", user.GetResource("Keys").Count },
				{ "source", "UserOpen"}
            };

			VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
			if (vipConfig != null)
			{
				sessionStats["vipTier"] = VIPUserEx.GetVIPTierIndex(user,vipConfig.Tiers);
				sessionStats["vipPoints"] = VIPUserEx.GetVIPPoints(user);
			}

			List<GameEvent> eligibleEvents = GameEventManager.Instance.GetEligibleEvents();
			if (eligibleEvents.Count > 0)
			{
				string eventKeys = string.Empty;
				int i = 1;
				foreach (GameEvent evnt in eligibleEvents)
				{
					eventKeys += evnt.Key;
					if (i != eligibleEvents.Count)
					{
						eventKeys += ",";
					}
					i++;
				}
				sessionStats["activeEvents"] = eventKeys;
			}

			// Adds a machineLevel_ entry for each bundle that also appears in the lobby layout.
			// Bundles missing from the layout get no entry.
			foreach (BundleDescription bundle in ConfigManager.Instance.Bundles) {
				LobbyItem item = ConfigManager.Instance.LobbyLayout.Find(m => m.Name == bundle.Name);
				if (item != null) {
					sessionStats["machineLevel_" + bundle.Name] = item.Level;
				}
			}

			// Filled by whichever app link callback finds a URL and then passed to
			// LogAdditionalPlayerStats. It stays null when neither lookup gives one.
			string[] deepLinkStats = null;
			// The event and LogAdditionalPlayerStats run inside these callbacks, so they may
			// happen after SessionStart returns, and sessionStats is shared with the closures. If
			// the direct app link has a URL, the event is logged here and the deferred lookup is
			// skipped. Otherwise the deferred lookup logs in its own callback, with or without a
			// URL. Url is preferred and TargetUrl is the fallback.
			FB.GetAppLink((IAppLinkResult result) => {
				if (result != null && string.IsNullOrEmpty(result.Error)) {
					string url = string.IsNullOrEmpty(result.Url) ? result.TargetUrl : result.Url;

					if (!string.IsNullOrEmpty(url)) {
						IncentiveManager.DefferedAppLink = url;

						sessionStats["deepLink"] = url;

						// The link is split on '?' and '&'. Index 0 is the base link and
						// is skipped, and so is a later part without '='.
						deepLinkStats = url.Split(new char[] { '?', '&' });
						for (int i = 0; i < deepLinkStats.Length; i++) {
							if (i > 0 && deepLinkStats[i].Contains("=")) {
								// For base?src=ad&cmp=7 the parts are base, src=ad and cmp=7,
								// which give sessionStats src = ad and cmp = 7. Only the text
								// between the first and second '=' is kept, so a=b=c stores b
								// under a.
								string[] deepLinkStatsSplit = deepLinkStats[i].Split(new char[] { '=' });
							    sessionStats[deepLinkStatsSplit[0]] = deepLinkStatsSplit[1];
							}
						}
                        LogEvent("startSessionPlayerInfo", sessionStats, false, 0, true);
						LogAdditionalPlayerStats(user, deepLinkStats);
						return;
					}
				}

				FB.Mobile.FetchDeferredAppLinkData((IAppLinkResult defferedResult) => {
					if (defferedResult != null && string.IsNullOrEmpty(defferedResult.Error)) {
						string url = string.IsNullOrEmpty(defferedResult.Url) ? defferedResult.TargetUrl : defferedResult.Url;

						if (!string.IsNullOrEmpty(url)) {
							IncentiveManager.DefferedAppLink = url;

							deepLinkStats = url.Split(new char[] { '?', '&' });
							for (int i = 0; i < deepLinkStats.Length; i++) {
								if (i > 0 && deepLinkStats[i].Contains("=")) {
									string[] deepLinkStatsSplit = deepLinkStats[i].Split(new char[] { '=' });
								    sessionStats[deepLinkStatsSplit[0]] = deepLinkStatsSplit[1];
								}
							}

							sessionStats["deepLink"] = url;
						}
					}
                    LogEvent("startSessionPlayerInfo", sessionStats, false, 0, true);
					LogAdditionalPlayerStats(user, deepLinkStats);
				});
			});

			// Payers also get a purchase-history event, logged at once without waiting for the app
			// link callbacks.
			if (user.Stats.PayerStatus) {
				string seedName = "startSessionPurchaseHistory";
				Dictionary<string, object> playerInfoForPurchasers = new Dictionary<string, object>() {
					{ "totalPurchased", user.Stats.SumPurchases.ToString() },
					{ "firstPurchasePrice", user.Stats.FirstPurchasePrice.ToString() },
					{ "totalTransactions", user.Stats.TotalTransactions.ToString() },
					{ "totalSpend", user.Stats.TotalSpend.ToString() },
					{ "favoritePackage", user.GetMostCommonPackageName() }
				};

				LogEvent(seedName, playerInfoForPurchasers, false, 0, true);
			}
		} else if (UserManager.Instance.UpdatedThisSession)
		{
			// The flag is consumed before Updated is called, so one change is reported once.
			UserManager.Instance.UpdatedThisSession = false;
			Updated();	
		}
	}

	/// <summary>
	/// Called from the app link callbacks in SessionStart for each new session. After more than a
	/// day away it logs a reactivate event, resets daily counters by local calendar days and sends
	/// the Adjust session-start token. On the first session of a new ToPST day it logs the
	/// day-level events, then stamps LastPlayed. LastPlayed has to be written last, because every
	/// comparison above reads its previous value.
	/// </summary>
	private void LogAdditionalPlayerStats(User user, string[] deepLinkStats) {
		if (user.Stats.LastPlayed.HasValue) {
			TimeSpan lastPlayedTimeSpan = (DateTime.UtcNow - user.Stats.LastPlayed.Value);
            if (lastPlayedTimeSpan.TotalDays > 1) {
				Dictionary<string, object> stats = new Dictionary<string, object>();
				stats.Add("daysLapsed", Math.Floor(lastPlayedTimeSpan.TotalDays).ToString());
				stats.Add("lastPlayed", lastPlayedTimeSpan.TotalDays.ToString());
				// Any gap over 30 days is "30d" and anything from over 1 to 30 days is "7d", so a
				// 3-day lapse lands in "7d".
				stats.Add("reactivateBucket", lastPlayedTimeSpan.TotalDays > 30 ? "30d" : "7d");
				stats.Add("reactivationWeek", GetWeekOf(Util.ToPST(DateTime.UtcNow)).ToString("d"));
				stats.Add("reactivationDay", Util.ToPST(DateTime.UtcNow).ToString("d"));
				stats.Add("source", "UserOpen");
				
				// The key=value parts of the app link are copied into the reactivate event the
				// same way as in SessionStart.
				if (deepLinkStats != null) {
					for (int j = 0; j < deepLinkStats.Length; j++) {
						if (j > 0 && deepLinkStats[j].Contains("=")) {
							String[] deepLinkStatsSplit = deepLinkStats[j].Split(new char[] { '='});
						    stats[deepLinkStatsSplit[0]] = deepLinkStatsSplit[1];
						}
					}
				}

				LogEvent("reactivate", stats, false, 0, true);
			}

            // Counts calendar-day boundaries in local time, not elapsed days: last played at 23:00
            // and back at 01:00 the next day gives 1 after only two hours.
            double daysSinceLastPlayed = Math.Floor((Util.ConvertToLocal(DateTime.UtcNow) - DateTime.MinValue).TotalDays) - Math.Floor((Util.ConvertToLocal(user.Stats.LastPlayed.Value) - DateTime.MinValue).TotalDays);

            //Trigger any buy page notifications to possibly fire
            TriggerParams buyPageTriggerParams = new TriggerParams();
            IncentiveManager.Instance.ScheduleTriggeredNotifications<BuyPageSuccessTrigger,TriggerParams>(buyPageTriggerParams);

            //Setup local notification for time-specific limited time offer
            if (UserManager.Instance.GetExperiment("Mailbox") > 0 
                && UserManager.Instance.GetExperiment("LocalMailBox") > 0)
            {
                IncentiveManager.Instance.SetupLocalMailboxLimitedTimePurchaseIncentive(daysSinceLastPlayed, user);
            }

            //Check and reset any inest ui triggers
            if (daysSinceLastPlayed >= 1)
            {
                // One day boundary resets the daily bonus count. Two or more also reset
                // Concurrent_Days_Played, which the new-day block below then raises to 1.
                user.GetResource("Daily_Bonus_Collected").Count = 0;
            }

            //reset concurrent days played inest key
            if (daysSinceLastPlayed >= 2)
            {
                user.GetResource("Concurrent_Days_Played").Count = 0;
            }

			// Reset on every returning session, whatever the gap.
			user.GetResource("TangoGiftReceived").Count = 0;
		}
		else if (UserManager.Instance.GetExperiment("Mailbox") > 0 && UserManager.Instance.GetExperiment("LocalMailBox") > 0)
        {
            // A user with no LastPlayed yet only gets the offer flag, and only when both mailbox
            // experiments are on.
            user.SetFlag("LimitedTimeOfferReadyForViewing");
        }

		// Sent on every call when an Adjust config exists, whatever the reactivation checks found.
		AdjustPlatformConfig adjustConfigData = PlatformConstants.GetConfig<AdjustPlatformConfig>();
		if (adjustConfigData != null)
		{
			string eventToken = adjustConfigData.SessionStartToken;
			AdjustEvent e = new AdjustEvent(eventToken);
			Adjust.trackEvent(e);
		}

		// True for the first session of a ToPST calendar day, or for the first ever when
		// LastPlayedDay is unset.
		if (!user.Stats.LastPlayedDay.HasValue || Util.ToPST(DateTime.UtcNow).Date != Util.ToPST(user.Stats.LastPlayedDay.Value).Date) {
			Dictionary<string, object> deepLinkStatsForPlayer = new Dictionary<string, object>() {
				{ "level", user.Level.LevelNum.ToString() },
				{ "UserID", user.UserID },
				{ "levelBucket", getLevelBucket(user.Level.LevelNum) },
				{ "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") },
				{ "payerStatus", user.Stats.PayerStatus.ToString() },
				{ "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },				
				{ "playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString() },
				{ "totalCredits", user.Credits.ToString() },
				{ "totalCreditsBucket", getCreditsBucket(user.Credits) },
				{ "pendingIncentives", user.PendingIncentives.Count.ToString() },
				{ "source", "UserOpen" }
			};

			if(deepLinkStats != null)
			{
				for(int j = 0; j < deepLinkStats.Length; ++j) {
					if(j > 0) {
						string[] deepLinkStatsSplit = deepLinkStats[j].Split(new char[] { '=' });
						deepLinkStatsForPlayer[deepLinkStatsSplit[0]] = deepLinkStatsSplit[1];
					}
				}
			}

			LogEvent("firstSessionPlayerInfo", deepLinkStatsForPlayer, false, 0, true);
			// The name carries whole days since install, so 7.9 days gives retained_d7.
			Milestone("retained_d"+Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays));
			if (user.Stats.PayerStatus) {
				string seedName = "firstSessionPurchaseHistory";

				Dictionary<string, object> playerInfoForPurchasers = new Dictionary<string, object>() {
					{ "totalPurchased", user.Stats.SumPurchases.ToString() },
					{ "firstPurchasePrice", user.Stats.FirstPurchasePrice.ToString() },
					{ "totalTransactions", user.Stats.TotalTransactions.ToString() },
					{ "totalSpend", user.Stats.TotalSpend.ToString() },
					{ "favoritePackage", user.GetMostCommonPackageName()}
				};

				LogEvent(seedName, playerInfoForPurchasers, false, 0, true);
			}
			// ManagedGraceDays drops by one per new day and is never taken below zero here.
			// TrackPurchase adds to it.
			user.Stats.LastPlayedDay = DateTime.UtcNow;
			user.GetResource("Concurrent_Days_Played").Count++;
			if(user.GetResource("ManagedGraceDays").Count > 0) {
				user.GetResource("ManagedGraceDays").Count--;
			}
		}	
		// Raised on every call, unlike the per-day counters above.
		user.GetResource("RatingSessionDays").Count++;
		user.Stats.LastPlayed = (DateTime?)DateTime.UtcNow;

		// With a bump interval in minutes set, the first call only records the time. Later calls
		// add ManagedUpperBandDailyBump to SpinsSinceUpperBand once the interval has passed and
		// restart it from now. With 1440 minutes and a last bump 30 hours ago, one bump is added,
		// not one for each interval that passed.
		if(GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime > 0) {
			const string lastUpperBandBumpDate = "LastManagedUpperBandDailyBump";
			DateTime? lastBump = user.GetDate(lastUpperBandBumpDate);
			if(!lastBump.HasValue) {
				user.SetDate(lastUpperBandBumpDate, DateTime.UtcNow);
			} else {
				DateTime? nextBump = lastBump.HasValue ? lastBump.GetValueOrDefault() + TimeSpan.FromMinutes(GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime) : default(DateTime?);
				if(nextBump.HasValue && nextBump.GetValueOrDefault() < DateTime.UtcNow) {
					user.GetResource("SpinsSinceUpperBand").Count += GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBump;
					user.SetDate(lastUpperBandBumpDate, DateTime.UtcNow);
				}
			}
		}
	}

    /// <summary>
    /// When logged in to Facebook, every FBFriends entry counts toward fbFriends and those marked
    /// Installed also count toward fbConnectedFriends. When logged out, only fbConnected false is
    /// sent.
    /// </summary>
    public void SendSocialData() {
        if (FB.IsLoggedIn) {
            int numFriends = 0;
            int numConnectedFriends = 0;
            foreach (string fbId in UserManager.Instance.User.FBFriends.Keys) {
                if (UserManager.Instance.User.FBFriends[fbId].Installed) {
                    numConnectedFriends++;
                }
                numFriends++;
            }
            LogEvent("startSessionSocialData", new Dictionary<string, object>() {
				{ "fbConnected", "true" },
				{ "fbFriends", numFriends.ToString() },
				{ "fbConnectedFriends", numConnectedFriends.ToString() }
			}, false, 0, true);
        } else {
			LogEvent("startSessionSocialData", new Dictionary<string, object>() {
				{ "fbConnected", "false" }
			}, false, 0, true);
		}
    }

    /// <summary>
    /// Fills the given dictionary with user properties and returns the same object. Nothing is
    /// added when UserManager reports LoadFailed. Keys are written in a fixed order and later
    /// writes win: network stats can replace earlier keys, and sessionStartStats and socialStats
    /// are copied last, so their UserID or playerTenure replace any written before. LogEvent calls
    /// this for every event.
    /// </summary>
    public Dictionary<string, object> AppendSegmentationStats(Dictionary<string, object> original) {
        if (UserManager.Instance != null && !UserManager.Instance.LoadFailed) {
            List<string> allExpNames = UserManager.Instance.GetAllExperimentNames();
            foreach (string expName in allExpNames) {
				original["Experiment_" + expName] = UserManager.Instance.GetExperiment(expName).ToString();
            }

            foreach (string netExpName in NetworkConfig.Experiments.ExperimentNames)
            {
                original["NetworkExperiment_" + netExpName] = NetworkConfig.Experiments.GetVariant(netExpName);
            }

            User user = UserManager.Instance.User;
			if (user != null) {
			    original["totalCredits"] = user.Credits.ToString();
			    original["totalCreditsBucket"] = getCreditsBucket(user.Credits);
			    int level = user.Level.LevelNum;
			    if ( StageManager.Instance.Stages != null && StageManager.Instance.Stages.Count > 0 )
			    {
			        level = StageManager.Instance.GetActiveStage() != null ? StageManager.Instance.GetActiveStage().ID : StageManager.Instance.Stages.Last().ID + 1;
			    }
			    original["level"] = level.ToString();
			    original["levelBucket"] = getLevelBucket(user.Level.LevelNum);
			    original["payerStatus"] = user.Stats.PayerStatus.ToString();
			    original["payerStatusVerified"] = user.Stats.PayerStatusVerified.ToString();
			    original["fbStatus"] = user.IsFBUser.ToString();
			    original["paymentStrictMode"] = UserManager.Instance.StrictPurchaseGranting();
			    original["managedResultMode"] = user.ResultMode.ToString();
			    original["GameConfigVersion"] = GameConfig.Instance.ManagedGameConfig.ConfigVersion.ToString();
			    original["BundleConfigVersion"] = user.LastBundleConfig != null ? user.LastBundleConfig.ConfigVersion.ToString() : string.Empty;
				original["RemoteConfigVersion"] = RemoteConfig.LastLoadedVersion;
			    original["CrossVersionChallengeConfigVersion"] = ChallengeManager.CROSS_VERSION_CONFIG_VERSION;
			    original["legacyUserId"] = user.LegacyUserId ?? string.Empty;
			    original["registeredEmail"] = user.Stats.RegisteredEmail;
			    original["completedChallenges"] = user.Stats.ChallengesCompleted;
			    double totalSpend = user.Stats.TotalSpend;
			    original["totalSpend"] = totalSpend.ToString();
			    // Once either threshold is reached, IsHighRoller is set on the user's Stats, and
			    // this method never clears it. TotalSpend is in the units TrackPurchase adds,
			    // price divided by 100.
			    if (totalSpend >= 4999 || user.Stats.SumPurchases >= 29995000) {
			        user.Stats.IsHighRoller = true;
			    }
			    original["highRoller"] = user.Stats.IsHighRoller;
			    // This is the raw index, not clamped as in TrackPurchaseVerification.
			    int vipTier = VIPUserEx.GetVIPTierIndex(user);
			    original["vipTier"] = vipTier;
				// Only the newest entry of UserModHistory is sent.
				if (user.UserModHistory != null && user.UserModHistory.Count > 0) {
					original["lastUserMod"] = user.UserModHistory[user.UserModHistory.Count-1];
				}

				MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
				if (missionConfig != null) {
					original["totalEnergy"] = user.GetResource("Energy").Count;
					original["totalUpgradeTokens"] = user.GetResource("UpgradeTokens").Count;
				}

				original["MarqueeConnected"] = MarqueeRewardsManager.Instance.IsLinked();
				MarqueeRewardsAccount linkedAccount = MarqueeRewardsManager.Instance.LinkedAccount;
				if (linkedAccount != null) {
					original["MarqueePlayerId"] = linkedAccount.PlayerId;
					original["MarqueeTierPoints"] = linkedAccount.PointsBalance;
					original["MarqueeComps"] = linkedAccount.CompsBalance;
				}
            }
            original["hasInternetConnection"] = Application.internetReachability != NetworkReachability.NotReachable;
            original["unityVersion"] = Application.unityVersion;

            foreach (KeyValuePair<string, object> networkStat in RocketNetwork.GetNetworkStats()) {
                original[networkStat.Key] = networkStat.Value;
            }

			FBUser lu = FacebookManager.Instance.LocalUser;
			if(lu != null) {
				if(lu.Id.IsNOTNullOrEmpty()) original["fbID"] = lu.Id;
				if(lu.Gender.IsNOTNullOrEmpty()) original["fbGender"] = lu.Gender;
				if(lu.AgeRange.IsNOTNullOrEmpty()) original["fbAge"] = lu.AgeRange;
				if(lu.Email.IsNOTNullOrEmpty()) original["fbEmail"] = lu.Email;
			}
			
			RemoteSeedConfig remoteSeedConfig = UserManager.Instance.SeedConfig;
			if (remoteSeedConfig != null) {
				original["seedConfigVersion"] = remoteSeedConfig.FileVersion;
			}

			original["gameCode"] = PlatformConstants.APP_PREFIX;

			if (sessionStartStats != null) {
				foreach (string key in sessionStartStats.Keys) {
					original[key] = sessionStartStats[key];
				}
			}

			if (socialStats != null) {
				foreach (string key in socialStats.Keys) {
					original[key] = socialStats[key];
				}
			}
        }
        return original;
    }

	/// <summary>
	/// Takes a snapshot of the user's standing at session start into the field that
	/// AppendSegmentationStats merges into each event, replacing the previous session's snapshot.
	/// Without an InstallDate, DateTime.Now is used for the install values.
	/// </summary>
	public void SetSessionStartStats() {
		User user = UserManager.Instance.User;
		DateTime installDate = user.Stats.InstallDate.HasValue ? user.Stats.InstallDate.Value : DateTime.Now;

		Dictionary<string, object> sessionStartStats = new Dictionary<string, object>();
		sessionStartStats["sessionStartTotalCredits"] = user.Credits.ToString();
		sessionStartStats["sessionStartTotalCreditsBucket"] = getCreditsBucket(user.Credits);
		sessionStartStats["sessionStartLevel"] = user.Level.LevelNum.ToString();
		sessionStartStats["UserID"] = user.UserID;
		sessionStartStats["sessionStartLevelBucket"] = getLevelBucket(user.Level.LevelNum);
		sessionStartStats["installWeek"] = GetWeekOf(Util.ToPST(installDate).Date).ToString("d");
		sessionStartStats["installDate"] = Util.ToPST(installDate).ToString("MM/dd/yyyy");
		sessionStartStats["sessionStartPayerStatus"] = user.Stats.PayerStatus.ToString();
		sessionStartStats["playerTenure"] = Math.Floor((DateTime.UtcNow - installDate).TotalDays).ToString();
		sessionStartStats["platform"] = "Android";
		this.sessionStartStats = sessionStartStats;
	}
	
	/// <summary>
	/// Stored by reference, so later changes the caller makes to data show up in events.
	/// </summary>
	public void SetSocialStats(Dictionary<string, object> data) {
		socialStats = data;
	}
	
	/// <summary>
	/// Builds a fresh dictionary on each call with the level, install and credit fields used by the
	/// session events. Nothing is sent.
	/// </summary>
	public Dictionary<string, object> BuildPlayerStateStats() {
		User user = UserManager.Instance.User;
		DateTime installDate = user.Stats.InstallDate.HasValue ? user.Stats.InstallDate.Value : DateTime.Now;

		Dictionary<string, object> playerStateStats = new Dictionary<string, object>() {
			{ "level", user.Level.LevelNum.ToString() },
			{ "levelBucket", getLevelBucket(user.Level.LevelNum) },
			{ "installWeek", GetWeekOf(Util.ToPST(installDate).Date).ToString("d") },
			{ "payerStatus", user.Stats.PayerStatus.ToString() },
			{ "payerStatusVerified", user.Stats.PayerStatusVerified.ToString() },			
			{ "playerTenure", Math.Floor((DateTime.UtcNow - installDate).TotalDays).ToString() },
			{ "totalCredits", user.Credits.ToString() },
			{ "totalCreditsBucket", getCreditsBucket(user.Credits) }
		};
		
		return playerStateStats;
	}

	/// <summary>
	/// For each user and network experiment, sends one PivStatManager event, with kingdom user or
	/// network, and collects the variant into a combined event. That event's name carries
	/// STATS_GAME_VERSION. Network variants are prefixed Network_ in the combined dictionary.
	/// </summary>
	public void SendExperimentStats() {
		if (!sentThisSession){
			sentThisSession = true;
			Dictionary<string, object> stats = new Dictionary<string, object>();
			foreach (string expName in UserManager.Instance.GetAllExperimentNames()) {
				stats[expName] = UserManager.Instance.GetExperiment(expName);
				PivStatManager.Instance.LogEvent("experiment", "experiment", new Dictionary<string, object>()
				{
					{"domain",expName},
					{"kingdom","user"},
					{"value1",UserManager.Instance.GetExperiment(expName)}
				});
			}
			foreach (string netExpName in NetworkConfig.Experiments.ExperimentNames)
            {
                stats["Network_" + netExpName] = NetworkConfig.Experiments.GetVariant(netExpName);
				PivStatManager.Instance.LogEvent("experiment", "experiment", new Dictionary<string, object>()
				{
					{"domain",netExpName},
					{"kingdom","network"},
					{"value1",NetworkConfig.Experiments.GetVariant(netExpName)}
				});
            }
			LogEvent("Experiments_" + PlatformConstants.STATS_GAME_VERSION, stats, false, 0, true);
		}
	}

    /// <summary>
    /// Records a purchase before verification. TrackPurchaseEra runs first so it sees the payer
    /// status left by earlier purchases. The first purchase sets PayerStatus and keeps its price,
    /// level and whole days since install. price is divided by 100 for TotalSpend and the event
    /// sum, so 499 adds 4.99. creditsBeforePurchase buckets Credits minus amount.
    /// </summary>
    public void TrackPurchase(double amount, double price, string source, string detail) {
        User user = UserManager.Instance.User;
        TrackPurchaseEra();
        if (!user.Stats.PayerStatus) {
            user.Stats.PayerStatus = true;
            user.Stats.FirstPurchasePrice = price;
            user.Stats.FirstPurchaseLevel = user.Level.LevelNum;
            if ( user.Stats.InstallDate.HasValue )
            {
                user.Stats.FirstPurchaseTenure = (int)Math.Floor( ( DateTime.UtcNow - user.Stats.InstallDate.Value ).TotalDays );
            }
        }
        user.Stats.TotalTransactions++;
        user.Stats.TotalSpend += (price / 100);
		RocketNetwork.TotalSpend = (float)user.Stats.TotalSpend;
        user.Stats.SumPurchases += amount;
        
		SweepstakesEvent currentSweep = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
		int sweepstakesEntries = 0;
        string sweepstakesName = String.Empty;
		if (currentSweep != null)
		{
			SweepstakesMananger.Instance.LogPurchase( price );
			sweepstakesEntries = SweepstakesMananger.Instance.GetSweepstakesEntriesForPrice( price );
            sweepstakesName = currentSweep.Key;
		}

        Dictionary<string, object> purchaseEventData = new Dictionary<string, object>() {
            { "level", user.Level.LevelNum.ToString() },
            { "transactionNumber", user.Stats.TotalTransactions.ToString() },
            { "timeSinceLastTransaction", (user.Stats.LastPurchase.HasValue) ? (DateTime.UtcNow - user.Stats.LastPurchase.Value).TotalDays.ToString() : "null" },
            { "purchaseAmount", amount.ToString() },
            { "purchasePrice", price.ToString() },
            { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount) },
            { "userID", user.UserID },
            { "source", source },
            { "detail", detail },
            { "sweepstakesName", sweepstakesName },
			{ "sweepstakesEntries", sweepstakesEntries }
        };
        if (user.Stats.FirstPurchaseLevel.HasValue && user.Stats.FirstPurchaseTenure.HasValue) {
            purchaseEventData["firstTxnLevel"] = user.Stats.FirstPurchaseLevel.ToString();
            purchaseEventData["firstTxnTenure"] = user.Stats.FirstPurchaseTenure.ToString();
        }
        AddMissionPurchaseDetails(purchaseEventData);
        LogEvent("purchase", purchaseEventData, false, 0, false, price / 100);

		// Written after the event so that timeSinceLastTransaction measures the gap from the
		// previous purchase, or reads "null" on the first one.
		user.Stats.LastPurchase = DateTime.UtcNow;

		// A negative balance is first raised to 0 before the configured grace days are added: -2
		// with 3 configured gives 3, while 1 gives 4.
		if(UserManager.Instance.User.GetResource("ManagedGraceDays").Count <= 0) {
			UserManager.Instance.User.GetResource("ManagedGraceDays").Count = 0;
		}
		UserManager.Instance.User.GetResource("ManagedGraceDays").Count += GameConfig.Instance.ManagedGameConfig.ManagedGraceDays;
    }

    /// <summary>
    /// With AdRelief at 1, a user who already paid but has neither era flag is first marked era 1
    /// by SetUpHistoricalEraInfo and then era 2, so that user ends with both flags. Otherwise the
    /// purchase marks era 1. Both flags are only ever set, never cleared.
    /// </summary>
    private void TrackPurchaseEra()
    {
        var user = UserManager.Instance.User;

        if (UserManager.Instance.GetExperiment("AdRelief") == 1)
        {
            if(user.Stats.PayerStatus && !user.Stats.IsPayerInEra1 && !user.Stats.IsPayerInEra2)
            {
                // Historical payer, if just becoming a payer after the adrelief rollout was done set them as a payer before the change
                SetUpHistoricalEraInfo();
            }
            user.Stats.IsPayerInEra2 = true;
        }
        else
        {
            user.Stats.IsPayerInEra1 = true;
        }
    }

    /// <summary>
    /// Marks a payer as era 1 only while era 2 is still unset. It is public, so it can also run
    /// outside a purchase.
    /// </summary>
    public void SetUpHistoricalEraInfo()
    {
        var user = UserManager.Instance.User;

        if(user.Stats.PayerStatus && !user.Stats.IsPayerInEra2) // If payer and not in the adrelief experiment then set their data to be in era 1
        {
            user.Stats.IsPayerInEra1 = true;
        }
    }

    /// <summary>
    /// Logs the result as purchase_verified, purchase_invalid or purchase_unsure. Only Real counts:
    /// the first one sets PayerStatusVerified, each one raises PayerVerifiedCount, and cashValue
    /// becomes price cut to a whole number. A positive cashValue is what sends revenue to Adjust,
    /// RocketAmplitude, Facebook and AppboyManager below. Every other result leaves it 0, so no
    /// revenue is reported.
    /// </summary>
    public void TrackPurchaseVerification(string id, double amount, double price, double vipPoints, PurchaseVerificationResult result, PurchaseAttempt attempt) {
        User user = UserManager.Instance.User;
        if (!user.Stats.PayerStatusVerified) {
            if (result == PurchaseVerificationResult.Real) {
                user.Stats.PayerStatusVerified = true;
            }
        }

        string seedName;
        long CLV = 0;
        long cashValue = 0;
        switch (result) {
            case PurchaseVerificationResult.Real:
                seedName = "purchase_verified";
				cashValue = (long)price;
                CLV = cashValue;
                user.Stats.PayerVerifiedCount++;
                break;
            case PurchaseVerificationResult.Fake:
                seedName = "purchase_invalid";
                break;
            default:
                seedName = "purchase_unsure";
                break;
        }
        // machine falls back to before_spin when nothing was spun this session. isFeatured is then
        // false, and otherwise true only when the isFeatured resource is exactly 1.
        Dictionary<string, object> purchaseEventData = new Dictionary<string, object> {
            { "level", user.Level.LevelNum.ToString() },
            { "machine", String.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession) ? "before_spin" : UserManager.Instance.LastMachineSpunInSession },
            { "transactionNumber", user.Stats.TotalTransactions.ToString() },
            { "purchaseAmount", amount.ToString() },
            { "purchasePrice", price.ToString() },
            { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount) },
            { "userID", user.UserID },
            { "source", attempt.Source },
            { "detail", attempt.Detail },
			{ "isFeatured", String.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession)?false:UserManager.Instance.User.GetResource("isFeatured").Count == 1d }
        };
        if (user.Stats.FirstPurchaseLevel.HasValue && user.Stats.FirstPurchaseTenure.HasValue) {
            purchaseEventData["firstTxnLevel"] = user.Stats.FirstPurchaseLevel.ToString();
            purchaseEventData["firstTxnTenure"] = user.Stats.FirstPurchaseTenure.ToString();
        }

        // VIP Stats
        int tierIndex = VIPUserEx.GetVIPTierIndex( user );
        // vipTier is logged as returned, but the lookup index is clamped into the tier array: -1
        // reads tier 0, and 7 with five tiers reads tier 4. Without a VIPConfig, vip_boost is
        // null.
        purchaseEventData[ "vipTier" ] = tierIndex;

        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (tierIndex < 0) { tierIndex = 0; } else if (vipConfig != null && tierIndex >= vipConfig.Tiers.Length) { tierIndex = vipConfig.Tiers.Length - 1; }
        VIPTier tier = vipConfig == null ? null : vipConfig.Tiers[ tierIndex ];
		if (tier!=null)
		purchaseEventData[ "vip_boost" ] = tier.CreditBonusPercent;
		else purchaseEventData[ "vip_boost" ]=null;
        purchaseEventData[ "vip_points" ] = vipPoints;

        // Sale Stats
        if ( SaleManager.Instance != null )
        {
            // Sale fields are always in the event, and are null when there is no SaleManager or no
            // active sale.
            Sale activeSale = SaleManager.Instance.ActiveSale;
            if ( activeSale != null )
            {
                purchaseEventData[ "sale_time_remaining" ] = SaleManager.Instance.CalculateTimeRemaining( activeSale );
                purchaseEventData[ "sale_duration" ] = activeSale.Duration;
            }
            else
            {
                purchaseEventData[ "sale_time_remaining" ] = null;
                purchaseEventData[ "sale_duration" ] = null;
            }
        }
        else
        {
            purchaseEventData[ "sale_time_remaining" ] = null;
            purchaseEventData[ "sale_duration" ] = null;
        }

        AddMissionPurchaseDetails(purchaseEventData);
        LogEvent(seedName, purchaseEventData, false, CLV, primary: true, sum: price / 100);

        // In this branch the gameplay event goes out for every result, while the purchases event
        // goes out only for Real.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", seedName, new Dictionary<string, object>() {
                { "domain", attempt.Source },
                { "kingdom", id },
                { "phylum", String.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession) ? "before_spin" : UserManager.Instance.LastMachineSpunInSession },
                { "value1", amount },
                { "value2", price },
                { "value5", user.Credits }
            });

            if(result  == PurchaseVerificationResult.Real && UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
				PivStatManager.Instance.LogEvent("purchases", "purchase", new Dictionary<string, object> {
					{ "value1", amount.ToString() }, 
					{ "value2", price.ToString() }, 
					{ "value3", attempt.Detail }, 
					{ "value4", attempt.Source }, 
					{ "value5", PivStatManager.Instance.GetAttributionTag(false) }
				});
			}
		}

		// cashValue is in hundredths, so 499 is reported as 4.99 USD to each service. The
		// first-purchase Adjust event is tracked on every call that reaches this block.
		if (cashValue > 0)
		{
			AdjustEvent purchaseEvent = new AdjustEvent( AdPlatformConstants.GetConfig<AdjustPlatformConfig>().PurchaseToken );
			purchaseEvent.setRevenue( cashValue / 100.0, "USD" );
			Adjust.trackEvent( purchaseEvent );

			AdjustEvent firstPurchaseEvent = new AdjustEvent(AdPlatformConstants.GetConfig<AdjustPlatformConfig> ().FirstPurchaseToken );
			Adjust.trackEvent( firstPurchaseEvent );

			RocketAmplitude.Instance.logRevenue(id, 1, cashValue/100.0);
			FB.LogPurchase((float)(cashValue/100.0) /* logPurchase() expects currency to be in dollars */);

			AppboyManager.Instance.LogPurchase( id, "USD", (decimal)cashValue / 100m ); // Appboy requires currency to be in dollars	
		}
	}

    /// <summary>
    /// Adds the active mission's type, key, progress and goal when a MissionAppConfig exists and a
    /// mission is active. Collect-symbols missions also add their symbol and their OnlyOnWin
    /// setting.
    /// </summary>
    protected void AddMissionPurchaseDetails(Dictionary<string, object> data) {
        MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();

        if (missionConfig != null && MissionManager.Instance.ActiveMission != null) {
            Mission activeMission = MissionManager.Instance.ActiveMission;
            data["mission_type"] = activeMission.Type;
            data["mission_key"] = activeMission.Key;
            
            Engine.MissionData missionData = MissionManager.Instance.GetMissionData(UserManager.Instance.User, activeMission);
            data["current_value"] = missionData.Progress;
            data["goal_value"] = missionData.Goal;

            if (activeMission is CollectSymbolsMission) {
                CollectSymbolsMission csm = activeMission as CollectSymbolsMission;
                data["symbol"] = csm.Symbol;
                data["is_payline_only"] = csm.OnlyOnWin;
            }
        }
    }

	/// <summary>
	/// Levels up to 3, and 4 to 9, get fixed buckets. From 10 on, integer division gives ten-wide
	/// buckets: 27 gives 20-29 and 10 gives 10-19. Zero and negative levels fall into 1-3.
	/// </summary>
	public string getLevelBucket(int level) {
		if (level <= 3) {
			return "1-3";
		}
		if (level <= 9) {
			return "4-9";
		}
		int bucketStart = (level / 10) * 10;
		int bucketEnd = bucketStart + 9;
		return bucketStart + "-" + bucketEnd;
	}

	/// <summary>
	/// Upper bounds are inclusive: 250 gives 0-250 and 250.5 gives 251-1000. Anything above
	/// 5,000,000 is 5000000+.
	/// </summary>
	public string getCreditsBucket(double credits) {
		if (credits <= 250) {
			return "0-250";
		}
		if (credits <= 1000) {
			return "251-1000";
		}
		if (credits <= 5000) {
			return "1001-5000";
		}
		if (credits <= 10000) {
			return "5001-10000";
		}
		if (credits <= 50000) {
			return "10001-50000";
		}
		if (credits <= 300000) {
			return "50001-300000";
		}
		if (credits <= 1000000) {
			return "300001-1000000";
		}
		if (credits <= 5000000) {
			return "1000001-5000000";
		}
		return "5000000+";
	}

	/// <summary>
	/// Same scheme with finer steps between 10,000 and 300,000. 30,000 gives 25001-50000 here but
	/// 10001-50000 from getCreditsBucket.
	/// </summary>
	public string getCreditsBucketForBets(double credits) {
		if (credits <= 250) {
			return "0-250";
		}
		if (credits <= 1000) {
			return "251-1000";
		}
		if (credits <= 5000) {
			return "1001-5000";
		}
		if (credits <= 10000) {
			return "5001-10000";
		}
		if (credits <= 25000) {
			return "10001-25000";
		}
		if (credits <= 50000) {
			return "25001-50000";
		}
		if (credits <= 100000) {
			return "50001-100000";
		}
		if (credits <= 300000) {
			return "100001-300000";
		}
		if (credits <= 1000000) {
			return "300001-1000000";
		}
		if (credits <= 5000000) {
			return "1000001-5000000";
		}
		return "5000000+";
	}

	public void Updated() {
	}

	/// <summary>
	/// Called from SessionStart when InstallDate is unset. Creates Stats if missing, stamps
	/// InstallDate in UTC, logs install with its week and day, and turns on FTUE tracking for this
	/// run. The starting level is logged as levelUp with a string level, so ProcessAdjustEvents can
	/// match 5 or 20.
	/// </summary>
	private void NewInstall() {
		User user = UserManager.Instance.User;
		if (user.Stats == null) {
			user.Stats = new Stats();
		}
		user.Stats.InstallDate = DateTime.UtcNow;
        LogEvent("install", new Dictionary<string, object>() { { "installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d") }, { "installDay", Util.ToPST(user.Stats.InstallDate).Value.Date.ToString("d") } }, false, 0, true);
        TrackFTUE = true;

        Instance.LogEvent("levelUp", new Dictionary<string, object>() { { "level", user.Level.LevelNum.ToString() } }, true, 0, true);

		PivStatManager.Instance.NewInstall();
	}

	/// <summary>
	/// Steps back one day at a time to the Monday on or before date, keeping the time of day. A
	/// Wednesday gives the Monday two days earlier, and a Monday returns itself.
	/// </summary>
	private DateTime GetWeekOf(DateTime date) {
		DateTime curDate = date;
		while(curDate.DayOfWeek != DayOfWeek.Monday) {
			curDate -= TimeSpan.FromDays(1);
		}
		return curDate;
	}
	
	/// <summary>
	/// Stamps LastPossibleSessionEnd in UTC for the next SessionStart to compare with
	/// SESSION_TIMEOUT, then saves the user and ends the RocketAmplitude session. Buffered economy
	/// data stays until the next new session flushes it.
	/// </summary>
	public void SessionEnd() {
		UserManager.Instance.User.Stats.LastPossibleSessionEnd = (DateTime?)DateTime.UtcNow;
        Debug.Log("Session ended at: " + UserManager.Instance.User.Stats.LastPossibleSessionEnd);

		if(UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
			PivStatManager.Instance.SessionEnd();
		}

		UserManager.Instance.Save(true);
        RocketAmplitude.Instance.endSession();
	}

	/// <summary>
	/// Turns the session's buffered counters on the user's Stats into events, each total going out
	/// as LogEvent's sum, then empties them. The spins event is sent only when bets were placed,
	/// but spin and bet counters are reset either way. SessionDataFlushed is set and the user saved
	/// at the end, so SessionStart does not send the same buffers twice.
	/// </summary>
	public void SendSessionEndData() {
		User user = UserManager.Instance.User;
		///***** SEND ALL STAT BUFFERS HERE! *****///
		if (user.Stats.BetCount > 0) {
			// avgBetAmount is SumBets over BetCount, so 5000 over 20 bets gives 250.
			Dictionary<string, object> sessionEndPlayerInfo = new Dictionary<string, object>(){
				{ "avgBetAmount", (user.Stats.SumBets / user.Stats.BetCount).ToString()},
				{ "playerLevel", user.Level.LevelNum.ToString() },
				{ "isFeatured", user.GetResource("isFeatured").Count == 1d }
			};

            // Mission Stats
            MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();
            if (missionConfig != null && MissionManager.Instance.ActiveMission != null) {
                Mission activeMission = MissionManager.Instance.ActiveMission;
                sessionEndPlayerInfo["is_mission"] = true;
                sessionEndPlayerInfo["mission_key"] = activeMission.Key;
            }
            LogEvent("spins", sessionEndPlayerInfo, false, 0, true, user.Stats.BetCount);
		}
		user.Stats.SpinCount = 0;
		user.Stats.SumBets = user.Stats.BetCount = 0;

		// creditInflow {source, credits}
		foreach (string source in user.Stats.CreditInflow.Keys) {
			// Sources that match a bundle get machineLevel from the lobby layout, or -1 when not
			// listed there, plus the featured flag recorded for that source.
			BundleDescription bd = ConfigManager.Instance.Bundles.Find(b => b.Name == source);
			if (bd != null) {
				bool isFeatured = false;
				if (user.Stats.CreditInflowStatParams.ContainsKey(source)) {
					isFeatured = user.Stats.CreditInflowStatParams[source].IsFeaturedMachine;
				}
				//machine level
				int machineLevel = -1;
				LobbyItem item = ConfigManager.Instance.LobbyLayout.Find(m => m.Name == bd.Name);
				if (item != null) {
					machineLevel = item.Level;
				}
				LogEvent("economyCreditInflow", new Dictionary<string, object>() { { "source", source }, { "machineLevel", machineLevel }, { "isFeatured", isFeatured } }, false, 0, true, user.Stats.CreditInflow[source]);
			} else {
				LogEvent("economyCreditInflow", new Dictionary<string, object>() { { "source", source }, { "isFeatured", false } }, false, 0, true, user.Stats.CreditInflow[source]);
			}
		}
		
		// creditOutflow {source, credits}
		foreach (string source in user.Stats.CreditOutflow.Keys) {
			BundleDescription bd = ConfigManager.Instance.Bundles.Find(b => b.Name == source);
			// spins comes from the per-session resource for this source, and the average win
			// multiplier divides the summed multipliers by it in floating point. Only sources that
			// match a bundle have that resource reset to 0.
			double spins = user.GetResource(source + "_SpinCountSession").Count;
			bool isFeatured = false;
			if (user.Stats.CreditOutflowStatParams.ContainsKey(source)) {
				isFeatured = user.Stats.CreditOutflowStatParams[source].IsFeaturedMachine;
			}
			if (bd != null) {
				int machineLevel = -1;
				LobbyItem item = ConfigManager.Instance.LobbyLayout.Find(m => m.Name == bd.Name);
				if (item != null) {
					machineLevel = item.Level;
				}
                LogEvent("economyCreditOutflow", new Dictionary<string, object>() { { "source", source }, { "machineLevel", machineLevel }, { "spins", spins }, { "isFeatured", isFeatured }, { "avgwinmultiplier", (user.Stats.SumWinMultipliers.ContainsKey(source) ? user.Stats.SumWinMultipliers[source]/spins : 0) } }, false, 0, true, user.Stats.CreditOutflow[source]);
				user.SetResource(source + "_SpinCountSession", 0);
			} else {
				LogEvent("economyCreditOutflow", new Dictionary<string, object>() { { "source", source }, { "spins", spins }, { "avgwinmultiplier", (user.Stats.SumWinMultipliers.ContainsKey(source) ? user.Stats.SumWinMultipliers[source]/spins : 0) }, { "isFeatured", isFeatured } }, false, 0, true, user.Stats.CreditOutflow[source]);
			}					
		}

		// genericInflow {resourceName, {source, count}}
        foreach (KeyValuePair<string, Dictionary<string, double>> entry in user.Stats.GenericInflow)
        {
            // The event name is built from the resource name, so Gems gives economyGemsInflow,
            // with one event per source and its count as the sum.
            string eventName = "economy"+entry.Key+"Inflow";
            foreach (KeyValuePair<string, double> data in entry.Value)
            {
                LogEvent(eventName, new Dictionary<string, object>() { { "source", data.Key } }, false, 0, true, data.Value);
            }
        }

		// genericOutflow {resourceName, {source, count}}
		foreach (KeyValuePair<string, Dictionary<string, double>> entry in user.Stats.GenericOutflow)
        {
            string eventName = "economy" + entry.Key + "Outflow";
            foreach (KeyValuePair<string, double> data in entry.Value)
            {
                LogEvent(eventName, new Dictionary<string, object>() { { "source", data.Key } }, false, 0, true, data.Value);
            }
        }

		// vipPointInflow {source, points}
		foreach (string source in user.Stats.VIPPointInflow.Keys) {
			LogEvent("economyVIPPointInflow", new Dictionary<string, object>() { { "source", source } }, false, 0, true, user.Stats.VIPPointInflow[source]);
		}

		///***** SESSION HAS ENDED, RESET THE BUFFERS! *****///
		user.Stats.SessionDataFlushed = true;
		user.Stats.CreditInflow.Clear();
		user.Stats.CreditOutflow.Clear();
		user.Stats.CreditInflowStatParams.Clear();
		user.Stats.CreditOutflowStatParams.Clear();
		user.Stats.SumWinMultipliers.Clear();
		user.Stats.VIPPointInflow.Clear();
		user.Stats.GenericInflow.Clear();
		user.Stats.GenericOutflow.Clear();
		UserManager.Instance.Save(true);
	}

	/// <summary>
	/// Lowercase because LogSeedStats lowercases the incoming event name before the lookup.
	/// </summary>
	private static HashSet<string> EventNamesForSeedTracking = new HashSet<string> {
		"buypageclickpackage",
		"buypagepurchasesuccess",
		"buypageview",
		"economycreditinflow",
		"economycreditoutflow",
		"levelup",
		"outofcredits",
		"purchase",
		"purchase_invalid",
		"purchase_unsure",
		"purchase_verified",
		"ratemachinedialogcancel",
		"ratemachinedialogcompleted",
		"ratemachinedialogview",
		"selectmachine",
		"session_start",
		"session_end",
		"startsessionplayerinfo",
		"tournament",
    };

    /// <summary>
    /// These events get seeds for every bundle, and the other tracked events get only the current
    /// machine's.
    /// </summary>
    private static HashSet<string> EventNamesNeedingAllMachineSeeds = new HashSet<string> {
		"session_start",
		"session_end",
		"startsessionplayerinfo"
    };

    /// <summary>
    /// Attached to LogEventHook. Adds FTUESeed_ and Seed_ resource counts to the event's
    /// parameters, which LogEvent then sends, but only for resources the user already has.
    /// selectmachine uses its own machine parameter when present, and the cast throws if it is not
    /// a string. Other per-machine events use the last machine spun and add nothing when there is
    /// none.
    /// </summary>
    private void LogSeedStats(string eventName, Dictionary<string,object> data) {
		eventName = eventName.ToLower();
		if (!EventNamesForSeedTracking.Contains(eventName)) { return; }
		bool allMachinesNeeded = EventNamesNeedingAllMachineSeeds.Contains(eventName);

		User user = UserManager.Instance.User;

		if (allMachinesNeeded) { 
            List<BundleDescription> list = ConfigManager.Instance.Bundles;
			if (list == null) { return; }

			foreach (BundleDescription bundle in list) {
				if (bundle == null || string.IsNullOrEmpty(bundle.Name)) { continue; }
				string ftueKey = "FTUESeed_" + bundle.Name;
				string seedKey = "Seed_" + bundle.Name;

				if (user.Resources.ContainsKey(ftueKey)) {
					data[ftueKey] = user.GetResource(ftueKey).Count;
				}

				if (user.Resources.ContainsKey(seedKey)) {
					data[seedKey] = user.GetResource(seedKey).Count;
				}
			}
		} else {
			string machineName = UserManager.Instance.LastMachineSpunInSession;

			if (eventName == "selectmachine") {
				if (data.ContainsKey("machine")) {
					machineName = (string)data["machine"];
				}
			}

			if (string.IsNullOrEmpty(machineName)) { return; }

			string ftueKey = "FTUESeed_" + machineName;
			string seedKey = "Seed_" + machineName;

			if (user.Resources.ContainsKey(ftueKey)) {
				data[ftueKey] = user.GetResource(ftueKey).Count;
			}

			if (user.Resources.ContainsKey(seedKey)) {
				data[seedKey] = user.GetResource(seedKey).Count;
			}
		}
    }

	// Heartbeat Stats
	public const string HEARTBEAT_INFLOW = "Inflow";
	public const string HEARTBEAT_INFLOW_RESOURCES = "Inflow_Resources";
	public const string HEARTBEAT_OUTFLOW = "Outflow";
	public const string HEARTBEAT_SPINS = "Spins";
	public const string HEARTBEAT_BONUS = "Bonus";
	public const string HEARTBEAT_FREESPINS = "Freespins";
	public const string HEARTBEAT_BIGWIN = "BigWin";
	public const string HEARTBEAT_MEGAWIN = "MegaWin";
	public const string HEARTBEAT_EPICWIN = "EpicWin";
	public const string HEARTBEAT_FIVEOFAKIND = "5OfAKind";
	public const string HEARTBEAT_PLAYERVIEW = "PlayerView";
	/// <summary>
	/// Running totals per key, summed by AppendHeartbeatStatsData.
	/// </summary>
	private Dictionary<string, double> gameplayHeartbeatStats = new Dictionary<string, double>();
	/// <summary>
	/// Per-spin JSON records keyed by sequence number, plus a LargestWin entry.
	/// </summary>
	private Dictionary<string, string> spinHeartbeatStats = new Dictionary<string, string>();
	/// <summary>
	/// Latest value per stat name, so a repeat overwrites.
	/// </summary>
	private Dictionary<string, string> generalHeartbeatStats = new Dictionary<string, string>();
    /// <summary>
    /// Largest bet times multiplier since the last ClearSpinHeartbeatStatsData.
    /// </summary>
    private double largestWinBetweenHeartbeat = 0;

	/// <summary>
	/// Adds count to a running total keyed by stat and source, and also forwards inflow and outflow
	/// to UserManager and the user's Stats. A name containing Inflow_Resources is split after that
	/// prefix, so Inflow_ResourcesGems with source Shop gives resource Gems and key
	/// Inflow_Resources_Shop. Win stats ignore the source.
	/// </summary>
	public void AppendHeartbeatStatsData(string statName, string sourceName, double count) {
		string key = "";
		string genericResourceName = string.Empty;
		if (statName.Contains(HEARTBEAT_INFLOW_RESOURCES)) {
			genericResourceName = statName.Substring(HEARTBEAT_INFLOW_RESOURCES.Length);
			statName = statName.Substring(0,HEARTBEAT_INFLOW_RESOURCES.Length);
		}

		switch (statName) {
			case HEARTBEAT_INFLOW:
				UserManager.Instance.TrackInflow(sourceName, count);
				key = statName+"_"+sourceName;
				break;
			case HEARTBEAT_INFLOW_RESOURCES:
				//genericInflow {resourceName, {source, count}}
				UserManager.Instance.User.Stats.TrackGenericInflow(genericResourceName, sourceName, count);
				key = statName+"_"+sourceName;
				break;
			case HEARTBEAT_OUTFLOW:
				UserManager.Instance.TrackOutflow(sourceName, count);
				key = statName+"_"+sourceName;
				break;
			case HEARTBEAT_SPINS:
			case HEARTBEAT_BONUS:
			case HEARTBEAT_FREESPINS:
				key = statName+"_"+sourceName;
				break;
			case HEARTBEAT_BIGWIN:
			case HEARTBEAT_MEGAWIN:
			case HEARTBEAT_EPICWIN:
			case HEARTBEAT_FIVEOFAKIND:
				key = statName;
				break;
		}
		
		// The first count for a key starts the total and later ones add to it, so Inflow with
		// source Slots, given 500 and then 300, gives Inflow_Slots 800.
		if (!gameplayHeartbeatStats.ContainsKey(key)) {
			gameplayHeartbeatStats[key] = count;
		} else {
			gameplayHeartbeatStats[key] += count;
		}
	}
	
	/// <summary>
	/// Returns the live dictionary, not a copy, so a later clear also empties what the caller
	/// holds.
	/// </summary>
	public Dictionary<string, double> GetGameplayHeartbeatStatsData() {
		return gameplayHeartbeatStats;
	}
	
	public void ClearGameplayHeartbeatStatsData() {
		gameplayHeartbeatStats.Clear();
	}
	
	/// <summary>
	/// Serialises one spin to JSON and stores it under the dictionary's current count. LargestWin
	/// is written first and counts as an entry, so after a clear the first spin's key is 1, the
	/// next 2, and so on. A bet of 100 with multiplier 5 raises LargestWin to 500 if that beats the
	/// earlier best.
	/// </summary>
	public void AppendSpinStatsData(double spinNumber, double machineSpinNumber, double winMultiplier, string type, string machine, string seed, double timestamp, double bet) {
		bool bigWin = bet * winMultiplier > largestWinBetweenHeartbeat;
		if (bigWin) {
			largestWinBetweenHeartbeat = bet * winMultiplier;
		}
		spinHeartbeatStats["LargestWin"] = largestWinBetweenHeartbeat.ToString();
		
		string value = Json.Serialize(new Dictionary<string, object>() {
			["SpinNumber"] = spinNumber,
			["MachineSpinNumber"] = machineSpinNumber,
			["WinMultiplier"] = winMultiplier,
			["Type"] = type,
			["Machine"] = machine,
			["Seed"] = seed,
			["Timestamp"] = timestamp,
			["Bet"] = bet,
			["TurboMode"] = UserManager.Instance.User.TurboSpin
		});
		string key = spinHeartbeatStats.Count.ToString();
		
		spinHeartbeatStats[key] = value;
	}
	
	public Dictionary<string, string> GetSpinHeartbeatStatsData() {
		return spinHeartbeatStats;
	}
	
	public void ClearSpinHeartbeatStatsData() {
		// Resetting the largest win along with the records makes the next interval start from 0.
		largestWinBetweenHeartbeat = 0;
		spinHeartbeatStats.Clear();
	}
	
	public void AppendGeneralHeartbeatStatsData(string statName, string sourceName) {
		// Keeps one value per stat name, the most recent source.
		generalHeartbeatStats[statName] = sourceName;
	}
	
	public Dictionary<string, string> GetGeneralHeartbeatStatsData() {
		return generalHeartbeatStats;
	}
	
	public void ClearGeneralHeartbeatStatsData() {
		generalHeartbeatStats.Clear();
	}

	public void ForceUpload() {
	}
}
