/*
 * Collects analytics events for the game and sends them to a Snowplow collector, while keeping
 * attribution, ad-source, feature-name and server-time values in the current user's Strings map
 * and Stats. Callers reach the single object through Instance and call Init once to build the
 * shared static tracker and emitter; after that they call LogEvent and the session methods.
 * LogEvent stamps each event with local and UTC times and puts it on the static EventQueue.
 * ClearEventQueue then drains the queue through InternalLogEvent, which copies the payload, adds
 * context fields chosen by table and tracks the result under a table-specific schema. Spin and
 * free-spin results are held in two dictionaries and sent as size-bounded batch events when the
 * Clear…HeartbeatStatsData methods run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SnowplowTracker;
using SnowplowTracker.Emitters;
using SnowplowTracker.Enums;
using SnowplowTracker.Payloads;
using System.IO;
using AmplitudeNS.MiniJSON;
using SnowplowTracker.Events;
using System;

public class DravomexStatManager {
    static DravomexStatManager instance;

    /// <summary>
    /// Shared across all uses and null until SetupTracker builds it; ClearEventQueue sends nothing
    /// while it is null, so events logged before Init stay queued.
    /// </summary>
    public static Tracker tracker;
    static IEmitter emitter;
    /// <summary>
    /// Init does nothing once either flag is true, so the tracker and emitter are set up at most
    /// once through Init.
    /// </summary>
    public bool Initialized = false;
    public bool InitializedByLoad = false;
    public Subject UserSubject;

    /// <summary>
    /// Holds one entry per spin under keys "Spin_0", "Spin_1" and so on, each value a JSON string
    /// of that spin's fields; ClearSpinHeartbeatStatsData sends and empties it.
    /// </summary>
    private Dictionary<string, object> spinHeartbeatStats = new Dictionary<string, object>();
    private Dictionary<string, object> freespinHeartbeatStats = new Dictionary<string, object>();
    private DravomexStatManager() { }

    public static string TRACKER_URI = "trackerUri";
    public static string TRACKER_PROTO = "trackerProto";       
    public static string TRACKER_TYPE = "trackerType"; 

    static string settingsPath = Path.Combine(Application.persistentDataPath, "snowplow_settings.dict");

    public static double SESSION_TIMEOUT = 30;

    public static string trackerProdUri = "analytics-pipeline.example";

    private static string ADSOURCE = "adSource";
    private static string GAMELOCATION = "gameLocation";
    private static string ACQUISITION_SOURCE = "acquisition_source";
    private static string ROCKET_ID = "rocket_id";
    private static string ADJUST_ID = "adjust_id";
    /// <summary>
    /// Prefix for per-machine keys in the user's Strings map; for machine "m1" the feature name is
    /// stored under "featureName_m1".
    /// </summary>
    private static string FEATURENAME = "featureName_";

    /// <summary>
    /// Creates the object on first access; the private constructor leaves this property as the only
    /// way to get one.
    /// </summary>
    public static DravomexStatManager Instance {
        get {
            if (instance == null) {
                instance = new DravomexStatManager();
            }

           return instance;
        }
    }

    /// <summary>
    /// Stores the tracker name as acquisition source and the adid as Adjust id when present,
    /// refreshes the attribution tag and then logs an "attribution" event carrying the tracker name
    /// and campaign.
    /// </summary>
    public void AttributionChangedDelegate(com.adjust.sdk.AdjustAttribution attribution) {
        string attribution_source = string.Empty;
        string adid = string.Empty;
        string campaign_id = string.Empty;

        if (attribution.trackerName != null) {
            SetAcquisitionSource(attribution.trackerName);
            attribution_source = attribution.trackerName;
            UnityEngine.Debug.Log(("Attribution Changed to " + attribution.trackerName));
        }   
        if (attribution.adid != null) {
            adid = attribution.adid;
            SetAdjustId(attribution.adid);
        }

        if (attribution.campaign != null) {
            campaign_id = attribution.campaign;
        }
        bool forceNewAttributionTag = false;

        // The first callback only sets the flag, so an existing tag is kept (or one is created if
        // none exists); every later callback forces a fresh GUID tag.
        if (UserManager.Instance.User.HasFlag("Attribution_Tag")) {
            forceNewAttributionTag = true;
        } else {
            UserManager.Instance.User.SetFlag("Attribution_Tag");
        }
        GetAttributionTag(forceNewAttributionTag);
        // The tier-one context for this table reads GetAttributionTag(false), so the event carries
        // the tag chosen just above.
        LogEvent("attribution", "attribution", new Dictionary<string, object>() { { "value1", attribution_source }, { "value2", campaign_id } });
    }

    /// <summary>
    /// SetAdjustId stores an id only when none is stored yet, so the first adid reported by any
    /// callback is the one kept.
    /// </summary>
    public void SessionSuccessCallback(com.adjust.sdk.AdjustSessionSuccess sessionSuccessData) {
        if (sessionSuccessData.Adid != null) {
            SetAdjustId(sessionSuccessData.Adid);
            Debug.Log("Adid: " + sessionSuccessData.Adid);
        }

        UnityEngine.Debug.Log("AdJust Session success");
    }
    public void SessionFailureCallback(com.adjust.sdk.AdjustSessionFailure sessionFailureData) {

        if (sessionFailureData.Adid != null) {
            SetAdjustId(sessionFailureData.Adid);
            Debug.Log("AdJust Session failed: " + sessionFailureData.Adid);
        }

        UnityEngine.Debug.Log("AdJust Session failed");
    }


    /// <summary>
    /// A null or empty userId is passed on as an empty string; InitializedByLoad only records how
    /// the first successful call was made.
    /// </summary>
    public void Init(string userId, bool byLoad = false) {
        if (!Initialized && !InitializedByLoad) {
            Debug.Log("Emitter: Init DRAVOMEXStatsManager setuptracker");
            string userIdReal = string.Empty;
            if (!string.IsNullOrEmpty(userId)) {
                userIdReal = userId;
            }
            SetupTracker(userIdReal);
            Initialized = true;
            InitializedByLoad = byLoad;
        }
    }

    /// <summary>
    /// Builds an asynchronous HTTPS POST emitter with a dispatch frequency of 15 and queue-length
    /// and timeout limits of 40000, backed by an event store in the app's persistent data folder.
    /// </summary>
    void SetupTracker(string userId) {
        string REAL_TRACKER_DB_NAME = "snowplow_events.db";
        string REAL_TRACKER_DB_URI = string.Empty;
        REAL_TRACKER_DB_URI = Path.Combine(Application.persistentDataPath, REAL_TRACKER_DB_NAME);
        // The store path is turned into a connection string, e.g. "URI=file:" followed by the full
        // path to snowplow_events.db.
        REAL_TRACKER_DB_URI = "URI=file:" + REAL_TRACKER_DB_URI;
        int REAL_TRACK_DISPATCH_FREQ = 15;
        long FIXED_MAX_QUEUE_LENGTH = 40000;
        long EMITTER_TIMEOUT = 40000;

        // Http Related Settings
        string trackerUri = trackerProdUri;
        HttpProtocol protocol = HttpProtocol.HTTPS;
        HttpMethod method = HttpMethod.POST;
        Debug.Log("Emitter: creating a NEW emitter from SetupTracker in DravomexStatManager");
        emitter = new AsyncEmitter(trackerUri, protocol, method, REAL_TRACK_DISPATCH_FREQ, FIXED_MAX_QUEUE_LENGTH, EMITTER_TIMEOUT, REAL_TRACKER_DB_URI);

        // The tracker is built only while none exists, wired to the emitter created in this call.
        if (tracker == null) {
            Subject newSubject = new Subject();
            if (!string.IsNullOrEmpty(UserManager.Instance.User.RocketID)) {
                newSubject.SetNetworkUserId(UserManager.Instance.User.RocketID);
            }
            // The attribution tag doubles as the domain user id; GetAttributionTag(false) creates
            // and stores a tag if the user has none.
            newSubject.SetDomainUserId(GetAttributionTag(false));
            newSubject.SetUserId(userId);
            tracker = new Tracker(emitter, AdPlatformConstants.APP_NAME + "-Namespace", AdPlatformConstants.APP_NAME, newSubject, (Session)null, DevicePlatforms.Mobile, false);

            Debug.Log("Emitter: starting event tracking DravomexStatManager.SetupTracker");
            tracker.StartEventTracking();
        }
        Debug.Log("Triggering LogEvent: SetupTracker, TS: " + DateTime.UtcNow);  
        Log.SetLogLevel(3);  
    }

    /// <summary>
    /// Requires Init to have run first, since it calls the static tracker directly.
    /// </summary>
    public void SessionStart(bool IsNewSession, bool isFromResume = false) {
       
        tracker.StartEventTracking();
        Debug.Log("Emitter: starting event tracking DravomexStatManager.SessionStart");
        // The VIP tier index goes in as value1, so GetTierOneContextList keeps this value instead
        // of computing its own.
        if (IsNewSession == true) {
            VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
            int TierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);
            string value1 = TierIndex.ToString();
            LogEvent("session", "session", new Dictionary<string, object>() { { "value1", value1 } });
        } 
    }

    /// <summary>
    /// Sends an "install" event and an "ftue" gameplay event tagged with domain "install".
    /// </summary>
    public void NewInstall() {
        Debug.Log("New Install triggered");
        LogEvent("install", "install", null);
        LogEvent("gameplay", "ftue", new Dictionary<string, object>() { { "domain", "install" } });
    }

    /// <summary>
    /// Adds or overwrites, so the latest attribution tracker name wins.
    /// </summary>
    public void SetAcquisitionSource(string acquisitionSource) {
        Debug.Log("Setting Acquisition Source: " + acquisitionSource);
        if (!UserManager.Instance.User.Strings.ContainsKey(ACQUISITION_SOURCE)) {
            UserManager.Instance.User.Strings.Add(ACQUISITION_SOURCE, acquisitionSource);
        } else {
            UserManager.Instance.User.Strings[ACQUISITION_SOURCE] = acquisitionSource;
        }
    }

    /// <summary>
    /// Unlike the other setters, this one never overwrites an existing value.
    /// </summary>
    public void SetAdjustId(string adjustId) {
        Debug.Log("Setting Adjust Id: " + adjustId);
        if (!UserManager.Instance.User.Strings.ContainsKey(ADJUST_ID)) {
            UserManager.Instance.User.Strings.Add(ADJUST_ID, adjustId);
        } 
    }

    public void SetGameLocation (string gameLocation) {
        Debug.Log("Setting GameLocation: " + gameLocation);
        if (!UserManager.Instance.User.Strings.ContainsKey(GAMELOCATION)) {
            UserManager.Instance.User.Strings.Add(GAMELOCATION, gameLocation);
        } else {
            UserManager.Instance.User.Strings[GAMELOCATION] = gameLocation;
        }
    }

    /// <summary>
    /// Adds or overwrites the feature name stored under the machine's key.
    /// </summary>
    public void SetFeatureName(string featureName, string machine) {
        Debug.Log("Setting FeatureName: " + featureName);
        if (!UserManager.Instance.User.Strings.ContainsKey(FEATURENAME + machine))
        {
            UserManager.Instance.User.Strings.Add(FEATURENAME + machine, featureName);
        }
        else
        {
            UserManager.Instance.User.Strings[FEATURENAME + machine] = featureName;
        }
    }

    /// <summary>
    /// Returns an empty string when the machine has no stored feature name.
    /// </summary>
    public string GetFeatureName(string machine)
    {
        if (!UserManager.Instance.User.Strings.ContainsKey(FEATURENAME + machine))
        {
            return string.Empty;
        }
        else {
            return UserManager.Instance.User.Strings[FEATURENAME + machine];
        }
    }

    /// <summary>
    /// Runs through jackpot, watermark and match-x modifiers in that order, so a machine listed
    /// under more than one keeps the last; a machine in both a jackpot and a match-x modifier ends
    /// up as "match-x".
    /// </summary>
    public void InitFeatureNames() {
        List<JackpotMachine> prog_features = Modifier.GetAllActive<JackpotMachine>();
        foreach(JackpotMachine prog_feature in prog_features) {
            foreach (string machine in prog_feature.Machines) {
                SetFeatureName("progressive", machine);
            }
        }
        
        List<WatermarkBonusFeatureModifier> watermark_features = Modifier.GetAllActive<WatermarkBonusFeatureModifier>();
        foreach (WatermarkBonusFeatureModifier watermark in watermark_features) {
            foreach (string machine in watermark.Machines) {
                SetFeatureName("watermark", machine);
            }
        }

        List<MatchXBonusFeatureModifier> match_features = Modifier.GetAllActive<MatchXBonusFeatureModifier>();
        foreach (MatchXBonusFeatureModifier watermark in match_features) {
            foreach (string machine in watermark.Machines) {
                SetFeatureName("match-x", machine);
            }
        }
    }

    /// <summary>
    /// Stores serverTime and clears the "Server_Not_Sync" flag only when the network is up, the
    /// shutoff experiment is off, a value is given and that value is not later than the current UTC
    /// time.
    /// </summary>
    public void SetServerTime(DateTime? serverTime) {
        bool networkOff = !Util.NetworkAvailable();
        bool talvirioOff = UserManager.Instance.GetExperiment("TalvirioShutoff") == 1;

        // With no network or TalvirioShutoff on, the time is never stored and the out-of-sync flag is
        // set.
        if (networkOff || talvirioOff) {
            UserManager.Instance.User.SetFlag("Server_Not_Sync");
            return;
        } 

        // With no new value but a stored one, the stored time and the flag are both left as they
        // are.
        if (!serverTime.HasValue) {
            // If servertime wasn't updated and there is nothing stored, server is still not sync/not hit
            if (!UserManager.Instance.User.Stats.ServerTime.HasValue) {
                UserManager.Instance.User.SetFlag("Server_Not_Sync");
                return;
            }
            return;
        } 

        // Server is resyncing, grabbing server time from the past, we gotta keep playing so 
        // continue to just grab the local time from device + calculated offset
        if (DateTime.Compare(serverTime.Value.ToUniversalTime(), DateTime.UtcNow) > 0) {
            UserManager.Instance.User.SetFlag("Server_Not_Sync");
            return;
        }

        if (UserManager.Instance.User.Stats == null) {
            UserManager.Instance.User.Stats = new Engine.Stats();
        }
            
        // Written only after the future-time check, so a stored time is never ahead of the device
        // clock at the moment it was stored.
        UserManager.Instance.User.Stats.ServerTime = serverTime.Value;

        // Unsetting the flag if it has been previously set
        if (UserManager.Instance.User.HasFlag("Server_Not_Sync")){
            UserManager.Instance.User.UnsetFlag("Server_Not_Sync");
        }
    }

    /// <summary>
    /// Returns the stored time whatever the sync flag says; only the network or shutoff check makes
    /// it return null here.
    /// </summary>
    public DateTime? GetServerTime() {
        bool networkOff = !Util.NetworkAvailable();
        bool talvirioOff = UserManager.Instance.GetExperiment("TalvirioShutoff") == 1;

        if (networkOff || talvirioOff) {
            UserManager.Instance.User.SetFlag("Server_Not_Sync");
            return null;
        } 

        DateTime? ret = UserManager.Instance.User.Stats.ServerTime;
        if (ret != null) {
            return (ret.Value);
        } else {
            return null;
        }
    }

    public string GetGameLocation() {  
        if (UserManager.Instance.User.Strings.ContainsKey(GAMELOCATION)) {
            Debug.Log("DravomexStatManager GameLocation: " + UserManager.Instance.User.Strings[GAMELOCATION]);
            return UserManager.Instance.User.Strings[GAMELOCATION];
        }
        return string.Empty; 
    } 

    /// <summary>
    /// Keys are "AdUnit_" plus the unit name, e.g. unit "banner" is stored under "AdUnit_banner";
    /// an existing value is overwritten.
    /// </summary>
    public void AddSource(string adUnit, string source) {
        if (!UserManager.Instance.User.Strings.ContainsKey("AdUnit_" + adUnit)) {
            string unit = "AdUnit_" + adUnit;
            UserManager.Instance.User.Strings.Add(unit, source);
        } else {
            string unit = "AdUnit_" + adUnit;
            UserManager.Instance.User.Strings[unit] = source;
        }
    }

    /// <summary>
    /// Returns an empty string when no source is stored for the unit.
    /// </summary>
    public string GetAdSource(string adUnit) {
        if (UserManager.Instance.User.Strings.ContainsKey("AdUnit_" + adUnit)) {
            string unit = "AdUnit_" + adUnit;
            return UserManager.Instance.User.Strings[unit];
        }
        return string.Empty; 
    }

    /// <summary>
    /// Drains the queue before stopping tracking, so events that can be sent go out before tracking
    /// stops.
    /// </summary>
    public void SessionEnd() {
        ClearEventQueue();
        tracker.StopEventTracking();
    }

    /// <summary>
    /// Builds one spin's fields and stores them as a JSON string; "kingdom" is added only when the
    /// machine has a feature name.
    /// </summary>
    public void AppendSpinStatsData(double winMultiplier, string machine, double bet, double credits) {
        Dictionary<string, object> extra_props = new Dictionary<string, object>();
        extra_props.Add("wallet_size", credits);
        extra_props.Add("domain", machine);
        if (!string.IsNullOrEmpty(GetFeatureName(machine)))
        {
            extra_props.Add("kingdom", GetFeatureName(machine));

        }
        extra_props.Add("value1", bet);
        extra_props.Add("value3", winMultiplier);
        string propsString = Json.Serialize(extra_props);
        int size = spinHeartbeatStats.Count;
        // The key uses the current count, so after two appends the third is stored as "Spin_2";
        // the keys stay unique because the dictionary is only ever emptied all at once.
        spinHeartbeatStats.Add("Spin_" + size, propsString);
    }

    /// <summary>
    /// Same record as AppendSpinStatsData but with no "kingdom" field.
    /// </summary>
    public void AppendFreeSpinStatsData(double winMultiplier, string machine, double bet, double credits) {
        Dictionary<string, object> extra_props = new Dictionary<string, object>() { { "wallet_size", credits },
                                                                                    { "domain", machine },
                                                                                    { "value1", bet },
                                                                                    { "value3", winMultiplier }};
        string propsString = Json.Serialize(extra_props);
        int size = freespinHeartbeatStats.Count;
        freespinHeartbeatStats.Add("Spin_" + size, propsString);
    }

    /// <summary>
    /// Packs the stored spins into "spin_batch" gameplay events whose extra_properties is the JSON
    /// of a group of spin entries, starting a new group once the serialized group reaches 3000
    /// characters.
    /// </summary>
    public void ClearSpinHeartbeatStatsData() {
        if (spinHeartbeatStats.Count == 0) {
            return;
        }

        Dictionary<string, object> spin_orders = new Dictionary<string, object>();
        string spinBlob = string.Empty;
        foreach (KeyValuePair<string, object> spin in spinHeartbeatStats) {
            // The length is measured on the group before the current spin is added, so a sent
            // group can run past 3000 characters by up to one entry.
            spinBlob = Json.Serialize(spin_orders);
            if (spinBlob.Length < 3000) {
                spin_orders[spin.Key] = spin.Value;
            } else {
                Debug.Log("Spin Blob: " + spinBlob + ", String Length: " + spinBlob.Length);
                // Sends the full group, then starts the next group with the current spin so no
                // entry is skipped.
                LogEvent("gameplay", "spin_batch", new Dictionary<string, object>() { { "extra_properties", spinBlob } });
                spin_orders.Clear();
                spin_orders[spin.Key] = spin.Value;
            }
        }

        // Sends whatever is left after the loop; with fewer spins than the threshold this is the
        // only event sent.
        if (spin_orders.Count > 0) {
            spinBlob = Json.Serialize(spin_orders);
            Debug.Log("Spin Blob: " + spinBlob + ", String Length: " + spinBlob.Length);
            LogEvent("gameplay", "spin_batch", new Dictionary<string, object>() { { "extra_properties", spinBlob } });
            spin_orders.Clear();
        }
        // All stored spins are dropped here whether or not the events were tracked, since LogEvent
        // only queues them.
        spinHeartbeatStats.Clear();
    }

    /// <summary>
    /// Same batching as ClearSpinHeartbeatStatsData, sent as "freespin_batch" events.
    /// </summary>
    public void ClearFreeSpinHeartbeatStatsData() {
        if (freespinHeartbeatStats.Count == 0) {
            return;
        }

        Dictionary<string, object> spin_orders = new Dictionary<string, object>();
        string spinBlob = string.Empty;
        foreach (KeyValuePair<string, object> spin in freespinHeartbeatStats) {
            spinBlob = Json.Serialize(spin_orders);
            if (spinBlob.Length < 3000) {
                spin_orders[spin.Key] = spin.Value;
            } else {
                Debug.Log("Freespin Blob: " + spinBlob + ", String Length: " + spinBlob.Length);
                LogEvent("gameplay", "freespin_batch", new Dictionary<string, object>() { { "extra_properties", spinBlob } });
                spin_orders.Clear();
                spin_orders[spin.Key] = spin.Value;
            }
        }

        if (spin_orders.Count > 0) {
            spinBlob = Json.Serialize(spin_orders);
            Debug.Log("Freespin Blob: " + spinBlob + ", String Length: " + spinBlob.Length);
            LogEvent("gameplay", "freespin_batch", new Dictionary<string, object>() { { "extra_properties", spinBlob } });
            spin_orders.Clear();
        }
        freespinHeartbeatStats.Clear();
    }

    /// <summary>
    /// Returns the stored "AttributionTag", first writing a new GUID when none is stored or
    /// ForceNewAttribution is true.
    /// </summary>
    public string GetAttributionTag(bool ForceNewAttribution) {
        string newAttributionTag = string.Empty;

        if (!UserManager.Instance.User.Strings.ContainsKey("AttributionTag") |
           ForceNewAttribution) {
            newAttributionTag = Guid.NewGuid().ToString();
            if (UserManager.Instance.User.Strings.ContainsKey("AttributionTag")) {
                UserManager.Instance.User.Strings["AttributionTag"] = newAttributionTag;
            } else {
                UserManager.Instance.User.Strings.Add("AttributionTag", newAttributionTag);
            }
        }

        return UserManager.Instance.User.Strings["AttributionTag"];
    }

    /// <summary>
    /// Adds the fields every table shares: event and app identity, the three timestamps, device and
    /// user ids, wallet size and a fresh event_id GUID.
    /// </summary>
    void GetContextList(ref Dictionary<string, object> contextDict, string client_ts, string ts, DateTime? serverTime, string eventName) {
        contextDict.Add("event_name", eventName);
        contextDict.Add("app_name", AdPlatformConstants.APP_NAME);
        contextDict.Add("app_id", AdPlatformConstants.APP_ID);
        contextDict.Add("app_version", AdPlatformConstants.STATS_GAME_VERSION);
        contextDict.Add("local_ts", client_ts);
        contextDict.Add("device_ts", ts);
        if (serverTime != null) {
            // Server time is written as e.g. "2024-01-02T03:04:05Z" and is null when GetServerTime
            // returned nothing.
            contextDict.Add("server_ts", serverTime.Value.ToString("yyyy-MM-ddTHH:mm:ssZ"));

        } else {
            contextDict.Add("server_ts", null);
        }

        contextDict.Add("upload_ts", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        contextDict.Add("platform", "android");
        contextDict.Add("device_id", RocketAmplitude.Instance.getDeviceId());
        if (UserManager.Instance.User.Strings.ContainsKey(ADJUST_ID)) {
            string adjust = UserManager.Instance.User.Strings[ADJUST_ID];
            // The stored Adjust id is cut to its first 64 characters, so an 80-character id is
            // sent as its first 64.
            if (adjust.Length > 64) {
                contextDict.Add("idfv", adjust.Substring(0, 64));
            } else {
                contextDict.Add("idfv", adjust);
            }
        } else if (!string.IsNullOrEmpty(com.adjust.sdk.Adjust.getAdid())) {
            string adid = com.adjust.sdk.Adjust.getAdid();
            if (adid.Length > 64) {
                contextDict.Add("idfv", adid.Substring(0, 64));
            } else {
                contextDict.Add("idfv", adid);
            }
        }
        contextDict.Add("user_id", UserManager.Instance.User.UserID);
        if (!string.IsNullOrEmpty(UserManager.Instance.User.RocketID)) {
            contextDict.Add("rocket_id", UserManager.Instance.User.RocketID);
        }
        contextDict.Add("wallet_size", UserManager.Instance.User.Credits);
        contextDict.Add("event_id", Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Adds payer, device and OS fields for the tier-one tables; the OS string is cut to 17
    /// characters and the acquisition source to 64.
    /// </summary>
    void GetTierOneContextList(ref Dictionary<string, object> contextDict, string client_ts, string ts, DateTime? serverTime) {
        contextDict.Add("payer_flag", UserManager.Instance.User.Stats.PayerStatus);
        contextDict.Add("device", SystemInfo.deviceModel);
        String os_version = SystemInfo.operatingSystem;
        if (os_version.Length > 17) {
            contextDict.Add("device_os_version", os_version.Substring(0, 17));
        } else {
            contextDict.Add("device_os_version", os_version);
        }

        if (UserManager.Instance.User.Strings.ContainsKey(ACQUISITION_SOURCE)) {
            string source = UserManager.Instance.User.Strings[ACQUISITION_SOURCE];
            if (source.Length > 64) {
                contextDict.Add("acquisition_source", source.Substring(0, 64));
            } else {
                contextDict.Add("acquisition_source", source);
            }
        }

        // A value1 already supplied by the caller is kept; otherwise the VIP tier index is added
        // as a string.
        if (!contextDict.ContainsKey("value1")) {
            VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
            int TierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);
            string value1 = TierIndex.ToString();
            contextDict.Add("value1", value1);
        }

        // Creates and stores a tag if the user has none, so the field is always present.
        contextDict.Add("attribution_id", GetAttributionTag(false));
    }

    /// <summary>
    /// For "dialog" events without value1, the tier index is added as an int, unlike the string
    /// form used for tier-one tables.
    /// </summary>
    void GetTierThreeContextList(ref Dictionary<string, object> contextDict, string client_ts, string ts, DateTime? serverTime, string eventName) {
        if (eventName.Equals("dialog")) {
            if (!contextDict.ContainsKey("value1")) {
                VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
                int TierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);
                contextDict.Add("value1", TierIndex);
            }
        }
        contextDict.Add("level", UserManager.Instance.User.Level.LevelNum);
        contextDict.Add("payer_flag", UserManager.Instance.User.Stats.PayerStatus);
    }

    /// <summary>
    /// One queued event: the table, the local and UTC send-request times as strings, the event name
    /// and the caller's payload without context fields.
    /// </summary>
    public struct SnowplowEvent {
        public SnowplowEvent(string table, string client_ts, string ts, string eventName = "", Dictionary<string, object> eventDict = null) {
            Table = table;
            EventName = eventName;
            EventDict = eventDict;
            Client_ts = client_ts;
            Ts = ts;
        }

        public string Table;
        public string EventName;
        public string Client_ts;
        public string Ts;
        public Dictionary<string, object> EventDict;
    }

    /// <summary>
    /// Created on first LogEvent call and shared by all callers.
    /// </summary>
    public static Queue<SnowplowEvent> EventQueue;

    /// <summary>
    /// Queues the event and then tries to drain the whole queue at once, so an event can be sent in
    /// this call or wait behind earlier unsent ones.
    /// </summary>
    public void LogEvent(string table, string eventName = "", Dictionary<string, object> eventDict = null ) {
        if (eventDict == null) {
            eventDict = new Dictionary<string, object>();
        }

        if (EventQueue == null) {
            EventQueue = new Queue<SnowplowEvent> ();
        }
        // Both stamps use the same layout; the first takes local clock time and the second UTC.
        EventQueue.Enqueue(new SnowplowEvent(table, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ"), DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), eventName, eventDict));

        ClearEventQueue();
    }

    // Returns the ScheamUrl based on what we are asking for
    string GetSchemaUrl(string table) {
        string SchemaUrl = string.Empty;
        switch (table) {
            case "session":
                SchemaUrl = "iglu:com.dravomex/session/jsonschema/1-0-0";
                break;
            case "attribution":
                SchemaUrl = "iglu:com.dravomex/attribution/jsonschema/1-0-0";
                break;
            case "install":
                SchemaUrl = "iglu:com.dravomex/install/jsonschema/1-0-0";
                break;
            case "purchases":
                SchemaUrl = "iglu:com.dravomex/purchases/jsonschema/1-0-0";
                break;
            case "registration":
                SchemaUrl = "iglu:com.dravomex/registration/jsonschema/1-0-0";
                break;
            case "cross_promo":
                SchemaUrl = "iglu:com.dravomex/cross_promo/jsonschema/1-0-0";
                break;
            case "ads":
                SchemaUrl = "iglu:com.dravomex/ads/jsonschema/1-0-0";
                break;
            case "gameplay":
                SchemaUrl = "iglu:com.dravomex/gameplay/jsonschema/1-0-0";
                break;
            case "zendesk":
                SchemaUrl = "iglu:com.dravomex/zendesk/jsonschema/1-0-0";
                break;
            case "experiment":
                SchemaUrl = "iglu:com.dravomex/experiment/jsonschema/1-0-0";
                break;
            // An unknown table is logged as an error and gets an empty schema string.
            default:
                Debug.LogError("Table does not exist!");
                return SchemaUrl;
        }
        return SchemaUrl;
    }

    // InternalLogEvent sends out the event with ScehmaUrl, table, client_ts (local), ts (device), servertime, eventName, and eventDict
    // Also handles filling in the context data for each schemaurl
    void InternalLogEvent(string table, string client_ts, string ts, DateTime? serverTime, string eventName, Dictionary<string, object> eventDict) {
        // Replaces a null payload with an empty one so the copy below can be made.
        if (eventDict == null) {
            eventDict = new Dictionary<string, object>();
        }

        // A copy of the caller's dictionary: the event kept for a retry holds no context fields.
        Dictionary<string, object> contextDict = new Dictionary<string, object>(eventDict);

        GetContextList(ref contextDict, client_ts, ts, serverTime, eventName);

        // Only these tables get extra context; "ads", "zendesk", "experiment" and any other table
        // carry just the shared fields from GetContextList.
        switch (table) {
            case "session":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "attribution":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "install":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "purchases":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "registration":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "cross_promo":
                GetTierOneContextList(ref contextDict, client_ts, ts, serverTime);
                break;
            case "gameplay":
                GetTierThreeContextList(ref contextDict, client_ts, ts, serverTime, eventName);
                break;
        }

        // The schema is picked by table name, as in GetSchemaUrl.
        SelfDescribingJson data = new SelfDescribingJson(GetSchemaUrl(table), contextDict);

        // Events are tracked only while the DravomexDataPipeline experiment is above 0. Otherwise
        // the event is dequeued and dropped without being sent.
        if (UserManager.Instance.GetExperiment("DravomexDataPipeline") > 0) {
            try {
                // The event id from the context is reused as the tracked event's id, so the
                // payload and the event share one GUID.
                tracker.Track(new Unstructured().SetEventData(data).SetEventId((string)contextDict["event_id"]).Build());
                Debug.Log("Triggering LogEvent: " + eventName + ", Table: " + table + ", TS: " + DateTime.UtcNow);
            } catch (NullReferenceException e) {
                // Put this back in the event queue and let it be tried again when everything is available
                EventQueue.Enqueue(new SnowplowEvent(table, client_ts, ts, eventName, eventDict));
                Debug.LogError("Emitter: Was not able to send :" + eventName + ", Table: " + table + ", TS: " + DateTime.UtcNow + ", Error: " + e.StackTrace);
            }
        }
    }

    // This function clears out the EventQueue, calling InternalLogEvent to send out requests if it can populate all the necessary fields
    // otherwise, stuff gets put back in the queue if that field is not ready for anything with data: ends up being only events called on first session
    public void ClearEventQueue() {
        // Draining stops as soon as the user has no UserID, the user has no Strings map or the
        // tracker is missing. Queued events then wait for a later LogEvent or SessionEnd call to
        // retry. Server time is read here, at send time, so a queued event carries the server time
        // from when it left the queue. Each event queued when draining starts is tried once, so one
        // put back for a retry waits for a later call.
        int queued = EventQueue.Count;
        while (queued-- > 0 && !string.IsNullOrEmpty(UserManager.Instance.User.UserID) &&
                    UserManager.Instance.User.Strings != null &&
                    tracker != null) {
            // With three events queued and the first put back by InternalLogEvent, the loop still
            // stops after three tries, leaving the put-back event at the end of the queue.
            SnowplowEvent spEvent = EventQueue.Dequeue();
            InternalLogEvent(spEvent.Table, spEvent.Client_ts, spEvent.Ts, GetServerTime(), spEvent.EventName, spEvent.EventDict);
        }
    }
}
