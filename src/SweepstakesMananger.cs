/*
 * Coordinates the running sweepstakes with the current user's saved state. Every query first picks
 * the active event through GetActiveSweepstakesOrNull, so all methods do nothing or return
 * defaults when no event is running. Ticket totals live in the user's SweepstakeCounts, keyed by
 * event Key. Flags, dates and resources on the same user record whether the intro was seen,
 * whether the player opted in, whether the email reward was paid and how often the email dialog
 * was rejected. Purchases, level-ups and spins are turned into ticket counts from the award tables
 * parsed by SweepstakesEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.SlotMachineLogic;
using Engine;
using UnityEngine;

public class SweepstakesMananger
{
    /// <summary>
    /// Created on first access to Instance and reused afterwards.
    /// </summary>
    protected static SweepstakesMananger instance = null;
    /// <summary>
    /// Rejection count at which the email dialog stops showing; counts up to and including this
    /// value still show it.
    /// </summary>
    protected const int NUMBER_OF_FORFEITS_BEFORE_NO_MORE_DIALOG = 4;

    public static SweepstakesMananger Instance
    {
        get { return instance ?? (instance = new SweepstakesMananger()); }
    }

    public List<SweepstakesEvent> Sweepstakes { get; set; }

    public SweepstakesEvent GetActiveSweepstakesOrNull()
    {
        if (Sweepstakes == null)
        {
            Sweepstakes = new List<SweepstakesEvent>();
        }

        // When several events are active, the first one in list order wins.
        return this.Sweepstakes.Where(s => s.IsActive()).FirstOrDefault();
    }

    /// <summary>
    /// Reads the user's ticket count for the active event, creating a zero entry the first time so
    /// later increments find the key.
    /// </summary>
    public int GetActiveSweepstakesCount()
    {
        SweepstakesEvent activeEvent = GetActiveSweepstakesOrNull();

        if (activeEvent == null)
        {
            return 0;
        }

        if (UserManager.Instance.User.SweepstakeCounts.ContainsKey(activeEvent.Key))
        {
            return UserManager.Instance.User.SweepstakeCounts[activeEvent.Key];
        }
        else
        {
            UserManager.Instance.User.SweepstakeCounts.Add(activeEvent.Key, 0);
            return 0;
        }
    }

    /// <summary>
    /// Records both a seen flag and a timestamp, since ShouldShowIntoDialog uses one or the other
    /// depending on the cooldown.
    /// </summary>
    public void SeenIntro()
    {
        SweepstakesEvent activeEvent = GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            UserManager.Instance.User.SetFlag("IntroDialogSeen_" + activeEvent.Key);
            UserManager.Instance.User.SetDate("IntroDialogLastSeen_" + activeEvent.Key, DateTime.Now);
        }

    }

    /// <summary>
    /// With a cooldown, the intro shows again once that many minutes have passed since it was last
    /// seen; without one, it shows only until the first SeenIntro.
    /// </summary>
    public bool ShouldShowIntoDialog()
    {
        SweepstakesEvent activeEvent = GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            if (activeEvent.Cooldown.TotalMinutes > 0)
            {
                if (UserManager.Instance.User.GetDate("IntroDialogLastSeen_" + activeEvent.Key) != null)
                {
                    var lastSeen = UserManager.Instance.User.GetDate("IntroDialogLastSeen_" + activeEvent.Key);
                    // With a 30-minute cooldown, a dialog seen 45 minutes ago shows again, while
                    // one seen 20 minutes ago does not.
                    var pastCooldown = (DateTime.Now - (DateTime)lastSeen).TotalMinutes >= activeEvent.Cooldown.TotalMinutes;
                    return pastCooldown;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                var seenDialog = UserManager.Instance.User.HasFlag("IntroDialogSeen_" + activeEvent.Key);
                return !seenDialog;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Does nothing unless a UILogic exists in the scene and the active event names an override
    /// dialog prefab.
    /// </summary>
    public void ShowSweepstakesDialog(string source)
    {
        UILogic logic = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));

        if (logic != null)
        {
            SweepstakesEvent activeEvent = GetActiveSweepstakesOrNull();
            
            if (activeEvent != null && !string.IsNullOrEmpty(activeEvent.OverrideDialogPrefab))
            {
                ShowSweepstakesDialogInternal(activeEvent, source, logic);
            }
        }
    }

    /// <summary>
    /// Only the "SweepstakesIntroWithEmail" class is handled; any other class name shows nothing.
    /// </summary>
    private void ShowSweepstakesDialogInternal(SweepstakesEvent activeEvent, string source,UILogic logic)
    {
        string dialogUrl = activeEvent.OverrideDialogPrefab;
        switch (activeEvent.OverrideDialogClass)
        {
            case "SweepstakesIntroWithEmail":
                // Skips creation when that dialog type is already queued, so repeated calls do not
                // stack duplicates.
                if (!logic.DialogManager.HasDialogQueued(typeof(SweepstakesIntroWithEmail)))
                {
                    SweepstakesIntroWithEmail dialog = logic.DialogManager.CreateDialog<SweepstakesIntroWithEmail>(dialogUrl, "DialogPrefabs/");
                    dialog.Init(activeEvent, source);
                    logic.DialogManager.Queue(dialog);
                }
                break;
        }
    }

    /// <summary>
    /// Returns an empty list when no event is active; otherwise it defers to the event's fired
    /// flag.
    /// </summary>
    public List<SweepstakesIncentive> ActiveEventIncentives()
    {
        List<SweepstakesIncentive> result = new List<SweepstakesIncentive>();

        var activeEvent = this.GetActiveSweepstakesOrNull();

        if(activeEvent != null)
        {
            return activeEvent.GetUnfiredNotifs();
        }

        return result;
    }

    /// <summary>
    /// Ensures a zero count exists for the active event so that the += updates elsewhere do not
    /// fail on a missing key.
    /// </summary>
    private void EnsureSweepstakeInit()
    {
        var sweepstake = GetActiveSweepstakesOrNull();
        if (sweepstake != null)
        {
            if(!UserManager.Instance.User.SweepstakeCounts.ContainsKey(sweepstake.Key))
            {
                UserManager.Instance.User.SweepstakeCounts.Add(sweepstake.Key,0);
            }
        }
    }

    /// <summary>
    /// Expects price in cents and adds tickets only when the active event has purchase tiers.
    /// </summary>
    public void LogPurchase(double price)
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();
        if (activeEvent != null && activeEvent.AwardTicketsOnPurchaseData != null)
        {
            EnsureSweepstakeInit();
            IncreaseTicketCountBy(activeEvent,GetSweepstakesEntriesForPrice(price));
        }
    }

    /// <summary>
    /// Adds nothing when the user has no count entry for this event; on success the user is saved
    /// immediately.
    /// </summary>
    public void IncreaseTicketCountBy(SweepstakesEvent sweep, int count)
    {
        if(UserManager.Instance.User.SweepstakeCounts.ContainsKey(sweep.Key))
        {
            UserManager.Instance.User.SweepstakeCounts[sweep.Key] += count;
            UserManager.Instance.Save(true);
        }
    }

    /// <summary>
    /// The tier is chosen by whole dollars rounded up, then tickets are computed from the exact
    /// price and rounded up.
    /// </summary>
    public int GetSweepstakesEntriesForPrice(double price)
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();

        double ticketsPerDollar = 1;

        // A 499-cent purchase rounds up to 5 dollars for tier matching.
        int priceInDollars = (int)Math.Ceiling(price / 100); // price is in cents

        if (activeEvent != null && activeEvent.AwardTicketsOnPurchaseData != null)
        {
            foreach (SweepstakesData data in activeEvent.AwardTicketsOnPurchaseData)
            {
                // The first tier whose inclusive range contains the dollar amount wins; with none,
                // one ticket per dollar applies.
                if(priceInDollars >= data.Min && priceInDollars <= data.Max)
                {
                    ticketsPerDollar = data.TicketsReward;
                    break;
                }
            }
        }
        
        // For 499 cents in a tier paying 2 per dollar, 4.99 × 2 = 9.98 rounds up to 10 tickets;
        // with no tier, 4.99 rounds up to 5.
        double ticketResult = (price / 100) * ticketsPerDollar;

        return (int)Math.Ceiling(ticketResult);
    }

    /// <summary>
    /// Returns the reward of the first level range that includes the user's current level, or 0
    /// when none matches.
    /// </summary>
    public int GetSweepstakesEntriesForLevelUp()
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();

        if(activeEvent != null && activeEvent.AwardTicketOnLevelUpData != null)
        {
            foreach (SweepstakesData data in activeEvent.AwardTicketOnLevelUpData)
            {
                if(UserManager.Instance.User.Level.LevelNum >= data.Min && UserManager.Instance.User.Level.LevelNum <= data.Max)
                {
                    return data.TicketsReward;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// A normal spin earns the flat spin reward; a max bet on a listed machine, or any machine
    /// under "All", advances a per-user counter.
    /// </summary>
    public int GetSweepstakesEntriesForSpin(string machine, bool isMaxBet = false)
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();
        int spinTicketCount = 0;

        if (activeEvent != null && activeEvent.AwardTicketsOnSpinData != null && !isMaxBet)
        {
            spinTicketCount += activeEvent.AwardTicketsOnSpinData.TicketsReward;
        }

        if (activeEvent != null && activeEvent.AwardTicketOnMaxBet != null && isMaxBet)
        {
            if(activeEvent.AwardTicketsOnMaxBetData.Machines.Contains("All") || 
                activeEvent.AwardTicketsOnMaxBetData.Machines.Contains(machine))
            {
                User user = UserManager.Instance.User;
                // The running total is stored on the user and is not separated by event Key.
                user.SweepstakesMaxBetRunningTotal += 1;

                // With NumberOfBets 5, the fifth qualifying max bet awards TicketsReward and
                // resets the count to 0; exceeding the target without equality never awards.
                if(user.SweepstakesMaxBetRunningTotal == activeEvent.AwardTicketsOnMaxBetData.NumberOfBets)
                {
                    user.SweepstakesMaxBetRunningTotal = 0;
                    spinTicketCount += activeEvent.AwardTicketsOnMaxBetData.TicketsReward;
                }
            }
        }

        return spinTicketCount;
    }

    /// <summary>
    /// Max bets always count once max-bet data exists; other spins count when spinCount is a
    /// positive multiple of the configured SpinCount.
    /// </summary>
    public bool IsSpinLimitReachedForReward(int spinCount, bool isMaxBet = false)
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();

        if (isMaxBet && activeEvent != null && activeEvent.AwardTicketsOnMaxBetData != null)
        {
            return true;
        }

        if (activeEvent != null && activeEvent.AwardTicketsOnSpinData != null && spinCount > 0)
        {
            // With SpinCount 10, spins 10, 20 and 30 return true.
            return (spinCount % activeEvent.AwardTicketsOnSpinData.Min) == 0;
        }

        return false;
    }

    /// <summary>
    /// Pays TicketsAwardedAfterEmailCollected once per event, guarded by a flag, and records the
    /// date plus an analytics event with the address and source.
    /// </summary>
    public void LogEmailCollected(string emailAddress, string source)
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            EnsureSweepstakeInit();
            bool alreadyCollected = UserManager.Instance.User.HasFlag("sweepstakes_" + activeEvent.Key + "_email_reward_collected");
            if (!alreadyCollected)
            {
                UserManager.Instance.User.SweepstakeCounts[activeEvent.Key] += activeEvent.TicketsAwardedAfterEmailCollected;
                UserManager.Instance.User.SetFlag("sweepstakes_" + activeEvent.Key + "_email_reward_collected");
                UserManager.Instance.User.SetDate("sweepstakes_" + activeEvent.Key + "_email_reward_collected_date", DateTime.Now);
                UserManager.Instance.User.SetString("sweepstakes_" + activeEvent.Key + "_email_reward_collected_date_string", DateTime.Now.ToString());

                StatsManager.Instance.LogEvent("sweepstakes_" + activeEvent.Key + "_email_reward_collected", new Dictionary<string, object>
                {
                    {"date", DateTime.Now.ToString()},
                    {"email", emailAddress },
                    {"source", source }
                });
            }
        }
    }

    /// <summary>
    /// Shown only for an active event the user has not opted into, while the rejection resource
    /// count is at most 4, so the fifth rejection stops it.
    /// </summary>
    public bool ShouldShowEmailDialog()
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            bool isOptedIn = UserManager.Instance.User.HasFlag(activeEvent.Key + "_opted_in");
            if (!isOptedIn)
            {
                Engine.Resource dontWantToOptInResource = UserManager.Instance.User.GetResource(this.ActiveSweepstakesEmailDialogRejectionResourceName());
                return dontWantToOptInResource.Count <= NUMBER_OF_FORFEITS_BEFORE_NO_MORE_DIALOG;
            }
        }

        return false;
    }

    public void OptInActiveSweepstakes(string source)
    {
        SweepstakesEvent activeEvent = GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            UserManager.Instance.User.SetFlag(activeEvent.Key + "_opted_in");
            AppboyManager.Instance.LogCustomEvent("Sweepstakes_opted_in");
            StatsManager.Instance.LogEvent("Sweepstakes", new Dictionary<string, object>
            {
                { "event", activeEvent.Key},
                { "source", source},
                { "tickets", GetActiveSweepstakesCount()},
            });
        }
    }

    /// <summary>
    /// Gives an empty string when no event is active, which RejectEmailCollectionDialog uses to
    /// skip counting.
    /// </summary>
    public string ActiveSweepstakesEmailDialogRejectionResourceName()
    {
        SweepstakesEvent activeEvent = this.GetActiveSweepstakesOrNull();
        if (activeEvent != null)
        {
            return "sweepstakes_" + activeEvent.Key + "_emaildialog_rejected";
        }

        return string.Empty;
    }

    /// <summary>
    /// Increments the per-event rejection count and stamps the time under the same name in
    /// SaleTimestamps.
    /// </summary>
    public void RejectEmailCollectionDialog()
    {

        string resourceName = this.ActiveSweepstakesEmailDialogRejectionResourceName();

        if (resourceName != string.Empty)
        {
            Engine.Resource dontWantToOptInResource = UserManager.Instance.User.GetResource(resourceName);
            dontWantToOptInResource.Count += 1;
            UserManager.Instance.User.SaleTimestamps[resourceName] = DateTime.Now;
        }
    }

    /// <summary>
    /// Creates and initialises the email request dialog from a fixed prefab but does not queue it;
    /// the caller must do that.
    /// </summary>
    public EmailRequest GetSweepstakesDialog(Assets.SlotMachineLogic.DialogManager dialogManager, string source)
    {
        EmailRequest request = dialogManager.CreateDialog<EmailRequest>("EmailRequest_Sweepstakes", "DialogPrefabs/");
        request.Init(source);
        return request;
    }
}
