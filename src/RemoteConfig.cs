/*
 * Fetches the app's remote configuration and hands each of its sections to the manager that owns
 * it. LoadFromWeb is a coroutine that asks the Talvirio API for the config, sending the last
 * cached revision. A successful reply is cached and applied; every error callback falls back to
 * LoadFromDisk, which applies the cached copy or, failing that, the config bundled with the app.
 * PopulateConfigData sends each top-level key to a parse method or manager, then records the
 * revision and sets Loaded. UpdateGameFromConfig is called afterwards to push ExperimentOverrides
 * and the static FTUE values into the user and game config.
 */
using Talvirio.Api;
using Talvirio.Api.Responses;
using Engine;
using Engine.Config;
using RTTournaments;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoteConfig
{
    public const string CONFIG_NAME = "Config.txt";
    public const string CONFIG_NAME_TEMP = "ConfigTemp.txt";
    /// <summary>
    /// Set to "Talvirio", "Disk" or "App" depending on which path supplied the config. It is
    /// written only after PopulateConfigData returns, so it stays null until a load has finished.
    /// </summary>
    public static string CONFIG_LOADED_FROM;
    /// <summary>
    /// Starts at -2 and is set only at the end of PopulateConfigData. The bundled app fallback
    /// writes 0, so -2 means no load has completed.
    /// </summary>
    protected static int lastLoadedVersion = -2;
    /// <summary>
    /// Becomes true only after every section has been parsed. An exception in any parser leaves it
    /// unchanged.
    /// </summary>
    public bool Loaded;
    /// <summary>
    /// Cache under the name "app". It supplies the revision sent with each web request, stores each
    /// successful web reply, and is read first by LoadFromDisk.
    /// </summary>
    private ConfigCache cache = new ConfigCache("app");
    /// <summary>
    /// Replaced by ParseExperiments whenever the config's experiment value is a list.
    /// UpdateGameFromConfig then applies it to the user.
    /// </summary>
    public List<ExperimentData> ExperimentOverrides = new List<ExperimentData>();

    public static int LastLoadedVersion => lastLoadedVersion;

    /// <summary>
    /// Coroutine that starts the request and then yields one frame at a time until one of the three
    /// callbacks clears inFlight. Each callback clears it in a finally block, so the loop ends even
    /// when applying the config throws. The timeout argument is passed straight to GetAppConfig.
    /// </summary>
    public IEnumerator LoadFromWeb(float timeout = 5f)
    {
        // The lambdas below capture this local and share it with the polling loop at the end of
        // the method.
        bool inFlight = true;
        // Success callback. The response is cast directly to AppConfigResponse, so any other
        // response type throws here; the finally block still ends the wait.
        TalvirioHandler handler = new TalvirioHandler(delegate (ITalvirioResponse response) {
            try
            {
                AppConfigResponse response2 = (AppConfigResponse) response;
                // The reply is saved to the cache before it is applied. If parsing then throws,
                // the next LoadFromDisk still reads this revision.
                this.cache.Save(response2.Revision, response2.Config);
                this.PopulateConfigData(response2.Revision, response2.Config);
                CONFIG_LOADED_FROM = "Talvirio";
            }
            finally
            {
                inFlight = false;
            }
        }, delegate (ErrorResponse e) {
            // First error callback. 204 and 404 only get an informational log, cancelled requests
            // are not logged, and any other error is logged as a failure. In every case the config
            // then comes from disk.
            int code = e.Code;
            if (code == 204)
            {
                Debug.Log("Config not modified");
            }
            else if (code == 404)
            {
                Debug.Log("Config not found");
            }
            else if (!e.Cancelled)
            {
                Debug.LogError("Failed to fetch config: " + e.Error);
            }
            try
            {
                // Applies the cached copy, or the bundled one, so the game still has a config
                // after a 204 or a failed request.
                this.LoadFromDisk();
            }
            finally
            {
                inFlight = false;
            }
        }, delegate (ErrorResponse e) {
            // Second error callback. It logs nothing and goes straight to the disk fallback.
            try
            {
                this.LoadFromDisk();
            }
            finally
            {
                inFlight = false;
            }
        });
        // The revision held in the cache goes with the request. A 204 reply is handled as "not
        // modified" above, which leads to this cached revision being applied from disk.
        int lastRevision = this.cache.GetLatestRevision();
        string version = PlatformConstants.GAME_VERSION;
        string source = string.Empty;
        Talvirio.Api.TalvirioCore.Api.GetAppConfig(lastRevision, version, handler, source, timeout);
        // Polls once per frame. Control returns to the caller of the coroutine only after a
        // callback has finished, including the disk fallback.
        while (inFlight)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Prefers the cached web config together with its stored revision. When nothing is cached, it
    /// loads the config bundled with the app under the name "Config" and gives it revision 0.
    /// </summary>
    public void LoadFromDisk()
    {
        IDictionary<string, object> config = this.cache.GetConfig();
        if (config != null)
        {
            int latestRevision = this.cache.GetLatestRevision();
            // PopulateConfigData takes a concrete Dictionary, so the cached IDictionary is
            // converted with as.
            this.PopulateConfigData(latestRevision, config as Dictionary<string, object>);
            CONFIG_LOADED_FROM = "Disk";
        }
        else
        {
            Dictionary<string, object> _dic = Util.LoadDeserializedConfigObjectFromApp("Config");
            // Revision 0 marks a config that came from the app itself rather than from the web or
            // the cache.
            this.PopulateConfigData(0, _dic);
            CONFIG_LOADED_FROM = "App";
        }
    }

    /// <summary>
    /// Applies one config map to the game. Experiments and the purchase config are always processed
    /// first. Every other section is parsed only when its key is present, so a section missing from
    /// this config leaves the state set by an earlier load in place. After the FTUE values and the
    /// two economy variants are read, the revision is recorded and Loaded is set. Sections are
    /// applied one by one, so an exception stops the sections that come after it, and the revision
    /// and Loaded are then not updated.
    /// </summary>
    public void PopulateConfigData(int revision, Dictionary<string, object> configObject)
    {
        // Runs even when no experiment key exists. In that case ExperimentOverrides becomes an
        // empty list.
        this.ParseExperiments(configObject);
        // Not guarded by a key check. A missing PurchaseConfig only logs an error, and the
        // remaining sections are still applied.
        this.ParsePurchaseConfig(configObject);
        if (configObject.ContainsKey("HotSeatConfig"))
        {
            this.ParseHotSeatConfig(configObject);
        }
        if (configObject.ContainsKey("StartingResources"))
        {
            this.ParseStartingResources(configObject);
        }
        if (configObject.ContainsKey("Events"))
        {
            this.ParseGameEvents(configObject);
        }
        if (configObject.ContainsKey("FeatureEvents"))
        {
            this.ParseFeatureEvents(configObject);
        }
        if (configObject.ContainsKey("Sweepstakes"))
        {
            this.ParseSweepstakes(configObject);
        }
        if (configObject.ContainsKey("LocalMailBox"))
        {
            this.ParseLocalMailbox(configObject);
        }
        if (configObject.ContainsKey("MachineEvents"))
        {
            this.ParseMachineEvents(configObject);
        }
        if (configObject.ContainsKey("Challenges"))
        {
            this.ParseChallenges(configObject);
        }
        if (configObject.ContainsKey("PiggyBanks"))
        {
            this.ParsePiggyBanks(configObject);
        }
        if (configObject.ContainsKey("AdConfig"))
        {
            this.ParseAdConfig(configObject);
        }
        if (configObject.ContainsKey("RTTournaments"))
        {
            this.ParseTournaments(configObject);
        }
        if (configObject.ContainsKey("Notifications"))
        {
            this.ParseNotifications(configObject);
        }
        if (configObject.ContainsKey("Campaign"))
        {
            this.ParseCampaign(configObject);
        }
        if (configObject.ContainsKey("LobbyCarousel"))
        {
            this.ParseLobbyCarousel(configObject);
        }
        if (configObject.ContainsKey("BuyCreditsOverrideBanner"))
        {
            this.ParseBuyCreditsOverrideBanner(configObject);
        }
        if (configObject.ContainsKey("RetentionFeatures"))
        {
            this.ParseRetentionFeatures(configObject);
        }
        if (configObject.ContainsKey("ExtraLobbyCards"))
        {
            this.ParseExtraLobbyCards(configObject);
        }
        if (configObject.ContainsKey("PurchaseProtection"))
        {
            this.ParsePurchaseProtection(configObject);
        }
        if (configObject.ContainsKey("ScratcherConfig"))
        {
            this.ParseScratchers(configObject);
        }
        // Sections handled directly by other managers pass the raw value converted with as. A
        // value of the wrong shape (a list where a map is expected, or the reverse) reaches them
        // as null.
        if (configObject.ContainsKey("Cohorts"))
        {
            ConfigManager.Instance.ParseCohorts(configObject["Cohorts"] as List<object>);
        }
        if (configObject.ContainsKey("Bundles"))
        {
            ConfigManager.Instance.ParseBundles(configObject["Bundles"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("LobbyLayouts"))
        {
            ConfigManager.Instance.ParseLobbyLayouts(configObject["LobbyLayouts"] as List<object>);
        }
        if (configObject.ContainsKey("MachineBets"))
        {
            ConfigManager.Instance.ParseMachineBets(configObject["MachineBets"] as List<object>);
        }
        if (configObject.ContainsKey("Mastery"))
        {
            ConfigManager.Instance.ParseMachineMasteryLevels(configObject["Mastery"] as List<object>);
        }
        if (configObject.ContainsKey("PurchaseSweetener"))
        {
            PurchaseSweetenerManager.Instance.ParsePurchaseSweetener(configObject["PurchaseSweetener"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("CRM"))
        {
            ConfigManager.Instance.ParseCRM(configObject["CRM"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("VIPChat"))
        {
            ChatManager.Instance.ParseConfig(configObject["VIPChat"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("Whitelists"))
        {
            WhitelistManager.Instance.ParseWhitelists(configObject["Whitelists"] as List<object>);
        }
        // DailyBonusWheel and BonusWheelReward both feed ParseBonusWheel. When both are present,
        // it is called twice: first with DailyBonusWheel, then with BonusWheelReward.
        if (configObject.ContainsKey("DailyBonusWheel"))
        {
            ConfigManager.Instance.ParseBonusWheel(configObject["DailyBonusWheel"] as List<object>);
        }
        if (configObject.ContainsKey("BonusWheelReward"))
        {
            ConfigManager.Instance.ParseBonusWheel(configObject["BonusWheelReward"] as List<object>);
        }
        if (configObject.ContainsKey("UnlockMachineCosts"))
        {
            ConfigManager.Instance.ParseUnlockMachineCosts(configObject["UnlockMachineCosts"] as List<object>);
        }
        if (configObject.ContainsKey("RateApp"))
        {
            ConfigManager.Instance.ParseRateApp(configObject["RateApp"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("AdReliefConfig"))
        {
            ConfigManager.Instance.ParseAdReliefConfig(configObject["AdReliefConfig"] as Dictionary<string, object>);
        }
        if (configObject.ContainsKey("FreePlay"))
        {
            FreePlayManager.Instance.ParseFreePlayDataList(configObject["FreePlay"] as List<object>);
        }
        // When FTUERequirements is a map, the full FTUE parser reads from it. Otherwise only
        // MaxFtueSpins and MaxFtueCredits are read from the top level.
        if (configObject.ContainsKey("FTUERequirements"))
        {
            this.ParseFtueRequirements(configObject["FTUERequirements"] as Dictionary<string, object>);
        }
        else
        {
            int maxFtueSpins = Util.GetIntFromObjectByString(configObject, "MaxFtueSpins");
            // A result of -1 from the helper is treated as not set, and the current static value
            // is kept. For example, 200 makes MaxFtueSpins 200, while -1 leaves the default of
            // 150.
            MaxFtueSpins = (maxFtueSpins == -1) ? MaxFtueSpins : maxFtueSpins;
            int maxFtueCredits = Util.GetIntFromObjectByString(configObject, "MaxFtueCredits");
            MaxFtueCredits = (maxFtueCredits == -1) ? MaxFtueCredits : maxFtueCredits;
        }
        if (configObject.ContainsKey("MachineTransforms"))
        {
            MachineTransformManager.Instance.ParseMachineTransforms(configObject["MachineTransforms"] as List<object>);
        }
        if (configObject.ContainsKey("BlackListTime"))
        {
            this.ParseBlackListTime(configObject["BlackListTime"] as Dictionary<string, object>);
        }
        // Recorded only after every section has been applied without throwing.
        lastLoadedVersion = revision;
        // Both variants are read from the whole config on every load, whether or not the related
        // keys exist. Whatever Util returns for a config without them replaces the previous
        // values.
        ConfigManager.Instance.MasterEconomyExperiment = Util.GetMasterEconomyExperiment(configObject);
        ConfigManager.Instance.StartingCreditsVariant = Util.GetStartingCreditsVariant(configObject);
        this.Loaded = true;
        Debug.Log("Config version: " + LastLoadedVersion);
    }

    /// <summary>
    /// Copies up to five purchase-protection limits into the purchase manager. It returns silently
    /// if there is no manager or the section is not a map. Each limit is optional, and a missing
    /// one keeps its previous value. Spin and grant counts are converted to int and the bank and
    /// amount to double, so a value that is not numeric throws.
    /// </summary>
    private void ParsePurchaseProtection(Dictionary<string, object> configObject)
    {
        PurchaseManager purchaseManager = PlatformConstants.PurchaseManager;
        if (purchaseManager == null)
        {
            return;
        }
        Dictionary<string, object> dictionary = configObject["PurchaseProtection"] as Dictionary<string, object>;
        if (dictionary == null)
        {
            return;
        }
        if (dictionary.ContainsKey("MaxGrants"))
        {
            purchaseManager.PurchaseProtection.PurchaseProtectionMaxGrants = Convert.ToInt32(dictionary["MaxGrants"]);
        }
        if (dictionary.ContainsKey("MinSpins"))
        {
            purchaseManager.PurchaseProtection.PurchaseProtectionMinSpins = Convert.ToInt32(dictionary["MinSpins"]);
        }
        if (dictionary.ContainsKey("MaxSpins"))
        {
            purchaseManager.PurchaseProtection.PurchaseProtectionMaxSpins = Convert.ToInt32(dictionary["MaxSpins"]);
        }
        if (dictionary.ContainsKey("MaxBank"))
        {
            purchaseManager.PurchaseProtection.PurchaseProtectionMaxBank = Convert.ToDouble(dictionary["MaxBank"]);
        }
        if (dictionary.ContainsKey("Amount"))
        {
            purchaseManager.PurchaseProtection.PurchaseProtectionAmount = Convert.ToDouble(dictionary["Amount"]);
        }
    }

    /// <summary>
    /// The same ScratcherConfig map is given first to ScratcherManager and then to
    /// ScratcherEventManager, each of which reads its own part.
    /// </summary>
    private void ParseScratchers(Dictionary<string, object> configObject)
    {
        ScratcherManager.Instance.ParseScratchers(configObject["ScratcherConfig"] as Dictionary<string, object>);
        ScratcherEventManager.Instance.ParseScratcherEvents(configObject["ScratcherConfig"] as Dictionary<string, object>);
    }

    /// <summary>
    /// Picks the tournament server address from the RTTournaments.Address list. It returns without
    /// changes when there is no tournament manager or the section is not a map. An empty list also
    /// leaves IPAddress unchanged.
    /// </summary>
    private void ParseTournaments(Dictionary<string, object> configObject)
    {
        RTTournamentManager instance = RTTournamentManager.Instance;
        if (instance == null)
        {
            return;
        }
        Dictionary<string, object> dictionary = configObject["RTTournaments"] as Dictionary<string, object>;
        if (dictionary == null)
        {
            return;
        }
        if (dictionary.ContainsKey("Address"))
        {
            List<object> list = dictionary["Address"] as List<object>;
            // VIPTierRequirement is read from the top level of the config, not from RTTournaments,
            // and defaults to 0. The (int) cast unboxes, so the stored value must be a boxed int.
            int vipTierRequirement = configObject.ContainsKey("VIPTierRequirement") ? ((int) configObject["VIPTierRequirement"]) : 0;
            // For a list of two addresses with a requirement of 3, a user at VIP tier 4 gets
            // list[1] and a user at tier 2 gets list[0]. With a requirement of 0, any user whose
            // tier index is at least 0 gets list[1]. A one-entry list always gives list[0].
            if ((list.Count > 1) && (VIPUserEx.GetVIPTierIndex(UserManager.Instance.User) >= vipTierRequirement))
            {
                instance.IPAddress = list[1] as string;
            }
            else if (list.Count > 0)
            {
                instance.IPAddress = list[0] as string;
            }
        }
    }

    /// <summary>
    /// Builds ExperimentOverrides from ExperimentsAndroid if that key exists, otherwise from
    /// Experiments, otherwise from an empty list. If the chosen value is not a list,
    /// ExperimentOverrides keeps its previous contents. Entries that are not maps, or that lack any
    /// of Name, Type or Value, are skipped without a log.
    /// </summary>
    private void ParseExperiments(Dictionary<string, object> configObject)
    {
        List<object> list;
        if (configObject.ContainsKey("ExperimentsAndroid"))
        {
            list = configObject["ExperimentsAndroid"] as List<object>;
        }
        else if (configObject.ContainsKey("Experiments"))
        {
            list = configObject["Experiments"] as List<object>;
        }
        else
        {
            list = new List<object>();
        }
        if (list != null)
        {
            this.ExperimentOverrides = new List<ExperimentData>();
            foreach (object experimentEntry in list)
            {
                ExperimentData item = new ExperimentData();
                Dictionary<string, object> dictionary = experimentEntry as Dictionary<string, object>;
                if (dictionary != null)
                {
                    // The salt defaults to the Name of a freshly constructed ExperimentData, not
                    // to the entry's own Name, because it is read before item.Name is assigned. A
                    // Salt key overrides it.
                    string name = item.Name;
                    if (dictionary.ContainsKey("Salt"))
                    {
                        name = dictionary["Salt"] as string;
                    }
                    if ((dictionary.ContainsKey("Name") && dictionary.ContainsKey("Type")) && dictionary.ContainsKey("Value"))
                    {
                        if (dictionary.ContainsKey("HashMethod"))
                        {
                            item.HashMethod = dictionary["HashMethod"] as string;
                        }
                        item.Name = dictionary["Name"] as string;
                        item.Salt = name;
                        item.Type = dictionary["Type"] as string;
                        // Value goes through Convert.ToInt32, so numbers stored as long or double
                        // are accepted; a non-numeric value throws.
                        item.Value = Convert.ToInt32(dictionary["Value"]);
                        // InstallOnly and AllowHoldout are false when absent.
                        item.InstallOnly = this.GetOptionalBooleanData(dictionary, "InstallOnly");
                        item.AllowHoldout = this.GetOptionalBooleanData(dictionary, "AllowHoldout");
                        this.ExperimentOverrides.Add(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The order matters. Packages are parsed first so that InitPackages has run before special
    /// offers look up their target package. Display sets are cleared before the pages are re-added.
    /// Sales and special offers come last.
    /// </summary>
    private void ParsePurchaseConfig(Dictionary<string, object> configObject)
    {
        if (!configObject.ContainsKey("PurchaseConfig"))
        {
            Debug.LogError("No purchase config found.");
        }
        else
        {
            Dictionary<string, object> purchaseConfig = configObject["PurchaseConfig"] as Dictionary<string, object>;
            this.ParsePackages(purchaseConfig);
            // Clearing first drops the pages of an earlier config. A page missing from this config
            // then has no display set at all.
            PlatformConstants.PurchaseManager.ResetPageDisplaySet();
            this.ParseDisplaySet(purchaseConfig, "MainPage");
            // The resource config can name one more purchase page. That page is parsed the same
            // way, after MainPage.
            ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
            if (resourceConfig != null)
            {
                this.ParseDisplaySet(purchaseConfig, resourceConfig.PurchasePageName);
            }
            this.ParseDisplaySet(purchaseConfig, "OutOfCreditsPage");
            this.ParseDisplaySet(purchaseConfig, "SalePage");
            this.ParseDisplaySet(purchaseConfig, "VIPPage");
            this.ParseDisplaySet(purchaseConfig, "PiggyBankPage");
            this.ParseDisplaySet(purchaseConfig, "PromotionUpsellPage");
            this.ParseSales(purchaseConfig);
            this.ParseSpecialOffers(purchaseConfig);
        }
    }

    /// <summary>
    /// Returns false when the key is absent; otherwise Convert.ToBoolean decides. A string such as
    /// "true" converts, while an unparseable string throws.
    /// </summary>
    private bool GetOptionalBooleanData(Dictionary<string, object> value, string data)
    {
        return (value.ContainsKey(data) && Convert.ToBoolean(value[data]));
    }

    /// <summary>
    /// Returns null both when the key is absent and when the value is not a string.
    /// </summary>
    private string GetOptionalStringData(Dictionary<string, object> value, string data)
    {
        return (!value.ContainsKey(data) ? null : (value[data] as string));
    }

    /// <summary>
    /// Returns falseValue only when the key is absent. A present value is converted with
    /// Convert.ToInt32, so a null value gives 0, not falseValue.
    /// </summary>
    private int GetOptionalIntData(Dictionary<string, object> value, string data, int falseValue = 0)
    {
        return (!value.ContainsKey(data) ? falseValue : Convert.ToInt32(value[data]));
    }

    private double GetOptionalDoubleData(Dictionary<string, object> value, string data, double falseValue = 0.0)
    {
        return (!value.ContainsKey(data) ? falseValue : Convert.ToDouble(value[data]));
    }

    /// <summary>
    /// With newList set, a missing key gives an empty list, so callers can loop without a null
    /// check. A present value that is not a list still gives null in both modes.
    /// </summary>
    private List<object> GetOptionalListObjectData(Dictionary<string, object> value, string data, bool newList = false)
    {
        if (newList)
        {
            return (!value.ContainsKey(data) ? new List<object>() : (value[data] as List<object>));
        }
        return (!value.ContainsKey(data) ? null : (value[data] as List<object>));
    }

    private Dictionary<string, object> GetOptionalDictionaryData(Dictionary<string, object> value, string data)
    {
        return (!value.ContainsKey(data) ? null : (value[data] as Dictionary<string, object>));
    }

    /// <summary>
    /// Returns an empty list when Conditions is absent. An empty string is passed as the second
    /// argument to ParseConditions.
    /// </summary>
    private List<Condition> GetOptionalConditionsData(Dictionary<string, object> value)
    {
        return (!value.ContainsKey("Conditions") ? new List<Condition>() : Condition.ParseConditions(value["Conditions"] as List<object>, string.Empty));
    }

    /// <summary>
    /// Besides the Modifiers list, the whole entry map is passed to ParseModifiers.
    /// </summary>
    private List<Modifier> GetOptionalModifierData(Dictionary<string, object> value)
    {
        return (!value.ContainsKey("Modifiers") ? new List<Modifier>() : Modifier.ParseModifiers(value["Modifiers"] as List<object>, value));
    }

    /// <summary>
    /// CoolDown is read as whole minutes, and minutes above 59 carry into hours: 90 gives 1 hour 30
    /// minutes. A missing key gives a zero span.
    /// </summary>
    private TimeSpan GetOptionalCooldownInMinutesTimeSpan(Dictionary<string, object> value)
    {
        return (!value.ContainsKey("CoolDown") ? new TimeSpan(0, 0, 0, 0, 0) : new TimeSpan(0, Convert.ToInt32(value["CoolDown"]), 0));
    }

    /// <summary>
    /// Rebuilds the sale list, but only when Sales is a list; otherwise the existing sales stay.
    /// Each entry must have Name, PercentExtraCredits, Duration and CoolDown, or the dictionary
    /// lookup throws. Entries that are not maps are skipped.
    /// </summary>
    private void ParseSales(Dictionary<string, object> purchaseConfig)
    {
        List<object> list = this.GetOptionalListObjectData(purchaseConfig, "Sales", false);
        if (list != null)
        {
            SaleManager.Instance.ResetSales();
            foreach (object saleEntry in list)
            {
                Dictionary<string, object> dictionary = saleEntry as Dictionary<string, object>;
                if (dictionary != null)
                {
                    string name = dictionary["Name"] as string;
                    int priority = this.GetOptionalIntData(dictionary, "Priority", 0);
                    float percentExtraCredits = Convert.ToSingle(dictionary["PercentExtraCredits"]);
                    double duration = Convert.ToDouble(dictionary["Duration"]);
                    // Duration is a number of hours, possibly fractional, split into hours,
                    // minutes and seconds. For example, 1.125 gives hours 1, minutes 7.5 and
                    // seconds 30, so the span is 1:07:30. The fractional parts of minutes and
                    // seconds are truncated when the TimeSpan is built.
                    int hours = (int) duration;
                    double minutes = (duration - hours) * 60.0;
                    double seconds = (minutes - ((int) minutes)) * 60.0;
                    double coolDown = Convert.ToDouble(dictionary["CoolDown"]);
                    int coolDownHours = (int) coolDown;
                    double coolDownMinutes = (coolDown - coolDownHours) * 60.0;
                    double coolDownSeconds = (coolDownMinutes - ((int) coolDownMinutes)) * 60.0;
                    // The lobby dialog cool-down uses the same hours format and defaults to 0.5,
                    // which is 30 minutes.
                    double lobbyDialogCoolDown = this.GetOptionalDoubleData(dictionary, "LobbyDialogCoolDown", 0.5);
                    int lobbyDialogCoolDownHours = (int) lobbyDialogCoolDown;
                    double lobbyDialogCoolDownMinutes = (lobbyDialogCoolDown - lobbyDialogCoolDownHours) * 60.0;
                    double lobbyDialogCoolDownSeconds = (lobbyDialogCoolDownMinutes - ((int) lobbyDialogCoolDownMinutes)) * 60.0;
                    // TitleGraphic defaults to "sale_text" when absent.
                    string titleGraphic = dictionary.ContainsKey("TitleGraphic") ? (dictionary["TitleGraphic"] as string) : "sale_text";
                    // The as bool? test only succeeds for a boxed bool. A string "true" or a
                    // number therefore yields false rather than throwing.
                    bool addsToVip = (dictionary.ContainsKey("AddsToVIP") && (dictionary["AddsToVIP"] as bool?) != null) ? ((bool) dictionary["AddsToVIP"]) : false;
                    List<Condition> conditions = this.GetOptionalConditionsData(dictionary);
                    bool skipToBuyPage = (dictionary.ContainsKey("SkipToBuyPage") && (dictionary["SkipToBuyPage"] as bool?) != null) ? ((bool) dictionary["SkipToBuyPage"]) : false;
                    // Enum.Parse is case sensitive here and throws on a name that SaleActionType
                    // does not define. A missing SaleAction means Standard.
                    SaleActionType overrideSaleAction = dictionary.ContainsKey("SaleAction") ? ((SaleActionType) Enum.Parse(typeof(SaleActionType), dictionary["SaleAction"] as string)) : SaleActionType.Standard;
                    string saleBannerURL = dictionary.ContainsKey("SaleBannerURL") ? (dictionary["SaleBannerURL"] as string) : string.Empty;
                    List<SaleConfigOption> tableSummary = new List<SaleConfigOption>();
                    // Each Table row contributes a weight and a percentage, taken from its Weight
                    // and PercentExtraCredits keys. Both keys are required on every row.
                    if (dictionary.ContainsKey("Table"))
                    {
                        List<object> tableEntries = dictionary["Table"] as List<object>;
                        using (List<object>.Enumerator enumerator = tableEntries.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                object current = enumerator.Current;
                                SaleConfigOption item = new SaleConfigOption();
                                Dictionary<string, object> dictionary2 = current as Dictionary<string, object>;
                                item.Weight = Convert.ToInt32(dictionary2["Weight"]);
                                item.PercentageDiscount = Convert.ToDouble(dictionary2["PercentExtraCredits"]);
                                tableSummary.Add(item);
                            }
                        }
                    }
                    List<IModuleDataObject> moduleData = new List<IModuleDataObject>();
                    // Grant entries that are not maps are skipped. Count is read as a 64-bit
                    // value. A ResourceDataObject is attached only when at least one resource was
                    // read, so an empty grant list adds nothing.
                    if (dictionary.ContainsKey("ResourceGrant"))
                    {
                        List<Engine.Resource> resources = new List<Engine.Resource>();
                        List<object> resourceGrants = dictionary["ResourceGrant"] as List<object>;
                        foreach (object grantEntry in resourceGrants)
                        {
                            Dictionary<string, object> grant = grantEntry as Dictionary<string, object>;
                            if (grant != null)
                            {
                                Engine.Resource resource = new Engine.Resource {
                                    Name = grant["Name"] as string,
                                    Count = Convert.ToInt64(grant["Count"])
                                };
                                resources.Add(resource);
                            }
                        }
                        if (resources.Count > 0)
                        {
                            moduleData.Add(new ResourceDataObject { Resources = resources });
                        }
                    }
                    // The three spans built above are passed in the order duration, cool-down,
                    // lobby dialog cool-down.
                    SaleManager.Instance.AddSale(new Sale(name, titleGraphic, priority, percentExtraCredits, moduleData, conditions, new TimeSpan(hours, (int) minutes, (int) seconds), new TimeSpan(coolDownHours, (int) coolDownMinutes, (int) coolDownSeconds), new TimeSpan(lobbyDialogCoolDownHours, (int) lobbyDialogCoolDownMinutes, (int) lobbyDialogCoolDownSeconds), addsToVip, tableSummary, overrideSaleAction, saleBannerURL, skipToBuyPage));
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the special offers, but only when SpecialOffers is a list. Entries missing Name or
    /// PercentExtraCredits are skipped. Trigger and Package are looked up without a check, so an
    /// entry lacking either throws. CoolDown uses the same fractional-hours split as sales and
    /// defaults to 0; Duration and OfferVersion are whole numbers that default to 0.
    /// </summary>
    private void ParseSpecialOffers(Dictionary<string, object> purchaseConfig)
    {
        List<object> list = this.GetOptionalListObjectData(purchaseConfig, "SpecialOffers", false);
        if (list != null)
        {
            SpecialOfferManager.Instance.ResetOffers();
            foreach (object offerEntry in list)
            {
                Dictionary<string, object> dictionary = offerEntry as Dictionary<string, object>;
                if (((dictionary != null) && dictionary.ContainsKey("Name")) && dictionary.ContainsKey("PercentExtraCredits"))
                {
                    string name = dictionary["Name"] as string;
                    float creditsBonus = Convert.ToSingle(dictionary["PercentExtraCredits"]);
                    double coolDown = this.GetOptionalDoubleData(dictionary, "CoolDown", 0.0);
                    int offerVersion = this.GetOptionalIntData(dictionary, "OfferVersion", 0);
                    int duration = this.GetOptionalIntData(dictionary, "Duration", 0);
                    int coolDownHours = (int) coolDown;
                    double coolDownMinutes = (coolDown - coolDownHours) * 60.0;
                    double coolDownSeconds = (coolDownMinutes - ((int) coolDownMinutes)) * 60.0;
                    string imageURL = this.GetOptionalStringData(dictionary, "ImageURL");
                    string prefabOverride = this.GetOptionalStringData(dictionary, "PrefabOverride");
                    string oldPriceFormat = this.GetOptionalStringData(dictionary, "OldPriceFormat");
                    string newPriceFormat = this.GetOptionalStringData(dictionary, "NewPriceFormat");
                    List<Condition> conditions = this.GetOptionalConditionsData(dictionary);
                    bool ignoreVipLogic = this.GetOptionalBooleanData(dictionary, "IgnoreVIPLogic");
                    Trigger trigger = Trigger.ParseTrigger(dictionary["Trigger"]);
                    string targetPackage = dictionary["Package"] as string;
                    List<IModuleDataObject> moduleData = new List<IModuleDataObject>();
                    if (dictionary.ContainsKey("ResourceGrant"))
                    {
                        List<Engine.Resource> resources = new List<Engine.Resource>();
                        List<object> resourceGrants = dictionary["ResourceGrant"] as List<object>;
                        foreach (object grantEntry in resourceGrants)
                        {
                            Dictionary<string, object> grant = grantEntry as Dictionary<string, object>;
                            if (grant != null)
                            {
                                Engine.Resource resource = new Engine.Resource {
                                    Name = grant["Name"] as string,
                                    Count = Convert.ToInt64(grant["Count"])
                                };
                                resources.Add(resource);
                            }
                        }
                        if (resources.Count > 0)
                        {
                            moduleData.Add(new ResourceDataObject { Resources = resources });
                        }
                    }
                    // A package name containing "auto_", in any letter case, is accepted without
                    // looking it up. Any other name must exist in the packages loaded by
                    // ParsePackages. Offers with a missing or unknown package are logged and
                    // dropped, and the remaining offers are still added.
                    if (string.IsNullOrEmpty(targetPackage) || (!targetPackage.ToLower().Contains("auto_") && (PlatformConstants.PurchaseManager.GetPackageByName(targetPackage) == null)))
                    {
                        Debug.LogError("Invalid package name specified for special offer: " + targetPackage);
                    }
                    else
                    {
                        SpecialOfferManager.Instance.AddOffer(new SpecialOffer(name, imageURL, creditsBonus, moduleData, conditions, trigger, targetPackage, prefabOverride, oldPriceFormat, newPriceFormat, ignoreVipLogic, new TimeSpan(coolDownHours, (int) coolDownMinutes, (int) coolDownSeconds), duration, offerVersion));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the events only when Events is a list, then adds each entry directly to the Events
    /// collection. Each entry is treated as a map and must have Name, ImageURL and FontColor. All
    /// other fields are optional, and CoolDown is in minutes.
    /// </summary>
    private void ParseGameEvents(Dictionary<string, object> gameConfig)
    {
        List<object> list = this.GetOptionalListObjectData(gameConfig, "Events", false);
        if (list != null)
        {
            GameEventManager.Instance.ResetEvents();
            foreach (object eventEntry in list)
            {
                Dictionary<string, object> dictionary = eventEntry as Dictionary<string, object>;
                string name = dictionary["Name"] as string;
                string imageURL = dictionary["ImageURL"] as string;
                Color fontColor = Util.HexToColor(dictionary["FontColor"] as string);
                string comingSoon = this.GetOptionalStringData(dictionary, "ComingSoon");
                string startNotifTitle = this.GetOptionalStringData(dictionary, "StartNotifTitle");
                string startNotifSubtitle = this.GetOptionalStringData(dictionary, "StartNotifSubtitle");
                List<Condition> conditions = this.GetOptionalConditionsData(dictionary);
                List<Modifier> modifiers = this.GetOptionalModifierData(dictionary);
                int priority = this.GetOptionalIntData(dictionary, "Priority", 0);
                TimeSpan cooldown = this.GetOptionalCooldownInMinutesTimeSpan(dictionary);
                bool useCountdownTimer = this.GetOptionalBooleanData(dictionary, "UseCountdownTimer");
                string overrideDialogPrefab = this.GetOptionalStringData(dictionary, "OverrideDialogPrefab");
                string overrideDialogClass = this.GetOptionalStringData(dictionary, "OverrideDialogClass");
                Dictionary<string, object> overrideDialogData = this.GetOptionalDictionaryData(dictionary, "OverrideDialogData");
                GameEventManager.Instance.Events.Add(new GameEvent(name, imageURL, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers, priority, cooldown, useCountdownTimer, overrideDialogPrefab, overrideDialogClass, overrideDialogData));
            }
        }
    }

    /// <summary>
    /// Builds a fresh settings object that replaces the previous one on MailboxManager.
    /// MaxActiveLocalItems defaults to 3, and a missing Options key gives no options.
    /// </summary>
    private void ParseLocalMailbox(Dictionary<string, object> gameConfig)
    {
        Dictionary<string, object> optionalDictionaryData = this.GetOptionalDictionaryData(gameConfig, "LocalMailBox");
        if (optionalDictionaryData != null)
        {
            LocalMailboxSettings settings = new LocalMailboxSettings();
            settings.Conditions = this.GetOptionalConditionsData(optionalDictionaryData);
            int maxActiveLocalItems = this.GetOptionalIntData(optionalDictionaryData, "MaxActiveLocalItems", 3);
            settings.MaxActiveLocalItems = maxActiveLocalItems;
            List<object> list = this.GetOptionalListObjectData(optionalDictionaryData, "Options", true);
            List<LocalMailOption> localMailOptions = new List<LocalMailOption>();
            foreach (object optionEntry in list)
            {
                // FromConfig is called twice per entry: the first call only tests for null, and
                // the result of the second call is the one stored. Options that FromConfig rejects
                // are left out.
                if (LocalMailOption.FromConfig(optionEntry as Dictionary<string, object>) != null)
                {
                    localMailOptions.Add(LocalMailOption.FromConfig(optionEntry as Dictionary<string, object>));
                }
            }
            settings.LocalMailOptions = localMailOptions;
            // Null when LimitedTimeOfferImageURL is absent.
            string str = this.GetOptionalStringData(optionalDictionaryData, "LimitedTimeOfferImageURL");
            settings.LimitedTimeOfferImageURL = str;
            MailboxManager.Instance.LocalMailBoxSettings = settings;
        }
    }

    /// <summary>
    /// When the manager has no list yet, one is created from this config. Otherwise each entry is
    /// appended to the existing list, so applying the config again adds the same events a second
    /// time. Entries are built from config without a null check on the result.
    /// </summary>
    private void ParseSweepstakes(Dictionary<string, object> gameConfig)
    {
        List<object> list = this.GetOptionalListObjectData(gameConfig, "Sweepstakes", false);
        if (list != null)
        {
            if (SweepstakesMananger.Instance.Sweepstakes == null)
            {
                List<SweepstakesEvent> sweepstakes = new List<SweepstakesEvent>();
                foreach (object sweepstakesEntry in list)
                {
                    SweepstakesEvent item = SweepstakesEvent.BuildFromConfig(sweepstakesEntry as Dictionary<string, object>);
                    sweepstakes.Add(item);
                }
                SweepstakesMananger.Instance.Sweepstakes = sweepstakes;
            }
            else
            {
                foreach (object sweepstakesEntry in list)
                {
                    SweepstakesEvent sweepstakesEvent = SweepstakesEvent.BuildFromConfig(sweepstakesEntry as Dictionary<string, object>);
                    SweepstakesMananger.Instance.Sweepstakes.Add(sweepstakesEvent);
                }
            }
        }
    }

    private void ParseFeatureEvents(Dictionary<string, object> gameConfig)
    {
        Dictionary<string, object> optionalDictionaryData = this.GetOptionalDictionaryData(gameConfig, "FeatureEvents");
        if (optionalDictionaryData != null)
        {
            // MaxRunningEvents is required and is read without a check.
            GameEventManager.Instance.PromotionQueueManager.MaxRunningEvents = Convert.ToInt32(optionalDictionaryData["MaxRunningEvents"]);
            // The queues and events of a config loaded before are replaced, not added to.
            GameEventManager.Instance.PromotionQueueManager.Queues.Clear();
            GameEventManager.Instance.PromotionEvents.Clear();
            List<object> list = this.GetOptionalListObjectData(optionalDictionaryData, "FeatureEventsQueues", false);
            foreach (object queueEntry in list)
            {
                Dictionary<string, object> queueData = queueEntry as Dictionary<string, object>;
                PromotionEventQueue queue = new PromotionEventQueue(queueData);
                GameEventManager.Instance.AddQueue(queue);
            }
            // Queues are registered before the promotion events are parsed and added.
            List<object> gameEvents = this.GetOptionalListObjectData(optionalDictionaryData, "PromotionEvents", false);
            this.ParseRocketEventsFromConfig(gameEvents);
        }
    }

    /// <summary>
    /// Turns each entry into one of three event kinds. An entry with a Promotion map becomes a
    /// PromotionEvent built from that map and the whole entry. An entry with a Sweepstakes key
    /// becomes a PromotionEvent with an empty Promotion and no top-bar updates. Anything else
    /// becomes a plain GameEvent with the countdown off and no dialog overrides. Promotion is
    /// checked first, so an entry with both keys is treated as a promotion.
    /// </summary>
    private void ParseRocketEventsFromConfig(List<object> gameEvents)
    {
        if (gameEvents != null)
        {
            foreach (object eventEntry in gameEvents)
            {
                Dictionary<string, object> dictionary = eventEntry as Dictionary<string, object>;
                string name = dictionary["Name"] as string;
                string imageURL = dictionary["ImageURL"] as string;
                Color fontColor = Util.HexToColor(dictionary["FontColor"] as string);
                string comingSoon = this.GetOptionalStringData(dictionary, "ComingSoon");
                string startNotifTitle = this.GetOptionalStringData(dictionary, "StartNotifTitle");
                string startNotifSubtitle = this.GetOptionalStringData(dictionary, "StartNotifSubtitle");
                List<Condition> conditions = this.GetOptionalConditionsData(dictionary);
                List<Modifier> modifiers = this.GetOptionalModifierData(dictionary);
                string targetedMachine = this.GetOptionalStringData(dictionary, "TargetedMachine");
                string buyPackageName = this.GetOptionalStringData(dictionary, "BuyActionPackage");
                int priority = this.GetOptionalIntData(dictionary, "Priority", 0);
                // CoolDown is in minutes here, as for game events.
                TimeSpan cooldown = this.GetOptionalCooldownInMinutesTimeSpan(dictionary);
                bool useCountdownTimer = this.GetOptionalBooleanData(dictionary, "UseCountdownTimer");
                if (dictionary.ContainsKey("Promotion"))
                {
                    Dictionary<string, object> rocketData = dictionary["Promotion"] as Dictionary<string, object>;
                    bool useTopBarCurrencyUpdates = false;
                    if (dictionary.ContainsKey("UsesTopBar"))
                    {
                        // UsesTopBar is read only for promotion entries and is false when absent.
                        useTopBarCurrencyUpdates = Convert.ToBoolean(dictionary["UsesTopBar"]);
                    }
                    Promotion promotion = new Promotion(rocketData, dictionary);
                    PromotionEvent promotionEvent = new PromotionEvent(name, imageURL, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers, priority, cooldown, useCountdownTimer, targetedMachine, buyPackageName, promotion, useTopBarCurrencyUpdates);
                    GameEventManager.Instance.AddEvent(promotionEvent);
                }
                else if (dictionary.ContainsKey("Sweepstakes"))
                {
                    Promotion promotion2 = new Promotion();
                    PromotionEvent sweepstakesEvent = new PromotionEvent(name, imageURL, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers, priority, cooldown, useCountdownTimer, targetedMachine, buyPackageName, promotion2, false);
                    GameEventManager.Instance.AddEvent(sweepstakesEvent);
                }
                else
                {
                    GameEvent event4 = new GameEvent(name, imageURL, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers, priority, cooldown, false, string.Empty, string.Empty, null);
                    GameEventManager.Instance.AddEvent(event4);
                }
            }
        }
    }

    private void ParseMachineEvents(Dictionary<string, object> gameConfig)
    {
        // Forwards the section only when it is a map; any other value is ignored.
        Dictionary<string, object> config = !gameConfig.ContainsKey("MachineEvents") ? null : (gameConfig["MachineEvents"] as Dictionary<string, object>);
        if (config != null)
        {
            MachineEventManager.Instance.ParseConfig(config);
        }
    }

    private void ParseStartingResources(Dictionary<string, object> gameConfig)
    {
        // The raw list is handed to UserManager, which does the parsing.
        List<object> startingResourcesData = gameConfig["StartingResources"] as List<object>;
        UserManager.Instance.SetStartingResources(startingResourcesData);
    }

    private void ParseHotSeatConfig(Dictionary<string, object> gameConfig)
    {
        HotSeatManager.Instance.ParseConfig(gameConfig["HotSeatConfig"] as Dictionary<string, object>);
    }

    /// <summary>
    /// RandomChallenges is a top-level key, but it is read only here, so it takes effect only in a
    /// config that also has Challenges.
    /// </summary>
    private void ParseChallenges(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["Challenges"] as List<object>;
        ChallengeManager.Instance.SetChallenges(Challenge.ParseChallenges(data), true);
        if (gameConfig.ContainsKey("RandomChallenges"))
        {
            Dictionary<string, object> dictionary = gameConfig["RandomChallenges"] as Dictionary<string, object>;
            ChallengeManager.Instance.SetRandomChallengesData(dictionary);
        }
    }

    private void ParsePiggyBanks(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["PiggyBanks"] as List<object>;
        PiggyBankManager.Instance.ParsePiggyBanks(data);
    }

    private void ParseAdConfig(Dictionary<string, object> gameConfig)
    {
        // Only RewardedVideoAmount is read from AdConfig, and only when that key exists. Otherwise
        // the current default reward is kept.
        Dictionary<string, object> dictionary = gameConfig["AdConfig"] as Dictionary<string, object>;
        if (dictionary != null)
        {
            if (dictionary.ContainsKey("RewardedVideoAmount"))
            {
                AdManager.Instance.DefaultVideoAdReward = this.GetOptionalIntData(dictionary, "RewardedVideoAmount", 0);
                Debug.Log("RewardedVideoAmount from remote config: " + AdManager.Instance.DefaultVideoAdReward);
            }
        }
    }

    private void ParseNotifications(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["Notifications"] as List<object>;
        // Replaces the notification configs with those parsed from this list.
        IncentiveManager.Instance.NotificationConfigs = NotificationConfig.ParseNotificationConfigs(data);
    }

    /// <summary>
    /// Campaign must be a map with a Stages key, or the lookup throws.
    /// </summary>
    private void ParseCampaign(Dictionary<string, object> gameConfig)
    {
        Dictionary<string, object> dictionary = gameConfig["Campaign"] as Dictionary<string, object>;
        StageManager.Instance.SetStages(Stage.ParseStages(dictionary["Stages"] as List<object>));
    }

    private void ParseLobbyCarousel(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["LobbyCarousel"] as List<object>;
        LobbyCarouselManager.Instance.ParseLobbyCarousel(data);
    }

    private void ParseBuyCreditsOverrideBanner(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["BuyCreditsOverrideBanner"] as List<object>;
        VIPDeluxePurchaseDialog.ParseOverrideBanner(data);
    }

    private void ParseRetentionFeatures(Dictionary<string, object> gameConfig)
    {
        Dictionary<string, object> data = gameConfig["RetentionFeatures"] as Dictionary<string, object>;
        ConfigManager.Instance.ParseRetentionFeatures(data);
    }

    private void ParseExtraLobbyCards(Dictionary<string, object> gameConfig)
    {
        List<object> data = gameConfig["ExtraLobbyCards"] as List<object>;
        ConfigManager.Instance.ParseExtraLobbyCards(data);
    }

    /// <summary>
    /// Clears both purchase tables and rebuilds them. "Credits" always gets rounding data from the
    /// required keys BaseCreditsPerDollar and RoundCreditsFactor. Each name in AdditionalCurrencies
    /// then gets its own data, falling back to the credit values for any key it lacks. For example,
    /// "Gems" reads BaseGemsPerDollar and RoundGemsFactor.
    /// </summary>
    private void ParsePackages(Dictionary<string, object> purchaseConfig)
    {
        PurchaseUtils.CurrencyRoundingData.Clear();
        PurchaseUtils.PackageDataObjects.Clear();
        List<object> list = this.GetOptionalListObjectData(purchaseConfig, "AdditionalCurrencies", true);
        PurchaseUtils.RoundingData data = new PurchaseUtils.RoundingData((float) Convert.ToSingle(purchaseConfig["BaseCreditsPerDollar"]), (float) Convert.ToSingle(purchaseConfig["RoundCreditsFactor"]));
        PurchaseUtils.CurrencyRoundingData.Add("Credits", data);
        foreach (object obj2 in list)
        {
            // Names that are not strings are skipped.
            string key = obj2 as string;
            if (key != null)
            {
                float num = purchaseConfig.ContainsKey("Base" + key + "PerDollar") ? Convert.ToSingle(purchaseConfig["Base" + key + "PerDollar"]) : data.BaseCreditsPerDollar;
                float num2 = purchaseConfig.ContainsKey("Round" + key + "Factor") ? Convert.ToSingle(purchaseConfig["Round" + key + "Factor"]) : data.RoundCreditsFactor;
                PurchaseUtils.CurrencyRoundingData.Add(key, new PurchaseUtils.RoundingData(num, num2));
            }
        }
        // InitPackages runs only when Packages exists. Without it, the package table stays empty
        // after the clear above and InitPackages is not called.
        if (purchaseConfig.ContainsKey("Packages"))
        {
            List<object> list2 = purchaseConfig["Packages"] as List<object>;
            foreach (object obj3 in list2)
            {
                Dictionary<string, object> packageInfo = obj3 as Dictionary<string, object>;
                if (packageInfo != null)
                {
                    // Package entries that are not maps or have no string Name are skipped. The
                    // whole entry map is passed to the data object.
                    string str2 = packageInfo["Name"] as string;
                    if (str2 != null)
                    {
                        PurchasePackageDataObject packageData = new PurchasePackageDataObject(packageInfo);
                        PurchaseUtils.PackageDataObjects.Add(str2, packageData);
                    }
                }
            }
            PlatformConstants.PurchaseManager.InitPackages();
        }
    }

    /// <summary>
    /// Registers a display set for one purchase page. When the page key is absent, nothing is
    /// registered. When it is present but not a list, an empty set is registered. Each entry is
    /// treated as a map with a required Name; Priority defaults to 0, and BadgeText is read only
    /// for SalePage.
    /// </summary>
    private void ParseDisplaySet(Dictionary<string, object> purchaseConfig, string pageName)
    {
        if (purchaseConfig.ContainsKey(pageName))
        {
            List<object> list = purchaseConfig[pageName] as List<object>;
            List<DisplayPackage> list2 = new List<DisplayPackage>();
            if (list != null)
            {
                foreach (object obj2 in list)
                {
                    Dictionary<string, object> dictionary = obj2 as Dictionary<string, object>;
                    string name = dictionary["Name"] as string;
                    string badgeText = string.Empty;
                    if (pageName.Equals("SalePage"))
                    {
                        badgeText = dictionary.ContainsKey("BadgeText") ? (dictionary["BadgeText"] as string) : string.Empty;
                    }
                    int priority = this.GetOptionalIntData(dictionary, "Priority", 0);
                    List<Condition> conditions = this.GetOptionalConditionsData(dictionary);
                    list2.Add(new DisplayPackage(name, priority, conditions, badgeText));
                }
            }
            PlatformConstants.PurchaseManager.AddPageDisplaySet(pageName, new PackageDisplaySet(list2));
        }
    }

    /// <summary>
    /// Applies the current ExperimentOverrides and FTUE limits to the user and to GameConfig. It
    /// should run after PopulateConfigData has filled them. The user's experiment map is replaced
    /// first, so experiments set earlier are not carried over.
    /// </summary>
    public void UpdateGameFromConfig()
    {
        UserManager.Instance.Experiments = new Dictionary<string, ExperimentData>();
        UserManager.Instance.SetExperimentValues(this.ExperimentOverrides);
        // A conflict between these two experiments is only logged. Both values are still passed on
        // below.
        if ((UserManager.Instance.GetExperiment("BBSEconTest") > 0) && (UserManager.Instance.GetExperiment("BonusWheelHourlyProgress") > 0))
        {
            Debug.LogError("You cannot have both BBSEconTest and BonusWheelHourlyProgress on at the same time.");
        }
        // Exactly these four experiment values are handed to GameConfig.
        Dictionary<string, int> val = new Dictionary<string, int> {
            { 
                "BBSEconTest",
                UserManager.Instance.GetExperiment("BBSEconTest")
            },
            { 
                "BonusWheelHourlyProgress",
                UserManager.Instance.GetExperiment("BonusWheelHourlyProgress")
            },
            { 
                "ProgressiveEconomy",
                UserManager.Instance.GetExperiment("ProgressiveEconomy")
            },
            { 
                "Bets",
                UserManager.Instance.GetExperiment("Bets")
            }
         };
        GameConfig.Instance.SetExperimentValues(val);
        GameConfig.Instance.MaxFtueSeedsSpins = MaxFtueSpins;
        GameConfig.Instance.MaxFtueSeedsCredits = MaxFtueCredits;
        // A variant of 0 leaves the achievement variants as they are. Any other value is applied
        // to both the achievement variants and the group-reward variants.
        int variant = UserManager.Instance.GetExperiment("HRAchievementBalance");
        if (variant != 0)
        {
            GameConfig.Instance.AchievementVariants.SetVariant(variant);
            GameConfig.Instance.AchievementGroupRewardVariants.SetVariant(variant);
        }
        // Bundle experiments come from the user's last bundle config, not from this config.
        Util.SetBundleExperiments(UserManager.Instance.User.LastBundleConfig);
        if (UserManager.Instance.HasExperiment("Levels"))
        {
            GameConfig.Instance.LevelVariants.SetVariant(UserManager.Instance.GetExperiment("Levels"));
        }
        if (UserManager.Instance.HasExperiment("WheelRewardPayouts"))
        {
            GameConfig.Instance.WheelRewardPayoutVariants.SetVariant(UserManager.Instance.GetExperiment("WheelRewardPayouts"));
        }
        // GameConfig and HypeTest both target the same variant set. When both exist, HypeTest is
        // applied second.
        if (UserManager.Instance.HasExperiment("GameConfig"))
        {
            GameConfig.Instance.ManagedGameConfigVariants.SetVariant(UserManager.Instance.GetExperiment("GameConfig"));
        }
        if (UserManager.Instance.HasExperiment("HypeTest"))
        {
            GameConfig.Instance.ManagedGameConfigVariants.SetVariant(UserManager.Instance.GetExperiment("HypeTest"));
        }
        // A bet multiplier of zero or less is reset to 1 before the level and config-dependent
        // user data are refreshed.
        if (UserManager.Instance.User.BetMultiplier <= 0)
        {
            UserManager.Instance.User.BetMultiplier = 1;
        }
        UserManager.Instance.User.UpdateLevel();
        UserManager.Instance.UpdateUserWithConfigData();
    }

    /// <summary>
    /// Reads the FTUE limits from the FTUERequirements map. For each key, -1 from the helper means
    /// not set. MaxFtueSpins and MaxFtueCredits then keep their current static values, and the
    /// ConfigManager fields take the matching static fallbacks instead. Those fallbacks are all -1,
    /// except MaxFtueSpins, which starts at 150.
    /// </summary>
    private void ParseFtueRequirements(Dictionary<string, object> gameConfig)
    {
        int maxFtueSpins = Util.GetIntFromObjectByString(gameConfig, "MaxFtueSpins");
        MaxFtueSpins = (maxFtueSpins == -1) ? MaxFtueSpins : maxFtueSpins;
        int maxFtueCredits = Util.GetIntFromObjectByString(gameConfig, "MaxFtueCredits");
        MaxFtueCredits = (maxFtueCredits == -1) ? MaxFtueCredits : maxFtueCredits;
        int minFtueBalance = Util.GetIntFromObjectByString(gameConfig, "MinFtueBalance");
        ConfigManager.Instance.MinFtueCredits = (minFtueBalance == -1) ? MinFtueCredits : minFtueBalance;
        int ftueDays = Util.GetIntFromObjectByString(gameConfig, "Days");
        // The config key for the day count is "Days".
        ConfigManager.Instance.FtueDays = (ftueDays == -1) ? FtueDays : ftueDays;
        int ftueWinCap = Util.GetIntFromObjectByString(gameConfig, "FtueWinCap");
        ConfigManager.Instance.FtueCap = (ftueWinCap == -1) ? FtueCap : ftueWinCap;
        // FtueLevelCap is stored as the raw map, or null when absent.
        ConfigManager.Instance.FtueLevelCap = gameConfig.ContainsKey("FtueLevelCap") ? (gameConfig["FtueLevelCap"] as Dictionary<string, object>) : null;
        int ftueUserLevel = Util.GetIntFromObjectByString(gameConfig, "FtueUserLevel");
        ConfigManager.Instance.FtueUserLevel = (ftueUserLevel == -1) ? FtueLevel : ftueUserLevel;
    }

    /// <summary>
    /// Each limit is -1 when its key is absent. The values are read from the BlackListTime map, not
    /// from the top level.
    /// </summary>
    private void ParseBlackListTime(Dictionary<string, object> values)
    {
        IncentiveManager.Instance.BlackListTimeMin = values.ContainsKey("BlackListTimeMin") ? Convert.ToInt32(values["BlackListTimeMin"]) : -1;
        IncentiveManager.Instance.BlackListTimeMax = values.ContainsKey("BlackListTimeMax") ? Convert.ToInt32(values["BlackListTimeMax"]) : -1;
    }

    /// <summary>
    /// Defaults to 150. Config values replace it unless they are -1, and UpdateGameFromConfig
    /// copies it into GameConfig. It is static, so the value is shared by every RemoteConfig
    /// instance and kept across loads.
    /// </summary>
    public static int MaxFtueSpins = 150;

    /// <summary>
    /// These defaults of -1 are written into ConfigManager when FTUERequirements lacks the matching
    /// key. Only MaxFtueCredits is ever changed by config; the other four keep -1.
    /// </summary>
    public static int MaxFtueCredits = -1;
    public static int MinFtueCredits = -1;
    public static int FtueDays = -1;
    public static int FtueCap = -1;
    public static int FtueLevel = -1;
}
