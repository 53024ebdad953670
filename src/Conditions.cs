/*
 * Builds eligibility rules from loosely typed configuration and checks them against current
 * player, network, sale and clock state. ParseConditions walks a list of dictionaries, switches on
 * each entry's "Type" string, fills absent optional keys with defaults, and appends one Condition
 * subclass per recognised entry in config order. Callers then pass that list to
 * AreConditionsValid, which requires every IsValid call to return true. Most subclasses read live
 * state such as UserManager.Instance.User, RocketNetwork or SaleManager inside IsValid, so the
 * same list can give different answers on different calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using System;
using Talvirio;
using Talvirio.Api;

/// <summary>
/// Base type for a single rule; subclasses keep their parameters from construction and compute the
/// answer in IsValid each time it is called.
/// </summary>
public abstract class Condition
{
    public abstract bool IsValid();

    protected Condition()
    {
    }

    /// <summary>
    /// Returns false at the first failing condition without evaluating the rest, and true for an
    /// empty list. A null list or a null element throws.
    /// </summary>
    public static bool AreConditionsValid(List<Condition> conditions)
    {
        foreach (var condition in conditions)
        {
            if (!condition.IsValid())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Every element must be a Dictionary&lt;string, object&gt; with a "Type" entry; any other
    /// element makes dict null and the indexer throws. Keys read with a plain indexer are required
    /// and throw KeyNotFoundException when absent. The key argument is forwarded only to the
    /// TimeLimit and Cooldown conditions. An unknown Type is logged and skipped, but an unknown
    /// cooldown kind throws and aborts the whole parse.
    /// </summary>
    public static List<Condition> ParseConditions(List<object> config, string key = "")
    {
        List<Condition> conditions = new List<Condition>();
        foreach (var obj in config)
        {
            var dict = obj as Dictionary<string, object>;
            switch (dict["Type"] as string)
            {
                case SaleCondition.ConfigKey:
                    conditions.Add(new SaleCondition(dict["Name"] as string));
                    break;
                case "HasPurchased":
                    // Purchased defaults to true when the key is absent. When it is present but
                    // not a boxed bool, for example the string "true", the as-cast yields null and
                    // the value becomes false.
                    conditions.Add(new HasPurchasedCondition(dict["Package"] as string, dict.ContainsKey("Purchased") ? dict["Purchased"] as bool? ?? false : true));
                    break;
                case "Experiment":
                    // MultiVariant takes precedence over Variant, and the set drops repeats, so
                    // [1, 2, 2] gives {1, 2}.
                    var variants = new HashSet<int>();
                    if (dict.ContainsKey("MultiVariant"))
                    {
                        var multiVariants = dict["MultiVariant"] as List<object>;
                        foreach (var v in multiVariants)
                        {
                            variants.Add(Convert.ToInt32(v));
                        }
                    }
                    else
                    {
                        variants.Add(Convert.ToInt32(dict["Variant"]));
                    }

                    bool isNetwork = dict.ContainsKey("IsNetwork") && Convert.ToBoolean(dict["IsNetwork"]);

                    conditions.Add(new ExperimentCondition(dict["Name"] as string, variants, isNetwork));
                    break;
                case "IsPayer":
                    // Uses the same rule as Purchased: an absent Value means true, and a present
                    // non-bool Value means false.
                    conditions.Add(new IsPayerCondition(dict.ContainsKey("Value") ? dict["Value"] as bool? ?? false : true));
                    break;
                case TotalSpend.ConfigKey:
                    // A missing Max arrives as 0, and the TotalSpend constructor turns any Max
                    // below 1 into int.MaxValue, so no upper bound applies.
                    conditions.Add(new TotalSpend(dict.ContainsKey("Min") ? Convert.ToInt32(dict["Min"]) : 0, dict.ContainsKey("Max") ? Convert.ToInt32(dict["Max"]) : 0));
                    break;
                case "Tenure":
                    conditions.Add(new TenureCondition(dict.ContainsKey("MinDays") ? Convert.ToInt32(dict["MinDays"]) : 0,
                        dict.ContainsKey("MaxDays") ? Convert.ToInt32(dict["MaxDays"]) : 0));
                    break;
                case "LastPurchase":
                    conditions.Add(new LastPurchaseCondition(dict.ContainsKey("MinDays") ? Convert.ToInt32(dict["MinDays"]) : 0,
                        dict.ContainsKey("MaxDays") ? Convert.ToInt32(dict["MaxDays"]) : 0));
                    break;
                case "PlayerLevel":
                    conditions.Add(new PlayerLevelCondition(dict.ContainsKey("MinLevel") ? Convert.ToInt32(dict["MinLevel"]) : 0,
                        dict.ContainsKey("MaxLevel") ? Convert.ToInt32(dict["MaxLevel"]) : 0));
                    break;
                case "PlayerStage":
                    conditions.Add(new PlayerStageCondition(
                        dict.ContainsKey("MinStage") ? Convert.ToInt32(dict["MinStage"]) : 0,
                        dict.ContainsKey("MaxStage") ? Convert.ToInt32(dict["MaxStage"]) : 0));
                    break;
                case "PlayerCredits":
                    // Credit bounds are read as Int64, unlike the Int32 level and stage bounds
                    // above.
                    conditions.Add(new PlayerCreditsCondition(
                        dict.ContainsKey("MinCredits") ? Convert.ToInt64(dict["MinCredits"]) : 0,
                        dict.ContainsKey("MaxCredits") ? Convert.ToInt64(dict["MaxCredits"]) : 0));
                    break;
                case "PlayerSessionStartCredits":
                    conditions.Add(new PlayerSessionStartCreditsCondition(
                        dict.ContainsKey("MinCredits") ? Convert.ToInt64(dict["MinCredits"]) : 0,
                        dict.ContainsKey("MaxCredits") ? Convert.ToInt64(dict["MaxCredits"]) : 0));
                    break;
                case PSTTimeOfDayCondition.ConfigKey:
                    // These strings go to DateTime.Parse in the PSTTimeOfDayCondition constructor,
                    // so a value that is not a string or cannot be parsed throws there.
                    string start = dict["Start"] as string;
                    string end = dict["End"] as string;
                    conditions.Add(new PSTTimeOfDayCondition(start, end));
                    break;
                case PSTDayOfTheWeekCondition.ConfigKey:
                    // A Days value that is not a List<object> becomes an empty list. Cast<string>
                    // is lazy, so a non-string element throws only when the constructor enumerates
                    // it.
                    var daysPST = dict["Days"] as List<object> ?? new List<object>();
                    conditions.Add(new PSTDayOfTheWeekCondition(daysPST.Cast<string>()));
                    break;
                case "DayOfTheWeek":
                    var days = dict["Days"] as List<object> ?? new List<object>();
                    conditions.Add(new DayOfTheWeekCondition(days.Cast<string>()));
                    break;
                case "DateRange":
                    var startString = dict["Start"] as string;
                    var endString = dict["End"] as string;
                    DateTime startTime;
                    // An empty or unparseable Start becomes DateTime.MaxValue, and an empty or
                    // unparseable End becomes DateTime.MinValue. No exception is thrown for bad
                    // dates here.
                    if (string.IsNullOrEmpty(startString))
                    {
                        startTime = DateTime.MaxValue;
                    }
                    else if (!DateTime.TryParse(startString, out startTime))
                    {
                        startTime = DateTime.MaxValue;
                    }
                    DateTime endTime;
                    if (string.IsNullOrEmpty(endString))
                    {
                        endTime = DateTime.MinValue;
                    }
                    else if (!DateTime.TryParse(endString, out endTime))
                    {
                        endTime = DateTime.MinValue;
                    }
                    conditions.Add(new DateRangeCondition(startTime, endTime));
                    break;
                case "MinGameVersion":
                    conditions.Add(new MinGameVersionCondition(dict["Version"] as string));
                    break;
                case "TimeLimit":
                    // "TimeLimit" entries build CooldownCondition from Hours and TimeLimitType.
                    // UseLocalTime is read with the indexer, so the key must exist. The ?? false
                    // only covers a value that is present but not a bool.
                    float cooldownTime = Convert.ToSingle(dict["Hours"]);
                    string cooldownType = dict["TimeLimitType"] as string;
                    switch (cooldownType)
                    {
                        case "Challenge":
                            conditions.Add(new CooldownCondition(cooldownTime, key, dict["UseLocalTime"] as bool? ?? false, CooldownCondition.CooldownType.Challenge));
                            break;
                        case "Event":
                            conditions.Add(new CooldownCondition(cooldownTime, key, dict["UseLocalTime"] as bool? ?? false, CooldownCondition.CooldownType.Event));
                            break;
                        default:
                            throw new System.NotImplementedException("Cooldown of type: " + cooldownType + " is not supported.");
                    }
                    break;
                case "Cooldown":
                    // "Cooldown" entries build DownTimeCondition and take their kind from the
                    // "CooldownType" key, not "TimeLimitType".
                    float downTime = Convert.ToSingle(dict["Hours"]);
                    string downTimeType = dict["CooldownType"] as string;
                    switch (downTimeType)
                    {
                        case "Challenge":
                            conditions.Add(new DownTimeCondition(downTime, key, dict["UseLocalTime"] as bool? ?? false, DownTimeCondition.DownTimeType.Challenge));
                            break;
                        case "Event":
                            conditions.Add(new DownTimeCondition(downTime, key, dict["UseLocalTime"] as bool? ?? false, DownTimeCondition.DownTimeType.Event));
                            break;
                        default:
                            throw new System.NotImplementedException("Down Time of type: " + downTimeType + " is not supported.");
                    }
                    break;
                case "PurchaseCooldown":
                    // Days and Hours are both optional and default to 0. Package is required.
                    float days3 = dict.ContainsKey("Days") ? Convert.ToSingle(dict["Days"]) : 0;
                    float hours = dict.ContainsKey("Hours") ? Convert.ToSingle(dict["Hours"]) : 0;
                    int purchases = dict.ContainsKey("Purchases") ? Convert.ToInt32(dict["Purchases"]) : 0;
                    var package = dict["Package"] as string;
                    conditions.Add(new PurchaseCooldownCondition(days3, hours, purchases, package));
                    break;
                case "MinLapsedPeriod":
                    int days2 = Convert.ToInt32(dict["Days"]);
                    conditions.Add(new MinLapsedPeriodCondition(days2));
                    break;
                case "Platform":
                    string value = dict.ContainsKey("Value") ? dict["Value"] as string : string.Empty;
                    conditions.Add(new PlatformCondition(value));
                    break;
                case "VIPTier":
                    string tier = dict["Tier"] as string;
                    // Tier must be stored as a string. A numeric value gives null from the
                    // as-cast, and int.Parse then throws. Lower and Upper below follow the same
                    // rule.
                    conditions.Add(new VIPTierCondition(int.Parse(tier)));
                    break;
                case "VIPRange":
                    string lower = dict["Lower"] as string;
                    string upper = dict["Upper"] as string;
                    conditions.Add(new VIPRangeCondition(int.Parse(lower), int.Parse(upper)));
                    break;
                case NetworkStatsCondition.ConfigKey:
                    // The name is lowercased. A missing or empty name becomes "network", which
                    // NetworkStatsCondition uses to select the network-wide data instead of a
                    // single game's.
                    string str = dict.ContainsKey("Name") ? dict["Name"] as string : string.Empty;
                    str = !string.IsNullOrEmpty(str) ? str.ToLower() : "network";
                    string prop = dict["Property"] as string;
                    // A missing Max arrives as 0, and the constructor raises any Max below 1 to
                    // int.MaxValue.
                    float min = dict.ContainsKey("Min") ? Convert.ToSingle(dict["Min"]) : 0;
                    float max = dict.ContainsKey("Max") ? Convert.ToSingle(dict["Max"]) : 0;
                    conditions.Add(new NetworkStatsCondition(str, prop, min, max));
                    break;
                case PlaysGameCondition.ConfigKey:
                    string gameName = dict.ContainsKey("Name") ? dict["Name"] as string : string.Empty;
                    gameName = !string.IsNullOrEmpty(gameName) ? gameName.ToLower() : "network";
                    bool hasPlayed = dict.ContainsKey("Played") ? dict["Played"] as bool? ?? false : true;
                    conditions.Add(new PlaysGameCondition(gameName, hasPlayed));
                    break;
                case GameCondition.ConfigKey:
                    // Unlike the two cases above, an empty name stays empty here and is not
                    // replaced with "network".
                    string nam = dict.ContainsKey("Name") ? dict["Name"] as string : string.Empty;
                    if (!string.IsNullOrEmpty(nam))
                    {
                        nam = nam.ToLower();
                    }
                    conditions.Add(new GameCondition(nam));
                    break;
                case GenderCondition.ConfigKey:
                    // GenderCondition lowercases this value in its constructor, so a Gender entry
                    // that is present but not a string gives null and throws there.
                    string gender = dict.ContainsKey("Gender") ? dict["Gender"] as string : string.Empty;
                    bool includeUnknown = dict.ContainsKey("IncludeUnknown") && Convert.ToBoolean(dict["IncludeUnknown"]);
                    conditions.Add(new GenderCondition(gender, includeUnknown));
                    break;
                case FeatureEventActiveCondition.ConfigKey:
                    string featureName = dict.ContainsKey("FeatureName") ? dict["FeatureName"] as string : string.Empty;
                    bool active = dict.ContainsKey("Value") ? Convert.ToBoolean(dict["Value"]) : true;
                    conditions.Add(new FeatureEventActiveCondition(featureName, active));
                    break;
                case HasSeenPromotionEventsCondition.ConfigKey:
                    // PromoEventNames is required. A non-string element becomes a null entry in
                    // convertedKeys.
                    var promoEventKeys = dict["PromoEventNames"] as List<object>;
                    var convertedKeys = new List<string>();
                    var shouldHaveSeen = dict.ContainsKey("Value") ? Convert.ToBoolean(dict["Value"]) : true;
                    foreach (var k in promoEventKeys)
                    {
                        var key2 = k as string;
                        convertedKeys.Add(key2);
                    }
                    conditions.Add(new HasSeenPromotionEventsCondition(convertedKeys, shouldHaveSeen));
                    break;
                case ChurnCondition.ConfigKey:
                    double minChurn = dict.ContainsKey("MinChurn") ? Convert.ToDouble(dict["MinChurn"]) : 0;
                    // With no bounds given, the range is 0 to 1.
                    double maxChurn = dict.ContainsKey("MaxChurn") ? Convert.ToDouble(dict["MaxChurn"]) : 1;
                    conditions.Add(new ChurnCondition(minChurn, maxChurn));
                    break;
                case WalletThresholdCondition.ConfigKey:
                    double minWallet = dict.ContainsKey("MinWallet") ? Convert.ToDouble(dict["MinWallet"]) : 0;
                    // A missing MaxWallet means no upper limit.
                    double maxWallet = dict.ContainsKey("MaxWallet") ? Convert.ToDouble(dict["MaxWallet"]) : double.MaxValue;
                    conditions.Add(new WalletThresholdCondition(minWallet, maxWallet));
                    break;
                case UserFlagCondition.ConfigKey:
                    string flagName = dict.ContainsKey("Name") ? dict["Name"] as string : string.Empty;
                    bool flagValue = dict.ContainsKey("FlagValue") ? Convert.ToBoolean(dict["FlagValue"]) : true;
                    conditions.Add(new UserFlagCondition(flagName, flagValue));
                    break;
                case HasEmailCondition.ConfigKey:
                    bool value2 = dict.ContainsKey("Value") ? Convert.ToBoolean(dict["Value"]) : true;
                    conditions.Add(new HasEmailCondition(value2));
                    break;
                case UserTimestampCondition.ConfigKey:
                    string timestampKey = dict.ContainsKey("Key") ? dict["Key"] as string : string.Empty;
                    // UserTimestampCondition passes only when the elapsed days are strictly below
                    // MaxDays, so the default of 0 is the tightest limit.
                    double maxDays = dict.ContainsKey("MaxDays") ? Convert.ToDouble(dict["MaxDays"]) : 0;
                    conditions.Add(new UserTimestampCondition(timestampKey, maxDays));
                    break;
                default:
                    // An unrecognised type is logged and dropped, so the returned list can be
                    // shorter than config.
                    Debug.LogError("Type not recognized: " + dict["Type"]);
                    break;
            }
        }
        return conditions;
    }
}

/// <summary>
/// Passes when RocketNetwork.PayerChurnProbability lies within [MinChurn, MaxChurn]. Both ends are
/// inclusive, so 0.5 passes a range of 0 to 0.5.
/// </summary>
public class ChurnCondition : Condition
{
    public const string ConfigKey = "Churn";

    public ChurnCondition(double minChurn, double maxChurn)
    {
        MinChurn = minChurn;
        MaxChurn = maxChurn;
    }

    public double MinChurn { get; private set; }
    public double MaxChurn { get; private set; }

    public override bool IsValid()
    {
        return RocketNetwork.PayerChurnProbability >= MinChurn && RocketNetwork.PayerChurnProbability <= MaxChurn;
    }
}

/// <summary>
/// Compares the user's credits to RocketNetwork.MedianWallet as a ratio, not as an absolute amount.
/// </summary>
public class WalletThresholdCondition : Condition
{
    public const string ConfigKey = "MedianWalletThreshold";

    public WalletThresholdCondition(double minWallet, double maxWallet)
    {
        MinRelativeWallet = minWallet;
        MaxRelativeWallet = maxWallet;
    }

    public double MinRelativeWallet { get; private set; }
    public double MaxRelativeWallet { get; private set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;
        // With no user or a zero median, the check fails, and the zero check keeps the division
        // below from dividing by zero.
        if(user == null)
        {
            return false;
        }

        if(RocketNetwork.MedianWallet == 0)
        {
            return false;
        }

        // For example, 3000 credits over a median of 1500 gives 2, which passes a range of 1 to 3
        // because both bounds are inclusive.
        var relativeWallet = user.Credits / RocketNetwork.MedianWallet;
       
        return relativeWallet >= MinRelativeWallet && relativeWallet <= MaxRelativeWallet;
    }
}

/// <summary>
/// Passes when having the named flag matches FlagValue. FlagValue false therefore means the user
/// must lack the flag.
/// </summary>
public class UserFlagCondition : Condition
{
    public const string ConfigKey = "UserFlag";

    public UserFlagCondition(string name, bool flagValue)
    {
        Name = name;
        FlagValue = flagValue;
    }
    
    public string Name { get; private set; }
    public bool FlagValue { get; private set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;
        // A missing user fails even when FlagValue is false.
        if (user == null)
        {
            return false;
        }

        if (FlagValue)
        {
            if (user.HasFlag(Name))
            {
                return true;
            }
        }
        else
        {
            if (!user.HasFlag(Name))
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Passes when the user's SaleTimestamps has an entry for Key and fewer than MaxDays have passed
/// since it, as measured by Util.DaysSinceDate.
/// </summary>
public class UserTimestampCondition : Condition
{
    public const string ConfigKey = "UserTimestamp";

    public UserTimestampCondition(string key, double maxDays)
    {
        Key = key;
        MaxDays = maxDays;
    }

    public string Key { get; private set; }
    public double MaxDays { get; private set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;

        if (user == null)
        {
            return false;
        }

        Dictionary<String, DateTime> timeStamps = UserManager.Instance.User.SaleTimestamps;

        // A key with no recorded timestamp fails, whatever MaxDays is.
        if (!timeStamps.ContainsKey(Key))
        {
            return false;
        }

        var days = Util.DaysSinceDate(timeStamps[Key], false);

        // The comparison is strict, so a gap exactly equal to MaxDays fails.
        if (days < MaxDays)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Passes when EmailRequestManager's registration state matches Value. A missing user fails in
/// either case.
/// </summary>
public class HasEmailCondition : Condition
{
    public const string ConfigKey = "HasEmail";

    public HasEmailCondition(bool value)
    {
        Value = value;
    }

    public bool Value { get; private set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;
        if (user == null)
        {
            return false;
        }

        if (Value)
        {
            if (EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
            {
                return true;
            }
        }
        else
        {
            if(!EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Passes when FeatureName's presence in the user's ActivePromotionalEvents matches IsActive.
/// </summary>
public class FeatureEventActiveCondition : Condition
{
    public const string ConfigKey = "FeatureEventActive";

    public FeatureEventActiveCondition(string featureName, bool isActive)
    {
        FeatureName = featureName;
        IsActive = isActive;
    }

    public string FeatureName { get; private set; }

    public bool IsActive { get; private set; }

    public override bool IsValid()
    {
        if (IsActive)
        {
            return UserManager.Instance.User.ActivePromotionalEvents.Contains(FeatureName);
        }

        return !UserManager.Instance.User.ActivePromotionalEvents.Contains(FeatureName);
    }
}

/// <summary>
/// Every listed key must agree with ShouldHaveSeen. When it is true, each key must be in
/// SeenPromotionalEvents. When it is false, each key must be absent from both SeenPromotionalEvents
/// and ActivePromotionalEvents. An empty key list passes.
/// </summary>
public class HasSeenPromotionEventsCondition : Condition
{
    public const string ConfigKey = "HasSeenPromotionEvents";

    public HasSeenPromotionEventsCondition(List<string> promoEventKeys, bool shouldHaveSeen)
    {
        PromotionEvenKeys = promoEventKeys;
        ShouldHaveSeen = shouldHaveSeen;
    }

    public List<string> PromotionEvenKeys { get; set; }
    public bool ShouldHaveSeen { get; set; }

    public override bool IsValid()
    {
        foreach (var key in PromotionEvenKeys)
        {
            if (UserManager.Instance.User.SeenPromotionalEvents.Contains(key) != ShouldHaveSeen)
            {
                return false;
            }
            else if (!ShouldHaveSeen && UserManager.Instance.User.ActivePromotionalEvents.Contains(key))
            {
                return false;
            }
        }

        return true;
    }
}

/// <summary>
/// A positive match requires a Facebook-linked user who is logged in and has a LocalUser whose
/// gender equals Gender, ignoring case. Every other case returns IncludeUnknown. For example,
/// Gender "female" with IncludeUnknown true also passes for a known "male" user.
/// </summary>
public class GenderCondition : Condition
{
    public const string ConfigKey = "Gender";

    public GenderCondition(string gender, bool includeUnknown)
    {
        // Lowercasing once here lets IsValid compare against the lowercased SDK value without
        // ignoring case on every call.
        Gender = gender.ToLower();
        IncludeUnknown = includeUnknown;
    }

    public string Gender { get; private set; }

    public bool IncludeUnknown { get; private set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;

        if (user.IsFBUser && Facebook.Unity.FB.IsLoggedIn && FacebookManager.Instance.LocalUser != null)
        {
            var fbUser = FacebookManager.Instance.LocalUser;
            if (!string.IsNullOrEmpty(fbUser.Gender) && fbUser.Gender.ToLower() == Gender)
            {
                return true;
            }
        }

        return IncludeUnknown;
    }
}

public class TotalSpend : Condition
{
    public const string ConfigKey = "TotalSpend";

    /// <summary>
    /// A Max below 1 means no upper bound. Min 10 with Max 0 gives the range 10 to int.MaxValue.
    /// </summary>
    public TotalSpend(int min, int max)
    {
        Min = min;
        Max = max;

        if(Max < 1)
        {
            Max = int.MaxValue;
        }
    }

    public int Min { get; set; }

    public int Max { get; set; }

    public override bool IsValid()
    {
        User user = UserManager.Instance.User;
        // A user without Stats counts as 0 spend, which passes only when Min is 0 or less.
        float totalSpend = user.Stats != null ? (float)user.Stats.TotalSpend : 0;
        return totalSpend >= Min && totalSpend <= Max;
    }
}

public class GameCondition : Condition
{
    public const string ConfigKey = "Game";

    public GameCondition(string gameName)
    {
        GameName = gameName;
    }

    public string GameName { get; private set; }

    public override bool IsValid()
    {
        // Matches either the app prefix itself or the network code that
        // TalvirioConfig.GameToNetworkCodes maps that prefix to. The ContainsKey check guards the
        // indexer.
        return GameName == PlatformConstants.APP_PREFIX || TalvirioConfig.GameToNetworkCodes.ContainsKey(PlatformConstants.APP_PREFIX) && GameName == TalvirioConfig.GameToNetworkCodes[PlatformConstants.APP_PREFIX];
    }
}

public class PlaysGameCondition : Condition
{
    public const string ConfigKey = "PlayedGame";

    public PlaysGameCondition(string gameName, bool hasPlayed)
    {
        GameName = gameName;
        HasPlayed = hasPlayed;
    }

    public string GameName { get; private set; }

    public bool HasPlayed { get; private set; }

    public override bool IsValid()
    {
        // Passes when RocketNetwork.HasPlayedGame for GameName equals HasPlayed, so HasPlayed
        // false selects players who have not played that game.
        return RocketNetwork.HasPlayedGame(GameName) == HasPlayed;
    }
}

public class NetworkStatsCondition : Condition
{
    public const string ConfigKey = "NetworkStats";

    public NetworkStatsCondition(string gameName, string property, float min, float max)
    {
        GameName = gameName;
        Property = property;
        Min = min;
        Max = max;

        // As with TotalSpend, a Max below 1 becomes int.MaxValue, stored as a float.
        if (Max < 1)
        {
            Max = int.MaxValue;
        }
    }

    public string GameName { get; private set; }
    public string Property { get; private set; }
    public float Min { get; private set; }
    public float Max { get; private set; }

    public override bool IsValid()
    {
        // "network" selects the aggregate RocketNetwork.NetworkData, and any other name looks up
        // that game's data. No data fails the check.
        NetworkGameData data = GameName == "network" ? RocketNetwork.NetworkData : RocketNetwork.GetGameData(GameName);

        if (data == null || string.IsNullOrEmpty(Property))
        {
            return false;
        }

        float value;

        // Property is matched ignoring case. Only totalspend, viptier and level are read, and any
        // other property fails.
        switch (Property.ToLower())
        {
            case "totalspend":
                value = data.TotalSpend;
                break;
            case "viptier":
                value = data.VipTier;
                break;
            case "level":
                value = data.Level;
                break;
            default:
                return false;
        }

        // Both bounds are inclusive. For example, level 20 passes Min 20 with Max 0, because Max
        // was raised to int.MaxValue.
        return value >= Min && value <= Max;
    }
}

public class SaleCondition : Condition
{
    public const string ConfigKey = "Sale";

    public SaleCondition(string saleName)
    {
        SaleName = saleName;
    }

    public string SaleName { get; private set; }

    public override bool IsValid()
    {
        // "None" and "Any" are reserved words. Any other name must equal the active sale's Key
        // exactly.
        switch (SaleName)
        {
            case "None":
                return SaleManager.Instance.ActiveSale == null;
            case "Any":
                return SaleManager.Instance.ActiveSale != null;
            default:
                return SaleManager.Instance.ActiveSale != null && SaleManager.Instance.ActiveSale.Key == SaleName;
        }
    }
}

public class PSTTimeOfDayCondition : Condition
{
    public const string ConfigKey = "PSTTimeOfDay";

    /// <summary>
    /// The date comes from the moment of construction, and only the hour, minute and second come
    /// from the config strings. Both times therefore sit on that one date.
    /// </summary>
    public PSTTimeOfDayCondition(string start, string end)
    {
        var datetime = Util.ToPST(DateTime.UtcNow);
        DateTime baseStart = DateTime.Parse(start);
        StartTime = new DateTime(datetime.Year, datetime.Month, datetime.Day, baseStart.Hour, baseStart.Minute, baseStart.Second);
        DateTime baseEnd = DateTime.Parse(end);
        EndTime = new DateTime(datetime.Year, datetime.Month, datetime.Day, baseEnd.Hour, baseEnd.Minute, baseEnd.Second);
    }

    public DateTime StartTime { get; protected set; }
    public DateTime EndTime { get; protected set; }

    public override bool IsValid()
    {
        var datetime = Util.ToPST(DateTime.UtcNow);
        // The window is inclusive. A start later than the end, such as 22:00 to 02:00, can never
        // pass.
        if (datetime >= StartTime && datetime <= EndTime)
        {
            return true;
        }

        return false;
    }
}

public class PSTDayOfTheWeekCondition : Condition
{
    public const string ConfigKey = "PSTDayOfTheWeek";

    /// <summary>
    /// Day names are parsed ignoring case, so "monday" works. An unknown name throws from
    /// Enum.Parse, repeats collapse in the set, and an empty list never passes.
    /// </summary>
    public PSTDayOfTheWeekCondition(IEnumerable<string> days)
    {
        Days = new HashSet<DayOfWeek>();
        foreach (var s in days)
        {
            Days.Add(((DayOfWeek)Enum.Parse(typeof(DayOfWeek), s, true)));
        }
    }

    public HashSet<DayOfWeek> Days { get; private set; }

    public override bool IsValid()
    {
        var datetime = Util.ToPST(DateTime.UtcNow);
        var day = datetime.DayOfWeek;
        return Days.Contains(day);
    }
}
