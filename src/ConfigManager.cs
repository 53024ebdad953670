/*
 * Stores remote game configuration parsed from nested Dictionary<string, object> and List<object>
 * data, and serves the slice that applies to the current user. The Parse methods fill cohort-keyed
 * dictionaries and lists. The read side, through the LobbyLayout, MachineBets, DailyBonusWheel and
 * UnlockMachineCosts properties, picks the first cohort in Cohorts whose conditions hold and falls
 * back to "Default". Call ParseCohorts before those reads, or every lookup resolves to "Default".
 * The intervention methods read and write the current user's Dates and Strings entries
 * ("Intervention", "InterventionStart", "InterventionEnd") and reset state held by SaleManager and
 * MachineModifierManager, so they share that state with those managers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.Config;

public class ConfigManager
{
    /// <summary>
    /// Created on first read of Instance and reused afterwards. The constructor is public, so other
    /// instances can still be built directly.
    /// </summary>
    protected static ConfigManager instance = null;

    /// <summary>
    /// Order matters: GetFirstValidCohort and IsValidCohort walk this list, so when a user matches
    /// several cohorts, the one listed first here wins.
    /// </summary>
    protected List<Cohort> Cohorts = new List<Cohort>();
    /// <summary>
    /// Keyed by the "Cohort" string of each layout entry. Re-parsing replaces lists for cohorts
    /// that appear again and keeps any other keys.
    /// </summary>
    protected Dictionary<string,List<LobbyItemConfig>> LobbyLayoutCohorts = new Dictionary<string, List<LobbyItemConfig>>();
    protected Dictionary<string, List<MachineBet>> MachineBetCohorts = new Dictionary<string, List<MachineBet>>();
    protected List<Intervention> Interventions = new List<Intervention>();

    /// <summary>
    /// Returned by GetHourlyBonusOverride when no override is active. ParseRetentionFeatures resets
    /// it to 500 when its payload omits the key.
    /// </summary>
    public int HourlyBonusDefault = 500;

    /// <summary>
    /// Replaced as a whole by ParseMachineMasteryLevels and searched by name in
    /// GetMasterSettingByName.
    /// </summary>
    protected List<MachineMastery> MachineMasterySettingList = new List<MachineMastery>();

    protected Dictionary<string, DailyBonusWheelConfig> DailyBonusWheelCohorts = new Dictionary<string, DailyBonusWheelConfig>();
    protected Dictionary<string, UnlockMachineConfig> UnlockMachineCohorts = new Dictionary<string, UnlockMachineConfig>();

    public List<BundleDescription> Bundles = new List<BundleDescription>();

    public List<LobbyCard> RemoteLobbyCards = new List<LobbyCard>();

    /// <summary>
    /// Holds zero until ParseCRM runs, which sets it from "Cooldown" in whole days or to 7 days.
    /// GetActiveIntervention uses it to block a new non-RTP intervention too soon after the last
    /// one ended.
    /// </summary>
    public TimeSpan CRMCooldown;

    /// <summary>
    /// These four hold -1 until assigned. Nothing in this class assigns them.
    /// </summary>
    public int MinFtueCredits = -1;
    public int FtueDays = -1;
    public int FtueCap = -1;
    public int FtueUserLevel = -1;

    /// <summary>
    /// Cleared by EndInterventions whenever an intervention ends or interventions are disabled.
    /// </summary>
    public BonusXPModifier InterventionXP = null;

    public string LastMachine;
    public List<HourlyBonusOverride> HourlyBonusOverrides = new List<HourlyBonusOverride>();
    public ForceUpdate CurrentForceUpdate = null;

    public string MasterEconomyExperiment = null;

    public List<double> StartingCreditsVariant;

    //211 - extra lobby cards
    private List<SpecialLobbyCardItem> ExtraLobbyCards;

    //Ad Relief Config
    public Dictionary<string, int> AdReliefConfig = new Dictionary<string, int>();

    public Dictionary<string, object> FtueLevelCap;

    /// <summary>
    /// Does nothing. Every field takes its value from its initializer.
    /// </summary>
    public ConfigManager()
    {
    }

    /// <summary>
    /// Lazily creates the shared instance on first access and returns that same object on every
    /// later access.
    /// </summary>
    public static ConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConfigManager();
            }

            return instance;
        }
    }


    /// <summary>
    /// Each of these is recomputed on every read, so each access re-resolves the cohort and
    /// re-checks conditions. LobbyLayout builds a new list every time and can be null.
    /// </summary>
    public List<LobbyItem> LobbyLayout { get { return GetLobbyLayout(); } }
    public List<MachineBet> MachineBets { get { return GetMachineBets(); } }
    public DailyBonusWheelConfig DailyBonusWheel { get { return GetBonusWheel(); } }
    public Intervention Intervention { get { return GetActiveIntervention(); } }
    public UnlockMachineConfig UnlockMachineCosts { get { return GetUnlockMachineCosts(); } }

    /// <summary>
    /// Returns null when no setting has that name. With duplicate names, the first parsed one wins.
    /// </summary>
    public MachineMastery GetMasterSettingByName(string name)
    {
        return MachineMasterySettingList.FirstOrDefault(s => s.Name == name);
    }

    public List<MachineMastery> GetMachineMasterySettings()
    {
        // Returns the stored list itself. ParseMachineMasteryLevels swaps in a new list, so a
        // caller holding the old reference keeps the old data.
        return MachineMasterySettingList;
    }

    /// <summary>
    /// Returns false until ParseRetentionFeatures has read a "ForceUpdateModal" section.
    /// </summary>
    public bool CanShowForceUpdateModal(int dayOfYear) {
        if (CurrentForceUpdate != null) {
            return CurrentForceUpdate.CanShow(dayOfYear);
        }
        return false;
    }

    /// <summary>
    /// Overrides are checked in the order they were parsed, and the first active one wins. For
    /// example, with [A inactive, B active with BaseAmount 1000, C active with 700] the result is
    /// 1000. With none active, HourlyBonusDefault is returned.
    /// </summary>
    public int GetHourlyBonusOverride() {
        foreach (var o in HourlyBonusOverrides) {
            if (o.IsActive()) {
                return o.BaseAmount;
            }
        }
        return this.HourlyBonusDefault;
    }

    /// <summary>
    /// Priority comes from the order of Cohorts, not from names. With Cohorts [Core, Casual], names
    /// [Casual, Core, Default] and both valid, the result is "Core". Returns "Default" when nothing
    /// matches, even if names lacks it, so callers check ContainsKey before indexing.
    /// </summary>
    private string GetFirstValidCohort(List<string> names)
    {
        foreach (var c in this.Cohorts)
        {
            if (names.Contains(c.Name) && Condition.AreConditionsValid(c.Conditions))
            {
                return c.Name;
            }
        }

        return "Default";
    }

    public void ParseCohorts(List<object> dataObject)
    {
        // Replaces the whole list, so the cohorts from the previous payload are dropped.
        this.Cohorts = new List<Cohort>();
        foreach (var o in dataObject)
        {
            var dict = o as Dictionary<string, object>;
            var cohort = new Cohort();

            cohort.ParseCohortConfig(dict);

            this.Cohorts.Add(cohort);
        }
    }

    /// <summary>
    /// Rebuilds Bundles from scratch. "BaseURL" and "Bundles" at the top, and "Name", "Version" and
    /// "Description" on each bundle, are read with the dictionary indexer, so a missing key throws
    /// KeyNotFoundException and stops the parse. The other keys are optional.
    /// </summary>
    public void ParseBundles(Dictionary<string, object> dataObject)
    {
        var baseUrl = dataObject["BaseURL"] as string;
        var bundleDictionaries = dataObject["Bundles"] as List<object>;

        this.Bundles = new List<BundleDescription>();
        foreach (var o in bundleDictionaries)
        {
            var bundleDict = o as Dictionary<string, object>;
            var bundleName = bundleDict["Name"] as string;

            // A bundle's own "BaseURL" overrides the shared top-level one. Otherwise every bundle
            // uses the shared URL.
            string urlForBundle = baseUrl;
            if (bundleDict.ContainsKey("BaseURL"))
            {
                urlForBundle = bundleDict["BaseURL"] as string;
            }

            var bundle = new BundleDescription()
            {
                Name = bundleName,
                BaseURL = urlForBundle,
                FileName = bundleName + ".unity3d",
                Version = Convert.ToInt32(bundleDict["Version"]),
                LoadType = "Local",
                Description = bundleDict["Description"] as string
            };
            if (bundleDict.ContainsKey("Lobby"))
            {
                bundle.Lobby = Convert.ToInt32(bundleDict["Lobby"]);
            }

            // Always non-null, and empty when the bundle has no overrides. When overrides are
            // present, all four of "IOS", "Android", "Amazon" and "Web" must exist. "Web" feeds
            // both the WebGL and the WebMobile entries.
            bundle.LoadTypeOverrides = new Dictionary<Platform, string>();

            if (bundleDict.ContainsKey("LoadTypeOverrides"))
            {
                var overrides = bundleDict["LoadTypeOverrides"] as Dictionary<string, object>;
                bundle.LoadTypeOverrides[Platform.IOS] = overrides["IOS"] as string;
                bundle.LoadTypeOverrides[Platform.Android] = overrides["Android"] as string;
				bundle.LoadTypeOverrides[Platform.Amazon] = overrides["Amazon"] as string;
                bundle.LoadTypeOverrides[Platform.WebGL] = overrides["Web"] as string;
                bundle.LoadTypeOverrides[Platform.WebMobile] = overrides["Web"] as string;
            }

            var viewType = ViewType.AssetBundle;
            // A missing or empty "ViewType" keeps AssetBundle. Enum.Parse is case-insensitive
            // here, so "iframe" matches iFrame, but an unknown name throws ArgumentException.
            if (bundleDict.ContainsKey("ViewType") && (bundleDict["ViewType"] as string).Length > 0) {
                viewType = (ViewType) Enum.Parse(typeof(ViewType), (bundleDict["ViewType"] as string), true);
            }

            bundle.ViewType = viewType;
            // The iFrame check comes after FileName got its ".unity3d" suffix, so it overwrites
            // it. For a bundle named "Foo", FileName becomes "Foo", not "Foo.unity3d".
            if (viewType == ViewType.iFrame) {
                bundle.FileName = bundleName;   //don't use the .unity3d suffix
            }

            if (bundleDict.ContainsKey("UnlockPackageName"))
            {
                bundle.UnlockPackageName = bundleDict["UnlockPackageName"] as string;
            }

            if (bundleDict.ContainsKey("URLOptions"))
            {
                bundle.URLOptions = bundleDict["URLOptions"] as string;
            }

            if (bundleDict.ContainsKey("DisableTournaments")) 
            {
                bundle.DisableTournaments = Convert.ToBoolean(bundleDict["DisableTournaments"]);
            }
            if (bundleDict.ContainsKey("ReleaseDate")) 
            {
                bundle.ReleaseDate = (bundleDict["ReleaseDate"] as string);
            }

            // Always non-null. When "ProviderData" exists, both "Name" and "GameID" must be
            // present. "Name" is stored under the first provider key and "GameID" under
            // Provider.GameID.
            bundle.ProviderData = new Dictionary<Provider, string>();
            if (bundleDict.ContainsKey("ProviderData")) {
                var providerData = bundleDict["ProviderData"] as Dictionary<string, object>;
                bundle.ProviderData[Provider.Zynga] = providerData["Name"] as string;
                bundle.ProviderData[Provider.GameID] = providerData["GameID"] as string;
            }

            this.Bundles.Add(bundle);
        }
    }

    /// <summary>
    /// Does not clear LobbyLayoutCohorts. Each entry's cohort list is replaced in full, and cohorts
    /// absent from this payload keep their earlier layouts. "Name", "Size", "IsNew", "VIPTier" and
    /// "Level" are required on every item.
    /// </summary>
    public void ParseLobbyLayouts(List<object> dataObject)
    {
        foreach (var o in dataObject)
        {
            var lobbyItemDict = o as Dictionary<string, object>;

            // cohort name, e.g. "Casual", "Core", etc
            var cohort = lobbyItemDict["Cohort"] as string;

            var layout = lobbyItemDict["Layout"] as List<object>;

            var lobbyItems = new List<LobbyItemConfig>();
            foreach (var layoutObject in layout)
            {
                var lobbyItemLayoutDict = layoutObject as Dictionary<string, object>;
                var name = lobbyItemLayoutDict["Name"] as string;
                var sizeName = lobbyItemLayoutDict["Size"] as string;
                CardSize size;
                // The match is exact and case-sensitive. Anything unrecognised, such as "tall" or
                // a non-string value cast to null, becomes Small.
                switch (sizeName)
                {
                    case "Tall": size = CardSize.Tall; break;
                    case "Big": size = CardSize.Big; break;
                    case "Empty": size = CardSize.Empty; break;
                    case "DeluxeSmall": size = CardSize.DeluxeSmall; break;
                    default: size = CardSize.Small; break;
                }

                // Convert treats a null value as false or 0, and accepts strings such as "True" or
                // "12", but throws FormatException on other strings.
                var isNew = Convert.ToBoolean(lobbyItemLayoutDict["IsNew"]);
                var vipTier = Convert.ToInt32(lobbyItemLayoutDict["VIPTier"]);
                var level = Convert.ToInt32(lobbyItemLayoutDict["Level"]);

                var filters = new List<string>();
                if (lobbyItemLayoutDict.ContainsKey("Filters"))
                {
                    var filtersObject = lobbyItemLayoutDict["Filters"] as List<object>;
                    foreach (var filter in filtersObject)
                    {
                        filters.Add(filter as string);
                    }
                }

                var lobbyItemConfig = new LobbyItemConfig() 
                { 
                    Name = name, 
                    Size = size, 
                    IsNew = isNew, 
                    VIPTier = vipTier, 
                    Level = level, 
                    Filters = filters, 
                    MasterySettingName = string.Empty, 
                    IsPromoReleased = false 
                };

                // Runs after the initializer and before the optional "Mastery", "UnlockCost" and
                // "IsPromoReleased" keys are read. Those keys, when present, therefore override
                // whatever this call set for the same members.
                lobbyItemConfig.ParseLobbyItemConfig(lobbyItemLayoutDict);

                if (lobbyItemLayoutDict.ContainsKey("Mastery"))
                {
                    lobbyItemConfig.MasterySettingName = lobbyItemLayoutDict["Mastery"] as string;
                }

                // Both keys are needed. If either is missing, UnlockCost is left as
                // ParseLobbyItemConfig or the type default left it.
                if (lobbyItemLayoutDict.ContainsKey("UnlockResource") && lobbyItemLayoutDict.ContainsKey("UnlockCost")) 
                {
                    var unlockCost = new Resource() { 
                        Name = lobbyItemLayoutDict["UnlockResource"] as string,
                        Count = Convert.ToDouble(lobbyItemLayoutDict["UnlockCost"])
                    };
                    lobbyItemConfig.UnlockCost = unlockCost;
                }

                if (lobbyItemLayoutDict.ContainsKey("IsPromoReleased"))
                {
                    lobbyItemConfig.IsPromoReleased = Convert.ToBoolean(lobbyItemLayoutDict["IsPromoReleased"]);
                }

                lobbyItems.Add(lobbyItemConfig);
            }

            this.LobbyLayoutCohorts[cohort] = lobbyItems;
        }
    }

    /// <summary>
    /// Builds the whole list locally and assigns it only at the end. An exception partway through
    /// leaves the previous mastery settings in place.
    /// </summary>
    public void ParseMachineMasteryLevels(List<object> dataObject)
    {
        var settingList = new List<MachineMastery>();
        foreach (var obj in dataObject)
        {
            var masterySettings = new MachineMastery();
            var masterSettingdict = obj as Dictionary<string, object>;
            masterySettings.Name = masterSettingdict["Name"] as string;

            var settingsDict = masterSettingdict["Settings"] as Dictionary<string, object>;
            var progressionDicts = settingsDict["Progression"] as List<object>;
            var levelSettingsList = new List<MachineMasteryLevelSettings>();

            foreach (var progressionDict in progressionDicts)
            {
                var machineMasterySettings = new MachineMasteryLevelSettings();

                var machineMasterSettingDict = progressionDict as Dictionary<string, object>;
                machineMasterySettings.LevelName = machineMasterSettingDict["LevelName"] as string;

                var thresholdsObject = machineMasterSettingDict["Thresholds"] as List<object>;

                // Threshold values are converted to double in their listed order and are not
                // sorted.
                var thresholdsList = new List<double>();
                foreach (var thresholdObject in thresholdsObject)
                {
                    thresholdsList.Add(Convert.ToDouble(thresholdObject));
                }
                machineMasterySettings.Thresholds = thresholdsList;

                levelSettingsList.Add(machineMasterySettings);
            }

            masterySettings.MasterySettings = levelSettingsList;
            settingList.Add(masterySettings);   
        }

        this.MachineMasterySettingList = settingList;
    }

    /// <summary>
    /// Each bet entry carries a list of machine names in "Name". The names "AllMachines" and
    /// "Default" have special meaning in GetQualifiedBetsList. Bets are stored in payload order:
    /// GetBetsForLevel sorts its output, but GetLevelForNextBetIncrease relies on this stored
    /// order.
    /// </summary>
    public void ParseMachineBets(List<object> dataObject)
    {
        foreach (var o in dataObject)
        {
            var jackpotsList = new List<MachineBet>();

            var machineBetDict = o as Dictionary<string, object>;

            // cohort name, e.g. "Casual", "Core", etc
            var cohort = machineBetDict["Cohort"] as string;

            var bets = machineBetDict["Bets"] as List<object>;

            foreach (var obj in bets)
            {
                var betDict = obj as Dictionary<string, object>;
                var machineBet = new MachineBet();

                machineBet.Names = new List<string>();
                var names = betDict["Name"] as List<object>;
                foreach (var name in names)
                {
                    machineBet.Names.Add(name as string);
                }

                // The experiment fields are optional. Only entries with an ExperimentName take
                // part in the experiment step of GetQualifiedBetsList.
                if (betDict.ContainsKey("ExperimentName"))
                {
                    machineBet.ExperimentName = betDict["ExperimentName"] as string;
                }
                if (betDict.ContainsKey("ExperimentVariant"))
                {
                    machineBet.ExperimentVariant = Convert.ToInt32(betDict["ExperimentVariant"]);
                }

                machineBet.Bets = new List<Bet>();
                var betObjects = betDict["Bets"] as List<object>;
                // The loop variable is typed, so each element is cast to Dictionary<string,
                // object>. A non-dictionary element throws InvalidCastException.
                foreach (Dictionary<string, object> betObject in betObjects)
                {
                    var bet = new Bet()
                    {
                        BetAmount = Convert.ToDouble(betObject["BetAmount"]),
                        MinLevel = Convert.ToInt32(betObject["MinLevel"])
                    };

                    machineBet.Bets.Add(bet);
                }

                jackpotsList.Add(machineBet);
            }

            this.MachineBetCohorts[cohort] = jackpotsList;
        }
    }

    public void ParseBonusWheel(List<object> dataObject)
    {
        foreach (var o in dataObject)
        {
            var wheelConfigDict = o as Dictionary<string, object>;

            // cohort name, e.g. "Casual", "Core", etc
            var cohort = wheelConfigDict["Cohort"] as string;
            // Each cohort gets a fresh config whose results come from "Results". The two colour
            // strings fall back to fixed defaults when their keys are absent.
            var config = new DailyBonusWheelConfig();               

            config.ParseConfig(wheelConfigDict["Results"] as List<object>);
            config.TextColor = wheelConfigDict.ContainsKey("TextColor") ? wheelConfigDict["TextColor"] as string : "0:0:0:255";
            config.JackpotColor = wheelConfigDict.ContainsKey("JackpotColor") ? wheelConfigDict["JackpotColor"] as string : "255:233:204:255";

            this.DailyBonusWheelCohorts[cohort] = config;
        }
    }

    public void ParseUnlockMachineCosts(List<object> dataObject)
    {
        foreach (var o in dataObject)
        {
            var costsDict = o as Dictionary<string, object>;

            // Cohort
            var cohort = costsDict["Cohort"] as string;
            // "Tiers" is handed to UnlockMachineConfig.ParseConfig. A cohort repeated in the
            // payload keeps only its last entry.
            var config = new UnlockMachineConfig();

            config.ParseConfig(costsDict["Tiers"] as List<object>);

            this.UnlockMachineCohorts[cohort] = config;
        }
    }

    /// <summary>
    /// Sets CRMCooldown on every call. Parsed interventions are added to the existing Interventions
    /// list and then ordered by Priority.
    /// </summary>
    public void ParseCRM(Dictionary<string,object> dataObject)
    {
        if (dataObject.ContainsKey("Cooldown"))
        {
            int cooldownDays = Convert.ToInt32(dataObject["Cooldown"]);
            this.CRMCooldown = TimeSpan.FromDays(cooldownDays);
        }
        else
        {
            this.CRMCooldown = TimeSpan.FromDays(7);
        }

        if (dataObject.ContainsKey("Interventions"))
        {
            var interventionList = dataObject["Interventions"] as List<object>;
            foreach (var interventionObject in interventionList)
            {
                var intervention = interventionObject as Dictionary<string, object>;
                var name = intervention["Name"] as string;
                var type = intervention["Type"] as string;
                var cohort = intervention["Cohort"] as string;
                // Priority defaults to 0 and DialogCooldown to 1 when the keys are absent.
                var priority = intervention.ContainsKey("Priority") ? Convert.ToInt32(intervention["Priority"]) : 0;
                var dialogCooldown = intervention.ContainsKey("DialogCooldown") ? Convert.ToInt32(intervention["DialogCooldown"]) : 1;

                double xp=0;
                int xpDuration=0;
                double rtp=0;
                double credits=0;
                double sale = 0;
                // Each type needs its own value key. Without it, the entry is logged and skipped:
                // continue inside the switch moves on to the next intervention. Sale defaults to a
                // 48 duration and XP to 24, both carried in xpDuration. BonusCredits and RTP leave
                // it 0.
                switch (type)
                {
                    case "Sale":
                        if (intervention.ContainsKey("Sale"))
                        {
                            sale = Convert.ToDouble(intervention["Sale"]);
                            xpDuration = intervention.ContainsKey("Duration") ? Convert.ToInt32(intervention["Duration"]) : 48;
                        }
                        else
                        {
                            Debug.Log("Sale intervention without a sale entry!");
                            continue;
                        }
                        break;
                    case "XP":
                        if (intervention.ContainsKey("XP"))
                        {
                            xp = Convert.ToDouble(intervention["XP"]);
                            xpDuration = intervention.ContainsKey("Duration") ? Convert.ToInt32(intervention["Duration"]) : 24;
                        }
                        else
                        {
                            Debug.Log("XP intervention without an xp entry!");
                            continue;
                        }
                        break;
                    case "BonusCredits":
                        if (intervention.ContainsKey("Credits"))
                        {
                            credits = Convert.ToDouble(intervention["Credits"]);
                        }
                        else
                        {
                            Debug.Log("Bonus Credits intervention without a credits entry!");
                            continue;
                        }
                        break;
                    case "RTP":
                        if (intervention.ContainsKey("RTP"))
                        {
                            rtp = Convert.ToDouble(intervention["RTP"]);
                        }
                        else
                        {
                            Debug.Log("RTP intervention without an rtp entry!");
                            continue;
                        }
                        break;
                    default:
                        Debug.Log("Unknown intervention type");
                        continue;
                }
                this.Interventions.Add(new Intervention(name,type,cohort,priority,dialogCooldown,xp,xpDuration,rtp,credits,sale));
            }
            if (Interventions.Count > 1)
            {
                // Sorts ascending, so a lower Priority number comes first and is found first by
                // GetActiveIntervention. For example, priorities 3, 1, 2 become 1, 2, 3. List.Sort
                // is not stable, so entries with equal priority can change relative order.
                Interventions.Sort((i1, i2) => { return (i1.Priority - i2.Priority); });
            }   
        }
    }

    //211 - extra lobby cards
    public void ParseExtraLobbyCards(List<object> extraLobbyCardDataList) 
    {
        // Replaces the whole list. Every card is forced to Tall size with the siren disabled. A
        // "Type" outside the four handled strings leaves Action at its default value.
        ExtraLobbyCards = new List<SpecialLobbyCardItem>();
        foreach (var itemDataObject in extraLobbyCardDataList) {
            var itemDataDict = itemDataObject as Dictionary<string, object>;
            var item = new SpecialLobbyCardItem();
            item.Name = itemDataDict["Name"] as string;
            item.ImageUrl = itemDataDict["ImageURL"] as string;
            item.DisableSiren = true;

            var actionType = itemDataDict["Type"] as string;
            switch (actionType) {
                case "OpenMachine": item.Action = SpecialLobbyCardClickAction.OpenMachine; break;
                case "OpenSalesDialog": item.Action = SpecialLobbyCardClickAction.OpenSalesDialog; break;
                case "OpenPromoDialog": item.Action = SpecialLobbyCardClickAction.OpenPromoDialog; break;
                case "OpenEmailDialog": item.Action = SpecialLobbyCardClickAction.OpenEmailDialog; break;
            }

            item.Size = CardSize.Tall;
            // A card without "Conditions" gets an empty list, which GetExtraLobbyCards passes to
            // AreConditionsValid.
            item.Conditions = itemDataDict.ContainsKey("Conditions") ? Condition.ParseConditions(itemDataDict["Conditions"] as List<object>, String.Empty) : new List<Condition>();

            ExtraLobbyCards.Add(item);
        }
    }

    /// <summary>
    /// Builds a new list on every call with only the cards whose conditions hold now. Returns an
    /// empty list if ParseExtraLobbyCards never ran.
    /// </summary>
    public List<SpecialLobbyCardItem> GetExtraLobbyCards() {
        var extraLobbyCards = new List<SpecialLobbyCardItem>();
        if (ExtraLobbyCards != null) {
            foreach (var item in ExtraLobbyCards) {
                if (Condition.AreConditionsValid(item.Conditions)) {
                    extraLobbyCards.Add(item);
                }
            }
        }
        return extraLobbyCards;
    }

    /// <summary>
    /// Resolution order: an entry naming this machine with non-empty Bets, then an "AllMachines"
    /// entry with non-empty Bets, then the first experiment entry whose variant equals the user's
    /// assignment, then "Default". A machine entry with an empty Bets list falls through. Returns
    /// null if even "Default" is missing.
    /// </summary>
    private MachineBet GetQualifiedBetsList(string machine=null)
    {
        // check if machine is overridden by a specific configuration
        if (machine != null)
        {
            // Each read of MachineBets re-resolves the cohort, so the steps below may each resolve
            // it again.
            var machineOverride = this.MachineBets.Find(m => m.Names.Contains(machine));
            if (machineOverride != null && machineOverride.Bets != null && machineOverride.Bets.Count > 0)
            {
                return machineOverride;
            }

            machineOverride = this.MachineBets.Find(m => m.Names.Contains("AllMachines"));
            if (machineOverride != null && machineOverride.Bets != null && machineOverride.Bets.Count > 0)
            {
                return machineOverride;
            }
        }

        // check if we are in an experiment
        foreach (var bet in this.MachineBets.Where(b => b.ExperimentName != null))
        {
            var experimentName = bet.ExperimentName;
            var experimentVariant = bet.ExperimentVariant;

            if (UserManager.Instance.GetExperiment(experimentName) == experimentVariant)
            {
                return bet;
            }
        }

        return this.MachineBets.Find(m => m.Names.Contains("Default"));
    }

    public List<Bet> GetBetsForLevel(int level, string machine = null)
    {
        var o = GetQualifiedBetsList(machine);
        if (o != null)
        {
            // Ante is added on top of any stored AnteAmount as a fraction of the bet. For example,
            // BetAmount 200, stored ante 0 and fraction 0.05 give AnteAmount 10. With no machine,
            // the fraction is 0.
            double anteFraction = machine != null ? GameEventManager.Instance.GetAnteFraction(machine) : 0;
			
            // Keeps bets unlocked at this level, sorted by amount, as new Bet copies so the stored
            // config is untouched. For example, stored (100, min 1), (50, min 1), (200, min 5) at
            // level 3 yield [50, 100].
            return (from b in o.Bets where b.MinLevel <= level orderby b.BetAmount select new Bet()  {
                MinLevel = b.MinLevel,
                BetAmount = b.BetAmount,
                AnteAmount = b.AnteAmount + b.BetAmount * anteFraction
            }).ToList();
        }

        return new List<Bet>();
    }

    /// <summary>
    /// Passes no machine, so the current maximum comes from an experiment entry or "Default". The
    /// scan below always walks the "Default" entry in stored order and returns the MinLevel of the
    /// first bet above that maximum. With max 100 and Default [50@1, 100@1, 200@5, 500@10], it
    /// returns 5.
    /// </summary>
    public int GetLevelForNextBetIncrease(int currentLevel)
    {
        // find out how many there are at the current highest level
        var currentBets = GetBetsForLevel(currentLevel);
        var currentMax = currentBets.Count > 0 ? currentBets[currentBets.Count - 1].BetAmount : 0;

        var machineBets = this.MachineBets.Find(m => m.Names.Contains("Default"));
        for (int i = 0; machineBets != null && i < machineBets.Bets.Count; ++i)
        {
            var machineBet = machineBets.Bets[i];
            if (machineBet.BetAmount > currentMax)
            {
                return machineBet.MinLevel;
            }
        }

        //not found?
        return -1;
    }

    /// <summary>
    /// Only items whose own conditions hold right now are returned. Returns null and logs an error
    /// when the chosen cohort, possibly the "Default" fallback, has no layout.
    /// </summary>
    private List<LobbyItem> GetLobbyLayout()
    {
        var cohortName = GetFirstValidCohort(this.LobbyLayoutCohorts.Keys.ToList());
        if (this.LobbyLayoutCohorts.ContainsKey(cohortName))
        {
            var items = new List<LobbyItem>();
            var configs = this.LobbyLayoutCohorts[cohortName];
            foreach (var c in configs)
            {
                if (Condition.AreConditionsValid(c.Conditions))
                {
                    items.Add(c);
                }
            }

            return items;
        }

        Debug.LogError("LobbyLayout does not contain cohort: " + cohortName);
        return null;
    }

    /// <summary>
    /// Unlike the layout, wheel and unlock getters, this returns an empty list rather than null, so
    /// GetQualifiedBetsList can call Find without a null check.
    /// </summary>
    private List<MachineBet> GetMachineBets()
    {
        var cohortName = GetFirstValidCohort(this.MachineBetCohorts.Keys.ToList());
        if (this.MachineBetCohorts.ContainsKey(cohortName))
        {
            return this.MachineBetCohorts[cohortName];
        }

        return new List<MachineBet>();
    }

    private UnlockMachineConfig GetUnlockMachineCosts()
    {
        var cohortName = GetFirstValidCohort(this.UnlockMachineCohorts.Keys.ToList());
        if (this.UnlockMachineCohorts.ContainsKey(cohortName))
        {
            return this.UnlockMachineCohorts[cohortName];
        }

        return null;
    }

    private DailyBonusWheelConfig GetBonusWheel()
    {
        var cohortName = GetFirstValidCohort(this.DailyBonusWheelCohorts.Keys.ToList());
        if (this.DailyBonusWheelCohorts.ContainsKey(cohortName))
        {
            return this.DailyBonusWheelCohorts[cohortName];
        }

        return null;
    }

    /// <summary>
    /// Asks each remote lobby card to refresh its sprite, in list order.
    /// </summary>
    public void UpdateRemoteLobbyCards()
    {
        foreach (var card in this.RemoteLobbyCards)
        {
            card.UpdateSprite();
        }
    }

    /// <summary>
    /// A positive "DisableCRMIntervention" experiment ends everything and returns null. Otherwise,
    /// an intervention still running per CheckInterventionStatus takes precedence over starting the
    /// highest-priority valid one.
    /// </summary>
    public Intervention GetActiveIntervention()
    {
        var user = UserManager.Instance.User;
        if (UserManager.Instance.GetExperiment("DisableCRMIntervention") > 0)
        {
            this.EndInterventions();
            return null;
        }

        Intervention result = CheckInterventionStatus();
        if (result == null)
        {
            foreach (var intervention in this.Interventions)
            {
                if (intervention.IsValid())
                {
                    result = intervention;
                    break;
                }
            }
        }

        if (result != null)
        {
            // For non-RTP results, the cooldown applies only when the last end is later than the
            // last start, meaning no intervention is running. With a 7-day cooldown and an end 3
            // days ago, null is returned.
            if (result.Type != InterventionType.RTP && user.Dates.ContainsKey("InterventionEnd"))
            {
                if (user.Dates["InterventionEnd"] > user.Dates["InterventionStart"])
                {
                    if (DateTime.UtcNow - user.Dates["InterventionEnd"] < this.CRMCooldown)
                    {
                        return null; //they had an intervention in the near past, don't retrigger it
                    }
                }
            }
            return result;
        }

        // Reached only when nothing qualifies. A start without a later end means the stored
        // intervention is over, so EndInterventions stamps the end and clears the related state.
        if (user.Dates.ContainsKey("InterventionStart"))
        {
            if (!user.Dates.ContainsKey("InterventionEnd") || user.Dates["InterventionEnd"] < user.Dates["InterventionStart"])
            {
                //we had an intervention running, but it's over now
                this.EndInterventions();
            }
        }

        return null;
    }

    /// <summary>
    /// This check also writes user state: it drops a stored intervention name that no longer exists
    /// in config, and ends Sale or XP interventions whose end condition has been reached.
    /// </summary>
    public Intervention CheckInterventionStatus()
    {
        //returns the intervention a user is currently under (null if none)
        if (UserManager.Instance.GetExperiment("DisableCRMIntervention") > 0)
        {
            this.EndInterventions();
            return null;
        }

        var user = UserManager.Instance.User;
        Intervention result = null;

        if (user.Strings.ContainsKey("Intervention"))
        {
            // Matched by name. With duplicate names, the first in priority order is used.
            result = Interventions.FirstOrDefault(i => i.Name == user.Strings["Intervention"]);           
            if (result == null)
            {
                user.Strings.Remove("Intervention");
                user.Dates["InterventionEnd"] = DateTime.UtcNow;
            }
        }

        if (result != null)
        {
            if (result.Type == InterventionType.Sale)
            {
                // A Sale ends as soon as the user buys something after it started, or once more
                // than its Duration has passed since InterventionStart.
                if (user.Stats.LastPurchase > user.Dates["InterventionStart"] || DateTime.UtcNow - user.Dates["InterventionStart"] > result.Duration)
                {
                    SaleManager.Instance.InterventionSale = null; //end sales intervention
                    user.Dates["InterventionEnd"] = DateTime.UtcNow;
                    this.EndInterventions();
                    return null;
                }
            }
            if (result.Type == InterventionType.XP)
            {
                // An XP intervention ends once the current time passes the user's stored
                // "InterventionXPEnd", and that date is removed.
                if (DateTime.UtcNow > user.Dates["InterventionXPEnd"])
                {
                    user.Dates.Remove("InterventionXPEnd");
                    user.Dates["InterventionEnd"] = DateTime.UtcNow;
                    this.EndInterventions();
                    return null; //end xp intervention
                }
            }

        }
        return result;
    }


    /// <summary>
    /// Stamps an end date only if a start exists. The end event is logged once per stored name and
    /// once for an RTP start, because each key is removed after logging. Repeated calls therefore
    /// add no duplicate events. The sale, modifier and XP resets run on every call.
    /// </summary>
    private void EndInterventions()
    {
        var user = UserManager.Instance.User;

        if (user.Dates.ContainsKey("InterventionStart"))
        {  
            user.Dates["InterventionEnd"] = DateTime.UtcNow;
        }
        if (user.Strings.ContainsKey("Intervention"))
        {
            StatsManager.Instance.LogEvent("CRMInterventionEnd", new Dictionary<string, object>() { { "Name", user.Strings["Intervention"] } });
            user.Strings.Remove("Intervention");
        }
        if (user.Dates.ContainsKey("InterventionRTPStart"))
        {
            StatsManager.Instance.LogEvent("CRMInterventionEnd", new Dictionary<string, object>() { { "Name", "RTP" } });
            user.Dates.Remove("InterventionRTPStart");
        }
        SaleManager.Instance.InterventionSale = null;
        MachineModifierManager.Instance.InterventionModifier = 0;
        this.InterventionXP = null;
    }

    /// <summary>
    /// "Default" is valid without appearing in Cohorts. Any other name needs at least one
    /// same-named cohort whose conditions hold now.
    /// </summary>
    public bool IsValidCohort(string name)
    {
        if (name == "Default")
        {
            return true;
        }

        foreach (var cohort in this.Cohorts)
        {
            if (name == cohort.Name && Condition.AreConditionsValid(cohort.Conditions))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets HourlyBonusDefault on every call. The parsed overrides are added to
    /// HourlyBonusOverrides.
    /// </summary>
    public void ParseRetentionFeatures(Dictionary<string, object> dataObject)
    {
        if (dataObject.ContainsKey("HourlyBonusDefault")) {
            HourlyBonusDefault = Convert.ToInt32(dataObject["HourlyBonusDefault"]);
        }
        else {
            HourlyBonusDefault = 500;
        }

        if (dataObject.ContainsKey("HourlyBonusOverrides"))
        {
            var list = dataObject["HourlyBonusOverrides"] as List<object>;
            foreach (var entry in list)
            {
                var dict = entry as Dictionary<string, object>;
                // Both keys must exist, but their values may be empty. An empty or unparseable
                // start becomes DateTime.MaxValue and an end becomes DateTime.MinValue.
                // DateTime.TryParse reads them with the current culture's format.
                string startDateString = dict["StartDate"] as string;
                string endDateString = dict["EndDate"] as string;
                DateTime startDate;
                                
                if (string.IsNullOrEmpty(startDateString)) {
                    startDate = DateTime.MaxValue;
                }
                else if (!DateTime.TryParse(startDateString, out startDate)) {
                    startDate = DateTime.MaxValue;
                }

                DateTime endDate;
                if (string.IsNullOrEmpty(endDateString)) {
                    endDate = DateTime.MinValue;
                }
                else if (!DateTime.TryParse(endDateString, out endDate)) {
                    endDate = DateTime.MinValue;
                }

                // Defaults when absent: base 500, active window from 0 to 24.
                int baseAmount = dict.ContainsKey("BaseAmount") ? Convert.ToInt32(dict["BaseAmount"]) : 500;
                int activeStart = dict.ContainsKey("ActiveStart") ? Convert.ToInt32(dict["ActiveStart"]) : 0;
                int activeEnd = dict.ContainsKey("ActiveEnd") ? Convert.ToInt32(dict["ActiveEnd"]) : 24;

                HourlyBonusOverrides.Add(new HourlyBonusOverride(startDate, endDate, baseAmount, activeStart, activeEnd, false));
            }
        }

        // "TargetVersion" is required. ViewCount defaults to 3, UpgradeBonus to 0 and ViewPattern
        // to null.
        if (dataObject.ContainsKey("ForceUpdateModal")) {
            var modalDict = dataObject["ForceUpdateModal"] as Dictionary<string, object>;
            string targetVersion = modalDict["TargetVersion"] as string;
            string viewPattern = modalDict.ContainsKey("ViewPattern") ? modalDict["ViewPattern"] as string : null;
            int unlockBonus = modalDict.ContainsKey("UpgradeBonus") ? Convert.ToInt32(modalDict["UpgradeBonus"]) : 0;
            int viewCount = modalDict.ContainsKey("ViewCount") ? Convert.ToInt32(modalDict["ViewCount"]) : 3;
            var assetDictionary = new Dictionary<string, string>();

            // All seven asset keys are always added, with null for any missing image or text, so
            // consumers can index them without ContainsKey checks.
            assetDictionary.Add("BGImage", modalDict.ContainsKey("BGImage") ? modalDict["BGImage"] as string : null);
            assetDictionary.Add("LogoImage", modalDict.ContainsKey("LogoImage") ? modalDict["LogoImage"] as string : null);
            assetDictionary.Add("LeftIconImage", modalDict.ContainsKey("LeftIconImage") ? modalDict["LeftIconImage"] as string : null);
            assetDictionary.Add("HeadlineImage", modalDict.ContainsKey("HeadlineImage") ? modalDict["HeadlineImage"] as string : null);
            assetDictionary.Add("CloseImage", modalDict.ContainsKey("CloseImage") ? modalDict["CloseImage"] as string : null);
            assetDictionary.Add("UpdateBtn", modalDict.ContainsKey("UpdateBtn") ? modalDict["UpdateBtn"] as string : null);
            assetDictionary.Add("ModalText", modalDict.ContainsKey("ModalText") ? modalDict["ModalText"] as string : null);

            CurrentForceUpdate = new ForceUpdate(targetVersion, unlockBonus, viewCount, viewPattern, assetDictionary);
        }
    }

    /// <summary>
    /// Returns the force update's own asset dictionary, or null when no force update was parsed.
    /// </summary>
    public Dictionary<string, string> GetForceUpdateModalAssets() {
        if (CurrentForceUpdate != null) {
            return CurrentForceUpdate.AssetDictionary;
        }
        return null;
    }

    /// <summary>
    /// Writes into the shared RateAppConfig from PlatformConstants. Every absent key resets its
    /// field to a default (Days 0, both incentives 0, UserLevel 1), so a partial payload clears
    /// earlier values.
    /// </summary>
    public void ParseRateApp(Dictionary<string, object> dataObject)
    {
        var rateAppConfig = PlatformConstants.GetConfig<RateAppConfig>();
        rateAppConfig.Days = dataObject.ContainsKey("Days") ? Convert.ToInt32(dataObject["Days"]) : 0;
        rateAppConfig.CreditIncentive = dataObject.ContainsKey("CreditIncentive") ? Convert.ToDouble(dataObject["CreditIncentive"]) : 0;
        rateAppConfig.CreditReviewIncentive = dataObject.ContainsKey("CreditReviewIncentive") ? Convert.ToDouble(dataObject["CreditReviewIncentive"]) : 0;
        rateAppConfig.UserLevel = dataObject.ContainsKey("UserLevel") ? Convert.ToInt32(dataObject["UserLevel"]) : 1;
    }

    /// <summary>
    /// Rebuilds the map from ad unit name to ReliefTime. "ReliefTimes" is required. Entries with a
    /// null or empty "AdUnit" are skipped. A repeated unit makes Dictionary.Add throw
    /// ArgumentException and leaves the map partly filled.
    /// </summary>
    public void ParseAdReliefConfig(Dictionary<string, object> dataObject)
    {
        this.AdReliefConfig = new Dictionary<string, int>();
        var reliefTimes = dataObject["ReliefTimes"] as List<object>;
        foreach (var o in reliefTimes)
        {
            var config = o as Dictionary<string, object>;
            // A direct cast, so a non-string "AdUnit" value throws InvalidCastException instead of
            // becoming null.
            var unitName = (string)config["AdUnit"];
            if (!string.IsNullOrEmpty(unitName))
            {
                this.AdReliefConfig.Add(unitName, Convert.ToInt32(config["ReliefTime"]));
            }
        }
    }
}
