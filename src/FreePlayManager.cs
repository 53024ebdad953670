/*
 * Decides when to offer free spins after a run of losing spins, and grants them.
 * ParseFreePlayDataList appends the rules. OnSpinResult receives each spin outcome, keeps a loss
 * streak in memory and calls AttemptFreePlay, which takes the first rule whose conditions hold,
 * checks the daily cap, rolls the chance and queues a FreePlayDialog. TriggerFreePlay grants the
 * spins as user resources, sets the user flag and counts the activation. The daily cap lives in
 * the user's FreePlayActivationCounter resource and FreePlayStartTime date, which
 * IsOverMaxActivations and IncrementActivationCount share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FreePlayManager
{
    private static FreePlayManager m_instance;

    private List<FreePlayData> m_freePlayList;
    private int m_lostStreak;

    // User Flags and Resources - use in client
    private const string FREE_PLAY_FLAG = "freePlayFlag";

    public FreePlayManager()
    {
        m_freePlayList = new List<FreePlayData>();
    }

    public static FreePlayManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new FreePlayManager();
            }
            return m_instance;
        }
    }

    public void ParseFreePlayDataList(List<object> freePlayDataList)
    {
        // Each call appends and keeps the entries already parsed, and list order sets their
        // priority in GetFreePlayData. Every element must be a dictionary with a Key entry.
        foreach (Dictionary<string, object> obj in freePlayDataList)
        {
            FreePlayData cd = new FreePlayData();
            cd.Key = obj["Key"] as string;
            // Missing fields default to 0. A ConsecutiveLoses of 0 lets any loss qualify, and a
            // MaxActivationsPerDay of 0 makes IsOverMaxActivations always report the cap as
            // reached.
            cd.ConsecutiveLoses = obj.ContainsKey("ConsecutiveLoses") ? Convert.ToInt32(obj["ConsecutiveLoses"]) : 0;
            cd.Chance = obj.ContainsKey("Chance") ? Convert.ToDouble(obj["Chance"]) : 0;
            cd.FreeSpins = obj.ContainsKey("FreeSpins") ? Convert.ToInt32(obj["FreeSpins"]) : 0;
            cd.MaxActivationsPerDay = obj.ContainsKey("MaxActivationsPerDay") ? Convert.ToInt32(obj["MaxActivationsPerDay"]) : 0;
            cd.ExcludedMachines = new List<string>();
            if (obj.ContainsKey("ExcludedMachines"))
            {
                var temp = obj["ExcludedMachines"] as List<object>;
                foreach (string s in temp)
                {
                    cd.ExcludedMachines.Add(s);
                }
            }
            cd.Conditions = (obj.ContainsKey("Conditions")) ? Condition.ParseConditions(obj["Conditions"] as List<object>, string.Empty) : new List<Condition>();
            m_freePlayList.Add(cd);
        }        
    }

    public void OnSpinResult(double betAmount, double creditsAwarded)
    {
        // When the FreePlay experiment is 0 or this machine is blacklisted for the feature,
        // nothing is tracked, not even the loss streak.
        if (UserManager.Instance.GetExperiment("FreePlay") == 0 || !Blacklist.Instance.CanPlayFeature(Util.GetMachineName(), BlacklistFeature.FreePlay))
        {
            return;
        }

        if (UserManager.Instance.User.HasFlag(FREE_PLAY_FLAG))
        {
            //quick event to know if we are getting burned on payouts 
            StatsManager.Instance.LogEvent("freePlaySpins", new Dictionary<string, object>(), false, 0, false, 1.0);
            StatsManager.Instance.LogEvent("freePlayWinnings", new Dictionary<string, object>(), false, 0, false, creditsAwarded);
        }

        // The stats logging above runs first, so the spin that uses the last granted free spin is
        // still logged before the flag is cleared.
        if (UserManager.Instance.User.GetResource("mailFreespins").Count <= 0)
        {
            UserManager.Instance.User.UnsetFlag(FREE_PLAY_FLAG);
        }

        // Consecutive losses
        if (creditsAwarded > 0)
        {
            m_lostStreak = 0;
        }
        else if (UserManager.Instance.User.GetResource("mailFreespins").Count <= 0)
        {
            m_lostStreak++;
            AttemptFreePlay(betAmount);
        }
    }

    public void AttemptFreePlay(double betAmount)
    {
        FreePlayData cd = GetFreePlayData();
        // Only the first rule whose conditions hold is considered. If that rule fails the streak,
        // exclusion or cap check, no other rule is tried and the streak keeps growing.
        if (cd != null && m_lostStreak >= cd.ConsecutiveLoses && !cd.ExcludedMachines.Contains(Util.GetMachineName()) && !IsOverMaxActivations(cd))
        {
            // Chance is a percentage and this Random.Range includes both ends. Chance 5 passes
            // about 5 times in 100, and a Chance of 100 or more always passes.
            float rand = UnityEngine.Random.Range(0f, 100f);
            if (rand <= cd.Chance)
            {
                UILogic uiLogic = MonoBehaviour.FindObjectOfType<UILogic>();
                FreePlayDialog dialog = uiLogic.DialogManager.CreateDialog<FreePlayDialog>("FreePlayDialog", "DialogPrefabs/");
                if (dialog != null)
                {
                    dialog.Init(cd.FreeSpins, betAmount);
                    uiLogic.DialogManager.Queue(dialog, false);
                }
            }

            // The streak resets after every eligible roll, whether or not it wins. With
            // ConsecutiveLoses 3, the next roll comes only after three more losses.
            m_lostStreak = 0;
        }
    }

    /// <summary>
    /// A value of -1 means no cap. Otherwise the method creates the counter at 0, seeds the start
    /// time, and zeroes the counter once a day has passed since FreePlayStartTime. It never moves
    /// the start time itself.
    /// </summary>
    public bool IsOverMaxActivations(FreePlayData freePlayData)
    {
        if (freePlayData.MaxActivationsPerDay == -1)
        {
            return false;
        }

        Engine.Resource resource = UserManager.Instance.User.GetResource("FreePlayActivationCounter");
        if (resource == null)
        {
            UserManager.Instance.User.SetResource("FreePlayActivationCounter", 0.0);
        }

        // if first time, set to min so when this is called, date will be over 24 hours later and it will reset
        if (UserManager.Instance.User.GetDate("FreePlayStartTime") == null)
        {
            UserManager.Instance.User.SetDate("FreePlayStartTime", DateTime.MinValue);
        }

        if (UserManager.Instance.User.GetDate("FreePlayStartTime").Value.AddDays(1) < DateTime.UtcNow)
        {
            UserManager.Instance.User.SetResource("FreePlayActivationCounter", 0.0);
        }

        double activationsToday = UserManager.Instance.User.GetResource("FreePlayActivationCounter").Count;
        if (activationsToday >= freePlayData.MaxActivationsPerDay)
        {
            return true;
        }

        return false;
    }

    public void IncrementActivationCount()
    {
        // Trace with a cap of 2. On the first activation the start time is MinValue, so the
        // counter becomes 1 and the start time becomes now. A second activation within 24 hours
        // makes the counter 2, and IsOverMaxActivations then blocks until a day after the start
        // time.
        UserManager.Instance.User.SetResource("FreePlayActivationCounter", UserManager.Instance.User.GetResource("FreePlayActivationCounter").Count + 1.0);

        if (UserManager.Instance.User.GetDate("FreePlayStartTime") != null)
        {
            if (UserManager.Instance.User.GetDate("FreePlayStartTime").Value.AddDays(1) < DateTime.UtcNow)
            {
                UserManager.Instance.User.SetDate("FreePlayStartTime", DateTime.UtcNow);
                UserManager.Instance.User.SetResource("FreePlayActivationCounter", 1.0);
            }
        }
    }

    public FreePlayData GetFreePlayData()
    {
        // Returns null when the list is empty or no rule's conditions hold.
        foreach (FreePlayData cd in m_freePlayList)
        {
            if (Condition.AreConditionsValid(cd.Conditions))
            {
                return cd;
            }
        }

        // If no data matches the conditions, return NULL
        return null;
    }

    public void TriggerFreePlay(double spinCount, double betAmount)
    {
        //Quick event to track popup for free spins
        StatsManager.Instance.QuickEvent("FreePlay", false);

        // Make Flag
        UserManager.Instance.User.SetFlag(FREE_PLAY_FLAG);

        // Looked up before the resources are set. Without a MailboxFreespinUI in the scene, the
        // spins are granted but not started here.
        var mailboxFreespinUI = MonoBehaviour.FindObjectOfType<MailboxFreespinUI>();

        // Set resource amount
        UserManager.Instance.User.SetResource("mailFreespins", spinCount);
        UserManager.Instance.User.SetResource("mailFreespinsBetAmountReward", betAmount);

        //Increment activation count
        IncrementActivationCount();

        if (mailboxFreespinUI != null)
        {
            mailboxFreespinUI.StartFreeSpin();
        }
    }
}
