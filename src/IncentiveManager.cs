/*
 * Handles reward links and local notification incentives for one user. A deep link arrives from
 * the static DefferedAppLink or from the Facebook SDK callbacks and reaches ParseApplinkUrlReward.
 * That parser either opens a screen directly or queues a pending link incentive, which
 * CollectLinkRewards claims from the server one at a time and ProcessLinkReward applies.
 * Separately, the FlushAndCreate methods replace each kind of notification incentive in
 * User.PendingIncentives, and CollectRewards pays out the ones whose target time has passed. The
 * singleton needs Init with the user before most methods run, because they read User without a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talvirio.Api;
using Talvirio.Api.Responses;
using Facebook.Unity;
using UnityEngine;

class IncentiveManager
{
  private static IncentiveManager instance;
  /// <summary>
  /// When set, CheckAppLink parses this link instead of asking the Facebook SDK for one.
  /// </summary>
  public static String DefferedAppLink = null;
  public int BlackListTimeMin = -1;
  public int BlackListTimeMax = -1;
  private Engine.User User;
  public List<NotificationConfig> NotificationConfigs = new List<NotificationConfig>();
  /// <summary>
  /// Link ids whose claim request has been sent but not answered yet, so CollectLinkRewards does
  /// not send a second request for the same link.
  /// </summary>
  private readonly HashSet<string> m_inFlightRequests;
  /// <summary>
  /// Link ids already passed to CreateAndFlushDailyLinkRewards while this singleton lives, so a
  /// link that is delivered twice is queued only once.
  /// </summary>
  private readonly HashSet<string> m_linksSeenThisSession;

  private const string DefaultSuccessText = "";
  private const string DefaultFailureText = "Sorry! This reward has already been claimed.";

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_NOON = 1000;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_DAILY_BONUS_COLLECT = 2000;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_WELCOME_BACK_BONUS = 2001;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_SALE = 3000;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_EVENT_START = 3001;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_PROMOTION_EVENT_START = 3002;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_SWEEPSTAKES = 3005;

  [Obsolete("Forced notification IDs are no longer used by new NotificationConfig system")]
  public const int FORCED_ID_LOCAL_MAILBOX_LIMITED_TIME_PURCHASE = 4000;

  public static IncentiveManager Instance
  {
      get
      {
          // Created lazily on first access; the private constructor keeps this the only instance.
          return instance ?? (instance = new IncentiveManager());
      }
  }

  private IncentiveManager()
  {
    this.m_inFlightRequests = new HashSet<string>();
    this.m_linksSeenThisSession = new HashSet<string>();
  }

  /// <summary>
  /// Must run before the link and incentive methods, which read User; it also makes sure
  /// PendingLinkIncentives is a list so later Find and Add calls have something to work on.
  /// </summary>
  public void Init(Engine.User user)
  {
    User = user;
    if (user.PendingLinkIncentives == null)
    {
      user.PendingLinkIncentives = new List<Engine.LinkIncentive>();
    }
  }

  public void CheckAppLink()
  {
    // Claims rewards left pending from earlier runs before any new link is looked at.
    CollectLinkRewards();

    if (!String.IsNullOrEmpty(DefferedAppLink))
    {
      ParseApplinkUrlReward(DefferedAppLink);
    }
    else
    {
      // Both SDK lookups report to ProcessAppLink, so a single launch can deliver the same link
      // twice; reward links are de-duplicated later by m_linksSeenThisSession.
      FB.GetAppLink(ProcessAppLink);
      FB.Mobile.FetchDeferredAppLinkData(ProcessAppLink);
    }
  }

  /// <summary>
  /// Callback for both Facebook SDK app link queries; results with an error are dropped silently.
  /// </summary>
  void ProcessAppLink(IAppLinkResult result)
  {
    if (result == null)
    {
      Debug.LogError("Null response when looking for Deeplink.");
      return;
    }
    if (!String.IsNullOrEmpty(result.Error))
    {
      return;
    }

    // Get User-Defined URL
    string url = String.IsNullOrEmpty(result.Url)
      ? result.TargetUrl
      : result.Url;

    // Could not find User-Defined or Target URLs
    if (String.IsNullOrEmpty(url))
    {
      return;
    }

    ParseApplinkUrlReward(url);
  }

  /// <summary>
  /// Builds a sample link of the expected shape and runs it through the normal parser, for manual
  /// testing.
  /// </summary>
  public void DeepLinkTest()
  {
    var testId = "hGROANIp9r";
    var deepLink = "vivaslots://LinkId/" + testId + "?" +
                   "adjust_t=ADJUST_TRACKER_TOKEN" + "&" +
                   "adjust_deeplink=vivaslots%3A%2F%2FLinkId%2F" + testId + "&" +
                   "source%3Demail" + "&" +
                   "rt=0" + "&" +
                   "adjust_fallback=http%3A%2F%2Fpromo.example%2FPromo%2Findex.html";

    ParseApplinkUrlReward(deepLink);
  }

  /*
  Deep links are of the format: {link_scheme}://LinkId/{linkID}?{extra params}
    */
  public void ParseApplinkUrlReward(string url)
  {
    // Any exception from Uri construction or from the string slicing below is caught at the end
    // and only logged, so a bad link never stops the caller.
    try
    {
      var deepLinkUri = new Uri(url);

      if (url == "mockurl://testing.url")
      {
        Debug.Log("Testing URL detected");
      }
      else if (string.Equals(deepLinkUri.Scheme, PlatformConstants.LINK_SCHEME, StringComparison.CurrentCultureIgnoreCase))
      {
        // These stay empty unless the path has a non-empty segment after the host, and an empty
        // name selects the malformed-link case below.
        var deepLinkName = string.Empty;
        var deepLinkValue = string.Empty;
        var deepLinkDisplayName = string.Empty;
        // Takes the text after the scheme and "://". Because the scheme is matched without regard
        // to case, only its length matters here.
        var urlPathString = url.Substring((PlatformConstants.LINK_SCHEME + "://").Length);
        var splitPath = urlPathString.Split('/');
        
        // splitPath[0] is the host part, for example "LinkId", and splitPath[1] holds the action;
        // any further path segments are ignored.
        if (splitPath.Length >= 2 && !string.IsNullOrEmpty(splitPath[1]))
        {
          var queryParamsSplit = splitPath[1].Split('?');
          if (queryParamsSplit.Length >= 1 && !string.IsNullOrEmpty(queryParamsSplit[0]))
          {
            var queryParams = queryParamsSplit[0].Split('&');
            var deepLinkComponents = queryParams[0];
            // Before the first underscore is the action name and after it is the value. Example:
            // "BuyPackage_Gold_1" gives name "buypackage", display name "BuyPackage" and value
            // "Gold_1".
            var deepLinkNameParts = deepLinkComponents.Split('_');
            deepLinkName = deepLinkNameParts[0].ToLower();
            deepLinkDisplayName = deepLinkNameParts[0];

            if (deepLinkNameParts.Length >= 2)
            {
              deepLinkValue = deepLinkComponents.Substring(deepLinkName.Length + 1);
            }
          }
        }

        // May be null; the cases that open dialogs check it, but entermachine does not need it.
        var uiLogic = UILogic.FindObjectOfType<UILogic>();
        Debug.Log("Deep-Link name: " + url);

        switch (deepLinkName)
        {
          case "showbuypage":
            if (uiLogic != null)
            {
              StatsManager.Instance.QuickEvent("Deeplink_ShowBuyPage", isJsonData: false);
              uiLogic.ShowPurchaseDialog("buypagecarousel", string.Empty, null, "MainPage");
            }
            break;

          // The value after the underscore is the package name; nothing happens if no package has
          // that name.
          case "buypackage":
            if (uiLogic != null && deepLinkValue != string.Empty)
            {
              var packageName = deepLinkValue;

              var purchasePackage = PlatformConstants.PurchaseManager.GetPackageByName(packageName);
              if (purchasePackage != null)
              {
                StatsManager.Instance.LogEvent("Deeplink_BuyPackage", new Dictionary<string, object>
                {
                  { "packageName", packageName }
                });
                var purchaseExecutor = uiLogic.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
                purchaseExecutor.Init(purchasePackage, "carousel", string.Empty);

                uiLogic.DialogManager.Queue(purchaseExecutor, true);
              }
            }
            break;

          case "entermachine":
            // Loads the slot level named by the value, for example "EnterMachine_Classic" loads
            // "Classic".
            if (deepLinkValue != string.Empty)
            {
              var machineName = deepLinkValue;
              StatsManager.Instance.LogEvent("Deeplink_EnterMachine", new Dictionary<string, object>
                {
                  { "machineName", machineName }
                });
              Util.LoadSlotLevel(machineName);
            }
            break;

          case "showmailbox":
            if (uiLogic != null)
            {
              StatsManager.Instance.QuickEvent("Deeplink_ShowMailbox", isJsonData: false);
              var mailbox = uiLogic.DialogManager.CreateDialog<MailboxDialog>("MailboxDialog", "DialogPrefabs/");
              mailbox.Init("incentive_manager");

              uiLogic.DialogManager.Queue(mailbox, false);
            }
            break;

          case "sweepstakes":
            Debug.Log("Sweepstakes name: " + deepLinkValue);
            if (uiLogic != null && deepLinkValue != string.Empty)
            {
              SweepstakesMananger.Instance.ShowSweepstakesDialog(deepLinkValue);
            }
            break;

          // Reached when the path has no usable action segment.
          case "":
            Debug.LogError("Malformed DeepLink: bad url: " + url);
            break;

          // Any other action is treated as a reward link id. The display name keeps its original
          // case, because link ids are compared case-sensitively in the pending and collected
          // lists.
          default:
            CreateAndFlushDailyLinkRewards(deepLinkDisplayName);
            break;
        }
      }
      else
      {
        // Links with another scheme must carry the id as a query parameter, found without regard
        // to case. Example: "?a=1&LinkId=XYZ&b=2" yields "XYZ".
        var startIdx = deepLinkUri.Query.IndexOf("linkid=", StringComparison.OrdinalIgnoreCase);
        if (startIdx != -1)
        {
          // Remove LinkId= and get the id up to the next param or end of string
          startIdx = startIdx + 7;
          // When no '&' follows, IndexOf returns -1, so len is negative and the id runs to the end
          // of the query.
          var len = deepLinkUri.Query.IndexOf("&", startIdx, StringComparison.Ordinal) - startIdx;
          var linkId = len > 0 ? deepLinkUri.Query.Substring(startIdx, len) : deepLinkUri.Query.Substring(startIdx);

          if (!string.IsNullOrEmpty(linkId))
          {
            StatsManager.Instance.QuickEvent("Deeplink_RewardLink", isJsonData: false);

            // in case we ever use a partner site, this parses out the &... so the talvirio deeplink is good
            var cleanParse = linkId.Split('&');
            if (cleanParse.Length > 1)
            {
              CreateAndFlushDailyLinkRewards(cleanParse[0]);
            }
            else
            {
              Instance.CreateAndFlushDailyLinkRewards(linkId);
            }
          }
          else
          {
            Debug.LogError("Malformed DeepLink 3: " + url);
          }
        }
        else
        {
          Debug.LogError("Malformed DeepLink 4: " + url);
        }
      }
    }
    catch (Exception)
    {
      // Only the empty-url case puts the url into the log text.
      if (string.IsNullOrEmpty(url))
      {
        Debug.LogError("Malformed DeepLink: " + url);
      }
      else
      {
        Debug.LogError("An error occurred when parsing the Deeplink");
      }
    }
  }

  /// <summary>
  /// Sends at most one claim request per call, for the first pending link that is neither collected
  /// nor in flight. The others wait for a later call, made from CheckAppLink or
  /// CreateAndFlushDailyLinkRewards.
  /// </summary>
  public void CollectLinkRewards()
  {
    while (true)
    {
      // Returns quietly before Init, or while no persistent logic manager exists, so this is safe
      // to call early.
      if(PersistedLogicManager.Instance == null || this.User == null || this.User.PendingLinkIncentives == null)
      {
        return;
      }

      var pendingIncentive =
        this.User.PendingLinkIncentives.FirstOrDefault((p) => !p.Collected && !this.m_inFlightRequests.Contains(p.LinkId));

      if (pendingIncentive == null)
      {
        return;
      }

      // Remove incentives that have already been used
      if (this.User.CollectedIncentives.Contains(pendingIncentive.LinkId))
      {
        this.User.PendingLinkIncentives.Remove(pendingIncentive);

        var uiLogic = PersistedLogicManager.Instance.UI;
        uiLogic.ShowGenericDialog(string.Empty, "Sorry, you've already claimed this reward.");

        // Looks for the next candidate, because the removed one may have hidden others behind it.
        if (this.User.PendingLinkIncentives.Count > 0)
        {
          // Recheck if another pending incentive is clear to go
          continue;
        }
        return;
      }

      // On error or timeout the incentive stays uncollected in PendingLinkIncentives, so the next
      // call to this method retries it once its in-flight mark is cleared.
      var talvirioReqHandler = new TalvirioHandler(response =>
      {
        OnRequestSuccess(response, pendingIncentive);
      }, error =>
      {
        OnRequestError("error", pendingIncentive.LinkId);
      }, error =>
      {
        OnRequestError("timeout", pendingIncentive.LinkId);
      });
      // Marked before the request goes out, so a re-entrant call during the request skips this
      // link.
      this.m_inFlightRequests.Add(pendingIncentive.LinkId);
      TalvirioCore.Api.ClaimIncentive(pendingIncentive.LinkId, talvirioReqHandler);
      break;
    }
  }

  /// <summary>
  /// Marks the incentive collected before applying the reward, so the next FlushDailyLinkRewards
  /// removes it from the pending list.
  /// </summary>
  private void OnRequestSuccess(ITalvirioResponse response, Engine.LinkIncentive incentive)
  {
    if(!(response is ClaimIncentiveResponse))
    {
      Debug.LogError("Unrecognized response to DeviceRegister: " + response.GetType());
      return;
    }

    incentive.Collected = true;
    var cast = (ClaimIncentiveResponse)response;
    ProcessLinkReward(cast, incentive.LinkId);
    // Cleared only after the reward is applied, so the link cannot be picked again in between.
    RemoveInFlightRequest(incentive.LinkId);
  }

  /// <summary>
  /// Logs why the claim failed and frees the link for another attempt; the incentive itself is left
  /// pending.
  /// </summary>
  private void OnRequestError(string reason, string linkId)
  {
    StatsManager.Instance.LogEvent("deepLink", new Dictionary<string, object>
    {
      { "talvirioStatus", reason },
      { "linkApp", PlatformConstants.LINK_SCHEME },
      { "linkHost", "LinkId" },
      { "linkId", linkId }
    });

    RemoveInFlightRequest(linkId);
  }

  private void RemoveInFlightRequest(string linkId)
  {
    if (this.m_inFlightRequests.Contains(linkId))
    {
      this.m_inFlightRequests.Remove(linkId);
    }
  }

  /// <summary>
  /// The server answers "success", "not_valid" or something else. A success either applies
  /// experiment overrides or grants one resource, and only the resource path records the link as
  /// collected.
  /// </summary>
  protected void ProcessLinkReward(ClaimIncentiveResponse result, string linkId)
  {
    switch (result.Response)
    {
      case "success":
        if (!String.IsNullOrEmpty(result.ExperimentNames) && !String.IsNullOrEmpty(result.ExperimentValues))
        {
          // Names and values are comma-separated lists paired by position. Example: names "A, B"
          // and values "1,0" set A to 1 and B to 0. Spaces are stripped first, so " 1" parses.
          var expNames = result.ExperimentNames.Replace(" ", String.Empty).Split(',');
          var expValues = result.ExperimentValues.Replace(" ", String.Empty).Split(',');

          // If the counts differ, nothing is applied, not even the pairs that do match.
          if (expNames.Length == expValues.Length)
          {
            for (var i = 0; i < expNames.Length; i++)
            {
              UserManager.Instance.SetExperimentOverrideAdmin(expNames[i], Convert.ToInt32(expValues[i]));
            }

            StatsManager.Instance.LogEvent("deepLinkExperimentOverride", new Dictionary<string, object>
            {
              { "linkApp", PlatformConstants.LINK_SCHEME },
              { "linkHost", "LinkId" },
              { "linkId", linkId },
              { "experimentNames", result.ExperimentNames },
              { "experimentValues", result.ExperimentValues }
            });
          }
          else
          {
            Debug.LogWarning("Experiment Deeplink has mismatched names / values!");
          }
        }
        else
        {
          Engine.Resource reward = new Engine.Resource
          {
            Name = result.RewardResource,
            Count = Convert.ToDouble(result.RewardAmount)
          };
          User.UpdateResource(reward);

          StatsManager.Instance.LogEvent("deepLink", new Dictionary<string, object>
          {
            { "talvirioStatus", "success" },
            { "linkApp", PlatformConstants.LINK_SCHEME },
            { "linkHost", "LinkId" },
            { "linkId", linkId },
            { "parseRewardAmount", reward.Count },
            { "parseRewardResource", reward.Name }
          });

          if (reward.Name == "Credits")
          {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "DeepLink", reward.Count);
          }

          // Adding the id here makes CollectLinkRewards and CreateAndFlushDailyLinkRewards refuse
          // this link from now on.
          User.CollectedIncentives.Add(linkId);
        }

        if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.UI != null)
        {
          var uiLogic = PersistedLogicManager.Instance.UI;
          var text = !string.IsNullOrEmpty(result.Text) ? result.Text : DefaultSuccessText;
          // Runs when the dialog closes, so the slot screen shows the balance after the reward.
          Action callback = () =>
            {
              if (uiLogic != null && uiLogic.CurrentSlotMachineUI != null)
              {
                uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
                uiLogic.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, instant: true);
              }
            };
          uiLogic.ShowGenericDialog("Congratulations!", text, callback);
        }
        break;

      // The server rejected the claim; the incentive was still marked collected in
      // OnRequestSuccess, so it leaves the pending list on the next flush.
      case "not_valid":
        StatsManager.Instance.LogEvent("deepLink", new Dictionary<string, object>
        {
          { "talvirioStatus", "failure" },
          { "linkApp", PlatformConstants.LINK_SCHEME },
          { "linkHost", "LinkId" },
          { "linkId", linkId }
        });

        if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.UI != null)
        {
          var uiLogic = PersistedLogicManager.Instance.UI;
          var text = !string.IsNullOrEmpty(result.Text) ? result.Text : DefaultFailureText;
          uiLogic.ShowGenericDialog(string.Empty, text);
        }
        break;

      default:
        Debug.LogError("No reward found for id: " + linkId);
        break;
    }
  }

  /// <summary>
  /// Drops link incentives already marked collected. FindAll returns a separate list, so removing
  /// from the original while looping over it is fine.
  /// </summary>
  public void FlushDailyLinkRewards()
  {
    var collectedLinkIncentives = User.PendingLinkIncentives.FindAll((Engine.LinkIncentive i) => i.Collected != false);
    foreach (var i in collectedLinkIncentives)
    {
      User.PendingLinkIncentives.Remove(i);
    }
  }

  /// <summary>
  /// Queues a reward link and starts claiming it. Repeats are dropped in order: seen this session,
  /// already pending, already collected; the collected case also informs the player.
  /// </summary>
  public void CreateAndFlushDailyLinkRewards(string linkId)
  {
    if (this.m_linksSeenThisSession.Contains(linkId))
    {
      return;
    }
    // Recorded before the checks below, so a link rejected as already collected is not reported
    // again in the same session.
    this.m_linksSeenThisSession.Add(linkId);

    FlushDailyLinkRewards();

    // Runs after the flush, so an id whose pending copy was just flushed as collected is checked
    // against CollectedIncentives instead.
    var idAlreadyExists = User.PendingLinkIncentives.Exists((Engine.LinkIncentive linkIncentive) => linkIncentive.LinkId == linkId);
    if (idAlreadyExists)
    {
      return;
    }

    if (User.CollectedIncentives.Contains(linkId))
    {
      StatsManager.Instance.LogEvent("deepLink", new Dictionary<string, object>
      {
        { "talvirioStatus", "alreadyCollected" },
        { "linkApp",PlatformConstants.LINK_SCHEME },
        { "linkHost", "LinkId" },
        { "linkId", linkId }
      });

      var uiLogic = PersistedLogicManager.Instance.UI;
      uiLogic.ShowGenericDialog(string.Empty, "Sorry, you've already claimed this reward.");
      return;
    }

    Engine.LinkIncentive newLinkIncentive = new Engine.LinkIncentive()
    {
      DaysSinceLastPlayed = User.Stats.LastPlayed.HasValue ? (int)((System.DateTime.UtcNow - User.Stats.LastPlayed.Value).TotalDays) : 0,
      DaysTenure = User.Stats.InstallDate.HasValue ? (int)((System.DateTime.UtcNow - User.Stats.InstallDate.Value).TotalDays) : 0,
      LinkId = linkId,
      PayerStatus = User.Stats.PayerStatus
    };

    //add new Link Incentive to pending link incentive
    User.PendingLinkIncentives.Add(newLinkIncentive);
    CollectLinkRewards();
  }

  /// <summary>
  /// Pays out each due incentive, meaning its target time has passed and its expiry has not, and
  /// returns the paid ones. Expired incentives are dropped without a reward.
  /// </summary>
  public List<Engine.Incentive> CollectRewards()
  {
    List<Engine.Incentive> collectedIncentives = new List<Engine.Incentive>();
    foreach (var incentive in User.PendingIncentives) {
      if (!incentive.Collected && incentive.TargetTime < System.DateTime.UtcNow && incentive.ExpireTime > System.DateTime.UtcNow) {
        incentive.Collected = true;
        // Engagement is counted only when the reward is collected within five minutes of the
        // target. Example: target 10:00 and collection at 10:03 is logged, at 10:06 it is not.
        if (incentive is ConfiguredIncentive && incentive.TargetTime + System.TimeSpan.FromMinutes(5) >= System.DateTime.UtcNow) {
          ConfiguredIncentive c_incentive = incentive as ConfiguredIncentive;
          StatsManager.Instance.LogEvent("notifEngaged", new Dictionary<string, object> { { "notifName", "LN_" + c_incentive.Name } });
        }
        if (incentive.Reward != null) {
          User.UpdateResources(incentive.Reward);
          foreach (Engine.Resource resource in incentive.Reward) {
            if (resource.Name == "Credits") {
              if (incentive is ConfiguredIncentive) {
                ConfiguredIncentive c_incentive = incentive as ConfiguredIncentive;
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "LN_" + c_incentive.Name, resource.Count);
              }
              else {
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "Incentive", resource.Count);
              }
            }
          }
        }
        collectedIncentives.Add(incentive);

      }
      else if (incentive.ExpireTime < System.DateTime.UtcNow) {
        incentive.Collected = true;
      }
    }

    // Removes both paid and expired incentives, which were all flagged Collected above.
    User.PendingIncentives.RemoveAll(i => i.Collected == true);

    if (collectedIncentives.Count > 0) {
      StatsManager.Instance.LogEvent("Incentives_CollectedRewards", new Dictionary<string, object>{ { "Count", collectedIncentives.Count.ToString() } }, false, 0L, true);
    }

    return collectedIncentives;
  }

  /// <summary>
  /// Cancels every scheduled notification, then lets each pending incentive reschedule its own
  /// through Refresh.
  /// </summary>
  public void RefreshIncentives()
  {
    Notif.ClearAllNotifs();
    for(int i = 0; i < User.PendingIncentives.Count; ++i) {
      // The exact type is compared, so subclasses of LocalMailboxOfferIncentive take the plain
      // Refresh path.
      if (User.PendingIncentives[i].GetType() == typeof(LocalMailboxOfferIncentive)) {
        var localMailBox = User.PendingIncentives[i] as LocalMailboxOfferIncentive;
        // A mailbox incentive whose user flag is missing is removed instead of refreshed.
        if (UserManager.Instance.User.HasFlag("Mailbox_Incentive_" + localMailBox.TalvirioId) == false && localMailBox != null) {
          User.PendingIncentives.RemoveAt(i);
          // Steps back so the element shifted into slot i by RemoveAt is not skipped.
          --i;
          Debug.Log("Removing MailBox Incentive: " + localMailBox.TalvirioId);
        } else {
          User.PendingIncentives[i].Refresh();
        }
      } else {
        User.PendingIncentives[i].Refresh();
      }
    }
  }

  /// <summary>
  /// Runs once per user: it clears every pending incentive, then sets a flag that stops it from
  /// running again. The flag is read and written on UserManager's user.
  /// </summary>
  public void CheckCleanIncentives()
  {
    Engine.User user = UserManager.Instance.User;
    if (user.HasFlag("IncentivesCleaned") != true)
    {
      StatsManager.Instance.LogEvent("Incentives_Cleaning", new Dictionary<string, object> { { "Count", User.PendingIncentives.Count.ToString() } });
      foreach (var incentive in User.PendingIncentives)
      {
        incentive.Collected = true;
        incentive.Clear();
      }
      User.PendingIncentives.Clear();
      user.SetFlag("IncentivesCleaned");
      UserManager.Instance.Save();
    }
  }

  /// <summary>
  /// Removes every pending incentive of type T, including subclasses. Clear is called on each
  /// first, and the loop walks a separate list so the removal is safe.
  /// </summary>
  public void FlushGenericNotifIncentives<T>() where T : NotifIncentive {
    List<Engine.Incentive> notifIncentives = User.PendingIncentives.FindAll(i => i is T);
    foreach (Engine.Incentive i in notifIncentives) {
      i.Clear();
      User.PendingIncentives.Remove(i);
    }
  }

  public void FlushAndCreateDailyBonusIncentive()
  {
    FlushGenericNotifIncentives<DailyBonusCollectIncentive>();

    DailyBonusCollectIncentive incentive = new DailyBonusCollectIncentive();
    // Without DailyBonusTrigger configs the default notification is made, as with the experiment off.
    if (UserManager.Instance.GetExperiment("DailyBonusNotif") != 0 && NotificationConfigs.Exists(n => n.Trigger is DailyBonusTrigger)) {
      // The chosen config name is passed on together with the full config list for Init to
      // resolve.
      List<NotificationConfig> dailyBonusNotifConfigs = NotificationConfigs.FindAll(n => n.Trigger is DailyBonusTrigger);
      List<string> notifConfigNames = new List<string>();
      foreach (var config in dailyBonusNotifConfigs) {
        notifConfigNames.Add(config.Name);
      }
      string notifName = GetRandomNotifConfigName(notifConfigNames, "DailyBonus");
      incentive.Init(notifName, NotificationConfigs);
    }
    else {
      incentive.Init();
    }

    User.PendingIncentives.Add(incentive);
  }

  public void FlushAndCreateHourlyBonusIncentive()
  {
    FlushGenericNotifIncentives<HourlyBonusCollectIncentive>();

    // With the experiment on, up to three incentives are made (ready, first reminder, second
    // reminder), each from a config chosen at random among those with the matching trigger. With
    // it off, a single default incentive is made.
    if (UserManager.Instance.GetExperiment("HourlyBonusNotif") != 0) {
      Dictionary<string, List<NotificationConfig>> notifsConfigsDict = new Dictionary<string, List<NotificationConfig>>();
      notifsConfigsDict.Add("HourlyBonusReady", NotificationConfigs.FindAll(n => n.Trigger is HourlyBonusReadyTrigger));
      notifsConfigsDict.Add("HourlyBonusFirstReminder", NotificationConfigs.FindAll(n => n.Trigger is HourlyBonusFirstReminderTrigger));
      notifsConfigsDict.Add("HourlyBonusSecondReminder", NotificationConfigs.FindAll(n => n.Trigger is HourlyBonusSecondReminderTrigger));

      // setting the intialTargetTime to be the current time
      // after each config is iterated in the loop the intialTargetTime is updtated to be the incentives target time
      System.DateTime intialTargetTime = System.DateTime.UtcNow;

      // Each group's choice is stored under its own key, so avoiding a repeat works separately for
      // the ready notice and for each reminder.
      foreach(var listPair in notifsConfigsDict) { // for each hourly configs
        List<string> notifConfigNames = new List<string>();
        foreach (var config in listPair.Value) {
          notifConfigNames.Add(config.Name);
        }

        // select random config in batch to apply to each hourly notif
        string notifName = GetRandomNotifConfigName(notifConfigNames, listPair.Key);
        // Find returns null if the chosen name is not in NotificationConfigs, as with no config of
        // this trigger type; that notification is then left out.
        NotificationConfig notifConfig = NotificationConfigs.Find(n => n.Name == notifName);
        if (notifConfig == null) {
          continue;
        }

        HourlyBonusCollectIncentive incentive = new HourlyBonusCollectIncentive();
        incentive.Init(notifConfig, intialTargetTime);
        // Chains the schedule: the next reminder is initialised from this incentive's target time
        // rather than from now. If a group is skipped, the next one chains from the last incentive
        // added.
        intialTargetTime = incentive.TargetTime;

        User.PendingIncentives.Add(incentive);
      }
    }
    else {
      HourlyBonusCollectIncentive incentive = new HourlyBonusCollectIncentive();
      incentive.Init();

      User.PendingIncentives.Add(incentive);
    }
  }

  /// <summary>
  /// Picks a config name for configKey, avoiding the one picked last time when possible, and stores
  /// the pick in the user's strings under configKey. It returns null only on the first call when
  /// the list is empty.
  /// </summary>
  string GetRandomNotifConfigName(List<string> notifConfigNames, string configKey) {
    string notifConfigName = null;

    if (UserManager.Instance.User.Strings.ContainsKey(configKey) == false) { // first time calling this function, there is no prior value stored for last notif configuration
      if (notifConfigNames.Count > 0) {
        // Random.Range with ints excludes the upper bound, so every index of the list can come up.
        int randomConfigIndex = UnityEngine.Random.Range(0, notifConfigNames.Count);
        notifConfigName = notifConfigNames[randomConfigIndex];
      }
    }
    else {
      string previousNotifConfigName = UserManager.Instance.User.GetString(configKey);
      int randomConfigIndex = -1;

      if (notifConfigNames.Count > 1) { // can't select the prior notif if there is more than 1 selection available
        // Draws again until the name differs from the previous one. Example: names A, B, C with
        // previous B stops at the first A or C.
        while (notifConfigName == null || notifConfigName.Equals(previousNotifConfigName)) {
          randomConfigIndex = UnityEngine.Random.Range(0, notifConfigNames.Count);
          notifConfigName = notifConfigNames[randomConfigIndex];
        }
      }
      else {
        // With one option it is taken. With zero options, the previous name is reused even if it
        // is no longer among the current configs.
        notifConfigName = notifConfigNames.Count == 1 ? notifConfigNames[0] : previousNotifConfigName;
      }
    }

    // A null pick is not stored, so the key stays absent and the next call takes the first-time
    // branch again.
    if (notifConfigName != null) {
      UserManager.Instance.User.SetString(configKey, notifConfigName);
    }

    return notifConfigName;
  }

  public void FlushAndCreateWelcomeBackIncentive(int nextBonusAmount)
  {
    FlushGenericNotifIncentives<WelcomeBackBonusIncentive>();

    WelcomeBackBonusIncentive incentive = new WelcomeBackBonusIncentive();
    incentive.Init(nextBonusAmount);

    User.PendingIncentives.Add(incentive);
  }

  public void FlushAndCreateSaleIncentive()
  {
    FlushGenericNotifIncentives<SaleIncentive>();

    SaleIncentive incentive = new SaleIncentive();
    incentive.Init();

    User.PendingIncentives.Add(incentive);
  }

  /// <summary>
  /// Adds one incentive per upcoming promotion event, plus a single general event incentive when
  /// another event is scheduled.
  /// </summary>
  public void FlushAndCreateEventStartIncentive()
  {
    FlushGenericNotifIncentives<EventStartIncentive>();
    // Promotion event check
    List<PromotionEvent> upcomingPromotionEvents = GameEventManager.Instance.NextScheduledPromotionEvents;
    if (upcomingPromotionEvents != null && upcomingPromotionEvents.Count > 0) {
      foreach (PromotionEvent pd in upcomingPromotionEvents) {
        PromotionEventStartIncentive incentive = new PromotionEventStartIncentive(pd);
        incentive.Init();
        User.PendingIncentives.Add(incentive);
      }
    }

    if (GameEventManager.Instance.NextEvent != null)
    {
      EventStartIncentive incentive = new EventStartIncentive();
      incentive.Init();

      User.PendingIncentives.Add(incentive);
    }
  }

  public void FlushAndCreateSweepstakesIncentives()
  {
    FlushGenericNotifIncentives<SweepstakesIncentive>();
    // Sweepstakes event check
    List<SweepstakesIncentive> activeEventIncentives = SweepstakesMananger.Instance.ActiveEventIncentives();
    if (activeEventIncentives != null && activeEventIncentives.Count > 0) {
      foreach (SweepstakesIncentive incentive in activeEventIncentives) {
        incentive.Init();
      }
    }
  }

  public void FlushAndCreateNoonIncentive()
  {
    FlushGenericNotifIncentives<NoonIncentive>();

    // Adds the shared incentive object held in PlatformConstants, not a copy made here.
    if (PlatformConstants.AfterNoonIncentive != null)
    {
        User.PendingIncentives.Add(PlatformConstants.AfterNoonIncentive);
    }
  }

  public void BuildInstallIncentives()
  {
    if (PlatformConstants.RetentionIncentives != null) {
      User.PendingIncentives.AddRange(PlatformConstants.RetentionIncentives);
    }
  }

  /// <summary>
  /// Debug helper that pulls every pending notification incentive earlier by the given span and
  /// saves. The expiry, the platform notification and any retention cancel range move by the same
  /// amount as the target.
  /// </summary>
  public void AdminShift(TimeSpan time)
  {
    foreach (Engine.Incentive incentive in User.PendingIncentives)
    {
      if (incentive is NotifIncentive) {
        var notif = incentive as NotifIncentive;
        DateTime targetTime = notif.TargetTime - time;
        // Example: target now+2h with a 3h shift would fall in the past, so it is clamped to
        // now+5s. The delta then becomes about -1h59m55s, and the expiry moves back by that
        // amount.
        if (targetTime < DateTime.UtcNow) { // they can be too far in past which makes incentives immediate, this keeps all the pending incentives a small range
          targetTime = DateTime.UtcNow + TimeSpan.FromSeconds(5);
        }

        TimeSpan targetDelta = targetTime - notif.TargetTime;
        // A negative span moves times later; the expiry is capped at DateTime.MaxValue, because
        // adding the delta past it would throw.
        if (notif.ExpireTime.Ticks + targetDelta.Ticks > DateTime.MaxValue.Ticks) {
          notif.ExpireTime = DateTime.MaxValue;
        } else {
          notif.ExpireTime += targetDelta;
        }

        notif.TargetTime = targetTime;

        notif.Notif.TargetTime = targetTime;

        if (notif is RetentionIncentive) {
          (notif as RetentionIncentive).CancelRangeMin += targetDelta;
          (notif as RetentionIncentive).CancelRangeMax += targetDelta;
        }

        notif.Refresh();
      }
    }
    UserManager.Instance.Save();
  }

  /// <summary>
  /// One line per pending incentive, ending in CRLF, with the config name for configured incentives
  /// and the type name for the others.
  /// </summary>
  public string BuildStateText()
  {
    StringBuilder sb = new StringBuilder();

    foreach (Engine.Incentive incentive in User.PendingIncentives)
    {
      string baseText = incentive is ConfiguredIncentive ? (incentive as ConfiguredIncentive).Name : incentive.GetType().ToString();
      sb.Append(baseText + " Target: " + incentive.TargetTime.ToString() + " Expire: " + incentive.ExpireTime.ToString() + "\r\n");
    }

    return sb.ToString();
  }

  /// <summary>
  /// Returns the configs whose trigger is of type T, accepts the given parameters, and whose
  /// conditions all hold at call time.
  /// </summary>
  public List<NotificationConfig> GetTriggeredNotifications<T, U>(U triggerParams) where T : Trigger where U : TriggerParams {
    List<NotificationConfig> notifConfigs = new List<NotificationConfig>();
    foreach (NotificationConfig config in NotificationConfigs) {
      if ((config.Trigger is T) && config.Trigger.IsValid(triggerParams) && Condition.AreConditionsValid(config.Conditions)) {
        notifConfigs.Add(config);
      }
    }
    return notifConfigs;
  }

  /// <summary>
  /// Existing configured incentives that share a ForcedID with a newly triggered config are cleared
  /// and removed first. Triggering again therefore replaces those notifications instead of stacking
  /// them.
  /// </summary>
  public void ScheduleTriggeredNotifications<T, U>(U triggerParams) where T : Trigger where U : TriggerParams {
    List<NotificationConfig> notifConfigs = Instance.GetTriggeredNotifications<T, U>(triggerParams);
    List<Engine.Incentive> incentives = User.PendingIncentives.FindAll(i => i is ConfiguredIncentive);
    foreach (Engine.Incentive incentive in incentives) {
      if (notifConfigs.Any(config => config.ForcedID == (incentive as ConfiguredIncentive).ForcedNotifID)) {
        incentive.Clear();
        User.PendingIncentives.Remove(incentive);
      }
    }

    foreach (NotificationConfig notifConfig in notifConfigs) {
      ConfiguredIncentive eventIncentive = new ConfiguredIncentive();
      eventIncentive.Init(notifConfig);
      User.PendingIncentives.Add(eventIncentive);
    }
  }

  void CreateLocalMailboxLimitedTimePurchaseIncentive(double daysFromNow, int forcedID)
  {
    var incentive = new LocalMailboxOneTimeOfferIncentive();
    incentive.Init(daysFromNow, forcedID);
    User.PendingIncentives.Add(incentive);
  }

  /// <summary>
  /// A delta of one day or more only sets the viewing flag. Below that, three offers are scheduled
  /// one, two and three days out, with consecutive forced ids starting at the base id. Earlier
  /// offers are flushed first in both cases.
  /// </summary>
  public void SetupLocalMailboxLimitedTimePurchaseIncentive(double totalDayDelta, Engine.User user)
  {
    FlushGenericNotifIncentives<LocalMailboxOneTimeOfferIncentive>();

    if(totalDayDelta >= 1)
    {
      user.SetFlag("LimitedTimeOfferReadyForViewing");
    }
    else
    {
      CreateLocalMailboxLimitedTimePurchaseIncentive(1, FORCED_ID_LOCAL_MAILBOX_LIMITED_TIME_PURCHASE);
      CreateLocalMailboxLimitedTimePurchaseIncentive(2, FORCED_ID_LOCAL_MAILBOX_LIMITED_TIME_PURCHASE + 1);
      CreateLocalMailboxLimitedTimePurchaseIncentive(3, FORCED_ID_LOCAL_MAILBOX_LIMITED_TIME_PURCHASE + 2);
    }
  }

  public void CreateLocalMailboxIncentive(string endTimeStamp, string Title, string talvirioId, int forcedId)
  {
    // Only schedules when the LocalMailboxNotif experiment is non-zero. RefreshIncentives later
    // removes the incentive if the matching Mailbox_Incentive_ flag is missing.
    if(UserManager.Instance.GetExperiment("LocalMailboxNotif") != 0) {
      var incentive = new LocalMailboxOfferIncentive();
      incentive.Init(endTimeStamp, Title, talvirioId, forcedId);
      Debug.Log("MailboxIncentive Talvirio Id: " + talvirioId);
      User.PendingIncentives.Add(incentive);
    }
  }
}
