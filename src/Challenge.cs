/*
 * Turns challenge config dictionaries into typed Challenge objects. ParseChallenges picks a
 * subclass from each item's Type, and the base constructor reads the shared fields before the
 * subclass constructor reads its own. Missing keys mostly get defaults: goals, start progress, min
 * bets and both badge lists become the list { 0 }, and rewards become 100 Credits.
 * GetNextStartDate looks through the parsed conditions to find when the challenge can next start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class Challenge
{
	public const string DialogSeenKeyPrefix = "ChallengeDialogSeen_";

	public Challenge(Dictionary<string, object> value)
	{
		// Name and Type are read without a ContainsKey check, so a config must include both; the
		// fields after them fall back to defaults.
		Key = value["Name"] as string;
        Title = value.ContainsKey("DisplayTitle") ? value["DisplayTitle"] as string : string.Empty;
        Target = value.ContainsKey("DisplayTarget") ? value["DisplayTarget"] as string : string.Empty;
        Type = value["Type"] as string;
        ChallengeName = value.ContainsKey("ChallengeName") ? value["ChallengeName"] as string : string.Empty;
        Badge = value.ContainsKey("Badge") ? value["Badge"] as string : string.Empty;
        DifficultyTier = value.ContainsKey("DifficultyTier") ? Convert.ToInt32(value["DifficultyTier"]) : 0;
        Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>, Key) : new List<Condition>();
        VisibilityConditions = value.ContainsKey("VisibilityConditions") ? Condition.ParseConditions(value["VisibilityConditions"] as List<object>, Key) : new List<Condition>();
        SpinResultConditions = value.ContainsKey("SpinResultConditions") ? SpinResultCondition.ParseSpinResultConditions(value["SpinResultConditions"] as List<object>) : new List<SpinResultCondition>();
        Goals = value.ContainsKey("Goals") && value["Goals"] is List<object> ? ((List<object>)value["Goals"]).Select(Convert.ToDouble).ToList() : new List<double>() { 0 };
        StartProgress = value.ContainsKey("StartProgress") && value["StartProgress"] is List<object> ? ((List<object>)value["StartProgress"]).Select(Convert.ToDouble).ToList() : new List<double>() { 0 };
        // Each reward entry must be a dictionary holding Name and Count. Without a usable Rewards
        // list, the challenge grants a single resource of 100 Credits.
        Rewards = value.ContainsKey("Rewards") && value["Rewards"] is List<object> ? ((List<object>)value["Rewards"]).Select((v) =>
        {
            Dictionary<string, object> d = v as Dictionary<string, object>;
            return new Engine.Resource()
            {
                Name = d["Name"] as string,
                Count = Convert.ToDouble(d["Count"])
            };
        }).ToList() : new List<Engine.Resource>()
        {
            new Engine.Resource()
            {
                Name = "Credits",
                Count = 100
            }
        };
        MilestoneInterval = value.ContainsKey("MilestoneInterval") ? Convert.ToDouble(value["MilestoneInterval"]) : 0d;
        MilestonePercent = value.ContainsKey("MilestonePercent") ? Convert.ToDouble(value["MilestonePercent"]) : 0d;

        // Machines is one comma-separated string rather than a list, so "A, B" becomes { "A", "B"
        // }. A missing, null or empty value gives an empty array.
        string machines = value.ContainsKey("Machines") ? value["Machines"] as string : null;

        if (!string.IsNullOrEmpty(machines))
        {
            TargetMachines = machines.Split(',');

            for (int i = 0; i < TargetMachines.Length; i++)
            {
                // Remove any trailing empty spaces before or after the string due to the fact the string is a
                // comma-delimited list.
                TargetMachines[i] = TargetMachines[i].Trim();
            }
        }
        else
        {
            TargetMachines = new string[0];
        }
        
        MinBets = value.ContainsKey("MinBets") && value["MinBets"] is List<object> ? ((List<object>)value["MinBets"]).Select(Convert.ToDouble).ToList() : new List<double>() { 0 };

        if (value.ContainsKey("Repeatable")) //we want to use default values if key doesn't exist
        {
	        // The value must be a boxed bool or the cast throws. When the key is absent,
	        // Repeatable keeps its default of false.
	        Repeatable = (Boolean)value["Repeatable"];
        }
        BadgeRewards = value.ContainsKey("BadgeRewards") && value["BadgeRewards"] is List<object> ? ((List<object>)value["BadgeRewards"]).Select(Convert.ToDouble).ToList() : new List<double>() { 0 };
        BadgeCountForTierCompletion = value.ContainsKey("BadgeCountForTierCompletion") && value["BadgeCountForTierCompletion"] is List<object> ? ((List<object>)value["BadgeCountForTierCompletion"]).Select(Convert.ToDouble).ToList() : new List<double>() { 0 };
	}

	/// <summary>
	/// Each config item must be a dictionary that has a Type. Unknown types are logged and skipped,
	/// so the result keeps config order but can hold fewer items than config.
	/// </summary>
	public static List<Challenge> ParseChallenges(List<object> config)
	{
		List<Challenge> challengeItems = new List<Challenge>();

		foreach(object item in config)
		{
			Dictionary<string, object> value = item as Dictionary<string, object>;
			switch (value["Type"] as string)
			{
				case "Win":
					challengeItems.Add(new WinChallenge(value));
				break;
				case "Spin":
					challengeItems.Add(new SpinChallenge(value));
				break;
				case "BigWin":
					challengeItems.Add(new BigWinChallenge(value));
				break;
				case "Winnings":
					challengeItems.Add(new WinningsChallenge(value));
				break;
				case "WinStreak":
					challengeItems.Add(new WinStreakChallenge(value));
				break;
				case "LoseStreak":
					challengeItems.Add(new LoseStreakChallenge(value));
				break;
				case "Bet":
					challengeItems.Add(new BetChallenge(value));
				break;
				case "CollectSymbols":
					challengeItems.Add(new CollectSymbolsChallenge(value));
				break;
                case "CollectHourly":
                    challengeItems.Add(new CollectHourlyChallenge(value));
                    break;
                case "BuyCredits":
                    challengeItems.Add(new BuyCreditsChallenge(value));
                    break;
                default:
                    UnityEngine.Debug.LogError("Type not recognized: " + value["Type"]);
                    break;
			}
		}
		return challengeItems;
	}

	public string Key { get; private set; }
	public string Title { get; private set; }
	public string Target { get; private set; }
	public string Type { get; private set; }
	public string ChallengeName { get; private set; }
	public string Badge { get; private set; }
	public int DifficultyTier { get; private set; }
	public List<Condition> Conditions { get; set; }
	public List<Condition> VisibilityConditions { get; set; }
	public List<SpinResultCondition> SpinResultConditions { get; private set; }
	public List<double> Goals { get; private set; }
	public List<double> StartProgress { get; private set; }
	public List<Engine.Resource> Rewards { get; private set; }
	public double MilestoneInterval { get; private set; }
	public double MilestonePercent { get; private set; }
	/// <summary>
	/// The protected setters let subclasses such as CollectHourlyChallenge replace the parsed
	/// values after the base constructor runs.
	/// </summary>
	public string[] TargetMachines { get; protected set; }
	public List<double> MinBets { get; protected set; }
	public bool Repeatable { get; private set; }
	/// <summary>
	/// The constructor does not read this from config, so it stays 0 unless a caller sets it.
	/// </summary>
	public double CooldownTime { get; set; }
	public List<double> BadgeRewards { get; private set; }
	public List<double> BadgeCountForTierCompletion { get; set; } 

	/// <summary>
	/// Checks the conditions in list order and returns on the first date-range condition (its
	/// StartDate) or day-of-week condition (its next valid date after now). With neither kind
	/// present it returns the current local time.
	/// </summary>
	public DateTime GetNextStartDate()
	{
		foreach (Condition condition in Conditions)
		{
			if (condition is DateRangeCondition)
			{
				DateRangeCondition option = condition as DateRangeCondition;
				return option.StartDate;
			}
			if (condition is DayOfTheWeekCondition)
			{
				DayOfTheWeekCondition option = condition as DayOfTheWeekCondition;
				return option.GetNextValidDate(DateTime.Now);
			}
		}
		return DateTime.Now;
	}
}

public class WinChallenge : Challenge
{
	/// <summary>
	/// Each ConfigKey equals the Type string that ParseChallenges maps to the class.
	/// </summary>
	public const string ConfigKey = "Win";

	public WinChallenge(Dictionary<string, object> value) : base(value)
	{
		
	}
}

public class SpinChallenge : Challenge
{
	public const string ConfigKey = "Spin";

	public SpinChallenge(Dictionary<string, object> value) : base(value)
	{
	}
}

public class BigWinChallenge : Challenge
{
    public const string ConfigKey = "BigWin";

    public double? BigWinThreshold;

    public BigWinChallenge(Dictionary<string, object> value) : base(value)
	{
        // Null rather than 0 marks that the config gives no threshold.
        BigWinThreshold = value.ContainsKey("BigWinThreshold") ? Convert.ToDouble(value["BigWinThreshold"]) : (double?)null;
	}
}

public class WinningsChallenge : Challenge
{
	public const string ConfigKey = "Winnings";

	public WinningsChallenge(Dictionary<string, object> value) : base(value)
	{
	}
}

public class WinStreakChallenge : StreakChallenge
{
	public const string ConfigKey = "WinStreak";

	public WinStreakChallenge(Dictionary<string, object> value) : base(value)
	{
	}
}

public class LoseStreakChallenge : StreakChallenge
{
	public const string ConfigKey = "LoseStreak";

	public LoseStreakChallenge(Dictionary<string, object> value) : base(value)
	{
	}
}

public class StreakChallenge : Challenge
{
	public int StreakLength;

	public StreakChallenge(Dictionary<string, object> value) : base(value)
	{
		// A value of -1 marks a missing StreakLength. The challenge is still built, and only a log
		// line records the gap.
		StreakLength = value.ContainsKey("StreakLength") ? Convert.ToInt32(value["StreakLength"]) : -1;
		if(StreakLength < 0)
		{
			Debug.Log("Streak challenge missing StreakLength");
		}
	}
}

public class BetChallenge : Challenge
{
	public const string ConfigKey = "Bet";

	public BetChallenge(Dictionary<string, object> value) : base(value)
	{
	}
}

public class CollectHourlyChallenge : Challenge
{
    public const string ConfigKey = "CollectHourly";

    public CollectHourlyChallenge(Dictionary<string, object> value) : base(value)
    {
        //Hourly collect challenges currently ignore targeted machines and min bets, so just overwrite those
        //values with the defaults instead of attempting to parse them from config.
        TargetMachines = new string[0];
        MinBets = new List<double>() { 0 };
    }
}

public class BuyCreditsChallenge : Challenge
{
    public const string ConfigKey = "BuyCredits";

    public BuyCreditsChallenge(Dictionary<string, object> value) : base(value)
    {
    }
}

public class CollectSymbolsChallenge : Challenge
{
	public const string ConfigKey = "CollectSymbols";

	public string[] Symbols;
	public bool OnlyOnWin;

	public CollectSymbolsChallenge(Dictionary<string, object> value) : base(value)
	{
		// Symbol is required and is split on commas without trimming, unlike Machines in the base
		// constructor, so "A, B" yields "A" and " B".
		Symbols = (value["Symbol"] as string).Split(',');
		// Only a boxed bool is taken; any other type, or a missing key, gives false.
		OnlyOnWin = value.ContainsKey("OnlyOnWin") ? (value["OnlyOnWin"] as bool? ?? false) : false;
	}
}
