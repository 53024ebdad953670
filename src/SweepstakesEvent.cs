/*
 * Builds a sweepstakes promotion from a loosely typed config dictionary and answers whether it is
 * running now. BuildFromConfig reads the required name, credit amount and start, end and drawing
 * times, throwing if any is missing. It fills the ticket award tables for purchases, level-ups,
 * max bets and spins, and parses up to four notifications. It then times those notifications
 * against the event window, so that step must come after the times are set. The per-user flag
 * keyed by the event Key lets GetUnfiredNotifs and FiredNotifs release the notifications as one
 * batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SweepstakesEvent : PromotionEvent
{
    /// <summary>
    /// Private, so instances come only from BuildFromConfig; only the arguments up to
    /// useCountdownTimer are handed to the base constructor.
    /// </summary>
    private SweepstakesEvent(
        string key,
        string imageURL,
        Color fontColor,
        string comingSoon,
        string notifTitle,
        string notifSubtitle,
        List<Condition> conditions,
        List<Modifier> modifiers,
        int priority = 0,
        TimeSpan cooldown = new TimeSpan(),
        bool useCountdownTimer = false,
        string targetedMachine = "",
        string buyActionPackage = "",
        Promotion promo = null, double TicketsReward=1)
        : base(
            key,
            imageURL,
            fontColor,
            comingSoon,
            notifTitle,
            notifSubtitle,
            conditions,
            modifiers,
            priority,
            cooldown,
            useCountdownTimer) { }

    public double AwardAmount { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public DateTime DrawingTime { get; set; }

    public string InfoUrl { get; set; }

    /// <summary>
    /// Raw config list for purchase awards; the parsed tiers live in AwardTicketsOnPurchaseData.
    /// </summary>
    public List<object> AwardTicketsOnPurchase { get; set; }

    public List<object> AwardTicketOnMaxBet { get; set; }

    public List<object> AwardTicketOnLevelUp { get; set; }

    /// <summary>
    /// Purchase tiers where Min and Max are whole dollars and TicketsReward is tickets per dollar;
    /// null when the config has no such key.
    /// </summary>
    public List<SweepstakesData> AwardTicketsOnPurchaseData { get; set; }

    /// <summary>
    /// Holds only the last max-bet entry from the config, since the parser overwrites it for each
    /// entry.
    /// </summary>
    public MaxBetSweepstakesData AwardTicketsOnMaxBetData { get; set; }

    public List<SweepstakesData> AwardTicketOnLevelUpData { get; set; }

    /// <summary>
    /// Raw spin-award dictionary; the parsed form keeps the spin interval in Min of
    /// AwardTicketsOnSpinData.
    /// </summary>
    public Dictionary<string, object> AwardTicketsOnSpin { get; set; }
    public SweepstakesData AwardTicketsOnSpinData { get; set; }

    public int TicketsAwardedAfterEmailCollected { get; set; }

    public bool CollectEmailOnPurchase { get; set; }

    public Dictionary<string, object> ImageURLs { get;  set; }

    public EventNotification SweepstakesStartingNotification { get; set; }

    public EventNotification SweepstakesMidpointNotification { get; set; }

    public EventNotification SweepstakesEndingNotification { get; set; }

    public EventNotification SweepstakesDrawingNotification { get; set; }

    public List<SweepstakesIncentive> Incentives { get; set; }

    /// <summary>
    /// The whole source dictionary, kept so later code can read keys this class does not parse.
    /// </summary>
    public Dictionary<string, object> Config { get;  private set; }

    /// <summary>
    /// Reads every field from config, throwing when Name, CreditAmount, Start, End or Drawing is
    /// absent; all other keys fall back to empty, zero, false or null.
    /// </summary>
    public static SweepstakesEvent BuildFromConfig(Dictionary<string, object> config)
    {
        // A missing key yields an empty name, which the following check rejects.
        string eventName = config.ContainsKey("Name") ? config["Name"] as string : string.Empty;

        if (eventName == string.Empty)
        {
            throw new Exception("Sweepstakes event must have a Name!");
        }

        // Conditions are parsed with an empty second argument; with no "Conditions" key the event
        // has no conditions to check.
        List<Condition> conditions = config.ContainsKey("Conditions") ? Condition.ParseConditions(config["Conditions"] as List<object>, string.Empty) : new List<Condition>();

        // "CoolDown" is read as whole minutes, so a value of 30 gives a 30-minute cooldown;
        // without it the cooldown is zero.
        TimeSpan cd = config.ContainsKey("CoolDown") ? new TimeSpan(0, Convert.ToInt32(config["CoolDown"]),0) : new TimeSpan();

        string overrideDialogUrl = config.ContainsKey("OverrideDialogPrefab") ? config["OverrideDialogPrefab"] as string : string.Empty;

        string overrideDialogClass = config.ContainsKey("OverrideDialogClass") ? config["OverrideDialogClass"] as string : string.Empty;

        Dictionary<string, object> overrideDialogData = config.ContainsKey("OverrideDialogData") ? config["OverrideDialogData"] as Dictionary<string, object> : null;

        // Colour, image and text fields are left blank and modifiers null; the
        // sweepstakes-specific data is filled in after construction.
        SweepstakesEvent sweepstake = new SweepstakesEvent(eventName, string.Empty, new Color(0, 0, 0), string.Empty, string.Empty, string.Empty, conditions, null, 0, cd, false);

        sweepstake.OverrideDialogPrefab = overrideDialogUrl;
        sweepstake.OverrideDialogClass = overrideDialogClass;
        sweepstake.OverrideDialogData = overrideDialogData;
        sweepstake.Config = config;

        // Each award parser reads its own key and leaves its fields null when the key is absent.
        ParseAwardTicketsOnPurchase(sweepstake, config);

        ParseAwardTicketOnLevelUp(sweepstake, config);

        ParseAwardTicketOnMaxBet(sweepstake, config);

        ParseAwardTicketOnSpin(sweepstake, config);

        sweepstake.CollectEmailOnPurchase = config.ContainsKey("CollectEmailOnPurchase") ? Convert.ToBoolean(config["CollectEmailOnPurchase"]) : false;

        sweepstake.TicketsAwardedAfterEmailCollected = config.ContainsKey("TicketsAwardedAfterEmailCollected") ? Convert.ToInt32(config["TicketsAwardedAfterEmailCollected"]) : 0;

        sweepstake.ImageURLs = config.ContainsKey("ImageURLs") ? config["ImageURLs"] as Dictionary<string, object> : null;

        // -1 marks a missing credit amount, so a config that literally sets -1 is rejected too.
        double awardAmount = config.ContainsKey("CreditAmount") ? Convert.ToDouble(config["CreditAmount"]) : -1;

        if (awardAmount == -1)
        {
            throw new Exception("Sweepstaks must have a credit amount!");
        }

        string info = config.ContainsKey("SweepstakesInfoUrl") ? config["SweepstakesInfoUrl"] as string : string.Empty;

        sweepstake.InfoUrl = info;

        sweepstake.AwardAmount = awardAmount;

        // The three required times are parsed before the notifications so that their delivery can
        // be scheduled from them.
        sweepstake.StartTime = ParseDateTime("Start", config);

        sweepstake.EndTime = ParseDateTime("End", config);

        sweepstake.DrawingTime = ParseDateTime("Drawing", config);

        // Incentives are added in a fixed order with numbers 1 to 4 (starting, midpoint, ending,
        // drawing); any missing notification leaves its number out.
        sweepstake.Incentives = new List<SweepstakesIncentive>();

        // ADD NOTIFS
        sweepstake.SweepstakesStartingNotification = config.ContainsKey("StartingNotif") ? ParseNotification("StartingNotif", config) : null;
        if (sweepstake.SweepstakesStartingNotification != null)
        {
            sweepstake.Incentives.Add(new SweepstakesIncentive(sweepstake.SweepstakesStartingNotification, 1));
        }

        sweepstake.SweepstakesMidpointNotification = config.ContainsKey("MidpointNotif") ? ParseNotification("MidpointNotif", config) : null;
        if (sweepstake.SweepstakesMidpointNotification != null)
        {
            sweepstake.Incentives.Add(new SweepstakesIncentive(sweepstake.SweepstakesMidpointNotification, 2));
        }

        sweepstake.SweepstakesEndingNotification = config.ContainsKey("EndingNotif") ? ParseNotification("EndingNotif", config) : null;
        if (sweepstake.SweepstakesEndingNotification != null)
        {
            sweepstake.Incentives.Add(new SweepstakesIncentive(sweepstake.SweepstakesEndingNotification, 3));
        }

        sweepstake.SweepstakesDrawingNotification = config.ContainsKey("DrawingNotif") ? ParseNotification("DrawingNotif", config) : null;
        if(sweepstake.SweepstakesDrawingNotification != null)
        {
            sweepstake.Incentives.Add(new SweepstakesIncentive(sweepstake.SweepstakesDrawingNotification, 4));
        }

        // MAKE SURE NOTIFS ARE TIMED CORRECTLY
        sweepstake.EnsureNotificationDeliveryTime();

        return sweepstake;
    }

    /// <summary>
    /// Builds one level range per entry; entries lacking MinLevel, MaxLevel or
    /// TicketsRewardsOnLevelUp are skipped without error.
    /// </summary>
    static private void ParseAwardTicketOnLevelUp(SweepstakesEvent sweepstake, Dictionary<string,object> config)
    {
        sweepstake.AwardTicketOnLevelUp = config.ContainsKey("AwardTicketsOnLevelUp") ? config["AwardTicketsOnLevelUp"] as List<object> : null;

        if(sweepstake.AwardTicketOnLevelUp != null)
        {
            sweepstake.AwardTicketOnLevelUpData = new List<SweepstakesData>();

            foreach(var awardMethod in sweepstake.AwardTicketOnLevelUp)
            {
                Dictionary<string,object> awardData = awardMethod as Dictionary<string,object>;
                var levelUpData = new SweepstakesData();

                if (awardData.ContainsKey("MinLevel") && awardData.ContainsKey("MaxLevel") && awardData.ContainsKey("TicketsRewardsOnLevelUp"))
                {
                    levelUpData.Min = Convert.ToInt32(awardData["MinLevel"]);
                    levelUpData.Max = Convert.ToInt32(awardData["MaxLevel"]);
                    levelUpData.TicketsReward = Convert.ToInt32(awardData["TicketsRewardsOnLevelUp"]);

                    sweepstake.AwardTicketOnLevelUpData.Add(levelUpData);
                }
            }
        }        
    }

    /// <summary>
    /// Builds max-bet award data from each entry in "AwardTicketsOnMaxBet", but each pass replaces
    /// AwardTicketsOnMaxBetData, so only the last entry survives.
    /// </summary>
    static private void ParseAwardTicketOnMaxBet(SweepstakesEvent sweepstake, Dictionary<string,object> config)
    {
        sweepstake.AwardTicketOnMaxBet = config.ContainsKey("AwardTicketsOnMaxBet") ? config["AwardTicketsOnMaxBet"] as List<object> : null;

        if(sweepstake.AwardTicketOnMaxBet != null)
        {
            // An empty config list still leaves this default object, with a null Machines list.
            sweepstake.AwardTicketsOnMaxBetData = new MaxBetSweepstakesData();

            foreach (var award in sweepstake.AwardTicketOnMaxBet)
            {
                Dictionary<string, object> awardData = award as Dictionary<string, object>;
                var maxSpinData = new MaxBetSweepstakesData();

                // Min is fixed at 0 and Max defaults to Int32.MaxValue, so only the reward and bet
                // count vary per entry.
                if (awardData.ContainsKey("TicketsReward"))
                {
                    maxSpinData.Min = 0;
                    maxSpinData.Max = awardData.ContainsKey("Max") ? Convert.ToInt32(awardData["Max"]) : Int32.MaxValue;
                    maxSpinData.TicketsReward = Convert.ToInt32(awardData["TicketsReward"]);
                    maxSpinData.NumberOfBets = Convert.ToInt32(awardData["NumberOfSpins"]);
                }
                // Machine names are kept as given; a non-list value or a failed conversion is
                // rethrown as a single parsing error.
                if (awardData.ContainsKey("Machines"))
                {
                    try
                    {
                        var machineList = awardData["Machines"] as List<object>;
                        var parsedList = new List<string>();

                        foreach (var machine in machineList)
                        {
                            parsedList.Add(machine as string);
                        }

                        maxSpinData.Machines = parsedList;
                    }
                    catch(Exception)
                    {
                        throw (new Exception("Error parsing Machine List for Max Spin sweepstakes ticket award"));
                    }
                }
                else
                {
                    // With no "Machines" key the award applies to every machine through the "All"
                    // marker that GetSweepstakesEntriesForSpin checks.
                    maxSpinData.Machines = new List<string>{"All"};
                }

                sweepstake.AwardTicketsOnMaxBetData = maxSpinData;
            }
        }        
    }

    /// <summary>
    /// Builds dollar tiers from "AwardTicketsOnPurchase"; entries lacking MinDollar, MaxDollar or
    /// TicketsReward are dropped.
    /// </summary>
    static private void ParseAwardTicketsOnPurchase(SweepstakesEvent sweepstake, Dictionary<string, object> config)
    {
        sweepstake.AwardTicketsOnPurchase = config.ContainsKey("AwardTicketsOnPurchase") ? config["AwardTicketsOnPurchase"] as List<object> : null;

        if(sweepstake.AwardTicketsOnPurchase != null)
        {
            sweepstake.AwardTicketsOnPurchaseData = new List<SweepstakesData>();

            foreach(var awardMethod in sweepstake.AwardTicketsOnPurchase)
            {
                Dictionary<string,object> awardData = awardMethod as Dictionary<string,object>;
                var purchaseData = new SweepstakesData();

                if (awardData.ContainsKey("MinDollar") && awardData.ContainsKey("MaxDollar") && awardData.ContainsKey("TicketsReward"))
                {
                    purchaseData.Min = Convert.ToInt32(awardData["MinDollar"]);
                    purchaseData.Max = Convert.ToInt32(awardData["MaxDollar"]);
                    purchaseData.TicketsReward = Convert.ToInt32(awardData["TicketsReward"]);

                    sweepstake.AwardTicketsOnPurchaseData.Add(purchaseData);
                }
            }
        }        
    }

    /// <summary>
    /// Spin awards come from one dictionary, not a list; SpinCount is stored in Min and later used
    /// as the modulus for reward spins.
    /// </summary>
    static private void ParseAwardTicketOnSpin(SweepstakesEvent sweepstake, Dictionary<string,object> config)
    {
        sweepstake.AwardTicketsOnSpin = config.ContainsKey("AwardTicketsOnSpin") ? config["AwardTicketsOnSpin"] as Dictionary<string,object> : null;

        if(sweepstake.AwardTicketsOnSpin != null)
        {
            var data = new SweepstakesData();

            // Without both SpinCount and Reward, AwardTicketsOnSpinData stays null and no spin
            // tickets are given.
            if(sweepstake.AwardTicketsOnSpin.ContainsKey("SpinCount") && sweepstake.AwardTicketsOnSpin.ContainsKey("Reward"))
            {
                data.Min = Convert.ToInt32(sweepstake.AwardTicketsOnSpin["SpinCount"]);
                data.TicketsReward = Convert.ToInt32(sweepstake.AwardTicketsOnSpin["Reward"]);
                sweepstake.AwardTicketsOnSpinData = data;
            }
        }        
    }

    /// <summary>
    /// Returns the live Incentives list rather than a copy, or an empty list once FiredNotifs has
    /// set this event's flag.
    /// </summary>
    public List<SweepstakesIncentive> GetUnfiredNotifs()
    {
        List<SweepstakesIncentive> result = new List<SweepstakesIncentive>();

        if (UserManager.Instance.User.HasFlag("fired_notifs_" + this.Key))
        {
            return result;
        }

        return this.Incentives;
    }

    /// <summary>
    /// Sets a single flag per event Key, so all incentives are marked fired together.
    /// </summary>
    public void FiredNotifs()
    {
        UserManager.Instance.User.SetFlag("fired_notifs_" + this.Key);
    }

    /// <summary>
    /// Schedules starting, ending and drawing notifications at those exact times, and the midpoint
    /// one halfway through the window.
    /// </summary>
    private void EnsureNotificationDeliveryTime()
    {
        TimeSpan totalTime = this.EndTime - this.StartTime;
        // Halving the tick count of the window means a ten-day event gets its midpoint
        // notification five days after StartTime.
        TimeSpan halfTime = new TimeSpan(totalTime.Ticks / 2);

        if(this.SweepstakesStartingNotification != null)
        {
            this.SweepstakesStartingNotification.ScheduledDelivery = this.StartTime;
        }

        if(this.SweepstakesMidpointNotification != null)
        {
            this.SweepstakesMidpointNotification.ScheduledDelivery = this.StartTime.Add(halfTime);
        }

        if(this.SweepstakesEndingNotification != null)
        {
            this.SweepstakesEndingNotification.ScheduledDelivery = this.EndTime;
        }

        if(this.SweepstakesDrawingNotification != null)
        {
            this.SweepstakesDrawingNotification.ScheduledDelivery = this.DrawingTime;
        }
    }

    /// <summary>
    /// A missing key and an explicit DateTime.MinValue both throw, naming the key in the message.
    /// </summary>
    static private DateTime ParseDateTime(string key, Dictionary<string, object> config)
    {
        // Convert.ToDateTime parses string values using the current culture's date format.
        var dateTime = config.ContainsKey(key) ? Convert.ToDateTime(config[key]) : DateTime.MinValue;

        if (dateTime == DateTime.MinValue)
        {
            throw new Exception("Sweepstaks must have a " + key + " datetime!");
        }

        return dateTime;
    }

    /// <summary>
    /// Returns null when the key's value is not a dictionary; otherwise it builds the notification
    /// and names it after key and event.
    /// </summary>
    static private EventNotification ParseNotification(string key, Dictionary<string, object> config)
    {
        Dictionary<string, object> eventConfig = config.ContainsKey(key) ? config[key] as Dictionary<string, object> : null;

        if (eventConfig == null)
        {
            return null;
        }

        var evNotif = EventNotification.FromConfig(eventConfig);
        string eventName = config.ContainsKey("Name") ? config["Name"] as string : string.Empty;
        // For an event named X, the starting notification is named "StartingNotif_X".
        evNotif.Name = key + "_" + eventName;

        return evNotif;
    }

    /// <summary>
    /// Active only while all conditions hold and local time lies within StartTime to EndTime, both
    /// ends inclusive.
    /// </summary>
    public override bool IsActive()
    {
        bool active = Condition.AreConditionsValid(this.Conditions);
        active = active && DateTime.Now >= this.StartTime;
        active = active && DateTime.Now <= this.EndTime;
        return active;
    }
}

/// <summary>
/// Shared award record; Min and Max mean dollars, levels or spins depending on which award table
/// holds it.
/// </summary>
public class SweepstakesData
{
    public int Min { get; set; }

    public int Max { get; set; }

    public int TicketsReward { get; set; }
}

/// <summary>
/// Adds the number of qualifying max bets needed per award and the machines it applies to.
/// </summary>
public class MaxBetSweepstakesData : SweepstakesData
{
    public int NumberOfBets { get; set; }

    public List<string> Machines { get; set; }
}

/// <summary>
/// Title and SubTitle come from config; ScheduledDelivery and Name are set afterwards by
/// SweepstakesEvent.
/// </summary>
public class EventNotification
{
    public string Title { get; set; }

    public string SubTitle { get; set; }

    public DateTime ScheduledDelivery { get; set; }

    public string Name { get;  set; }

    /// <summary>
    /// Missing Title or SubTitle become empty strings.
    /// </summary>
    public static EventNotification FromConfig(Dictionary<string, object> eventConfig)
    {
        EventNotification eventNotification = new EventNotification()
        {
            Title = eventConfig.ContainsKey("Title") ? eventConfig["Title"] as string : string.Empty,
            SubTitle = eventConfig.ContainsKey("SubTitle") ? eventConfig["SubTitle"] as string : string.Empty,
        };

        return eventNotification;
    }
}
