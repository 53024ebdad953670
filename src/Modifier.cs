/*
 * Builds gameplay modifiers from config and finds the ones in effect. ParseModifiers reads each
 * config entry's "Type" string and builds the matching modifier, throwing on missing required keys
 * and filling defaults for optional ones. ActiveModifiers collects modifiers from eligible game
 * events and active promotion events every time it is read, and GetFirstActive and GetAllActive
 * filter that list by type. The subclasses mostly hold config values: machine-targeted ones share
 * a machine list and a random-play flag, multi-machine ones also detect an "all" entry and
 * sub-machine scopes, and the MatchX modifier builds its pick feature in its constructor and
 * drives its UI and dialog during a spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Engine;

public class Modifier
{
    /// <summary>
    /// Nothing is cached, so each read asks the event manager again and builds a new list. Event
    /// modifiers come first and promotion modifiers after them, so a type lookup that takes the
    /// first match picks an event modifier over a promotion one.
    /// </summary>
    public static List<Modifier> ActiveModifiers
    {
        get
        {
            // Collect event modifiers from all eligible events.
            var allModifiers = new List<Modifier>();
            // The count check only skips an empty loop.
            if (GameEventManager.Instance.GetEligibleEvents().Count > 0)
            {
                foreach(GameEvent gameEvent in GameEventManager.Instance.GetEligibleEvents())
                {
                    allModifiers.AddRange(gameEvent.Modifiers);
                }
            }

            // Collect promotion modifiers.
            var activePromotionEvents = GameEventManager.Instance.ActivePromotionEvents();
            if (activePromotionEvents != null && activePromotionEvents.Count > 0)
            {
                // eventCount only marks the first pass. Example: with promotion events A, B and C
                // active, the list gets A.Promotion.Modifiers, then A.Modifiers, B.Modifiers and
                // C.Modifiers; the Promotion modifiers of B and C are left out.
                int eventCount = 0;
                foreach (var promotionEvent in activePromotionEvents)
                {
                    // Only take promotion modifiers from the first event
                    if (eventCount == 0 && promotionEvent.Promotion != null && promotionEvent.Promotion.Modifiers != null)
                    {
                        allModifiers.AddRange(promotionEvent.Promotion.Modifiers);
                    }

                    if (promotionEvent.Modifiers != null)
                    {
                        allModifiers.AddRange(promotionEvent.Modifiers);
                    }

                    ++eventCount;
                }
            }

            return allModifiers;
        }
    }

    // Calls the modifier of the given type and returns the first modifier.
    public static T GetFirstActive<T>() where T : Modifier
    {
        // When the requested type is BonusXPModifier, a non-null InterventionXP from ConfigManager
        // wins over the event modifiers. The as T cast gives null if that value is not a T, and
        // null is then returned without looking at events.
        if (typeof(T) == typeof(BonusXPModifier))
        {
            if (ConfigManager.Instance.InterventionXP != null)
            {
                return ConfigManager.Instance.InterventionXP as T;
            }
        }

        // Gives null when no active modifier is a T.
        return ActiveModifiers.OfType<T>().FirstOrDefault();
    }

    // Calls the modifier of the given type and returns them all.
    public static List<T> GetAllActive<T>() where T : Modifier
    {
        // Gives an empty list when none match.
        return ActiveModifiers.OfType<T>().ToList();
    }

    /// <summary>
    /// Entries that are not strings become null through the as cast instead of throwing. A null
    /// list throws in the foreach.
    /// </summary>
    static List<string> ParseMachineList(List<object> machines)
    {
        List<string> list = new List<string>();

        foreach(object machine in machines)
        {
            list.Add(machine as string);
        }

        return list;
    }

    /// <summary>
    /// Each entry must be a dictionary with a "Type" string. Keys read straight through the indexer
    /// are required, and a missing one throws KeyNotFoundException and stops the whole parse. Keys
    /// read after a ContainsKey check are optional and get defaults. Unknown types are logged and
    /// skipped, so the result can be shorter than the config. parentConfig is read only by the
    /// StartSale case, for its "Name".
    /// </summary>
    public static List<Modifier> ParseModifiers(List<object> config, Dictionary<string, object> parentConfig)
    {
        List<Modifier> list = new List<Modifier>();

        foreach(object entry in config)
        {
            // An entry that is not a dictionary becomes null, and the indexer on the next line
            // then throws NullReferenceException.
            var modifierConfig = entry as Dictionary<string, object>;
            switch(modifierConfig["Type"] as string)
            {
                case BonusXPModifier.ConfigKey:
                    var bonusxp = new BonusXPModifier(ParseMachineList(modifierConfig["Machines"] as List<object>), Convert.ToDouble(modifierConfig["XPMultiplier"]));

                    // PlayRandomMachine keeps the bool default false unless the key is present.
                    // The same pattern repeats in the other machine-targeted cases.
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        bonusxp.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    list.Add(bonusxp);
                break;

                case UnlockMachinesModifier.ConfigKey:
                    // UsePlayButton is false when the key is absent.
                    var unlockModifier = new UnlockMachinesModifier(ParseMachineList(modifierConfig["Machines"] as List<object>), modifierConfig.ContainsKey("UsePlayButton") ? Convert.ToBoolean(modifierConfig["UsePlayButton"]) : false);
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        unlockModifier.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    list.Add(unlockModifier);
                break;

                case "PurchaseDialog":
                    list.Add(new PurchaseDialogModifier(modifierConfig["Action"] as string));
                break;

                // Both keys build a FeatureAndReleaseMachine, so this parser never creates a
                // FeatureMachine, and a lookup for FeatureMachine through GetFirstActive finds
                // nothing that came from here.
                case FeatureMachine.ConfigKey:
                case FeatureAndReleaseMachine.ConfigKey:
                    // "Machines" and "LobbyCard" are required. The prefab and dialog image default
                    // to empty strings, and the three flags default to false.
                    var featureAndReleaseMachine = new FeatureAndReleaseMachine(ParseMachineList(modifierConfig["Machines"] as List<object>), modifierConfig["LobbyCard"] as string,
						modifierConfig.ContainsKey("PrefabToLoadOnClick") ? modifierConfig["PrefabToLoadOnClick"] as string : string.Empty,
                        modifierConfig.ContainsKey("ShowPurchaseDialogOnCick") ? Convert.ToBoolean(modifierConfig["ShowPurchaseDialogOnCick"]) : false,
                        modifierConfig.ContainsKey("DialogBGImage") ? modifierConfig["DialogBGImage"] as string : string.Empty,
                        modifierConfig.ContainsKey("IsFeatured") ? Convert.ToBoolean(modifierConfig["IsFeatured"]) : false,
                        modifierConfig.ContainsKey("IsNew") ? Convert.ToBoolean(modifierConfig["IsNew"]) : false);

                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        featureAndReleaseMachine.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    list.Add(featureAndReleaseMachine);
                break;

                case JackpotMachine.ConfigKey:
                    // Every key here is required. The "MinBets" entries must be numeric strings,
                    // because the constructor parses each one with Int32.Parse.
                    var jackpotMachine = new JackpotMachine(ParseMachineList(modifierConfig["Machines"] as List<object>),
                        modifierConfig["MinBets"] as List<object>,
                        modifierConfig["LobbyCard"] as string,
						modifierConfig["Banner"] as string,
                        modifierConfig["DialogBGImage"] as string,
                        modifierConfig["PrefabToLoadOnClick"] as string,
                        Convert.ToInt32(modifierConfig["MinJackpotAmount"]),
                        Convert.ToInt32(modifierConfig["MaxJackpotAmount"]),
                        Convert.ToBoolean(modifierConfig["IsScaled"]),
                        Convert.ToDouble(modifierConfig["JackpotChance"]));
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        jackpotMachine.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    list.Add(jackpotMachine);
                break;

                case ReleaseMachine.ConfigKey:
                    var releaseMachine = new ReleaseMachine(ParseMachineList(modifierConfig["Machines"] as List<object>));
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        releaseMachine.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    list.Add(releaseMachine);
                break;

                case RTPKnobModifier.ConfigKey:
                    // The percent is read as a double and narrowed to float.
                    list.Add(new RTPKnobModifier(ParseMachineList(modifierConfig["Machines"] as List<object>), (float)Convert.ToDouble(modifierConfig["ModifierPercent"])));
                break;

                case AnteBetModifier.ConfigKey:
                    list.Add(new AnteBetModifier(ParseMachineList(modifierConfig["Machines"] as List<object>), Convert.ToDouble(modifierConfig["AnteFraction"])));
                break;

                case MatchXBonusFeatureModifier.ConfigKey:

                    // The lobby card, banner, dialog image and prefab default to empty strings.
                    // The feature name, match count, both rates, "Results", "Anticipations" and
                    // "RemoteImageURLs" are required, and the constructor builds the pick feature
                    // from them right away.
                    var matchThreeModifier = new MatchXBonusFeatureModifier(ParseMachineList(modifierConfig["Machines"] as List<object>),
                    modifierConfig.ContainsKey("LobbyCard") ? modifierConfig["LobbyCard"] as string : string.Empty,
                    modifierConfig.ContainsKey("Banner") ? modifierConfig["Banner"] as string : string.Empty,
                    modifierConfig.ContainsKey("DialogBGImage") ? modifierConfig["DialogBGImage"] as string : string.Empty,
                    modifierConfig.ContainsKey("PrefabToLoadOnClick") ? modifierConfig["PrefabToLoadOnClick"] as string : string.Empty,
                    modifierConfig["FeatureName"] as string,
                    Convert.ToInt32(modifierConfig["MatchesRequired"]),
                    Convert.ToDouble(modifierConfig["AnticipationRate"]),
                    Convert.ToDouble(modifierConfig["HitRate"]),
                    modifierConfig["Results"] as List<object>,
                    modifierConfig["Anticipations"] as List<object>,
                    modifierConfig["RemoteImageURLs"] as Dictionary<string, object>);
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        matchThreeModifier.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }

                    list.Add(matchThreeModifier);
                    break;

                case "Watermark":
                    // Only the seven strings guarded by ContainsKey are optional. "SubMachines",
                    // "Offset", "sfx", the rates, "WatermarkPercent", "CollectionName" and
                    // "Results" must all be present.
                    var modifier = new WatermarkBonusFeatureModifier(ParseMachineList(modifierConfig["Machines"] as List<object>),
                    modifierConfig.ContainsKey("LobbyCard") ? modifierConfig["LobbyCard"] as string : string.Empty,
                    modifierConfig.ContainsKey("Banner") ? modifierConfig["Banner"] as string : string.Empty,
                    modifierConfig.ContainsKey("DialogBGImage") ? modifierConfig["DialogBGImage"] as string : string.Empty,
                    modifierConfig.ContainsKey("PrefabToLoadOnClick") ? modifierConfig["PrefabToLoadOnClick"] as string : string.Empty,
                    modifierConfig.ContainsKey("FeatureImage") ? modifierConfig["FeatureImage"] as string : string.Empty,
                    modifierConfig.ContainsKey("FeatureIcon") ? modifierConfig["FeatureIcon"] as string : string.Empty,
                    modifierConfig["SubMachines"] as List<object>,
                    modifierConfig["Offset"] as List<object>,
                    modifierConfig["FeatureName"] as string,
                    modifierConfig["sfx"] as List<object>,
                    Convert.ToDouble(modifierConfig["AnticipationRate"]),
                    Convert.ToDouble(modifierConfig["HitRate"]),
                    Convert.ToDouble(modifierConfig["TeaseRate"]),
                    Convert.ToDouble(modifierConfig["WatermarkPercent"]),
                    modifierConfig["CollectionName"] as string,
                    modifierConfig["Results"] as List<object>);
                    list.Add(modifier);
                    // This object is already in the list, but the list holds the same reference,
                    // so setting the flag after Add still takes effect.
                    if (modifierConfig.ContainsKey("PlayRandomMachine"))
                    {
                        modifier.PlayRandomMachine = Convert.ToBoolean(modifierConfig["PlayRandomMachine"]);
                    }
                    break;

                case "SweepstakesWatermark":
                    // No machine list is read for this type. "SweepstakesName" and "Sweepstakes"
                    // are required, and the three display strings default to empty.
                    var sweepstakesModifier = new EmailBonusFeatureModifier(modifierConfig.ContainsKey("LobbyCard") ? modifierConfig["LobbyCard"] as string : string.Empty,
                    modifierConfig.ContainsKey("Banner") ? modifierConfig["Banner"] as string : string.Empty,
                    modifierConfig.ContainsKey("PrefabToLoadOnClick") ? modifierConfig["PrefabToLoadOnClick"] as string : string.Empty,
                    modifierConfig["SweepstakesName"] as string,
                    modifierConfig["Sweepstakes"] as Dictionary<string, object>);
                    list.Add(sweepstakesModifier);
                break;

                case StartSaleModifier.ConfigKey:
                    // PromoKey comes from the parent config's "Name", not from the entry, so
                    // parentConfig must contain "Name" whenever a StartSale entry is present.
                    var saleModifier = new StartSaleModifier(modifierConfig["SaleName"] as string,
                                                        modifierConfig["LobbyCard"] as string,
                                                        modifierConfig["SalePagePromo"] as string,
                                                        modifierConfig.ContainsKey("UseDefaultDialog") ? Convert.ToBoolean(modifierConfig["UseDefaultDialog"]) : false,
                                                        parentConfig["Name"] as string);
                    list.Add(saleModifier);
                break;

                case "HourlyBonus":
                    // Each multiplier is 1 when its key is absent; the 1f literal is widened to
                    // double for the constructor.
                    HourlyBonusModifier hourlyDoorBonusModifier = new HourlyBonusModifier(modifierConfig.ContainsKey("CooldownMultiplier") ? Convert.ToDouble(modifierConfig["CooldownMultiplier"]) : 1f,
                                                                                          modifierConfig.ContainsKey("CreditsMultiplier") ? Convert.ToDouble(modifierConfig["CreditsMultiplier"]) : 1f);
                    list.Add(hourlyDoorBonusModifier);
                break;

                case DialogURLModifier.ConfigKey:
                    DialogURLModifier dialogURLModifier = new DialogURLModifier(modifierConfig["LinkText"] as string,
                                                                                modifierConfig["URL"] as string,
                                                                                modifierConfig.ContainsKey("URLColor") ? modifierConfig["URLColor"] as string : "0x00000000");
                    list.Add(dialogURLModifier);
                break;

                case PostPurchaseDialogModifier.ConfigKey:
                    PostPurchaseDialogModifier postPurchaseDialogModifier = new PostPurchaseDialogModifier(modifierConfig.ContainsKey("ShowBuyNowButton") ? Convert.ToBoolean(modifierConfig["ShowBuyNowButton"]) : false,
                                                                                                            modifierConfig.ContainsKey("ImageURL") ? modifierConfig["ImageURL"] as string : string.Empty,
                                                                                                            modifierConfig.ContainsKey("Text") ? modifierConfig["Text"] as string : string.Empty);
                    list.Add(postPurchaseDialogModifier);
                break;

                // This case adds nothing to the list. Instead it writes straight into the
                // AdventCalendarManager singleton while the config is parsed, so a later entry of
                // this type overwrites the values of an earlier one.
                case "AdventCalendarModifer":
                    var advCalAwardsConfigs = modifierConfig["AdventCalendarAward"] as List<object>;
                    AdventCalendarManager.Instance.AwardsConfigs = advCalAwardsConfigs;

                    var advCalConfigs = modifierConfig["AdventCalendar"] as List<object>;
                    AdventCalendarManager.Instance.ParseConfig(advCalConfigs);

                    // The interval must be stored as a string. A number in the config becomes null
                    // through the as cast, and Convert.ToInt64 turns a null string into 0; "60"
                    // gives 60.
                    AdventCalendarManager.Instance.TimeIntervalInMinutes = System.Convert.ToInt64(modifierConfig["TimeIntervalInMinutes"] as string);
                    AdventCalendarManager.Instance.PrefabToUse = modifierConfig["Prefab"] as string;
                    AdventCalendarManager.Instance.CollectPrefabToUse = modifierConfig["CollectPrefab"] as string;
                    AdventCalendarManager.Instance.CalendarTitleText = modifierConfig["CalendarTitleText"] as string;
                    AdventCalendarManager.Instance.CollectDialogBGImage = modifierConfig["CollectDialogBGImage"] as string;
                    AdventCalendarManager.Instance.CellStateIcons = modifierConfig["CellStateIcons"] as List<object>;
                    AdventCalendarManager.Instance.LobbyButtonImageUrl = modifierConfig["LobbyButtonImageUrl"] as string;
                    AdventCalendarManager.Instance.TagImage = modifierConfig["TagImage"] as string;
                    break;

                default:
                // The unknown type is logged and the loop goes on to the next entry.
                Debug.LogError("Type not recognized: " + modifierConfig["Type"]);
                break;
            }

        }

        return list;
    }
}

/// <summary>
/// Adds an XP multiplier to the machines listed in config.
/// </summary>
public class BonusXPModifier : SharedMachineModfier
{
    public const string ConfigKey = "BonusXP";
    public double XPMultiplier;

    public BonusXPModifier(List<string> machineList, double xpMultiplier)
    {
        Machines = machineList;
        XPMultiplier = xpMultiplier;
    }
}

/// <summary>
/// Shared base for machine-targeted modifiers. View stays null until a MatchX modifier stores the
/// current machine view in PrespinBonusFeature or PlayBonusFeature.
/// </summary>
public class SharedMachineModfier : Modifier
{
    public List<string> Machines;
    public bool PlayRandomMachine;
    public SimpleMachineView View;
}

public class UnlockMachinesModifier : SharedMachineModfier
{
    public const string ConfigKey = "UnlockMachines";
    public bool UsePlayButton;

    public UnlockMachinesModifier(List<string> machineList, bool usePlayButton)
    {
        UsePlayButton = usePlayButton;
        Machines = machineList;
    }
}

/// <summary>
/// Holds the lobby and dialog values of a featured or newly released machine; the two bool
/// parameters default to false when callers leave them out.
/// </summary>
public class FeatureAndReleaseMachine : SharedMachineModfier
{
    public const string ConfigKey = "FeatureAndReleaseMachine";
    public string LobbyCard;
    public string PrefabToLoadOnClick;
    public bool ShowPurchaseDialogOnCick;
    public string DialogBGImage;
    public bool IsFeatured;
    public bool IsNew;

    public FeatureAndReleaseMachine(List<string> machineList, string lobbyCard, string prefabToLoadOnClick, bool showPurchaseDialogOnCick, string dialogBGImage, bool isFeatured = false, bool isNew = false)
    {
        PrefabToLoadOnClick = prefabToLoadOnClick;
        ShowPurchaseDialogOnCick = showPurchaseDialogOnCick;
        DialogBGImage = dialogBGImage;
        Machines = machineList;
        LobbyCard = lobbyCard;
        IsFeatured = isFeatured;
        IsNew = isNew;
    }
}

public class FeatureMachine: SharedMachineModfier
{
    public const string ConfigKey = "FeatureMachine";
    public string LobbyCard;
    public string DialogBGImage;
    public bool IsFeatured;
    public bool IsNew;

    public FeatureMachine(List<string> machineList, string lobbyCard, string dialogBGImage, bool isFeatured = false, bool isNew = false)
    {
        Machines = machineList;
        LobbyCard = lobbyCard;
        DialogBGImage = dialogBGImage;
        IsFeatured = isFeatured;
        IsNew = isNew;
    }
}

/// <summary>
/// A jackpot setup for the listed machines; MinBets is meant to line up with Machines by index.
/// </summary>
public class JackpotMachine : SharedMachineModfier
{
    public const string ConfigKey = "JackpotMachine";
    // Per machine configured min bet amount.
    public List<int> MinBets;
    public string LobbyCard;
    public string Banner;
    public string PrefabToLoadOnClick;

    // Starting jackpot amount.
    public int MinJackpotAmount;
    // Largest possible jackpot amount.
    public int MaxJackpotAmount;
    // Chance of a trigger.
    public double JackpotChance;
    // Background image for feature dialog.
    public string DialogBGImage;
    public bool IsScaled;

    public JackpotMachine(List<string> machineList, List<object> minBets, string lobbyCard, string banner, string dialogBGImage, string prefabToLoadOnClick, int minJackpotAmount, int maxJackpotAmount, bool isScaled, double jackpotChance)
    {
        LobbyCard = lobbyCard;
        Banner = banner;
        DialogBGImage = dialogBGImage;
        PrefabToLoadOnClick = prefabToLoadOnClick;
        MinJackpotAmount = minJackpotAmount;
        MaxJackpotAmount = maxJackpotAmount;
        IsScaled = isScaled;
        JackpotChance = jackpotChance;
        Machines = machineList;
        MinBets = new List<int>();
        // Int32.Parse throws on a null or non-numeric entry, so one bad min bet stops construction
        // and, with it, the whole ParseModifiers call.
        for(int i = 0; i < minBets.Count; ++i)
        {
            string key = minBets[i] as string;
            int betAmount = Int32.Parse(key);
            MinBets.Add(betAmount);
        }

        // A count mismatch is only logged and the object is still built. Example: three machines
        // with two min bets logs the error, and MinBets keeps two values, so the third machine has
        // no min bet at index 2.
        if (MinBets.Count != Machines.Count)
        {
            Debug.LogError("Each machine requires a anteFraction amount set in config.txt for progressive jackpots");
        }
    }
}

public class ReleaseMachine : SharedMachineModfier
{
    public const string ConfigKey = "ReleaseMachine";
    public ReleaseMachine(List<string> machineList)
    {
        Machines = machineList;
    }
}

/// <summary>
/// Holds sale values; PromoKey is the name of the config that holds the entry.
/// </summary>
public class StartSaleModifier : Modifier
{
    public const string ConfigKey = "StartSale";
    public string SaleName;
    public string LobbyCard;
    public string SalePagePromo;
	public string PromoKey;
    public bool UseDefaultDialog;

    public StartSaleModifier (string saleName, string lobbyCard, string salePagePromo, bool useDefaultDialog, string promoKey)
    {
        SaleName = saleName;
        LobbyCard = lobbyCard;
        SalePagePromo = salePagePromo;
        UseDefaultDialog = useDefaultDialog;
	    PromoKey = promoKey;
    }
}

/// <summary>
/// Base for modifiers that can target every machine and limit themselves to the base or free-spin
/// game.
/// </summary>
public class BaseMultiMachineModifier: SharedMachineModfier
{
    public List<string> SubMachines;
    public bool AllMachines;
    public BaseMultiMachineModifier(List<string> machines)
    {
        Machines = machines;
        AllMachines = false;

        // FirstOrDefault gives the first entry equal to "all" ignoring case, or null, and the
        // empty check turns that into a bool. Example: ["All", "slotA"] sets AllMachines. A null
        // entry before any match throws in ToLower.
        if (!string.IsNullOrEmpty(Machines.FirstOrDefault(m => { return m.ToLower() == "all"; })))
        {
            AllMachines = true;
        }
    }

    /// <summary>
    /// Each call replaces the list, and entries that are not strings become null.
    /// </summary>
    public void SetSubMachines(List<object> subMachines)
    {
        SubMachines = new List<string>();
        foreach (object subMachine in subMachines)
        {
            SubMachines.Add(subMachine as string);
        }
    }

    /// <summary>
    /// Rules: a null or empty list allows only the primary game; "Base" allows the primary game;
    /// "Freespin" allows the non-primary game. Example: ["Freespin"] gives false for the primary
    /// game and true otherwise; ["Base", "Freespin"] gives true for both.
    /// </summary>
    public bool IsSubMachineValid(bool isPrimaryMachine)
    {
        if (SubMachines == null || SubMachines.Count == 0)
        {
            if (isPrimaryMachine)
            {
                return true;
            }
        }

        if (isPrimaryMachine && SubMachines != null && SubMachines.Contains("Base"))
        {
            return true;
        }

        if (!isPrimaryMachine && SubMachines != null && SubMachines.Contains("Freespin"))
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Carries a percent for the listed machines, narrowed to float during parsing.
/// </summary>
public class RTPKnobModifier : BaseMultiMachineModifier
{
    public const string ConfigKey = "RTPKnob";
    public float ModifierPercent;
    public RTPKnobModifier(List<string> machines, float modifierPercent) : base(machines)
    {
        ModifierPercent = modifierPercent;
    }
}

/// <summary>
/// Link text, target and color for a dialog; the color has a fixed string default in ParseModifiers
/// when the config leaves it out.
/// </summary>
public class DialogURLModifier : Modifier
{
    public const string ConfigKey = "DialogURL";
    public DialogURLModifier(string linkText, string moreInfoURL, string color)
    {
        LinkText = linkText;
        MoreInfoURL = moreInfoURL;
        URLColor = color;
    }

    public string LinkText { get; set; }
    public string MoreInfoURL { get; set; }
    public string URLColor { get; set; }
}

/// <summary>
/// Options for a dialog shown after a purchase; when keys are missing, ParseModifiers gives false
/// for the button flag and empty strings for the image and text.
/// </summary>
public class PostPurchaseDialogModifier : Modifier
{
    public const string ConfigKey = "PostPurchaseDialog";
    public PostPurchaseDialogModifier(bool showBuyNowButton, string imageURL, string text)
    {
        ShowBuyNowButton = showBuyNowButton;
        ImageURL = imageURL;
        Text = text;
    }

    public bool ShowBuyNowButton { get; set; }
    public string ImageURL { get; set; }
    public string Text { get; set; }
}

public class AnteBetModifier : BaseMultiMachineModifier
{
    public const string ConfigKey = "AnteBetModifier";
    // Ante amount that can be purchased in place of a bet for feature parameters.
    public double AnteFraction { get; private set; }
    
    public AnteBetModifier(List<string> machines, double anteFraction) : base(machines)
    {
        AnteFraction = anteFraction;
    }
}

/// <summary>
/// Base for bonus feature modifiers. The hooks below are no-ops or coroutines that end at once, so
/// a subclass overrides only the steps it needs. FeatureImage and FeatureIcon default to empty
/// strings.
/// </summary>
public class BaseBonusFeatureModifier : BaseMultiMachineModifier
{
    public string LobbyCard;
    public string Banner;
    public string PrefabToLoadOnClick;
    public string DialogBGImage;
    public string FeatureImage;
    public string FeatureIcon;

    public BasicBonusFeature Feature { get; protected set; }
    public Dictionary<string, object> RemoteImageURLs;
    public string FeatureName { get; set; }
    public double AnticipationRate { get; set; }
    public double HitRate { get; set; }

    public BaseBonusFeatureModifier(List<string> machines, string featureName, double anticipationRate, double hitRate, string featureImage = "", string featureIcon = "") : base(machines)
    {
        FeatureName = featureName;
        AnticipationRate = anticipationRate;
        HitRate = hitRate;
        FeatureImage = featureImage;
        FeatureIcon = featureIcon;
    }

    /// <summary>
    /// Subclasses return their own config key, as the MatchX modifier does.
    /// </summary>
    public virtual string GetBonusType()
    {
        return "Base";
    }

    public virtual System.Collections.IEnumerator PlayBonusFeature(SimpleMachineView view, Spin spin)
    {
        yield break;
    }

    public virtual System.Collections.IEnumerator LoseBonusFeature(SimpleMachineView view, Spin spin)
    {
        yield break;
    }

    public virtual void InitUI(SimpleMachineRoot root)
    {
    }

    public virtual void InitUI(SimpleMachineRoot root, Dictionary<string, object> remoteImageUrls)
    {
    }

    public virtual void StartBonusFeature(SimpleMachineView view)
    {
    }

    public virtual System.Collections.IEnumerator PrespinBonusFeature(SimpleMachineView view, Spin spin)
    {
        yield break;
    }

    public virtual System.Collections.IEnumerator PrestopBonusFeature(SimpleMachineView view, Spin spin)
    {
        yield break;
    }
}

public class MatchXBonusFeatureModifier : BaseBonusFeatureModifier
{
    public const string ConfigKey = "MatchXPickBonus";

    public MatchXBonusFeatureModifier(List<string> machines, string lobbyCard, string banner, string dialogBGImage, string prefabToLoadOnClick, 
        string featureName, int matchesRequired, double anticipationRate, double hitRate, 
        List<object> results, List<object> anticipations, Dictionary<string, object> remoteImageURLs) : base(machines, featureName, anticipationRate, hitRate)
    {
        // The pick feature is built here, so any bad "Results" or "Anticipations" data throws
        // during parsing, not at spin time. The feature gets its own copies of the name, rates and
        // remote image URLs.
        PickMatchThreeBonusConfig config = new PickMatchThreeBonusConfig(matchesRequired, results);
        Feature = new MatchXPickFeature(config, Convert(anticipations))
        {
            FeatureName = featureName,
            AnticipationRate = anticipationRate,
            HitRate = hitRate,
            RemoteImageURLs = remoteImageURLs
        };
        LobbyCard = lobbyCard;
        Banner = banner;
        PrefabToLoadOnClick = prefabToLoadOnClick;
        DialogBGImage = dialogBGImage;
        RemoteImageURLs = remoteImageURLs;
    }

    /// <summary>
    /// Null if Feature is not a MatchXPickFeature; the constructor always assigns one.
    /// </summary>
    public MatchXPickFeature PickFeature
    {
        get
        {
            return Feature as MatchXPickFeature;
        }
    }

    public float DelayBeforeTriggerAnimation { get; set; }

    public float DelayAfterTriggerAnimation { get; set; }

    /// <summary>
    /// Read back from the pick feature's config on each call instead of keeping the constructor's
    /// matchesRequired.
    /// </summary>
    public int MatchesRequired
    {
        get
        {
            return PickFeature.Config.RewardRequiredPicks;
        }
    }

    /// <summary>
    /// Each element must be a dictionary with "Index" and "Weight"; the typed foreach throws
    /// InvalidCastException on any other element. This method's name hides System.Convert, so the
    /// full name is used.
    /// </summary>
    private List<MatchXPickFeatureAnticipation> Convert(List<object> objects)
    {
        var list = new List<MatchXPickFeatureAnticipation>();
        foreach(Dictionary<string, object> obj in objects)
        {
            var anticipation = new MatchXPickFeatureAnticipation();
            anticipation.Index = System.Convert.ToInt32(obj["Index"]);
            anticipation.Weight = System.Convert.ToInt32(obj["Weight"]);
            list.Add(anticipation);
        }

        return list;
    }

    public override string GetBonusType()
    {
        return ConfigKey;
    }

    /// <summary>
    /// The prefab is instantiated under the current machine UI's feature layer and registered as
    /// its BasicFeatureUI before Init(root), so the anchor and parent are set before the intro
    /// dialog appears. remoteImageUrls must contain "PrefabToLoadOnClick", which names the intro
    /// dialog to create; the dialog is queued first and then given the UI and URLs.
    /// </summary>
    public override void InitUI(SimpleMachineRoot root, Dictionary<string, object> remoteImageUrls)
    {
        var uiPrefab = Resources.Load("BonusFeatureEvents/MatchThree/MatchThreeBonusEventUI") as GameObject;
        var basicFeatureUIObj = Util.InstantiateOnParent(uiPrefab, root.UI.CurrentSlotMachineUI.BasicFeatureUILayer.transform);
        var basicFeatureUI = basicFeatureUIObj.GetComponent<MatchXFeatureUI>();

        root.UI.CurrentSlotMachineUI.BasicFeatureUI = basicFeatureUI;
        basicFeatureUI.Init(root);

        // Feature intro.
        var introDialogView = root.UI.DialogManager.CreateDialog<BasicFeatureIntroView>(remoteImageUrls["PrefabToLoadOnClick"] as string);
        root.UI.DialogManager.Queue(introDialogView);
        introDialogView.Init(root, basicFeatureUI, remoteImageUrls);
    }

    /// <summary>
    /// Only records the view; nothing happens before the spin.
    /// </summary>
    public override System.Collections.IEnumerator PrespinBonusFeature(SimpleMachineView view, Spin spin)
    {
        View = view;
        yield break;
    }

    public override System.Collections.IEnumerator PlayBonusFeature(SimpleMachineView view, Spin spin)
    {
        View = view;

        // MatchThreeFeatureUI is the trigger event.
        MatchXFeatureUI matchThreeFeatureUI = UnityEngine.Object.FindObjectOfType<MatchXFeatureUI>();
        if (matchThreeFeatureUI != null)
        {
            // Yielding on the started coroutine waits for the trigger effect, the win sound and
            // DelayAfterTrigger before the dialog is queued.
            yield return UnityRunner.Instance.StartCoroutine(matchThreeFeatureUI.CoTrigger());
            matchThreeFeatureUI.Reset();
        }

        // Initialize and start feature.
        MatchXBasicBonusFeatureDialogView matchThreeBonusDialog = view.Root.UI.DialogManager.CreateDialog<MatchXBasicBonusFeatureDialogView>("MatchThreeBonusDialog");
        if (matchThreeBonusDialog != null)
        {
            // The view is built from the pick feature before Spin gets the bet amount, and the
            // dialog is queued only after both steps.
            matchThreeBonusDialog.CreateView(PickFeature, view.Root);
            matchThreeBonusDialog.Spin(spin.BetAmount);
            view.Root.UI.DialogManager.Queue(matchThreeBonusDialog);
        }
    }
}
