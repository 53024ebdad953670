using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using Newtonsoft.Json;
using UnityEngine.Networking;

/// <summary>
/// Loaded config holding the seed variants; the experiment value picks a variant, counted from 1.
/// </summary>
public class RemoteSeedConfig
{
    public const string CONFIG_NAME       = "SeedConfig.txt";
    public const string CONFIG_NAME_LOCAL = "SeedConfig";

    private const string EXPERIMENT_NAME  = "PostPurchase_Seed";
    private const string DATE_KEY         = "PurchaseSeedExpire";
    private const string SEED_USE_KEY     = "SeedCounter";
    

    [JsonProperty("fileVersion")]
	public string FileVersion { get; set; }

    [JsonProperty("variants")]
    public List<MachineSeedVariant> Variants { get; set; }

    public RemoteSeedConfig() { }

    public class Request
    {
        private static string LocalFilePath {
            get { return Application.persistentDataPath + "/SeedConfig.txt"; }
        }

        /// <summary>
        /// A null callback is rejected here, so TryNotifyComplete can treat null as "already
        /// notified".
        /// </summary>
        public Request(Action<RemoteSeedConfig> onComplete)
        {
            if (onComplete == null) {
                throw new NullReferenceException("onComplete callback cant be null");
            }

            CompleteCallback = onComplete;
        }

        public RemoteSeedConfig Config { get; set; }

        public Action<RemoteSeedConfig> CompleteCallback { get; set; }

        // True if the timeout has passed and the response hasnt returned yet.
        private bool Expired { get; set; }

        /// <summary>
        /// Both coroutines run at once and race: whichever first sets Config and notifies wins, and
        /// the callback fires at most once.
        /// </summary>
        public void Start(float timeoutSeconds)
        {
            UnityRunner runner = UnityRunner.Instance;
            runner.StartCoroutine(CheckTimeout(timeoutSeconds));
            runner.StartCoroutine(LoadRemote());
        }

        /// <summary>
        /// When the timeout elapses first, falls back to the last downloaded copy on disk, then to
        /// the config built into Resources. The callback may then get null if both are missing or
        /// unreadable.
        /// </summary>
        private IEnumerator CheckTimeout(float timeoutSeconds)
        {
            // Once the timeout has passed, set the expired flag
            yield return new WaitForSeconds(timeoutSeconds);
            // Set before the fallback so a remote response arriving later is ignored rather than
            // replacing the config handed out.
            Expired = true;

            // Then check to see if we're already complete
            if (Config == null) {

                // our local file was updated when we got the server file, so use rthis
                string filePath = LocalFilePath;
                if (File.Exists(filePath)) {
                    string fileData = File.ReadAllText(filePath);
                    if (!string.IsNullOrEmpty(fileData)) {
                        try {
                            Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(fileData);
                        } catch(Exception e) {
                            Debug.LogError("Failed to deserialize local json file SeedConfig: " + e.Message);
                        }
                    }
                }

                // if still nothing, use the edmbedded one
                if (Config == null) {
                    var localAsset = Resources.Load(CONFIG_NAME_LOCAL) as TextAsset;
                    if (localAsset != null) {
                        try {
                            Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(localAsset.text);
                        } catch (Exception e) {
                            Debug.LogError("Failed to deserialize local SeedConfig: " + e.Message);
                        }
                    }
                }

                // Runs even when every source failed, so the caller always hears back once,
                // possibly with null.
                TryNotifyComplete();
            }
        }

        private IEnumerator LoadRemote()
        {
            using(UnityWebRequest remoteFile = UnityWebRequest.Get(
                PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/SeedConfig.txt")) {

                yield return remoteFile.Send();

                // A response after the timeout is dropped entirely, including the disk write, so
                // the cached file is only refreshed by responses that beat the timeout.
                if (!Expired && remoteFile.IsSuccessfulRequest()) {
                    try {

                        var data = Util.RemoveBOMFromData(remoteFile.downloadHandler.data);
                        Config = JsonConvert.DeserializeObject<RemoteSeedConfig>(data);
                        // Notifies before writing to disk, so a failing write can't hold up the
                        // callback; its exception only lands in the log below.
                        TryNotifyComplete();

                        // Write out the new one
                        File.WriteAllText(LocalFilePath, data);
                    } 
                    catch (Exception e) {
                        Debug.LogError("Failed to deserialize remote SeedConfig.txt: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the callback after one call, so the second of the two racing paths does nothing.
        /// </summary>
        private void TryNotifyComplete() {
            if (CompleteCallback != null) {
                CompleteCallback(Config);
                CompleteCallback = null;
            }
        }
    }

    /// <summary>
    /// Returns if there is a seed experiment we can/should run at the moment.
    /// </summary>
    public static bool IsEnabled()
    {
        // An experiment value of 0 or less means the user is not in the seed experiment.
        return UserManager.Instance.SeedConfig != null 
            && UserManager.Instance.GetExperiment(EXPERIMENT_NAME) > 0;
    }

    public static bool IsActive(UserManager userManager)
    {
        if (!IsEnabled()) {
            return false;
        }

        DateTime? expireTime = userManager.User.GetDate(DATE_KEY);
        // No stored date counts as inactive; the seed ends once UTC time passes the stored expiry.
        return expireTime.HasValue && DateTime.UtcNow < expireTime.Value;
    }

    /// <summary>
    /// Tries to enable a new machine seed from the config file (if we're not already seeding).
    /// The config file contains all possible variants for the seed.
    /// </summary>
    public static void TryGrantPurchaseSeed()
    {
        if (!IsEnabled()) {
            return;
        }

        var um = UserManager.Instance;
        if (IsActive(um)) {
            return;
        }

        // Passes false because the seed is not active yet at this point; the check above already
        // ensured that.
        MachineSeedVariant seedVariant = GetSeedVariant(um, false);
        if (seedVariant == null) {
            return;
        }

        // Enable the seed on disk, starting its use counter from zero
        um.User.Resources.Remove(SEED_USE_KEY);
        um.User.SetDate(DATE_KEY, DateTime.UtcNow + TimeSpan.FromHours(seedVariant.Cooldown));

        // Log it (even without spins so we can figure out ratio)
        StatsManager.Instance.LogEvent("seedEnabled", new Dictionary<string, object>() { { "trigger", "PostPurchase" } } );
    }
    
    /// <summary>
    /// Returns the assigned seed for a given game version.
    /// </summary>
    public static MachineSeedVariant GetSeedVariant(UserManager userManager, bool checkActive=true)
    {
        // User isnt in the experiment or no seed currently active, return null
        if (checkActive && !IsActive(userManager)) {
            return null;
        }

        // Reads the experiment from UserManager.Instance, not from the userManager argument.
        int exp = UserManager.Instance.GetExperiment(EXPERIMENT_NAME);
        RemoteSeedConfig remoteConfig = userManager.SeedConfig;
        if (remoteConfig == null) {
            return null;
        }

        // Safety check for garbage numbers
        if (exp > remoteConfig.Variants.Count) {
            exp = 0;
        } else {
            exp--; // -1 since variants naturally start at 1
        }

        return remoteConfig.Variants[exp];
    }

    /// <summary>
    /// Increments the use counter of the generous seed.
    /// Eventually it will expire and disable itself, which you should still check and handle appropriately.
    /// Returns whether the seed still went off (enough) to be legit, or whether we're disabling it.
    /// </summary>
    public static bool IncrementSeedUse()
    {
        var user = UserManager.Instance.User;
        // The counter is bumped before the active check, so it also counts spins while no seed is
        // active.
        var seedCounter = user.GetResource(SEED_USE_KEY);
        seedCounter.Count++;

        // Default checkActive is true, so an expired seed returns null and the counter is left in
        // place.
        MachineSeedVariant seedVariant = GetSeedVariant(UserManager.Instance); // Make sure to check if its active
        // Reaching the limit removes both the counter and the expiry date, so the next purchase
        // can grant a fresh seed.
        if (seedVariant != null && seedCounter.Count >= seedVariant.SpinLimit) {

            // Expire the pseudo-progressive seed
            user.Resources.Remove(SEED_USE_KEY);
            user.Dates.Remove(DATE_KEY);

            // Log it for stats
            StatsManager.Instance.LogEvent("seedDisabled", new Dictionary<string, object>() { { "trigger", "PostPurchase" } } );
            return false; // used up
        }

        return true; // still juice left!
    }
}
