/*
 * Loads challenge definitions from a remote config, a cached copy on disk or a config bundled with
 * the app, and tracks each user's progress on them during slot play. Parsed lists go into a
 * cross-version list. A version-specific list set through SetChallenges(…, true) takes its place
 * whenever it is non-empty, and GetChallenges can narrow the result to a per-user random pick
 * saved as comma-joined keys. Gameplay hooks (OnEnterMachine, OnBet, OnSpinResult,
 * OnCollectHourly, UpdatePurchaseChallenge) feed AddProgress. AddProgress creates per-user
 * ChallengeData on first touch, checks the machine and minimum bet, marks completion, opens
 * dialogs and raises events. Redeem then pays the tier-chosen reward once. The singleton keeps the
 * current machine, last bet and win/lose streaks between calls, so OnEnterMachine and SetBet or
 * OnBet should run before spin results are reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Reads challenge-definitions from web or disk-cache; tracks progress during play of challenges.  Writes data for achievement via StatsManager.
/// </summary>
public class ChallengeManager
{
    /// <summary>
    /// Base address for badge textures; DisplayChallengeImage appends the badge id to it to form
    /// the full download address.
    /// </summary>
    private static readonly string CHALLENGE_PIC_URL_BASE = PlatformConstants.REMOTE_GAME_BASE + @"/ChallengeBadges/";

    public const string CHALLENGES_VERSION_EXPERIMENT_2 = "ChallengeAndBadges2"; 
    /// <summary>
    /// Path segment of the remote config folder; LoadFromWeb switches it to "V_2.0" when the
    /// ChallengesAndBadges2 experiment is 1, and nothing here switches it back.
    /// </summary>
    public string CONFIG_VERSION = "V_1.0";

    #region ConfigPubicKeys
    /// <summary>
    /// The first three keys name alternative challenge lists in one config. LoadFromWeb logs an
    /// error when two are present and then uses the first found, in the order Challenges,
    /// IndividualChallenges, ChallengeBundles.
    /// </summary>
    public const string CHALLENGES_CONFIG_KEY = "Challenges";
    public const string INDIVIDUAL_CHALLENGES_KEY = "IndividualChallenges";
    public const string CHALLENGE_BUNDLE_KEY = "ChallengeBundles";
    public const string RANDOMIZE_CHALLENGES_CONFIG_KEY = "RandomChallenges";
    #endregion ConfigPubicKeys

    #region ExperimentPublicKeys
    public const string RANDOMIZE_CHALLENGES_KEY = "RandomizeChallenges";
    /// <summary>
    /// This one string is both the experiment name passed to GetExperiment and the user-string key
    /// under which the randomly picked challenge keys are stored.
    /// </summary>
    public const string RANDOMIZE_CHALLENGES_EXPERIMENT = "RandomizeChallenges";
    #endregion PublicExperimentKeys

    #region ConfigKeys
    /// <summary>
    /// Cached config file name under Application.persistentDataPath; the temp name is where a
    /// download sits before it is moved over the cached file.
    /// </summary>
    public const string CONFIG_NAME = "CrossVersionChallengesConfig.txt";
    public const string CONFIG_NAME_TEMP = "CrossVersionChallengesConfigTemp.txt";
    public const string BUNDLES_CHALLENGES_COMPLETED_KEY = "BundlesChallengesCompleted";
    /// <summary>
    /// Empty until LoadFromWeb finds one of the list keys; InitChallengeDialog, OnBet,
    /// AddProgressForChallengeOnSpinResult and AddProgress branch on it to pick bundle or
    /// individual behaviour. LoadFromDisk does not set it.
    /// </summary>
    public string CurrentChallengeKey = string.Empty;
    /// <summary>
    /// Version-specific list; GetChallengesUnfiltered returns it instead of CrossVersionChallenges
    /// whenever it holds at least one challenge.
    /// </summary>
    private List<Challenge> Challenges;
    private List<Challenge> CrossVersionChallenges;
    /// <summary>
    /// Cached subset of challenges picked for this user; InitRandomizeChallenges rebuilds it only
    /// while it is empty.
    /// </summary>
    private List<Challenge> RandomizedChallenges;
    /// <summary>
    /// Play state shared across calls: CurrentMachine and LastBet gate progress in
    /// IsProgressEligible, and the streak counters are advanced once per spin in
    /// AddProgressForChallengeOnSpinResult.
    /// </summary>
    protected string CurrentMachine;
    protected double LastBet;
    protected int WinStreak;
    protected int LoseStreak;

    
    /// <summary>
    /// Set to true only after a web config with a challenge list has been applied.
    /// </summary>
    public bool CrossVersionChallengesConfigLoaded;
    /// <summary>
    /// Label of the source of the challenges in use, one of "Web", "Disk", "App" or "Override",
    /// shown through ChallengeConfigTracker.updateText.
    /// </summary>
    public static string CROSS_VERSION_CONFIG_LOADED_FROM;

    /// <summary>
    /// Counts bundle challenges completed while a completion listener is subscribed.
    /// InitChallengeDialog and AddProgress compare it with ActiveChallenges.Count to decide when to
    /// show the bundle summary; nothing here resets it.
    /// </summary>
    public int CompletedChallengeBundlesCount = 0;
   
    /// <summary>
    /// Maps a difficulty tier to the number of challenges to pick at random from it. Rebuilt by
    /// SetRandomChallengesData and null until a config has been read.
    /// </summary>
    public Dictionary<int, int> TierSpots;
    #endregion ConfigKeys

    /// <summary>
    /// One RemoteTexture per badge id is kept in BadgeImages, so repeated displays of the same
    /// badge share a single download.
    /// </summary>
    readonly RemoteAssetManager AssetManager = new RemoteAssetManager();
    readonly Dictionary<string, RemoteTexture> BadgeImages = new Dictionary<string, RemoteTexture>();

    /// <summary>
    /// The lists start empty so GetChallenges returns an empty list, not null, before any config is
    /// loaded.
    /// </summary>
    public ChallengeManager()
    {
        Challenges = new List<Challenge>();
        CrossVersionChallenges = new List<Challenge>();
        RandomizedChallenges = new List<Challenge>();
    }

    #region singleton
    public static ChallengeManager Instance
    {
        get
        {
            // The instance is created on first access, and all later accesses return that same
            // object.
            return instance ?? (instance = new ChallengeManager());
        }
    }

    protected static ChallengeManager instance = null;

    /// <summary>
    /// Version of the last applied config. LoadFromWeb applies a web config only when its version
    /// is greater, and CheckForConfigOverride sets it to -1.
    /// </summary>
    public static int CROSS_VERSION_CONFIG_VERSION = 0; 
    #endregion singleton

    #region events

    /// <summary>
    /// Raised by AddProgress when an addition crosses a milestone without completing the challenge;
    /// the doubles are the progress before and after.
    /// </summary>
    public event Action<Challenge, double, double> OnChallengeInterval;
    /// <summary>
    /// Raised by AddProgress after every addition that does not complete the challenge, with the
    /// progress before and after.
    /// </summary>
    public event Action<Challenge, double, double> OnChallengeProgress;
    /// <summary>
    /// Raised once per completion. While it has a subscriber, AddProgress also does the bundle
    /// counting and toaster first.
    /// </summary>
    public event Action<Challenge> OnChallengeCompleted;
    /// <summary>
    /// Raised by Redeem after the reward has been added to the user.
    /// </summary>
    public event Action<Challenge> OnChallengeRedeemed;
    #endregion events

    #region properties
    /// <summary>
    /// Last dialog created by InitChallengeDialog. It keeps its old value when that call shows
    /// nothing.
    /// </summary>
    public DialogView CurrentChallengeDialog { get; private set; }

    #endregion properties

    #region LoadingFromSources

    /// <summary>
    /// Web: Loads asset which contains challenge-definitions.
    /// </summary>
    /// <returns>The from web.</returns>
    public IEnumerator LoadFromWeb()
    {
        // The V2 experiment changes which remote folder is read, so it must be checked before the
        // path is built.
        if (UserManager.Instance.GetExperiment(CHALLENGES_VERSION_EXPERIMENT_2) == 1)
        {
            CONFIG_VERSION = "V_2.0";
        }
        // Seconds since the Unix epoch, appended as a query value so each request address differs
        // from the last one by the second.
        int timestamp = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;

        // For example, with CONFIG_VERSION "V_1.0" this yields REMOTE_GAME_BASE +
        // "/Content/CrossVersionChallengesConfig/V_1.0/CrossVersionChallengesConfig.txt?t=" + the
        // timestamp.
        string remotePath = PlatformConstants.REMOTE_GAME_BASE + @"/Content/CrossVersionChallengesConfig/" + CONFIG_VERSION + "/" + CONFIG_NAME + "?t=" + timestamp;

        using (UnityWebRequest remoteFile = UnityWebRequest.Get(remotePath))
        {
            // Suspends the coroutine until the request finishes.
            yield return remoteFile.Send();
            // The temp file name passed here is the file later moved over the cached config when
            // the download is applied.
            var onWebConfigObject = Util.LoadDeserializedConfigObjectFromWeb(remoteFile, CONFIG_NAME_TEMP);

            // For the ChallengesV2 experiment, this will refresh the icons as soon as available
            if (UserManager.Instance.GetExperiment(CHALLENGES_VERSION_EXPERIMENT_2) == 1)
            {
                // The V2 lobby logic, if present in the scene, is re-initialised as soon as a
                // config with a readable version arrives, even before its version is compared with
                // the one in use.
                var p = GameObject.FindObjectOfType<ChallengesV2LobbyLogic>();
                if (p != null)
                {
                    if (Util.GetVersionFromObject(onWebConfigObject) != -1)
                    {
                        p.Init();
                    }
                }
            }

            // A null object or a version not greater than the one in use skips everything below,
            // including the cache replacement. For example, a web version 5 over an applied
            // version 5 is ignored.
            if (onWebConfigObject != null && Util.GetVersionFromObject(onWebConfigObject) > CROSS_VERSION_CONFIG_VERSION)
            {
                List<object> challengeDictList = null;
                // This only logs; loading continues with the first key found by the chain below.
                if ((onWebConfigObject.ContainsKey(CHALLENGES_CONFIG_KEY) && onWebConfigObject.ContainsKey(INDIVIDUAL_CHALLENGES_KEY)) ||
                    (onWebConfigObject.ContainsKey(CHALLENGES_CONFIG_KEY) && onWebConfigObject.ContainsKey(CHALLENGE_BUNDLE_KEY)) ||
                    (onWebConfigObject.ContainsKey(INDIVIDUAL_CHALLENGES_KEY) && onWebConfigObject.ContainsKey(CHALLENGE_BUNDLE_KEY)))
                {
                    Debug.LogError("You can only have one type of challenges configured at a time: Challenges, IndividualChallenges, or ChallengeBundles");
                }

                // The random tier table is read before the challenge list, so TierSpots is ready
                // when GetChallenges first randomises.
                if (onWebConfigObject.ContainsKey(RANDOMIZE_CHALLENGES_CONFIG_KEY))
                {
                    Dictionary<string, object> randomChallengesDict = onWebConfigObject[RANDOMIZE_CHALLENGES_CONFIG_KEY] as Dictionary<string, object>;

                    SetRandomChallengesData(randomChallengesDict);                                  
                }

                // Precedence order is Challenges, then IndividualChallenges, then
                // ChallengeBundles.
                if (onWebConfigObject.ContainsKey(CHALLENGES_CONFIG_KEY))
                {
                    CurrentChallengeKey = CHALLENGES_CONFIG_KEY;
                }
                else if (onWebConfigObject.ContainsKey(INDIVIDUAL_CHALLENGES_KEY))
                {
                    CurrentChallengeKey = INDIVIDUAL_CHALLENGES_KEY;
                }
                else if (onWebConfigObject.ContainsKey(CHALLENGE_BUNDLE_KEY))
                {
                    CurrentChallengeKey = CHALLENGE_BUNDLE_KEY;
                }

                // If none of the three keys is present, any earlier value of CurrentChallengeKey
                // is kept and that earlier key is looked up in this config.
                if (!string.IsNullOrEmpty(CurrentChallengeKey))
                {
                    // The "as" cast yields null when the value is not a list.
                    challengeDictList = onWebConfigObject[CurrentChallengeKey] as List<object>;

                    // A web config always fills the cross-version list; a version-specific list
                    // set elsewhere still wins in GetChallengesUnfiltered.
                    SetChallenges(Challenge.ParseChallenges(challengeDictList), false);
                    CrossVersionChallengesConfigLoaded = true;
                    CROSS_VERSION_CONFIG_LOADED_FROM = "Web";
                    CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(onWebConfigObject);
                    // Needs a scene object named "ChallengeConfigTracker" carrying that component.
                    ChallengeConfigTracker configTracker = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
                    configTracker.updateText();
                }

                // The old cache is deleted first because File.Move throws when the destination
                // already exists.
                if (File.Exists(Application.persistentDataPath + "/" + CONFIG_NAME))
                {
                    File.Delete(Application.persistentDataPath + "/" + CONFIG_NAME);
                }
                File.Move(Application.persistentDataPath + "/" + CONFIG_NAME_TEMP, Application.persistentDataPath + "/" + CONFIG_NAME);
            }
        }

        // Runs whether or not the web data was applied, so a non-empty version-specific list
        // always relabels the source as "Override".
        CheckForConfigOverride();
    }

    /// <summary>
    /// Disk: Loads data from previously cached challenge-config definitions; if available.  
    /// Before this, you only hope to find it as an asset (in the .app, read-only zone).    
    /// </summary>
    public void LoadFromDisk()
    {
        // The config bundled with the app is a fallback baseline; the disk cache is written by
        // LoadFromWeb.
        var appConfigObject = Util.LoadDeserializedConfigObjectFromApp("CrossVersionChallengesConfig");
        var diskConfigObject = Util.LoadDeserializedConfigObjectFromDisk(CONFIG_NAME);

        // The disk copy is used only when it exists and Util reports it newer than the app copy;
        // otherwise the app copy is used if present.
        if (diskConfigObject != null && Util.IsNewerVersionThan(diskConfigObject, appConfigObject))
        {
            // Only the "Challenges" key is read from disk or app configs, and CurrentChallengeKey
            // is left unchanged.
            if (diskConfigObject.ContainsKey(CHALLENGES_CONFIG_KEY))
            {
                List<object> challengeDictList = diskConfigObject[CHALLENGES_CONFIG_KEY] as List<object>;
                SetChallenges(Challenge.ParseChallenges(challengeDictList), false);
                CROSS_VERSION_CONFIG_LOADED_FROM = "Disk";
                CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(diskConfigObject);
                ChallengeConfigTracker configTracker = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
                configTracker.updateText();
            }
            if (diskConfigObject.ContainsKey(RANDOMIZE_CHALLENGES_CONFIG_KEY))
            {
                Dictionary<string, object> randomChallengesDict = diskConfigObject[RANDOMIZE_CHALLENGES_CONFIG_KEY] as Dictionary<string, object>;
                SetRandomChallengesData(randomChallengesDict);
            }
      }
        else if (appConfigObject != null)
        {
            if (appConfigObject.ContainsKey(CHALLENGES_CONFIG_KEY))
            {
                List<object> challengeDictList = appConfigObject[CHALLENGES_CONFIG_KEY] as List<object>;
                SetChallenges(Challenge.ParseChallenges(challengeDictList), false);
                CROSS_VERSION_CONFIG_LOADED_FROM = "App";
                CROSS_VERSION_CONFIG_VERSION = Util.GetVersionFromObject(appConfigObject);
                ChallengeConfigTracker configTracker = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
                configTracker.updateText();
            }
            if (appConfigObject.ContainsKey(RANDOMIZE_CHALLENGES_CONFIG_KEY))
            {
                Dictionary<string, object> randomChallengesDict = appConfigObject[RANDOMIZE_CHALLENGES_CONFIG_KEY] as Dictionary<string, object>;
                SetRandomChallengesData(randomChallengesDict);
            }
        }

        // Lets a version-specific list relabel the source after a disk or app load, as in
        // LoadFromWeb.
        CheckForConfigOverride();
    }

    #endregion LoadingFromSources

    public bool IsRandomizedChallengesEnabled()
    {
        // Randomisation is on only when this experiment's value is exactly 1.
        return UserManager.Instance.GetExperiment(RANDOMIZE_CHALLENGES_EXPERIMENT) == 1;
    }

    /// <summary>
    /// Rebuilds TierSpots from entries carrying DifficultyTier and Spots. For example,
    /// [{DifficultyTier:1,Spots:2},{DifficultyTier:3,Spots:1}] gives {1:2, 3:1}. A repeated tier
    /// keeps its last Spots value, and a null conf or one without "Tiers" leaves an empty table.
    /// </summary>
    public void SetRandomChallengesData(Dictionary<string, object> conf)
    {
        TierSpots = new Dictionary<int, int>();
        if (conf != null && conf.ContainsKey("Tiers"))
        {
            List<object> tr = conf["Tiers"] as List<object>;
            foreach (var t in tr)
            {
                Dictionary<string, object> tdict = t as Dictionary<string, object>;
                TierSpots[Convert.ToInt32(tdict["DifficultyTier"])] = Convert.ToInt32(tdict["Spots"]);
            }
        }
    }

    /// <summary>
    /// A non-empty version-specific list means the loaded config is not what
    /// GetChallengesUnfiltered returns, so the tracker shows "Override" with version -1.
    /// </summary>
    public void CheckForConfigOverride()
    {
        if (Challenges != null && Challenges.Count > 0)
        {
            CROSS_VERSION_CONFIG_LOADED_FROM = "Override";
            CROSS_VERSION_CONFIG_VERSION = -1;
            ChallengeConfigTracker configTracker = GameObject.Find("ChallengeConfigTracker").GetComponent<ChallengeConfigTracker>();
            configTracker.updateText();
        }
    }

    /// <summary>
    /// Whatever we've found (the Challenges list) is for version of program:      version will overrule any across-series.
    /// </summary>
    /// <param name="challenges"></param>
    /// <param name="versionSpecific"></param>
    public void SetChallenges(List<Challenge> challenges, bool versionSpecific)
    {
        // true stores the version-specific list, which then takes precedence; false replaces the
        // cross-version list. The list is stored as given.
        if (versionSpecific)
            Challenges = challenges;
        else
            CrossVersionChallenges = challenges;
    }

    /// <summary>
    /// Returns the version-specific list when it holds at least one challenge, else the
    /// cross-version list, with no randomisation or eligibility filter.
    /// </summary>
    public List<Challenge> GetChallengesUnfiltered()
    {
        List<Challenge> currChallenges = CrossVersionChallenges;
        if (Challenges != null && Challenges.Count > 0)
        {
            currChallenges = Challenges;
        }

        return currChallenges;
    }

    /// <summary>
    /// A pick is made and saved only when the user has none stored. The cached list is then rebuilt
    /// from the saved keys whenever it is empty, which repeats on every call if no challenge
    /// matches.
    /// </summary>
    private void InitRandomizeChallenges()
    {
        if (IsRandomizedChallengesEnabled())
        {
            List<Challenge> currChallenges = GetChallengesUnfiltered();

            if (!IsRandomizeChallengesSet())
            {
                SetRandomizeChallenges(currChallenges);
            }
            if (RandomizedChallenges.Count == 0)
            {
                FilterRandomizeChallenges(currChallenges);
            }
        }
    }

    /// <summary>
    /// Groups repeatable, eligible, unredeemed challenges by DifficultyTier, then draws
    /// TierSpots[tier] distinct ones per tier without replacement. For example, tier 1 holding
    /// [A,B,C] with 2 spots may save "C,A". A tier with fewer challenges than spots gives all it
    /// has, and tiers missing from TierSpots give none.
    /// </summary>
    private void SetRandomizeChallenges(List<Challenge> challenges)
    {
        RandomizedChallenges.Clear();
        Dictionary<int, List<Challenge>> diffTiersList = new Dictionary<int, List<Challenge>>();

        // The eligibility, redemption and Repeatable tests are applied at pick time only; later
        // changes do not alter the saved pick until it is cleared.
        List<Challenge> eligibleChallenges = challenges.Where(ch => IsEligible(ch) && !IsRedeemed(ch) && ch.Repeatable).ToList<Challenge>();

        foreach (Challenge ch in eligibleChallenges)
        {
            int diffTierKey = ch.DifficultyTier;
            if (!diffTiersList.ContainsKey(diffTierKey))
                diffTiersList[diffTierKey] = new List<Challenge>();

            diffTiersList[diffTierKey].Add(ch);
        }

        List<string> randomizedChallengesKey = new List<string>();

        System.Random rnd = new System.Random();

        // Read through the static instance; a null table is treated as empty, which saves an empty
        // string and so selects nothing.
        foreach (KeyValuePair<int, int> tierSpot in instance.TierSpots ?? new Dictionary<int, int>())
        {
            for (int i = 0; i < tierSpot.Value; i++)
            {
                if (diffTiersList.ContainsKey(tierSpot.Key) && diffTiersList[tierSpot.Key].Count > 0)
                {
                    int randIdx = rnd.Next(0, diffTiersList[tierSpot.Key].Count);
                    Challenge currCh = diffTiersList[tierSpot.Key].ElementAt(randIdx);
                    randomizedChallengesKey.Add(currCh.Key);
                    // Removing the drawn challenge keeps the same one from being picked twice
                    // within a tier.
                    diffTiersList[tierSpot.Key].RemoveAt(randIdx);
                }
            }
        }

        // Keys are saved in draw order as one comma-joined user string; IsRandomlySelected splits
        // on the same comma.
        UserManager.Instance.User.SetString(RANDOMIZE_CHALLENGES_EXPERIMENT, String.Join(",", randomizedChallengesKey.ToArray()));
    }

    /// <summary>
    /// The result keeps the order of the source list, not the draw order, and stays unchanged if
    /// the feature is off or nothing has been saved.
    /// </summary>
    private void FilterRandomizeChallenges(List<Challenge> challenges)
    {
        if (IsRandomizedChallengesEnabled() && UserManager.Instance.User.HasString(RANDOMIZE_CHALLENGES_EXPERIMENT))
        {
            RandomizedChallenges = challenges.Where(ch => IsRandomlySelected(ch)).ToList<Challenge>();
        }
    }

    /// <summary>
    /// With randomisation on, this returns the cached random subset, which may be empty, instead of
    /// the full list.
    /// </summary>
    public List<Challenge> GetChallenges()
    {
        List<Challenge> currChallenges = GetChallengesUnfiltered();

        if (IsRandomizedChallengesEnabled())
        {
            InitRandomizeChallenges();
            currChallenges = RandomizedChallenges;
        }

        return currChallenges;
    }

    /// <summary>
    /// Prefers the first challenge that is completed but not redeemed, else the first eligible
    /// unredeemed one, in list order; in DailyChallenges mode both also require Repeatable. Each
    /// read also marks as failed, and logs, every challenge the user holds data for that is no
    /// longer eligible, completed or failed. The failed flag keeps that event from repeating on
    /// later reads.
    /// </summary>
    public Challenge ActiveChallenge
    {
        get
        {
            Challenge currentChallenge = null;
            Challenge eligibleChallenge = null;

            // Get the user
            Engine.User user = UserManager.Instance.User;

            foreach (Challenge ch in this.GetChallenges())
            {
                // Note: With Daily Challenges, we assume that all the challenges are at the same level as of now and will not be required to go through all.
                if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
                {
                    // If I don't have a current challenge and the challenge is completed but not redeemed; then use it!
                    if (currentChallenge == null && this.IsCompleted(ch) && !this.IsRedeemed(ch) && ch.Repeatable)
                    {
                        currentChallenge = ch;
                    }

                    // Also keep track of the first eligible challenge; in case the user is on a completed one, then we will give them this one
                    if (eligibleChallenge == null && this.IsEligible(ch) && !this.IsRedeemed(ch) && ch.Repeatable)
                    {
                        eligibleChallenge = ch;
                    }
                }
                else
                {
                    // If I don't have a current challenge and the challenge is completed but not redeemed; then use it!
                    if (currentChallenge == null && this.IsCompleted(ch) && !this.IsRedeemed(ch))
                    {
                        currentChallenge = ch;
                    }

                    // Also keep track of the first eligible challenge; in case the user is on a completed one, then we will give them this one
                    if (eligibleChallenge == null && this.IsEligible(ch) && !this.IsRedeemed(ch))
                    {
                        eligibleChallenge = ch;
                    }
                }

                if (user != null)
                {
                    // Only challenges the user already has data for can fail; untouched ones stay
                    // without data.
                    if (user.Challenges.ContainsKey(ch.Key) && !this.IsEligible(ch) && !this.IsCompleted(ch) && !this.IsFailed(ch))
                    {
                        user.Challenges[ch.Key].Failed = true;

                        var statParams = GetStatParams(user, ch);

                        // Fraction of the goal reached, e.g. progress 30 against a goal of 120
                        // logs 0.25.
                        statParams["challengeProgress"] = user.Challenges[ch.Key].Progress / this.CalculateGoal(user, ch);

                        StatsManager.Instance.LogEvent("challengeFailed", statParams);
                    }
                }
            }

            // Returns null when no challenge qualifies either way.
            return currentChallenge ?? eligibleChallenge;
        }
    }

    /// <summary>
    /// In DailyChallenges mode only repeatable challenges count. The result is a fresh list on each
    /// read, so callers that loop over it should read it once.
    /// </summary>
    public List<Challenge> ActiveChallenges
    {
        get
        {
            if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
            {
                return GetChallenges().Where(ch => this.IsEligible(ch) && !this.IsRedeemed(ch) && ch.Repeatable).ToList<Challenge>();
            }
            else
            {
                return GetChallenges().Where(ch => this.IsEligible(ch) && !this.IsRedeemed(ch)).ToList<Challenge>();
            }
        }
    }

    public List<Challenge> EligibleAndCompletedChallenges
    {
        get
        {
            // Completion is checked without regard to redemption, so redeemed challenges that are
            // still eligible appear here too.
            return GetChallenges().Where(ch => this.IsEligible(ch) && IsCompleted(ch)).ToList<Challenge>();
        }
    }

    public List<Challenge> EligibleAndRedeemedChallenges
    {
        get
        {
            return GetChallenges().Where(ch => this.IsEligible(ch) && IsRedeemed(ch)).ToList<Challenge>();
        }
    }

    public Challenge GetChallengeByType(string type)
    {
        // Returns the first challenge of that type in list order, or null.
        return GetChallenges().Where(ch => ch.Type == type).FirstOrDefault();
    }

    public List<Challenge> VisibleChallenges
    {
        get
        {
            if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
            {
                // Visibility uses VisibilityConditions, not the eligibility conditions.
                return GetChallenges().Where(ch => this.IsVisible(ch) && ch.Repeatable).ToList<Challenge>();
            }
            else
            {
                return GetChallenges().Where(ch => this.IsVisible(ch)).ToList<Challenge>();
            }
        }
    }

    public bool IsRandomizeChallengesSet()
    {
        // Reads UserManager.Instance.User directly, so a user must be loaded.
        return UserManager.Instance.User.HasString(RANDOMIZE_CHALLENGES_EXPERIMENT);
    }

    /// <summary>
    /// In DailyChallenges mode, looks at the first repeatable challenge the user has begun but not
    /// completed. Once its remaining time reaches zero, every daily challenge is reset.
    /// </summary>
    public void OnUpdate()
    {
        var user = UserManager.Instance.User;

        if (user != null && UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            var firstUndoneChallenge = Instance.GetFirstInProgressChallenge(user);
            if (firstUndoneChallenge != null)
            {
                // Only that one challenge's timer is checked; the other daily challenges are
                // assumed to share its schedule.
                var timeRemaining = Instance.CalculateTimeRemaining(firstUndoneChallenge);

                if (timeRemaining.TotalSeconds <= 0)
                {
                    Instance.ResetDailyChallenge( user);
                }
            }
        }
    }

    public bool CanShowChallengeButton()
    {
        // The button is allowed from player level 7 upwards.
        return UserManager.Instance.User.Level.LevelNum >= 7;
    }

    public Challenge NextChallenge
    {
        get
        {
            // Returns the first challenge in list order that passes WillBeEligible, or null.
            foreach (Challenge ch in GetChallenges())
            {
                if (this.WillBeEligible(ch))
                {
                    return ch;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Appends " Left" only to results longer than three characters, so "N/A" and the empty string
    /// pass through. For example, "2 Days" becomes "2 Days Left".
    /// </summary>
    public string FormatRemainingTime(Challenge ch)
    {
        var str = FormatRemainingTimeShort(ch);
        if (str.Length > 3)
        { str += " Left"; }
        return str;
    }

    /// <summary>
    /// Returns "N/A" when not eligible and "" once time has run out. Over a day it gives whole days
    /// ("1 Day" for 1.5, "2 Days" for 2.9). Over an hour it gives h:mm:ss (3h5m9s gives "3:05:09").
    /// Otherwise it gives mm:ss (45m7s gives "45:07"). Exactly one hour is not over an hour, so it
    /// prints "60:00".
    /// </summary>
    public string FormatRemainingTimeShort(Challenge ch)
    {
        if (!IsEligible(ch))
            return "N/A";
        TimeSpan timeRemaining = CalculateTimeRemaining(ch);
        if (timeRemaining.TotalSeconds <= 0)
            return string.Empty;
        if (timeRemaining.TotalDays > 1)
        {            
            int numDays = (int)timeRemaining.TotalDays;
            string dayString = (numDays == 1) ? "Day" : "Days";
            return string.Format("{0} {1}", numDays, dayString);
        }
        return timeRemaining.TotalHours > 1 ? string.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(timeRemaining.TotalHours), timeRemaining.Minutes, timeRemaining.Seconds) : string.Format("{0:00}:{1:00}", (int)Math.Floor(timeRemaining.TotalMinutes), timeRemaining.Seconds);
    }

    /// <summary>
    /// Counts down to the challenge's next start date using the same formats as
    /// FormatRemainingTimeShort, with "NOW!" once the start has passed and "N/A" when
    /// WillBeEligible is false.
    /// </summary>
    public string FormatNextStartRemainingTime(Challenge ch)
    {
        if (!WillBeEligible(ch))
            return "N/A";

        TimeSpan timeRemaining = ch.GetNextStartDate() - DateTime.Now;
        if (timeRemaining.TotalSeconds <= 0)
            return "NOW!";       
        if (timeRemaining.TotalDays > 1)
        {           
            int numDays = (int)timeRemaining.TotalDays;
            string dayString = (numDays == 1) ? "Day" : "Days";
            return string.Format("{0} {1}", numDays, dayString);
        }

        return timeRemaining.TotalHours > 1 ? String.Format("{0}:{1:00}:{2:00}", (int)Math.Floor(timeRemaining.TotalHours), timeRemaining.Minutes, timeRemaining.Seconds) : String.Format("{0:00}:{1:00}", (int)Math.Floor(timeRemaining.TotalMinutes), timeRemaining.Seconds);
    }

    /// <summary>
    /// A cooldown condition takes priority and is measured to the user's stored NextCoolTimeDate,
    /// in local or UTC time as the condition says. Otherwise a date range is measured to its end
    /// date in local time, and with neither, or when not eligible, the result is zero.
    /// </summary>
    public TimeSpan CalculateTimeRemaining(Challenge ch)
    {
        if (!IsEligible(ch))
            return TimeSpan.Zero;

        var cooldownCondition = ch.Conditions.OfType<CooldownCondition>().FirstOrDefault();
        if (cooldownCondition != null)
        {
            // This may create the user's data for the challenge and log "challengeActive" as a
            // side effect of only reading the time.
            ChallengeData data = FetchOrCreateUserData(UserManager.Instance.User, ch);
            if (cooldownCondition.UseLocalTime)
            {
                return data.NextCoolTimeDate - DateTime.Now;
            }
            else
            {
                return data.NextCoolTimeDate - DateTime.UtcNow;
            }
        }

        // othewise return this for date bound challenges(such as trial)
        var dateRangeCondition = ch.Conditions.OfType<DateRangeCondition>().FirstOrDefault();
        if (dateRangeCondition != null)
        {
            return dateRangeCondition.EndDate - DateTime.Now;
        }

        return TimeSpan.Zero;
    }

    /// <summary>
    /// If a ChallengeDialog for the same challenge key is already open, it is closed and nothing
    /// new is shown, so a second call acts as a toggle. Otherwise the dialog is chosen by
    /// CurrentChallengeKey first, then by the DailyChallenges and ChallengesV2UI experiments, with
    /// TimedChallengeDialog as the fallback. activeChallenge must not be null when such a dialog is
    /// open, because its Key is read.
    /// </summary>
    public void InitChallengeDialog(UILogic ui, Challenge activeChallenge, string curMachine = null, Action onChallengeDialogClosed = null, bool showSingle = false, bool manualOpen = false)
    {
        foreach (DialogView view in ui.DialogManager.GetCurrentDialogs())
        {
            if (view is ChallengeDialog)
            {
                ChallengeDialog challengeDialog = view as ChallengeDialog;
                if (activeChallenge.Key == challengeDialog.GetChallengeKey() || view is ChallengesV2StatusDialog)
                {
                    ui.DialogManager.RemoveDialog(challengeDialog);
                    return;
                }
            }
        }

        if (CurrentChallengeKey == INDIVIDUAL_CHALLENGES_KEY)
        {
            // Individual challenges always pass "Completion" in place of curMachine.
            CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<ChallengesV2StatusDialog>("ChallengesV2StatusDialog");
            ((ChallengesV2StatusDialog)CurrentChallengeDialog).Init(activeChallenge, "Completion");
        }
        else if (CurrentChallengeKey == CHALLENGE_BUNDLE_KEY)
        {
            // Bundles: with no active challenges, a summary opens with a null challenge. With all
            // active ones completed, or when opened by hand, it opens for activeChallenge. In any
            // other case nothing is queued.
            if (ActiveChallenges.Count == 0)
            {
                CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<ChallengesV2StatusDialog>("ChallengesV2StatusDialog");
                ((ChallengesV2StatusDialog)CurrentChallengeDialog).Init(null, curMachine);
            }
            else if (CompletedChallengeBundlesCount >= ActiveChallenges.Count || manualOpen)
            {
                CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<ChallengesV2StatusDialog>("ChallengesV2StatusDialog");
                ((ChallengesV2StatusDialog)CurrentChallengeDialog).Init(activeChallenge, curMachine);
            }

        }
        else if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            // The single-challenge dialog is used only when asked for and today's daily set is not
            // flagged complete; otherwise the daily summary dialog opens.
            if (showSingle && !IsDailyChallengesCompleted(UserManager.Instance.User))
            {
                TimedChallengeDialog challgeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
                CurrentChallengeDialog = challgeDialog;

                challgeDialog.Init(activeChallenge, curMachine, false);
                if (onChallengeDialogClosed != null)
                {
                    CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
                }
            }
            else
            {
                CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily");
                ((TimedChallengeDialogDaily)CurrentChallengeDialog).Init(curMachine, ui);
                if (onChallengeDialogClosed != null)
                {
                    CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
                }
            }
        }
        else if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
        {
            CurrentChallengeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2");
            ((TimedChallengeDialogV2)CurrentChallengeDialog).Init(activeChallenge, curMachine);
            if (onChallengeDialogClosed != null)
            {
                CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
            }
        }
        else
        {
            TimedChallengeDialog challgeDialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
            CurrentChallengeDialog = challgeDialog;

            challgeDialog.Init(activeChallenge, curMachine, true);
            if (onChallengeDialogClosed != null)
            {
                CurrentChallengeDialog.OnDialogClosed += onChallengeDialogClosed;
            }
        }
    }

    /// <summary>
    /// Each of these three checks returns false when there is no user or the user has no data for
    /// the challenge key.
    /// </summary>
    public bool IsCompleted(Challenge ch)
    {
        Engine.User user = UserManager.Instance.User;
        return (user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Completed);
    }

    public bool IsRedeemed(Challenge ch)
    {
        Engine.User user = UserManager.Instance.User;
        return (user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Redeemed);
    }

    public bool IsFailed(Challenge ch)
    {
        Engine.User user = UserManager.Instance.User;
        return (user != null && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Failed);
    }

    /// <summary>
    /// Returns true when randomisation is off or nothing has been saved yet, so filtering keeps
    /// everything in those cases. Otherwise it needs an exact key match among the comma-split saved
    /// keys.
    /// </summary>
    public bool IsRandomlySelected(Challenge ch)
    {
        if (IsRandomizedChallengesEnabled() && UserManager.Instance.User.HasString(RANDOMIZE_CHALLENGES_EXPERIMENT))
        {
            string randomChallengesString = UserManager.Instance.User.GetString(RANDOMIZE_CHALLENGES_EXPERIMENT);
            string[] randomChallenges = randomChallengesString.Split(new char[] {','});
            return randomChallenges.Contains(ch.Key);
        }
        return true;
    }

    public bool IsEligible(Challenge ch)
    {
        return Condition.AreConditionsValid(ch.Conditions);
    }

    public bool IsVisible(Challenge ch)
    {
        return Condition.AreConditionsValid(ch.VisibilityConditions);
    }

    /// <summary>
    /// Tests whether the challenge is not open yet but could become so. A date range passes only if
    /// its start is still in the future, and a weekday condition passes only if it is not valid
    /// today. Every other condition must already be valid, and a challenge with no conditions
    /// counts as future-eligible.
    /// </summary>
    public bool WillBeEligible(Challenge ch)
    {
        foreach (Condition c in ch.Conditions)
        {
            if (c is DateRangeCondition)
            {
                DateRangeCondition dayRange = c as DateRangeCondition;
                if (dayRange.StartDate <= DateTime.Now)
                {
                    return false;
                }
            }
            else if (c is DayOfTheWeekCondition)
            {
                DayOfTheWeekCondition dayOfTheWeek = c as DayOfTheWeekCondition;
                if (dayOfTheWeek.IsValid())
                {
                    return false;
                }
            }
            else if (!c.IsValid())
            {
                return false;
            }
        }

        return true;
    }

    public void OnEnterMachine(string machineName)
    {
        // Sets the machine name that IsProgressEligible compares with TargetMachines.
        CurrentMachine = machineName;
    }

    public void SetBet(double bet)
    {
        // Records the bet without adding progress; BigWin thresholds and minimum-bet checks use
        // it.
        LastBet = bet;
    }

    /// <summary>
    /// In DailyChallenges or bundle mode every active challenge gets bet progress; otherwise only
    /// ActiveChallenge does, and reading it may mark failures.
    /// </summary>
    public void OnBet(double bet, UILogic ui = null)
    {
        LastBet = bet;
        //changed from just looking at the single activeChallenge to support the daily challenges experiment
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1 || CurrentChallengeKey == CHALLENGE_BUNDLE_KEY)
        {
            List<Challenge> currentActiveChallenges = ActiveChallenges;
            if (currentActiveChallenges != null)
            {
                foreach (Challenge challenge in currentActiveChallenges)
                {
                    AddProgressOnBet(challenge, bet, ui);
                }
            }
        }
        else
        {
            Challenge activeChallenge = ActiveChallenge;
            if (activeChallenge != null)
            {
                AddProgressOnBet(activeChallenge, bet, ui);
            }
        }
    }

    /// <summary>
    /// Spin challenges gain 1 per bet; Bet challenges gain the bet rounded with Math.Round's
    /// default to-even rule, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    private void AddProgressOnBet(Challenge challenge, double bet, UILogic ui = null)
    {
        if (challenge is SpinChallenge)
        {
            AddProgress(UserManager.Instance.User, challenge, 1, ui);
        }
        else if (challenge is BetChallenge)
        {
            AddProgress(UserManager.Instance.User, challenge, (int)Math.Round(bet), ui);
        }
    }

    public void OnSpinResult(Spin spin, SlotConfig config, UILogic ui = null)
    {
        // Earnings are the credits summed over all of the spin's winnings.
        double earnings = spin.AllWinnings().SumResource("Credits");

        AddProgressForChallengeOnSpinResult(ActiveChallenge, spin, config, earnings, ui);
    }

    /// <summary>
    /// Does nothing when there is no active challenge, and the streak counters then stay as they
    /// were. Otherwise the streaks advance once per spin before any challenge is updated. In daily
    /// or bundle mode the active challenge only acts as a gate, and each uncompleted active
    /// challenge is updated.
    /// </summary>
    private void AddProgressForChallengeOnSpinResult(Challenge activeChallenge, Spin spin, SlotConfig config, double creditsEarned, UILogic ui = null)
    {
        if (activeChallenge == null)
        {
            return;
        }

        if (creditsEarned > 0)
        {
            WinStreak++;
            LoseStreak = 0;
        }
        else
        {
            WinStreak = 0;
            LoseStreak++;
        }
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            List<Challenge> currentActiveChallenges = ActiveChallenges;
            foreach (Challenge challenge in currentActiveChallenges)
            {
                ChallengeData data = FetchOrCreateUserData(UserManager.Instance.User, challenge);
                if (!data.Completed)
                {
                    UpdateProgressBasedOnChallengeType(challenge, spin, config, creditsEarned, ui);
                }
            }
        }
        else if (CurrentChallengeKey == CHALLENGE_BUNDLE_KEY)
        {
            List<Challenge> currentActiveChallenges = ActiveChallenges;
            foreach (Challenge challenge in currentActiveChallenges)
            {
                ChallengeData data = FetchOrCreateUserData(UserManager.Instance.User, challenge);
                if (!data.Completed)
                {
                    UpdateProgressBasedOnChallengeType(challenge, spin, config, creditsEarned, ui);
                }
            }
        }
        else
        {
            UpdateProgressBasedOnChallengeType(activeChallenge, spin, config, creditsEarned, ui);
        }
    }

    private void UpdateProgressBasedOnChallengeType(Challenge activeChallenge, Spin spin, SlotConfig config, double creditsEarned, UILogic ui = null)
    {
        // The challenge's spin-result conditions are checked against this spin and machine before
        // any type rule applies.
        if (!SpinResultCondition.AreConditionsValid(activeChallenge.SpinResultConditions, spin.Result, config))
        {
            return;
        }
        if (activeChallenge is WinChallenge && creditsEarned > 0)
        {
            AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
        }
        else if (activeChallenge is BigWinChallenge)
        {
            // A threshold set on the challenge overrides the machine's. For example, a bet of 100
            // with threshold 10 needs at least 1000 credits won.
            double bigWinThreshold = (activeChallenge as BigWinChallenge).BigWinThreshold ?? config.BigWinThreshold;
            if (creditsEarned >= LastBet * bigWinThreshold)
            {
                AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
            }
        }
        else if (activeChallenge is WinningsChallenge && creditsEarned > 0)
        {
            // Credits are rounded with Math.Round's to-even rule before being added.
            AddProgress(UserManager.Instance.User, activeChallenge, (int)Math.Round(creditsEarned), ui);
        }
        else if (activeChallenge is WinStreakChallenge && WinStreak >= (activeChallenge as WinStreakChallenge).StreakLength)
        {
            AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
            WinStreak = 0;
        }
        else if (activeChallenge is LoseStreakChallenge && LoseStreak >= (activeChallenge as LoseStreakChallenge).StreakLength)
        {
            AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);
            LoseStreak = 0;
        }
        else if (activeChallenge is CollectSymbolsChallenge)
        {
            // With OnlyOnWin, counts distinct grid positions of listed symbols on winning
            // paylines. Otherwise it counts every listed symbol on the grid except cells disabled
            // in the first payline's mask.
            CollectSymbolsChallenge collectSymbols = activeChallenge as CollectSymbolsChallenge;
            int numSymbolsCollected = 0;
            if (collectSymbols.OnlyOnWin)
            {
                List<SymbolWithPosition> paylineSymbols = new List<SymbolWithPosition>();
                foreach (Winning win in spin.Result.Winnings)
                {
                    if (win is WinningLine)
                    {
                        WinningLine wl = win as WinningLine;
                        foreach (SymbolWithPosition symbolWithPos in wl.GetWinningPaylineSymbols(true))
                        {
                            int indexOf = Array.IndexOf(collectSymbols.Symbols, symbolWithPos.Symbol.Name);
                            if (indexOf > -1)
                            {
                                // Positions are deduplicated by x and y, so a cell that lies on
                                // two winning lines counts once.
                                if (!paylineSymbols.Exists((SymbolWithPosition prev) => { return prev.x == symbolWithPos.x && prev.y == symbolWithPos.y; }))
                                {
                                    numSymbolsCollected++;
                                    paylineSymbols.Add(symbolWithPos);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MachineSymbols symbols = spin.Result.MachineSymbols;
                MachineMask mask = null;
                if (config != null && config.Paylines != null)
                {
                    // Only the first payline's DisabledMask is used, and it requires Paylines to
                    // hold at least one entry.
                    mask = config.Paylines[0].DisabledMask;
                }
                for (int i = 0; i < symbols.Count; i++)
                {
                    for (int j = 0; j < symbols[i].Count; j++)
                    {
                        // The bounds checks let a mask smaller than the grid leave the uncovered
                        // cells counted.
                        if (mask != null && mask.Count > i && mask[i].Count > j && mask[i][j])
                        {
                            continue;
                        }
                        int indexOf = Array.IndexOf(collectSymbols.Symbols, symbols[i][j].Name);
                        if (indexOf > -1)
                        {
                            numSymbolsCollected++;
                        }
                    }
                }
            }
            if (numSymbolsCollected > 0)
            {
                AddProgress(UserManager.Instance.User, activeChallenge, numSymbolsCollected, ui);
            }
        }
    }

    /// <summary>
    /// In DailyChallenges mode every active challenge gets 1, whatever its type, subject to
    /// AddProgress's own checks. Otherwise only an active CollectHourlyChallenge does.
    /// </summary>
    public void OnCollectHourly(UILogic ui)
    {
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            List<Challenge> currentActiveChallenges = ActiveChallenges;
            if (currentActiveChallenges != null)
            {
                foreach (Challenge challenge in currentActiveChallenges)
                {
                    AddProgress(UserManager.Instance.User, challenge, 1, ui);                    
                }
            }         
        }
        else
        {
            Challenge activeChallenge = ActiveChallenge;
            if (activeChallenge != null && activeChallenge is CollectHourlyChallenge)
            {
                AddProgress(UserManager.Instance.User, activeChallenge, 1, ui);                
            }
        }
    }

    /// <summary>
    /// Reading the minimum bet may create the user's data for the challenge. A TargetMachines entry
    /// "All" allows any machine; otherwise the current machine must be listed. For example,
    /// TargetMachines ["A"] with current machine "B" fails. A minimum bet of 50 with LastBet 25
    /// also fails.
    /// </summary>
    public bool IsProgressEligible(Engine.User user, Challenge ch)
    {
        double minBet = CalculateMinBet(user, ch);

        // Conditions:
        // 1) Empty TargetMachine list && MinBet is 0.
        // 2) TargetMachine list is not empty && MinBet is 0.
        // 3) Empty TargetMachine list && MinBet is nonzero.
        // 4) TargetMachine list is not empty && MinBet is nonzero.

        if (ch.TargetMachines.Length == 0 && minBet == 0)
        {
            return true;
        }

        if (ch.TargetMachines.Length > 0)
        {
            if (Radical.IndexOf(ch.TargetMachines, "All") == -1)
            {
                if (Radical.IndexOf(ch.TargetMachines, CurrentMachine) == -1)
                {
                    return false;
                }
            }
        }

        if (minBet > 0 && LastBet < minBet)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks, in order, machine and bet eligibility, the daily-completed flag and prior
    /// completion, then adds the amount. On reaching the goal it completes the challenge, handles
    /// daily and bundle side effects and raises OnChallengeCompleted. Otherwise it raises milestone
    /// and progress events.
    /// </summary>
    public void AddProgress(Engine.User user, Challenge ch, int progressAmount = 1, UILogic ui = null)
    {
        if (!IsProgressEligible(user, ch))
        {
            return;
        }

        // Once the day's set is flagged complete, no daily challenge can gain progress until
        // ResetDailyChallenge clears the flag.
        if (IsDailyChallengesCompleted( user) && UserManager.Instance.GetExperiment("DailyChallenges") == 1)
            return;

        ChallengeData data = FetchOrCreateUserData(user, ch);

        if (data.Completed)
        {
            return;
        }

        double oldProgress = data.Progress;
        data.Progress += progressAmount;

        double goal = CalculateGoal(user, ch);

        // Completion time is UTC, except in DailyChallenges mode with a local-time cooldown, where
        // local time is stored instead.
        if (data.Progress >= goal && !data.Completed)
        {
            data.Completed = true;
            data.CompletedTime = DateTime.UtcNow;
            if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
            {
                Condition cond = ch.Conditions.FirstOrDefault(cond2 => cond2 is CooldownCondition);
                if (cond != null && ((CooldownCondition)cond).UseLocalTime)
                {
                    data.CompletedTime = DateTime.Now;
                }
                // Daily UI refresh happens only when a UILogic is passed in.
                if (ui != null)
                    UpdateDailyProgress(user, ch, ui, data);
            }
            if (OnChallengeCompleted != null)
            {
                // Bundle counting and the toaster run only when a completion listener exists and a
                // UI was passed.
                if (ui != null && Instance.CurrentChallengeKey == CHALLENGE_BUNDLE_KEY)
                {
                    CompletedChallengeBundlesCount++;
                    string badgeName = string.Empty;
                    // Picks the toaster badge by challenge type; types not listed use the default
                    // case.
                    switch (ch.Type)
                    {
                        case "Spin":
                            badgeName = "challenge_badge_winxcredits_3";
                            break;
                        case "Win":
                            badgeName = "challenge_badge_winxtimes_3";
                            break;
                        case "BigWin":
                            badgeName = "challenge_badge_bigwin_3";
                            break;
                        case "Winnings":
                            badgeName = "challenge_badge_winxcredits_3";
                            break;
                        case "CollectHourly":
                            badgeName = "challenge_badge_collecthourly_3";
                            break;
                        case "WinStreak":
                            badgeName = "challenge_badge_winxinarow_3";
                            break;
                        case "LoseStreak":
                            badgeName = "challenge_badge_loseinarow_3";
                            break;
                        case "BuyCredits":
                            badgeName = "challenge_badge_packages_3";
                            break;
                        default:
                            badgeName = "challenge_badge_spinxtimes_3";
                            break;
                    }
                    ui.ShowChallengeBundlesToaster(badgeName);

                    // Once the completed count equals the number of active challenges, the bundle
                    // summary dialog opens.
                    if (CompletedChallengeBundlesCount == Instance.ActiveChallenges.Count)
                        Instance.InitChallengeDialog(ui, ch, "completed");
                }
                              
                else if (ui != null && Instance.CurrentChallengeKey == INDIVIDUAL_CHALLENGES_KEY)
                {
                    Instance.InitChallengeDialog(ui, ch, "completed");
                }
                OnChallengeCompleted(ch);
            }
            else if ((ui != null && Instance.CurrentChallengeKey == CHALLENGE_BUNDLE_KEY) || (Instance.CurrentChallengeKey == INDIVIDUAL_CHALLENGES_KEY && ch.Type == "CollectHourly"))
            {
                Instance.InitChallengeDialog(ui, ch, "completed");                
            }
        }
        else
        {
            // A milestone is crossed when the remainder of the old progress plus the gain reaches
            // the step. For example, interval 10, old 8 and gain 3 gives 8 + 3 = 11 ≥ 10. With
            // goal 200 and MilestonePercent 25, old 40 (20%) plus 20 (10%) gives 20 + 10 = 30 ≥
            // 25.
            bool crossedMilestone = (ch.MilestoneInterval > 0 && oldProgress % ch.MilestoneInterval + progressAmount >= ch.MilestoneInterval) ||
                                    (ch.MilestonePercent > 0 && oldProgress / goal * 100.0 % ch.MilestonePercent + progressAmount / goal * 100.0 >= ch.MilestonePercent);
            if (crossedMilestone && OnChallengeInterval != null)
            {
                OnChallengeInterval(ch, oldProgress, data.Progress);
            }
            if (OnChallengeProgress != null)
            {
                OnChallengeProgress(ch, oldProgress, data.Progress);
            }
        }
    }

    /// <summary>
    /// After a daily completion, refreshes the machine's daily challenge display. If the completed
    /// challenge is BuyCredits, it then shows either the daily summary or the single challenge
    /// dialog. CurrentSlotMachineUI must be null or a ClassicMachineSpecificUI for the cast to
    /// succeed.
    /// </summary>
    private void UpdateDailyProgress(Engine.User user, Challenge ch, UILogic ui, ChallengeData challengeData)
    {
        ClassicMachineSpecificUI machineUI = (ClassicMachineSpecificUI)ui.CurrentSlotMachineUI;

        if (machineUI != null)
        {
            machineUI.UpdateDailyChallenges();
        }
        if (ch is BuyCreditsChallenge)
        {
            bool showedAllChallenges = false;
            int numCompletedChallenge = 0;
            // Counts completed repeatable active challenges; reaching the configured required
            // number shows the daily summary instead of the single BuyCredits dialog.
            foreach (Challenge challenge in ActiveChallenges)
            {
                if (user.Challenges.ContainsKey(challenge.Key) && challenge.Repeatable)
                {
                    if (user.Challenges[challenge.Key].Completed)
                    {
                        numCompletedChallenge++;
                        if (numCompletedChallenge >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum && ui != null)
                        {
                            TimedChallengeDialogDaily dialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialogDaily>("TimedChallengeDialogDaily");
                            dialog.Init("BuyCredits", ui);
                            showedAllChallenges = true;
                            break;
                        }
                    }
                }
            }
            if (!showedAllChallenges)
            {
                TimedChallengeDialog dialog = ui.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
                dialog.Init(ch, "BuyCredits", false);
            }
        }
    }

    public double GetProgress(Engine.User user, Challenge ch)
    {
        // Reading progress may create the data, starting it at the tier's StartProgress.
        ChallengeData data = FetchOrCreateUserData(user, ch);
        return data.Progress;
    }

    /// <summary>
    /// Returns null unless the challenge is completed and not yet redeemed. Otherwise it marks the
    /// data redeemed before paying, so a repeat call pays nothing, then adds the reward to the user
    /// and logs it.
    /// </summary>
    public Resource Redeem(Engine.User user, Challenge ch)
    {
        ChallengeData data = FetchOrCreateUserData(user, ch);

        if (!data.Completed || data.Redeemed)
        {
            return null;
        }

        data.Redeemed = true;

        Resource reward = CalculateReward(user, ch);
        user.UpdateResource(reward);

        // Only credit rewards are reported as heartbeat inflow.
        if (reward.Name == "Credits")
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "timedChallenge", reward.Count);
        }


        // This counter is incremented on UserManager.Instance.User, not on the user passed in.
        UserManager.Instance.User.Stats.ChallengesCompleted++;

        if (OnChallengeRedeemed != null)
        {
            OnChallengeRedeemed(ch);
        }

        StatsManager.Instance.LogEvent("challengeCompleted", GetStatParams(user, ch));

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "challenge_completed", new Dictionary<string, object> {
                {"domain", ch.Key},
                {"kingdom", ch.Type},
                {"phylum", CalculateGoal(user, ch).ToString()},
                {"value1", data.GoalTier},
                {"value2", CalculateReward(user, ch)}});
        }

        return reward;
    }

    /// <summary>
    /// Returns existing data by key. Otherwise it creates data at the user's current goal tier,
    /// with start progress and reward taken from lists indexed by tier and clamped to their last
    /// entry, and logs "challengeActive" once. StartProgress and Rewards must each have at least
    /// one entry.
    /// </summary>
    public ChallengeData FetchOrCreateUserData(Engine.User user, Challenge ch)
    {
        if (user.Challenges.ContainsKey(ch.Key))
        {
            return user.Challenges[ch.Key];
        }

        DateTime currentTime = DateTime.MinValue;
        DateTime nextCoolTimeDate = DateTime.MinValue;
        var cooldown = ch.Conditions.FirstOrDefault(co => co is CooldownCondition);
        CooldownCondition cooldownCondition = (CooldownCondition)cooldown;
        if (cooldownCondition != null)
        {
            currentTime = DateTime.Now;
            if (!cooldownCondition.UseLocalTime)
            {
                currentTime = DateTime.UtcNow;
            }

            // With a cooldown condition, the next cool time is now plus its hours, in local or UTC
            // time as the condition says; without one it stays DateTime.MinValue.
            nextCoolTimeDate = currentTime.AddHours(cooldownCondition.Hours);
        }
        // The tier is stored at creation, and ResetDailyChallenge does not change it; later goal,
        // reward and minimum-bet lookups all use this stored tier.
        int goalTier = CalculateGoalTier(user);
        user.Challenges[ch.Key] = new ChallengeData
        {
            Key = ch.Key,
            Progress = ch.StartProgress[Math.Min(goalTier, ch.StartProgress.Count - 1)],
            GoalTier = goalTier,
            Completed = false,
            CompletedTime = DateTime.MinValue,
            CooldownTime = ch.CooldownTime,
            NextCoolTimeDate = nextCoolTimeDate,
            Redeemed = false,
            Failed = false, 
            ChallengeName = ch.ChallengeName,
            Badge = ch.Badge,
            Reward = ch.Rewards[Math.Min(goalTier, ch.Rewards.Count - 1)]
        };

        StatsManager.Instance.LogEvent("challengeActive", GetStatParams(user, ch));

        return user.Challenges[ch.Key];
    }

    public Resource CalculateReward(Engine.User user, Challenge ch)
    {
        ChallengeData data = FetchOrCreateUserData(user, ch);
        // The four Calculate methods clamp the stored tier to the list's last index. For example,
        // GoalTier 2 with two Goals entries uses Goals[1].
        return ch.Rewards[Math.Min(data.GoalTier, ch.Rewards.Count - 1)];
    }

    public double CalculateMinBet(Engine.User user, Challenge ch)
    {
        ChallengeData data = FetchOrCreateUserData(user, ch);
        return ch.MinBets[Math.Min(data.GoalTier, ch.MinBets.Count - 1)];
    }

    public double CalculateGoal(Engine.User user, Challenge ch)
    {
        ChallengeData data = FetchOrCreateUserData(user, ch);
        return ch.Goals[Math.Min(data.GoalTier, ch.Goals.Count - 1)];
    }

    public double CalculateStartProgress(Engine.User user, Challenge ch)
    {
        ChallengeData data = FetchOrCreateUserData(user, ch);
        return ch.StartProgress[Math.Min(data.GoalTier, ch.StartProgress.Count - 1)];
    }

    /// <summary>
    /// For each repeatable challenge in the unfiltered list, except those whose DownTimeCondition
    /// is not valid, resets progress to the current tier's start value. It also clears completed
    /// and redeemed and restarts the cooldown. The failed flag is left as it was. Clearing the
    /// saved random pick makes the next GetChallenges draw a fresh set.
    /// </summary>
    public void ResetDailyChallenge(Engine.User user)
    {
        int goalTier = CalculateGoalTier(user);
        foreach (Challenge ch in GetChallengesUnfiltered())
        {
            if (ch.Repeatable)
            {
                var conditionCooldown = ch.Conditions.FirstOrDefault(co => co is DownTimeCondition);
                if (conditionCooldown != null && !(conditionCooldown as DownTimeCondition).IsValid())
                {
                    continue;
                }

                var cooldown = ch.Conditions.FirstOrDefault(co => co is CooldownCondition);
                CooldownCondition cooldownCondition = (CooldownCondition)cooldown;
                DateTime currentTime = DateTime.Now;
                DateTime nextCoolTimeDate = DateTime.MinValue;
                if (cooldownCondition != null)
                {
                    if (!cooldownCondition.UseLocalTime)
                    {
                        currentTime = DateTime.UtcNow;
                    }

                    nextCoolTimeDate = currentTime.AddHours(cooldownCondition.Hours);
                }
                ChallengeData data = FetchOrCreateUserData(user, ch);
                data.Progress = ch.StartProgress[Math.Min(goalTier, ch.StartProgress.Count - 1)];
                data.Completed = false;
                data.Redeemed = false;
                data.CooldownTime = ch.CooldownTime;
                data.NextCoolTimeDate = nextCoolTimeDate;
                // The daily-completed flag is cleared only if at least one repeatable challenge
                // passes the check above.
                user.UnsetFlag("DailyCompleted");
            }
        }
        if (IsRandomizedChallengesEnabled())
        {
            UserManager.Instance.User.UnsetString(RANDOMIZE_CHALLENGES_EXPERIMENT);
        }
    }

    public int GetCompletedRepeatableChallenges(Engine.User user)
    {
        int counter = 0;
        // Counts completed repeatable challenges in the possibly randomised list; redeemed ones
        // still count.
        foreach (Challenge ch in this.GetChallenges())
        {
            if (ch.Repeatable && user.Challenges.ContainsKey(ch.Key) && user.Challenges[ch.Key].Completed)
            {
                counter++;
            }
        }

        return counter;
    }

    public void SetDailyChallengesCompleted(Engine.User user)
    {
        user.SetFlag("DailyCompleted");
    }

    public bool IsDailyChallengesCompleted(Engine.User user)
    {
        return user.HasFlag("DailyCompleted");
    }

    public Challenge GetFirstInProgressChallenge(Engine.User user)
    {
        // Returns the first repeatable challenge the user has data for that is not completed;
        // challenges without data are skipped, and the result is null if none qualifies.
        foreach (Challenge ch in this.GetChallenges())
        {
            if (ch.Repeatable && user.Challenges.ContainsKey(ch.Key) && !user.Challenges[ch.Key].Completed)
            {
                return ch;
            }
        }
        return null;
    }

    public void UpdatePurchaseChallenge(UILogic ui, Engine.User user, bool isPurchased)
    {
        //changed to support the daily challenges experiment
        foreach (Challenge ch in ActiveChallenges)
        {
            if (ch is BuyCreditsChallenge)
            {
                AddProgress(user, ch, 1, ui);
            }
        }
    }

    /// <summary>
    /// Starts a download on the first request for an id and caches it. If the texture is already
    /// loaded it is applied at once; otherwise a completion handler applies it. Each call made
    /// while the download is pending adds another handler.
    /// </summary>
    public void DisplayChallengeImage(string id, tk2dSprite sprite)
    {
        if (!BadgeImages.ContainsKey(id))
        {
            RemoteTexture texture = AssetManager.Load<RemoteTexture>(CHALLENGE_PIC_URL_BASE + id);
            BadgeImages[id] = texture;
        }
        if (BadgeImages[id].Texture != null)
        {
            if (sprite != null)
            {
                Tk2dUtil.SwitchToTexture(sprite, BadgeImages[id].Texture);
            }
        }
        else
        {
            BadgeImages[id].OnComplete += delegate (RemoteAsset remoteAsset)
            {
                if (remoteAsset != null && (remoteAsset as RemoteTexture).Texture != null)
                {
                    if (sprite != null)
                    {
                        Tk2dUtil.SwitchToTexture(sprite, (remoteAsset as RemoteTexture).Texture);
                    }
                }
            };
        }
    }

    /// <summary>
    /// Adds any badges from all timed challenges to a new dictionary, ignoring any 
    /// acheivements we don't have yet or that don't have art set up.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public Dictionary<string, ChallengeData> GetBadges(Dictionary<string, ChallengeData> data)
    {
        // Keeps entries that are completed and have a badge, whether or not they have been
        // redeemed.
        return data.Where(kvp => (kvp.Value.Completed && kvp.Value.Badge != null)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Maps the user's VIP tier index to a goal tier: 0 gives 0, 1 or 2 give 1, and any other value
    /// gives 2. With no VIP config the goal tier is 0.
    /// </summary>
    protected int CalculateGoalTier(Engine.User user)
    {
        var config = PlatformConstants.GetConfig <VIPConfig >();
        if (config == null)
            return 0;
        int tierIndex = user.GetVIPTierIndex (config.Tiers);
        if (tierIndex == 0)
        {
            return 0;
        }
        if (tierIndex == 1 || tierIndex == 2)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// Builds the shared analytics fields for a challenge; reading them creates the user's data if
    /// it is missing. minLevel is 1 when no player-level condition exists, and the daily count is
    /// filled only in DailyChallenges mode.
    /// </summary>
    protected Dictionary<string, object> GetStatParams(Engine.User user, Challenge ch)
    {
        ChallengeData challengeData = FetchOrCreateUserData(user, ch);
        Resource reward = CalculateReward(user, ch);

        var playerLevelCondition = ch.Conditions.OfType<PlayerLevelCondition>().FirstOrDefault();

        int completedDailyChallengesToday = 0;
        if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
        {
            completedDailyChallengesToday = GetCompletedRepeatableChallenges(user);
        }

        Dictionary<string, object> stats = new Dictionary<string, object>
        {
            { "challengeTier", challengeData.GoalTier },
            { "challengeType", ch.Type },
            { "challengeGoal", CalculateGoal(user, ch) },
            { "challengeName", ch.Key },
            { "rewardType", reward.Name },
            { "rewardAmount", reward.Count },

            { "startProgress", CalculateStartProgress(user, ch) },
            { "minBet", CalculateMinBet(user, ch) },
            { "minLevel", (playerLevelCondition == null) ? 1 : playerLevelCondition.MinLevel },
            { "totalDailyChallengesCompletedToday ", completedDailyChallengesToday }
        };

        return stats;
    }
}
