/*
 * Holds the single UserManager instance, which loads, sets up, migrates and saves the player's
 * User record and offers gameplay, economy, experiment and social operations on it. Initialize is
 * a coroutine: it starts Facebook, waits for the first persistence backend to return a user,
 * creates a new user if none comes back, then applies version, incentive, VIP and volume setup
 * before it sets UserLoaded. Most other methods read or write named resources, flags, strings and
 * dates on User, so they depend on that load having finished. SetExperimentValues resolves
 * experiment variants into the Experiments dictionary, and many features read them through
 * GetExperiment. Credits are kept in step with a server through a transaction manager and a
 * GetCredits request, and Save writes the user to each registered persistence backend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talvirio;
using Talvirio.Api;
using Talvirio.Api.Responses;
using Talvirio.Plugins.Transactions;
using Engine;
using Facebook.Unity;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

public class UserManager {
	/// <summary>
	/// Prefix of the per-package counter resources. InitTrackedPurchases finds these counters by
	/// matching this text anywhere in a resource key.
	/// </summary>
	private const string TrackedPurchasePrefix = "TrackedPurchase_";
	/// <summary>
	/// Shared by all callers because it is static. The constructor copies it from
	/// PlatformConstants, AddPersistence grows it, Initialize loads only from element 0, and Save
	/// writes to every element.
	/// </summary>
	public static IPersistence[] Persistence;
	private static UserManager instance;
	public static string FAN_PAGE_ID = "YOUR_FAN_PAGE_ID";
	/// <summary>
	/// NaN means "no override". GetExpMultiplier uses this value as its base multiplier only when
	/// it is not NaN.
	/// </summary>
	public double ExpMultiplierOverride = double.NaN;
	public bool FacebookReady;
	public bool CrossVersionChallengesLoaded;
	public bool CrossVersionConfigLoaded;
	public bool PackagesConfigLoaded;
	public bool SeenPromoDialogInSession;
	/// <summary>
	/// -1 means no tier has been recorded yet. Initialize sets it to the loaded user's tier, and
	/// CheckVipLevelUp treats -1 or 0 as a first-time VIP.
	/// </summary>
	private int LastVipTier = -1;

	/// <summary>
	/// Built lazily by InitTrackedPurchases from the user's resources. It stays null until a
	/// tracked-purchase method runs, so it must not be read before User is loaded.
	/// </summary>
	private HashSet<string> TrackedPurchasePackages;

	private LastCommitTransactionManager TalvirioUserTransactionManager;

	public Action OnFBInitialized;

	private bool blockSyncWithCustomer = false;

	/// <summary>
	/// FIFO queue of work handed over by callbacks, such as the Facebook init handler.
	/// CheckAndRunDelayedActions drains it one entry per call.
	/// </summary>
	private readonly Queue<Action> DelayedActions = new Queue<Action>();

	public bool HasSeenLevelupSale { get; set; }

	/// <summary>
	/// Listener volume saved at the moment of muting, so that UpdateGameVolume can restore it when
	/// the user unmutes.
	/// </summary>
	private float currentVolume = 1f;

	public Dictionary<string, ExperimentData> Experiments = new Dictionary<string, ExperimentData>();

	public bool LoadFailed;
	/// <summary>
	/// Set by NewUser when a new user is created before the starting-resource config has arrived.
	/// SetStartingResources then applies that config once and clears the flag.
	/// </summary>
	private bool SetNewUserResources;

	/// <summary>
	/// Resource name to starting amount, filled from remote config by SetStartingResources and
	/// applied to new users by AssignStartingResourceValues.
	/// </summary>
	private Dictionary<string, double> StartingResources = new Dictionary<string, double>();

	/// <summary>
	/// Private because the only way to get an instance is the Instance property.
	/// PlatformConstants.Persistence must hold at least one backend before first access, or
	/// construction throws.
	/// </summary>
	private UserManager() {
		this.MachinesPlayedThisSession = new List<string>();
		UserManager.Persistence = PlatformConstants.Persistence;
		this.LastLobbyStatus = new Dictionary<string, bool>();

		this.TalvirioUserTransactionManager = new LastCommitTransactionManager();
		if( UserManager.Persistence == null || UserManager.Persistence.Length == 0 ) {
			throw new InvalidOperationException( "UserManager.Persistence not set to a valid IPersistence implementation. Try LocalFilePersistence." );
		}
	}

	public User User { get; set; }
	public bool UpdatedThisSession { get; set; }
	public List<string> MachinesPlayedThisSession { get; set; }
	public RemoteSeedConfig SeedConfig { get; set; }
	public string LastMachineSpunInSession { get; set; }

	public double SessionStartingCredits { get; set; }

	public Dictionary<string, bool> LastLobbyStatus { get; set; }

	public bool UserLoaded { get; private set; }

	/// <summary>
	/// The symbol's current level is a resource named machine name plus symbol name, and that level
	/// is used as an index into SymbolUpgradeCosts. An upgrade needs level + 1 &lt; cost count and
	/// enough UpgradeTokens. With costs [5, 10, 20], level 0 costs 5 and level 1 costs 10; at level
	/// 2 the check 3 &lt; 3 fails, so the highest reachable level is count - 1.
	/// </summary>
	public bool CanUpgradeSymbol( Symbol symbol, SlotConfig config, bool purchaseAttempt = false ) {
		int currentSymbolLevel = (int)UserManager.instance.User.GetResource( config.Name + symbol.Name ).Count;
		List<int> costSymbol = config.SymbolUpgradeCosts;

		if( currentSymbolLevel + 1 < costSymbol.Count && UserManager.instance.User.GetResource( "UpgradeTokens" ).Count >= costSymbol[currentSymbolLevel] ) {
			return true;
		}

		// Only purchase attempts are logged. When the symbol is already at the top level, the
		// logged attempted amount stays -1 because no cost applies.
		if( purchaseAttempt ) {
			// let's count the attempt made in analytics like a boss!
			int count = -1;
			if( currentSymbolLevel + 1 < costSymbol.Count ) {
				count = costSymbol[currentSymbolLevel];
			}
			StatsManager.Instance.LogEvent( "outOfUpgradeTokens", new Dictionary<string, object>() {
					{ "current_wallet", Instance.User.GetResource( "UpgradeTokens" ).Count },
					{ "attempted_spend_amount", count }
		} );
	}

		return false;
	}

	/// <summary>
	/// The level is read before the increment, so the token cost deducted and the upgrade_cost
	/// logged are both the price of the level being left, not of the new level.
	/// </summary>
	public void UpgradeSymbol( Symbol symbol, SlotConfig config, string source ) {
		int currentSymbolLevel = (int)UserManager.instance.User.GetResource( config.Name + symbol.Name ).Count;
		List<int> costSymbol = config.SymbolUpgradeCosts;

		if( this.CanUpgradeSymbol( symbol, config ) ) {
			Instance.User.GetResource( config.Name + symbol.Name ).Count++;
			UserManager.instance.User.GetResource( "UpgradeTokens" ).Count -= costSymbol[currentSymbolLevel];
			// Refreshes the token counter on the hourly machine UI, if one is in the scene, so it
			// matches the new balance at once.
			HourlyMachineSpecificUI hourlyUI = GameObject.FindObjectOfType<HourlyMachineSpecificUI>();
			if( hourlyUI != null && hourlyUI.UpgradeResource != null ) {
				hourlyUI.UpgradeResource.text = UserManager.instance.User.GetResource( "UpgradeTokens" ).Count.ToString();
			}
			StatsManager.Instance.LogEvent( "upgradeSymbol", new Dictionary<string, object>() {
					{ "symbol", symbol.Name },
					{ "symbol_level", Instance.User.GetResource( config.Name + symbol.Name ).Count },
					{ "upgrade_cost", costSymbol[currentSymbolLevel] },
					{ "upgrade_tokens",  UserManager.instance.User.GetResource( "UpgradeTokens" ).Count },
					{ "dialog", source }
			} );
		}
	}

	/// <summary>
	/// Upgraded art is looked up by suffixing the level, so "Cherry" at level 2 becomes "Cherry_2".
	/// When the artset returns sprite id 0 for that name, the base ArtAsset is used instead. Level
	/// 0 always uses the base name.
	/// </summary>
	public void SetUpgradedSymbolAsset( Symbol symbol, tk2dBaseSprite symbolPic, tk2dSpriteCollectionData artset, string machineName ) {
		string symbolPath = symbol.ArtAsset;
		if( Instance.User.GetResource( machineName + symbol.Name ).Count > 0 ) {
			symbolPath = symbolPath + "_" + Instance.User.GetResource( machineName + symbol.Name ).Count;
		}
		if( artset.GetSpriteIdByName( symbolPath ) != 0 ) {
			symbolPic.SetSprite( artset, symbolPath );
		} else {
			symbolPic.SetSprite( artset, symbol.ArtAsset );
		}
	}

	/// <summary>
	/// Does two jobs. If the user's purchase tracker returns true, it publishes the most common
	/// package and an upsell as user attributes. It then updates the per-package "purchases since"
	/// counters.
	/// </summary>
	public void UpdateTrackedPurchasePackages( string packagePurchased, string source ) {
		bool purchaseAlreadyTracked = this.User.TrackLastPurchase( packagePurchased );
		if(purchaseAlreadyTracked == true) {
			string commonPackageName = this.User.GetMostCommonPackageName();
			AppboyManager.Instance.SetCustomUserAttribute( "mostCommonPurchase", commonPackageName );

			List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage( "MainPage" );
			// Sorts ascending by price, so the first package priced above the most common one is
			// the next step up. With prices 5, 10 and 20 and a most common package at 10, the
			// upsell is the 20 package. For the 20 package nothing is higher, so the upsell falls
			// back to the same name.
			packages.Sort( ( p1, p2 ) => p1.Price - p2.Price );

			PurchasePackage mostCommon = packages.Where(p => p.Name == commonPackageName).FirstOrDefault();

			if (mostCommon != null) {
				PurchasePackage upsell = packages.Where(p => p.Price > mostCommon.Price).FirstOrDefault();

				string upsellName = string.Empty;
				if (upsell == null) {
					upsellName = commonPackageName;
				} else {
					upsellName = upsell.Name;
				}

				AppboyManager.Instance.SetCustomUserAttribute( "mostCommonPurchaseUpsell", upsellName );
			}
		}

		// The counter set is built lazily because User may not exist when the manager is
		// constructed.
		if( TrackedPurchasePackages == null ) {
			InitTrackedPurchases();
		}

	    string purchaseID = TrackedPurchasePrefix + packagePurchased;
	    // Only counters already registered are touched. The purchased package's own counter is set
	    // back to 0, and every other tracked counter receives an UpdateResource call with count 1.
	    // A package never registered through RegisterTrackedPurchase or PurchasesSincePurchase
	    // gets no counter here.
	    foreach( string package in this.TrackedPurchasePackages ) {
	        if( package == purchaseID ) {
	            this.User.SetResource( purchaseID, 0 );
	            continue;
	        }
	        this.User.UpdateResource( new Resource() { Name = package, Count = 1 } );
	    }
	}

	/// <summary>
	/// Registers a counter at 0 the first time a package name is seen. Repeat calls leave the
	/// existing count alone.
	/// </summary>
	public void RegisterTrackedPurchase(string packageName){
			if (TrackedPurchasePackages == null) {
				InitTrackedPurchases ();
			}
			string purchaseID = TrackedPurchasePrefix + packageName;
			if (!TrackedPurchasePackages.Contains (purchaseID)) {
				User.SetResource (purchaseID, 0);
				TrackedPurchasePackages.Add (purchaseID);
			}
	}

	/// <summary>
	/// Maps a machine's highest win onto its mastery track. The track is found from the lobby
	/// item's MasterySettingName, and its levels are walked in order until the first one whose
	/// thresholds are not all reached.
	/// </summary>
	public MachineMasteryLevel GetMasteryLevelForMachine( string name ) {
		List<MachineMastery> masteries = ConfigManager.Instance.GetMachineMasterySettings();
		LobbyItem item = ConfigManager.Instance.LobbyLayout.FirstOrDefault( s => s.Name == name );
		string masteryName = item.MasterySettingName;
		if( masteryName == null ) {
			throw new Exception( "machine name: " + name + " does not have a Mastery keyword to indicate what progression to use.  Please put it in there!" );
		}

		MachineMastery masteryItem = masteries.FirstOrDefault( s => s.Name == masteryName );
		if( masteryItem == null) {
			throw new Exception( "mastery setting name: " + masteryName + " does not have a Mastery config to indicate what progression to use.  Please put it in there!" );
		}
		MachineMasteryLevelSettings result = null;
		double wincheck = GetHighestWinForMachine(name);
		// Each level counts how many of its thresholds the best win has met. With thresholds [100,
		// 500, 1000] and a best win of 600, two are met, so that level is returned with Level 2
		// and the following setting as NextLevel. A fully met level is remembered, and the walk
		// moves on.
		for( int i = 0; i < masteryItem.MasterySettings.Count; i++ ) {
			MachineMasteryLevelSettings masterySetting = masteryItem.MasterySettings[i];
			MachineMasteryLevelSettings nextSetting = null;
			if( i < masteryItem.MasterySettings.Count - 1 ) {
				nextSetting = masteryItem.MasterySettings[i + 1];
			}
			List<double> result2 = masterySetting.Thresholds.Where(s => s <= wincheck).ToList();
			if( result2.Count != masterySetting.Thresholds.Count ) {
				return new MachineMasteryLevel() { Level = result2.Count, Name = masterySetting.LevelName, Thresholds = masterySetting.Thresholds, NextLevel = nextSetting };
			} else {
				result = masterySetting;
			}

		}
		// Reached only when every level's thresholds are all met, or when the track has no levels;
		// the empty case throws. The last fully met level is returned with Level equal to its
		// threshold count and no NextLevel.
		if( result == null ) {
			throw new Exception( "Could not find minimum msatery level!  Code is broken." );
		}
		return new MachineMasteryLevel() { Level = result.Thresholds.Count, Name = result.LevelName, Thresholds = result.Thresholds, NextLevel = null };
	}

	/// <summary>
	/// The best win is stored as the resource machine name + "_highscore". A missing or
	/// non-positive value reads as 0.
	/// </summary>
	public double GetHighestWinForMachine( string name ) {
		if( this.User.GetResource( name + "_highscore" ).Count > 0 ) {
			return this.User.GetResource( name + "_highscore" ).Count;
		}
		return 0;
	}

	/// <summary>
	/// Records credits as the new best when they are positive and at least equal to the stored
	/// best. An equal win therefore still returns true.
	/// </summary>
	public bool WinUpdatesBiggestWinForMachineMastery(string name, double credits) {
		double current = this.User.GetResource( name + "_highscore" ).Count;
		if( current <= credits && credits > 0 ) {
			this.User.SetResource( name + "_highscore", credits );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns how many purchases of other packages have been counted since this package was last
	/// bought. An unseen package is registered on first query and reports 0.
	/// </summary>
	public int PurchasesSincePurchase( string packageName ) {
	    if( TrackedPurchasePackages == null ) {
	        InitTrackedPurchases();
	    }
        string purchaseName = TrackedPurchasePrefix + packageName;
        if( !TrackedPurchasePackages.Contains( purchaseName ) ) {
            this.User.SetResource( purchaseName, 0 );
            TrackedPurchasePackages.Add( purchaseName );
        }
	    return (int)this.User.GetResource(purchaseName).Count;
	}

	/// <summary>
	/// Rebuilds the counter set from every resource key that contains the prefix, so counters saved
	/// in an earlier session are picked up again.
	/// </summary>
	private void InitTrackedPurchases() {
		this.TrackedPurchasePackages = new HashSet<string>();
		foreach( KeyValuePair<string, Resource> resPair in this.User.Resources ) {
			if( resPair.Key.Contains( TrackedPurchasePrefix ) ) {
				this.TrackedPurchasePackages.Add( resPair.Key );
			}
		}
	}

    /// <summary>
    /// Must run as a coroutine before anything reads User. It polls once per frame until the first
    /// persistence backend calls back, and the setup steps after that depend on User being
    /// non-null.
    /// </summary>
    public IEnumerator Initialize() {
        if (!string.IsNullOrEmpty(PlatformConstants.FACEBOOK_APP_ID)) {
            bool waitingForFBAuth = false;
            // The callback passed to FB.Init runs when the SDK reports that it is ready.
            // Subscribers in OnFBInitialized fire once and are then cleared, and FB.ActivateApp is
            // queued as a delayed action instead of being called inside the callback.
            FB.Init(PlatformConstants.FACEBOOK_APP_ID, Facebook.Unity.Settings.FacebookSettings.ClientToken, true, true, true, true, true, null, "en_US", null, () => {
                // A user without the NotNewUser flag is treated as a fresh install, so a stale FB token
                // kept by the SDK is not used. Only known FB users who are not logged in are logged in again.
                if (!User.HasFlag("NotNewUser")) {
                    User.IsFBUser = false;
                    User.SetFlag("NotNewUser");
                } else if (User.IsFBUser && !FB.IsLoggedIn) {
                    // A previous Facebook user who has lost the session is logged in again.
                    // IsFBUser then reflects whether the login actually succeeded.
                    FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, r => {
                        waitingForFBAuth = false;
                        Debug.Log("FB Login Result is " + r.Error);
                        User.IsFBUser = FB.IsLoggedIn;
                    });
                }
                if (OnFBInitialized != null) {
                    OnFBInitialized();
                    OnFBInitialized = null;
                }

                AddDelayedAction(FB.ActivateApp);
            });
            while (waitingForFBAuth) {
                yield return null;
            }
        }

        bool gotUser = false;
        // Only the first backend is used for loading. The callback may arrive on a later frame,
        // which is why the loop below yields until gotUser is set.
        Persistence[0].LoadUser(user => {
            User = user;
            gotUser = true;
        });
		while( !gotUser ) {
			yield return null;
		}

		// A null user from the backend means no save exists, so a new user is built with starting
		// credits, resources and flags.
		if( User == null ) {
			NewUser();
		}
		EnsureSetup( User );
		// On a version change, UpdatedThisSession is set only when an earlier version was
		// recorded, so a first install does not count as an update. Unity's Caching.ClearCache
		// drops cached downloaded assets from older builds.
		if( this.User.CurrentVersion == null || this.User.CurrentVersion != PlatformConstants.GAME_VERSION ) {
			if( this.User.CurrentVersion != null ) {
				this.UpdatedThisSession = true;
			}
			this.User.CurrentVersion = PlatformConstants.GAME_VERSION;

			Caching.ClearCache();
		}

		IncentiveManager.Instance.Init( this.User );

		// Captures the session's starting VIP tier, so that later UpdateVIPData calls can detect a
		// tier change.
		LastVipTier = this.User.GetVIPTierIndex();

		// Credit balance at load time, kept for comparisons later in the session.
		this.SessionStartingCredits = this.User.Credits;

		UpdateGameVolume();

		CheckForHaxeSave( this.User );

		if (this.User.Stats.RegisteredEmail != null && this.User.Stats.RegisteredEmail != string.Empty) {
			AppboyManager.Instance.SetUserEmail (this.User.Stats.RegisteredEmail);
		}

		// Set only after the user has been loaded, set up, migrated and given its volume, so code
		// that checks UserLoaded sees a fully prepared user.
		this.UserLoaded = true;

		// Prevent previous spin's lock, if any, from sticking through to restart
		this.User.UnsetFlag( "FeatureSpinLocked" );

		UnityEngine.Debug.Log( "RocketID: " + Talvirio.RocketNetwork.Id );
		UnityEngine.Debug.Log( "SupportID: " + this.User.UserID );
	}

	/// <summary>
	/// One-time migration guarded by the MigratedToKeys flag. The flag is set before the loop, so a
	/// failure partway through is not retried. It grants an unlock resource for every lobby machine
	/// whose level and VIP tier requirements the user already meets.
	/// </summary>
	public void MigrateToKeys( User user ) {
        if (user.HasFlag("MigratedToKeys")) {
            return;
        }
        user.SetFlag("MigratedToKeys");
        foreach (LobbyItem item in ConfigManager.Instance.LobbyLayout) {
            if (user.Level.LevelNum >= item.Level && VIPUserEx.GetVIPTierIndex(user) >= item.VIPTier) {
                user.SetResource("MachineUnlock_" + item.Name, 1d);
            }
        }
    }

    /// <summary>
    /// Imports a legacy JSON save into the current user once, and only for the "trd" app prefix. A
    /// missing file marks the migration as done. A file that cannot be parsed, or that has no
    /// resources block, leaves the flag unset, so the import is tried again on the next start.
    /// </summary>
    private void CheckForHaxeSave(User user) {
        if (PlatformConstants.APP_PREFIX != "trd") {
            return;
        }
        if (user.HasFlag("MigratedFromHaxe")) {
            return;
        }
        string userFilePath = Application.persistentDataPath + "/User.json";
        if (!File.Exists(userFilePath)) {
            user.SetFlag("MigratedFromHaxe");
            return;
        }
        string json = File.ReadAllText(userFilePath);
        Dictionary<string, object> data = Json.Deserialize(json) as Dictionary<string, object>;
        if (data == null) {
            Debug.LogError("Cannot deserialize Haxe user Json");
            return;
        }
        // Required keys (id, credits, VIPPoints, exp) are read with the indexer, so a missing one
        // throws. The catch below logs it, and the flag is then not set.
        try {
            Dictionary<string, object> resources = data["resources"] as Dictionary<string, object>;
            if( resources == null ) {
                return;
            }
            string importedId = data["id"] as string;
            double importedCredits = Convert.ToDouble(resources["credits"]);
            double importedVIPPoints = Convert.ToDouble(resources["VIPPoints"]);
            double importedExp = Convert.ToDouble(resources["exp"]);
            Dictionary<string, object> ints = data["ints"] as Dictionary<string, object>;
            user.UserID = importedId;
            user.Credits = importedCredits;
            user.SetResource("VIPPoints", importedVIPPoints);
            user.Exp = importedExp;
            // The level is recomputed from the imported exp, and HighestGrantedLevel is set to
            // that same level, so CheckPlayerLevelFallback does not later move the player to a
            // different level.
            user.UpdateLevel();
            user.HighestGrantedLevel = user.Level.LevelNum;

            if (ints != null && ints.ContainsKey("ConsecutiveDailyBonus")) {
                user.SetResource("ConsecutiveDailyBonus", Convert.ToDouble(ints["ConsecutiveDailyBonus"]));
            }

            Stats stats = user.Stats;
            Dictionary<string, object> flags = data.ContainsKey("flags") ? data["flags"] as Dictionary<string, object> : null;
            if (flags != null) {
                stats.PayerStatus = flags.ContainsKey("isPayer") && Convert.ToBoolean(flags["isPayer"]);
                user.IsFBUser = flags.ContainsKey("isFacebookUser") && Convert.ToBoolean(flags["isFacebookUser"]);
            }

            Dictionary<string, object> timestamps = data.ContainsKey("timestamps") ? data["timestamps"] as Dictionary<string, object> : null;
            // Install, last-played and last-purchase times are read as UTC, while the hourly and
            // daily bonus times are read as local time, matching how those bonus dates are
            // compared elsewhere. The old daily-collect date is removed so that only the local key
            // is used.
            if (timestamps != null) {
                if (timestamps.ContainsKey("installTime")) {
                    stats.InstallDate = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["installTime"]), DateTimeKind.Utc);
                }
                if (timestamps.ContainsKey("lastPlayed")) {
                    stats.LastPlayed = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["lastPlayed"]), DateTimeKind.Utc);
                }
                if (timestamps.ContainsKey("lastPurchased")) {
                    stats.LastPurchase = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["lastPurchased"]), DateTimeKind.Utc);
                }
                if (timestamps.ContainsKey("hourlyBonus")) {
                    user.LastCollection = Util.FromUnixTimestamp(Convert.ToDouble(timestamps["hourlyBonus"]), DateTimeKind.Local);
                }
                if (timestamps.ContainsKey("dailyConsecutiveBonus")) {
                    if (user.Dates.ContainsKey("ConsecutiveDailyBonusCollect")) {
                        user.Dates.Remove("ConsecutiveDailyBonusCollect");
                    }
                    user.SetDate("ConsecutiveDailyBonusLocal", Util.FromUnixTimestamp(Convert.ToDouble(timestamps["dailyConsecutiveBonus"]), DateTimeKind.Local));
                }
            }

            // The flag and the save come last, so a failed import leaves no flag and no partial
            // save on disk from this method.
            user.SetFlag("MigratedFromHaxe");
            Save(true);
        } catch (Exception e) {
            Debug.LogError("CheckForHaxeSave: " + e.Message);
        }
    }

    /// <summary>
    /// The lock allows SDK callbacks to enqueue while the main loop drains the queue.
    /// </summary>
    public void AddDelayedAction(System.Action action) {
        lock (DelayedActions) {
            DelayedActions.Enqueue(action);
        }
    }

    /// <summary>
    /// Runs at most one queued action per call. A frame-driven caller therefore spreads a backlog
    /// over several calls.
    /// </summary>
    public void CheckAndRunDelayedActions() {
        if (DelayedActions == null || DelayedActions.Count <= 0) {
            return;
        }

        lock (DelayedActions) {
            DelayedActions.Dequeue().Invoke();
        }
    }

	/// <summary>
	/// Convenience form that builds an ExperimentData from its arguments and buckets the current
	/// user by UserID.
	/// </summary>
	public int CalculateVariant(string experimentName, int variants, string salt="") {
		ExperimentData data = new ExperimentData() {
			Name = experimentName,
			Value = variants,
			Salt = salt
		};
		return CalculateVariant(data, this.User.UserID);
	}

    /// <summary>
    /// Deterministic bucketing: the key is userId + name (+ salt, when one is given), so the same
    /// user always lands in the same variant from 0 to Value - 1. With no HashMethod, the digest of
    /// the key is reduced modulo Value. With any HashMethod text, the key's string hash seeds
    /// System.Random, and its first Next(Value) gives the variant.
    /// </summary>
    public static int CalculateVariant(ExperimentData experiment, string userId) {
        string experimentKey = string.IsNullOrEmpty(experiment.Salt) ? userId + experiment.Name : userId + experiment.Name + experiment.Salt;
        if (string.IsNullOrEmpty(experiment.HashMethod)) {
            byte[] digest = Util.HashString(experimentKey);
            return (int)Util.ModBytes(digest, (uint)experiment.Value);
        }
        
        // Extend experiment functionality to accept a new "HashMethod" field, allowing
        // us to use a standard .NET pseudo-random number generator to calculate its variant
        int codeHash = experimentKey.GetHashCode();
        if (codeHash < 0) {
            codeHash = -codeHash;
        }
        System.Random experimentRandom = new System.Random(codeHash);
        return experimentRandom.Next(experiment.Value);
    }

	/// <summary>
	/// Strict granting applies only to users who have had a failed purchase and who are in variant
	/// 1 of the StrictPurchaseGranting experiment.
	/// </summary>
	public bool StrictPurchaseGranting() {
		int experimentVersion = this.GetExperiment( "StrictPurchaseGranting");

		return this.User.HasFlag("HasEverFailedPurchase") && experimentVersion == 1;
	}

	public void MarkInvalidPurchase() {
		this.User.SetFlag("HasEverFailedPurchase");
	}

	/// <summary>
	/// Turns the server's experiment list into the Experiments dictionary. Install-only experiments
	/// are kept only for names on a persisted whitelist, and that whitelist can only grow during
	/// the user's first day. Users bucketed into the holdout lose every experiment that does not
	/// allow holdout.
	/// </summary>
	public void SetExperimentValues( List<ExperimentData> experiments ) {
		HashSet<string> whitelist = new HashSet<string>();

		if( this.User.HasString("NewUserExperimentWhitelist") ) {
			string whitelistString = this.User.GetString("NewUserExperimentWhitelist");
			whitelist = new HashSet<string>(whitelistString.Split(','));
		}

		// Tenure is measured in whole days, so only users within their first 24 hours get new
		// install-only experiments added. Experiments first published later never reach existing
		// users.
		if( GetPlayerTenureDays() < 1 ) {
			foreach( var exp in experiments ) {
				if( exp.InstallOnly && !whitelist.Contains(exp.Name) ) {
						whitelist.Add(exp.Name);
				}
			}
			this.User.SetString("NewUserExperimentWhitelist", string.Join(",", whitelist.ToArray()));
		}

		bool holdoutTest = false;
		ExperimentData holdout = experiments.Find(e => e.Name == "Holdout_Features");
		if( holdout != null ) {
			// Variant 1 of Holdout_Features marks this user as held out from experiments that do
			// not set AllowHoldout.
			holdoutTest = CalculateVariant(holdout, this.User.UserID) == 1;
		}

		foreach( ExperimentData e in experiments ) {
			if( e.InstallOnly && !whitelist.Contains(e.Name) ) {
				continue;
			}

			if( !e.AllowHoldout && e.Name != "Holdout_Features" && holdoutTest ) {
				continue;
			}

			// Works on a copy, so changes below never alter the server-provided objects. The copy
			// carries only the listed fields.
			ExperimentData conflictFreeExperiment = new ExperimentData { HashMethod = e.HashMethod, Name = e.Name, Salt = e.Salt, Type = e.Type, Value = e.Value };

			String overrideKey = "ExperimentOverride_" + conflictFreeExperiment.Name;
			// Split experiments and overridden ones are resolved to a fixed variant here and
			// stored as NotSplit. A stored ExperimentOverride_ resource takes precedence over the
			// computed bucket.
			if( this.User.Resources.ContainsKey( overrideKey ) || e.Type == "Split" ) {
				conflictFreeExperiment = new ExperimentData {
					Name = e.Name,
					Type = "NotSplit",
					Value = this.User.Resources.ContainsKey(overrideKey) ? (int)this.User.GetResource( overrideKey ).Count : CalculateVariant(e, this.User.UserID)
				};
			}

			// Entries are added or replaced but never removed, so experiments absent from this
			// list keep any value from an earlier call.
			this.Experiments[e.Name] = conflictFreeExperiment;
		}
	}

	/// <summary>
	/// For an already known experiment, the variant is changed in place and persisted as an
	/// override resource, which SetExperimentValues honours on later loads. For an unknown key, the
	/// entry is added in memory only, with no override resource.
	/// </summary>
	public void SetExperimentOverrideAdmin(string key, int variant) {
		if( this.Experiments.ContainsKey(key) ) {
			ExperimentData exp = this.Experiments[key];
			exp.Value = variant;
			exp.Type = "NotSplit";
			this.User.SetResource( "ExperimentOverride_" + key, variant );
		} else {
			this.Experiments.Add( key, new ExperimentData() { Name=key, Type="NotSplit", Value=variant } );
		}
	}

	/// <summary>
	/// Unknown experiments read as variant 0, so callers compare against 1 or more for the active
	/// variants.
	/// </summary>
	public int GetExperiment( string key ) {
		if( this.Experiments == null || !this.Experiments.ContainsKey( key ) ) {
			return 0;
		}

		// These two keys, when present, are redirected to the master economy experiment. Reading
		// them also switches GameConfig's level table to that variant and runs the level fallback,
		// so the call has side effects beyond returning the number.
		if( key == "Levels" || key == "PlayerStartingCredits") {
			if( ConfigManager.Instance.MasterEconomyExperiment != null ) {
				int variant = this.GetExperiment( ConfigManager.Instance.MasterEconomyExperiment );
				GameConfig.Instance.SetLevelVariant( variant );
				CheckPlayerLevelFallback();
				return variant;
			}
		}

		ExperimentData data = this.Experiments[key];
		return data.Value;
	}

	public bool HasExperiment( string key ) {
		return this.Experiments != null && this.Experiments.ContainsKey( key );
	}

	public List<string> GetAllExperimentNames() {
		return this.Experiments.Keys.ToList<string>();
	}

	/// <summary>
	/// Lazily created on first access, and the constructor throws when no persistence backend is
	/// configured.
	/// </summary>
	public static UserManager Instance {
		get {
			return instance ?? ( instance = new UserManager() );
		}
	}

	/// <summary>
	/// Under variant 1 of DefaultBet, each bet change is stored as a string and saved at once, so
	/// GetDefaultBet can restore it in the next session. The returned value is the bet after
	/// User.SetBet has applied it.
	/// </summary>
	public double SetBet( double betAmount, double anteAmount = 0 ) {
		this.User.SetBet( betAmount, anteAmount );

		if( this.GetExperiment( "DefaultBet" ) == 1 ) {
			this.User.SetString( "LastBetAmount", betAmount.ToString() );
			this.Save();
		}

		return this.User.BetAmount;
	}

	/// <summary>
	/// Picks the starting bet. Under variant 1 of DefaultBet it restores the last stored bet.
	/// Otherwise an active mission uses the middle bet, a low level uses the lowest bet, and
	/// everyone else gets the bet nearest 6% of their credits.
	/// </summary>
	public double GetDefaultBet( SlotConfig config ) {
		if( this.GetExperiment( "DefaultBet" ) == 1 ) {
			if( this.User.HasString( "LastBetAmount" ) ) {
				this.User.SetBet(double.Parse(this.User.GetString("LastBetAmount")), 0 );
			} else {
				this.User.SetString( "LastBetAmount", this.User.BetAmount.ToString() );
			}
			this.Save();
			return this.User.BetAmount;
		}

		int level = UserManager.Instance.User.Level.LevelNum;
		int result = 0;
		List<Bet> bets = Util.GetBets( level, config );
		if( MissionManager.Instance.ActiveMission != null ) {
			// Middle of the available bets. With five bets, index 5 / 2 = 2 is used.
			return bets[bets.Count / 2].BetAmount;
		}
		MissionAppConfig missionConfig = PlatformConstants.GetConfig<MissionAppConfig>();

		// Below level 5 the lowest bet is used, unless mission config turns leveling off.
		if( level < 5 && (missionConfig == null || missionConfig.DisableLeveling == false)) {
			return bets[result].BetAmount;
		}

		result = 0;
		double credits = this.User.Credits;
		// With 100,000 credits the target is 6,000. For bets 1,000, 5,000 and 10,000 the gaps are
		// 5,000, 1,000 and 4,000, so 5,000 is chosen. Ties keep the earlier, lower-indexed bet
		// because the comparison is strict.
		double desiredbet = credits * 0.06;
		double lowestDiff = Math.Abs( desiredbet - bets[0].BetAmount );
		for( int i = 0; i < bets.Count; i++ ) {
			double  diff = Math.Abs( desiredbet - bets[i].BetAmount );
			if( diff < lowestDiff ) {
				result = i;
				lowestDiff = diff;
			}
		}
		return bets[result].BetAmount;
	}

	/// <summary>
	/// The forceSave argument is not used; every call writes to all persistence backends.
	/// </summary>
	public void Save( bool forceSave = true ) {
		// Nothing is written until a user exists, which covers calls made before Initialize has
		// loaded one.
		if( this.User == null ) {
			return;
		}

		foreach( IPersistence storage in Persistence ) {
			storage.SaveUser( this.User );
		}
	}

	/// <summary>
	/// Queues a set-credits transaction carrying the local balance, so the server is told this
	/// client's credit total. A blocking call commits before returning, and otherwise the commit is
	/// asynchronous.
	/// </summary>
	public void SyncCustomerWithServer(bool blocking = false ) {
		this.TalvirioUserTransactionManager.Add(new SetCreditsTransaction(this.User.UserID, TalvirioCore.Config.AppId, this.User.Credits, string.Empty ) );

		if(blocking == true) {
			this.TalvirioUserTransactionManager.BlockingCommit();
		}
		else {
			this.TalvirioUserTransactionManager.AsyncCommit();
		}
	}

	public void SyncCustomerWithServer(bool blocking = false, TransactionManagerCallback callback = null, string token = "" ) {
		this.TalvirioUserTransactionManager.Add(new SetCreditsTransaction(this.User.UserID, TalvirioCore.Config.AppId, this.User.Credits, token ) );

		if(blocking == true) {
			this.TalvirioUserTransactionManager.BlockingCommit( callback );
		}
		else {
			this.TalvirioUserTransactionManager.AsyncCommit( callback );
		}
	}

	/// <summary>
	/// Same commit pattern as the sync methods, but it queues an AddCreditsTransaction built from
	/// the current local balance.
	/// </summary>
	public void AddCreditsToCustomer( bool blocking = false, TransactionManagerCallback callback = null, string token = "" ) {
		this.TalvirioUserTransactionManager.Add(new AddCreditsTransaction(this.User.UserID, TalvirioCore.Config.AppId, this.User.Credits, token ) );

		if(blocking == true) {
			this.TalvirioUserTransactionManager.BlockingCommit( callback );
		}
		else {
			this.TalvirioUserTransactionManager.AsyncCommit( callback );
		}
	}

	/// <summary>
	/// Applies a server credit balance, but only while a third-party game is recorded and the
	/// balances differ. The difference is logged as inflow or outflow. Exp then grows by the stored
	/// LatestThirdPartyGameBet, and the local balance is replaced by the server's.
	/// </summary>
	private void SyncUserWithCustomerCallBackHandler( double resultCredits ) {

		if(this.User.Credits != resultCredits && this.User.HasString("CurrentThirdPartyGame")) {
			string key = "thirdPartyGameRecovery";
			if(this.User.HasString("CurrentThirdPartyGame")) {
				key = this.User.GetString("CurrentThirdPartyGame");
			}

			double changeInCredits = Math.Abs(this.User.Credits - resultCredits);

			// Example: local 1,000 and server 800 is an outflow of 200, which becomes the new
			// LatestThirdPartyGameBet, so exp rises by 200. Local 800 and server 1,000 is an
			// inflow of 200, and exp rises by whatever bet was stored before.
			if(this.User.Credits < resultCredits) {
				this.TrackInflow("thirdPartyGame", changeInCredits);
				StatsManager.Instance.AppendHeartbeatStatsData( "Inflow", key, changeInCredits );
			} else if (this.User.Credits > resultCredits) {
				this.TrackOutflow("thirdPartyGame", changeInCredits);
				StatsManager.Instance.AppendHeartbeatStatsData( "Outflow", key, changeInCredits );
				this.User.SetResource("LatestThirdPartyGameBet", changeInCredits);
			}
			this.User.Exp += this.User.GetResource("LatestThirdPartyGameBet").Count;

			this.User.Credits = resultCredits;
		}
	}

	/// <summary>
	/// Fetches the server balance and applies it through the handler above. The blocking path is
	/// guarded by blockSyncWithCustomer, so a second blocking call made while one is in flight does
	/// nothing and its callback is not run. Each result branch clears the guard before anything
	/// else.
	/// </summary>
	public void SyncUserWithCustomer( Action callback = null, bool blocking = true ) {

		if(blocking == true && this.blockSyncWithCustomer == false) {
			this.blockSyncWithCustomer = true;
			TalvirioCore.Api.GetCredits( this.User.UserID, new TalvirioHandler(
				( ITalvirioResponse response ) => {
				this.blockSyncWithCustomer = false;
				// A response of the wrong type throws after the guard is cleared, so the callback
				// is not run in that case.
				if( !(response is GetCreditsResponse) ) {
					throw new Exception( "InitThidPartySessionCleanup:: Response was not GetCreditsResponse!" );
				}
				GetCreditsResponse creditsResponse = (GetCreditsResponse)response;

				this.SyncUserWithCustomerCallBackHandler( creditsResponse.credits );

				if( callback != null ) { callback(); }
			},
			( ErrorResponse error ) => {
				this.blockSyncWithCustomer = false;
				UnityEngine.Debug.LogError( "InitThirdPartySessionCleanup :: Error Re-Sync Customer Credits!" );
				if( callback != null ) { callback(); };
			},
			( ErrorResponse timeout ) => {
				this.blockSyncWithCustomer = false;
				UnityEngine.Debug.LogError( "InitThirdPartySessionCleanup :: Timeout Re-Sync Customer Credits!" );
				if( callback != null ) { callback(); };
			} ), 2.0f);
		}
		else if (blocking == false) {
			TalvirioCore.Api.GetCredits( this.User.UserID, new TalvirioHandler(
				( ITalvirioResponse response ) => {
				if( !(response is GetCreditsResponse) ) {
					throw new Exception( "InitThidPartySessionCleanup:: Response was not GetCreditsResponse!" );
				}

				GetCreditsResponse creditsResponse = (GetCreditsResponse)response;
				this.SyncUserWithCustomerCallBackHandler( creditsResponse.credits );

				if( callback != null ) { callback(); }
			},
			( ErrorResponse error ) => {
				UnityEngine.Debug.LogError( "InitThirdPartySessionCleanup :: Error Re-Sync Customer Credits!" );
				if( callback != null ) { callback(); };
			},
			( ErrorResponse timeout ) => {
				UnityEngine.Debug.LogError( "InitThirdPartySessionCleanup :: Timeout Re-Sync Customer Credits!" );
				if( callback != null ) { callback(); };
			} ), 2.0f);
		}
	}

	/// <summary>
	/// Registers the customer with the server using the current balance. Unlike the other
	/// transaction methods, it blocks by default.
	/// </summary>
	public void CreateCustomerWithServer(bool blocking = true, TransactionManagerCallback callback = null, string token = "" ) {
		this.TalvirioUserTransactionManager.Add(new InitCustomerTransaction(this.User.UserID, TalvirioCore.Config.AppId, this.User.Credits ) );

		if(blocking == true) {
			this.TalvirioUserTransactionManager.BlockingCommit( callback );
		}
		else {
			this.TalvirioUserTransactionManager.AsyncCommit( callback );
		}
	}

	/// <summary>
	/// Each config entry must be a dictionary with Name and Value. The value is converted to an
	/// integer before it is stored. If NewUser ran before this config arrived, the values are
	/// applied to that user now, and the flag is then cleared so they are applied only once.
	/// </summary>
	public void SetStartingResources( List<object> startingResourcesConfig ) {
		foreach( object tmp in startingResourcesConfig ) {
			Dictionary<string, object> startingResourceConfig = tmp as Dictionary<string, object>;
			this.StartingResources[(string)startingResourceConfig["Name"]] = Convert.ToInt32( startingResourceConfig["Value"] );
		}
		if( this.SetNewUserResources ) {
			AssignStartingResourceValues();
		}
		SetNewUserResources = false;
	}

	private void AssignStartingResourceValues() {
		foreach( KeyValuePair<string, double> pair in this.StartingResources ) {
			this.User.SetResource( pair.Key, pair.Value );
		}
	}

	/// <summary>
	/// New-user setup that depends on remote config. SetStartingCredits always runs, while the
	/// default-music-off choice is applied only once, guarded by the SetupNewUser flag that NewUser
	/// sets.
	/// </summary>
	public void UpdateUserWithConfigData() {
		SetStartingCredits();
		if( User.HasFlag( "SetupNewUser" ) ) {
			if( GetExperiment("DefaultMusicOff") == 1 ) {
				UserManager.Instance.User.MuteAll = true;
				UserManager.Instance.UpdateGameVolume();
				LobbyOrthoLogic lobby = GameObject.FindObjectOfType<LobbyOrthoLogic>();
				lobby.OnMusicToggled();
			}
			User.UnsetFlag( "SetupNewUser" );
		}
	}

	/// <summary>
	/// Replaces the initial credits with the configured variant's amount once, for users flagged by
	/// NewUser, and only when the starting-credits variant list is present. The index is the
	/// PlayerStartingCredits experiment value, which may itself be redirected to the master economy
	/// experiment.
	/// </summary>
	public void SetStartingCredits() {
		if( this.User.HasFlag("SetStartingCredits") && ConfigManager.Instance.StartingCreditsVariant != null ) {
			int CreditVariant = this.GetExperiment( "PlayerStartingCredits" );
			this.User.Credits = ConfigManager.Instance.StartingCreditsVariant[CreditVariant];
			this.User.UnsetFlag( "SetStartingCredits" );
		}
	}

   	/// <summary>
   	/// Builds a fresh user. The order matters: starting resources are applied now (possibly empty,
   	/// in which case SetStartingResources applies them later), device setup comes before
   	/// SetupNewUser, and the flags set at the end drive SetStartingCredits and
   	/// UpdateUserWithConfigData once config arrives.
   	/// </summary>
   	public void NewUser() {
        this.User = new User { Credits = PlatformConstants.StartingCredits };
		this.SetNewUserResources = true;
		AssignStartingResourceValues();

		StartingCreditConfig startingCredits = PlatformConstants.GetConfig<StartingCreditConfig>();

		if( startingCredits != null && startingCredits.CreditAmount != null ) {
			// Unity's integer Random.Range excludes its upper bound, so with three configured
			// amounts the index is 0 to 3. Index 0 keeps PlatformConstants.StartingCredits, and 1
			// to 3 pick CreditAmount[0] to CreditAmount[2], giving each outcome an equal chance.
			int startingCreditsIndex = UnityEngine.Random.Range( 0, startingCredits.CreditAmount.Count + 1 );
			if( startingCreditsIndex > 0 ) {
				this.User.Credits = startingCredits.CreditAmount[startingCreditsIndex - 1];
			}
		}

        UserManager.EnsureSetup(this.User);
        User.SetupNewUser(true);
        IncentiveManager.Instance.Init( this.User );
        IncentiveManager.Instance.BuildInstallIncentives();
        User.SetFlag("IncentivesCleaned");
        User.SetFlag("SetStartingCredits");
        User.SetFlag("SetupNewUser");
    }

	/// <summary>
	/// Supplies a device id for user setup. A new random GUID is used when the analytics device id
	/// is empty or equals the zero GUID once both are passed through Util.Sanitize.
	/// </summary>
	public static void EnsureSetup( User user ) {
		string deviceId = RocketAmplitude.Instance.getDeviceId();

		if ( string.IsNullOrEmpty( deviceId ) || Util.Sanitize( deviceId ) == Util.Sanitize( "00000000-0000-0000-0000-000000000000" ) ) {
			deviceId = System.Guid.NewGuid().ToString();
		}
		user.EnsureSetup( deviceId );
	}

	/// <summary>
	/// For levelNum 10, HighestGrantedLevel becomes 9 and exp becomes one less than the RequiredExp
	/// stored at index 9 of the level table.
	/// </summary>
	public void SetLevelToBefore( int levelNum ) {
		this.User.HighestGrantedLevel = levelNum - 1;
		this.User.Exp = GameConfig.Instance.Levels[levelNum - 1].RequiredExp - 1;
	}

	/// <summary>
	/// Clears the bonus and free-spin counters, plus any machine bet resource other than Credits,
	/// so the player's main balance is never zeroed here.
	/// </summary>
	public void ResetBonuses( SlotConfig config = null, List<MachineConfig> secondaryConfigs = null ) {
		this.User.GetResource( "Bonus" ).Count = 0;
		this.User.GetResource( "FreeSpin" ).Count = 0;
		if ( config != null ) {
			if ( config.BetResource != "Credits" ) {
				this.User.GetResource ( config.BetResource ).Count = 0;
			}
		}

		if( secondaryConfigs != null ) {
			foreach( MachineConfig secondaryMachine in secondaryConfigs ) {
				if( secondaryMachine.BetResource != "Credits" ) {
					User.SetResource( secondaryMachine.BetResource, 0 );
				}
			}
		}
	}

	public void ResetWheelHelperResources() {
		this.User.SetResource( MegaWheelConfig.WHEEL_MULTIPLIER_RESOURCE_NAME, 0 );
		this.User.SetResource( MegaWheelConfig.WHEEL_TOTAL_SPIN_RESOURCE_NAME, 0 );
	}

	/// <summary>
	/// Returns the debug text as Base64 of its UTF-8 bytes. This is an encoding that can be
	/// reversed, not a digest, and lets the block sit safely in an email body.
	/// </summary>
	public string GenerateDataHash( PurchaseFailedPayload paymentData ) {
		string loginData = this.GenerateDebugData(paymentData,"----");
		byte[] tempByte = System.Text.Encoding.UTF8.GetBytes(loginData);
		string tempString = Convert.ToBase64String(tempByte);
		return tempString;
	}

	/// <summary>
	/// Builds a support diagnostic block whose entries are each followed by lineBreak. It includes
	/// optional payment details, versions, the email only when one is registered, device data,
	/// memory sizes, spend figures, the VIP tier name, and every non-zero resource except
	/// WinPoints.
	/// </summary>
	public string GenerateDebugData(PurchaseFailedPayload paymentData = null, string lineBreak = "----") {
		var resultString = string.Empty;
		if( paymentData != null ) {
			resultString += "Payment Package:"+paymentData.PackageName + lineBreak;
			resultString += "Payment Time:"+paymentData.PurchaseTime + lineBreak;
			resultString += "Payment Timezone:"+paymentData.TimeZone + lineBreak;
		}
		resultString += "Level:"+this.User.Level.LevelNum + lineBreak;
		resultString += "GameVersion:"+PlatformConstants.GAME_VERSION + lineBreak;
		resultString += "ConfigVersion:"+RemoteConfig.LastLoadedVersion + lineBreak;
		if( EmailRequestManager.Instance.HasAlreadyRegisteredEmail() ) {
			resultString += "Email:"+Instance.User.Stats.RegisteredEmail + lineBreak;
		}
		resultString += GenerateDeviceData(lineBreak);
		if (PushHandler.Instance != null && !string.IsNullOrEmpty(PushHandler.Instance.DeviceToken)) {
				resultString += "PushToken:" + PushHandler.Instance.DeviceToken + lineBreak;
		}
		resultString += "Mem:"+SystemInfo.graphicsMemorySize+"/"+SystemInfo.systemMemorySize+"/"+SystemInfo.maxTextureSize + lineBreak;
		resultString += "PayerStatus:"+this.User.Stats.PayerStatus + lineBreak;
		resultString += "TotalPurchased:"+this.User.Stats.SumPurchases + lineBreak;
		resultString += "TotalSpend:"+this.User.Stats.TotalSpend + lineBreak;
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		VIPTier currentVipTier = vipConfig.Tiers [this.User.GetVIPTierIndex (vipConfig.Tiers)];
		resultString += "VIPLevel:"+currentVipTier.Name + lineBreak;
		resultString += "LastPurchaseDate:"+this.User.Stats.LastPurchase.ToString() + lineBreak;
		foreach( KeyValuePair<string, Resource> resPair in this.User.Resources ) {
			if( resPair.Value.Name != "WinPoints" && resPair.Value.Count != 0 ) {
				resultString += resPair.Value.Name+":"+resPair.Value.Count + lineBreak;
			}
		}

		resultString += "RocketID:" + Talvirio.RocketNetwork.Id + lineBreak;
		resultString += "SupportID:" + Instance.User.UserID + lineBreak;

		return resultString;
	}

	/// <summary>
	/// Shorter diagnostic block. With alwaysShowEmail set, an Email entry is written even when no
	/// email is registered, and it is empty when the address is null.
	/// </summary>
	public string GenerateLessDebugData(string lineBreak = "----", bool alwaysShowEmail = false) {
	    string resultString = string.Empty;
	    resultString += "GameVersion:" + PlatformConstants.GAME_VERSION + lineBreak;
	    resultString += "ConfigVersion:" + RemoteConfig.LastLoadedVersion + lineBreak;
		if( EmailRequestManager.Instance.HasAlreadyRegisteredEmail() || alwaysShowEmail ) {
			if( Instance.User.Stats.RegisteredEmail == null ) {
				resultString += "Email:"+lineBreak;
			} else {
				resultString += "Email:"+Instance.User.Stats.RegisteredEmail + lineBreak;
			}
		}
	    resultString += GenerateDeviceData(lineBreak);
	    resultString += "RocketID:" + Talvirio.RocketNetwork.Id + lineBreak;
	    resultString += "SupportID:" + Instance.User.UserID + lineBreak;

		return resultString;
	}

    public string GenerateDeviceData(string lineBreak = "----") {
        string resultString = string.Empty;
        resultString += "OS:" + UnityEngine.SystemInfo.operatingSystem + lineBreak;
        resultString += "DeviceModel:" + UnityEngine.SystemInfo.deviceModel + lineBreak;
        resultString += "DeviceName:" + UnityEngine.SystemInfo.deviceName + lineBreak;
        resultString += "DeviceType:" + UnityEngine.SystemInfo.deviceType + lineBreak;
        resultString += "DeviceID:" + RocketAmplitude.Instance.getDeviceId() + lineBreak;
        return resultString;
    }

	/// <summary>
	/// Opens a mail client through a mailto URL whose subject and body are already percent-encoded
	/// (%20 is a space, %0D%0A a line break). Payers get an extra fixed marker line, and the Base64
	/// diagnostic block is appended.
	/// </summary>
	public void InvokeMatchingEmail() {
		string emailSubject = "subject=VIP%20Matching%20-%20"+this.User.UserID;
		string emailBody = "&body=[Please%20attach%20a%20screenshot%20of%20the%20game%20you%20would%20like%20us%20to%20match%20to%20this%20email.%0D%0A------------------%0D%0A";
		if( this.User.Stats.PayerStatus ) {
			emailBody += "adbdb696ps++%20%0D%0A";
		}
		string fullURL = "mailto:"+PlatformConstants.SUPPORT_EMAIL+"?" + emailSubject + emailBody + this.User.UserID+"%0D%0A" + GenerateDataHash( null ) + "%0D%0A%0D%0A";
        Util.OpenURL(fullURL);
	}

	/// <summary>
	/// Support mail: the subject carries the source, version and user id. Purchase problems and
	/// payers each add a fixed marker line to the body. Users at VIP tier index 4 or above are sent
	/// to the VIP support address instead.
	/// </summary>
	public void InvokeSupportEmail( String source, PurchaseFailedPayload purchaseData= null ) {
		string emailSubject = "subject=In%20Game%20Support%20Request%20-%20" + source + "%20-%20" + PlatformConstants.STATS_GAME_VERSION + "%20-%20"+this.User.UserID;
		string emailBody = "&body=[Please%20Describe%20what%20is%20happening%20here]%0D%0A%0D%0A%0D%0A%0D%0APlease%20leave%20the%20following%20information%20intact%20as%20it%20helps%20us%20diagnose%20your%20issue%0D%0A------------------%0D%0A";
		if( purchaseData != null ) {
			emailBody += "%20Rocket_Games_Purchase_Support_DO_NOT_DELETE%20%0D%0A";
		}
		if( this.User.Stats.PayerStatus ) {
			emailBody += "adbdb696ps++%20%0D%0A";
		}

		string emailToAddress = PlatformConstants.SUPPORT_EMAIL;
		if (this.User.GetVIPTierIndex(PlatformConstants.GetConfig<VIPConfig>().Tiers) >= 4) {
			emailToAddress = PlatformConstants.SUPPORT_EMAIL_VIP;
		}
		string fullURL = "mailto:"+emailToAddress+"?" + emailSubject + emailBody + this.User.UserID+"%0D%0A" + GenerateDataHash(purchaseData) + "%0D%0A%0D%0A";
        Util.OpenURL(fullURL);
	}

	/// <summary>
	/// Uploads the save file at most once. It requires variant 1 of PublishBlob, a level above 1,
	/// and no PublishBlob date recorded yet.
	/// </summary>
	public void TryPublishBlob() {
		if( this.GetExperiment("PublishBlob") != 1 ) {
			return;
		}
		if( this.User.Level.LevelNum <= 1 ) {
			return;
		}
		if( this.User.GetDate("PublishBlob") != null ) {
			return;
		}
		UnityRunner.Instance.StartCoroutine(this.PublishBlob());
	}

	private IEnumerator PublishBlob() {
		string datapath = Application.persistentDataPath;

		List<string> tempList = new List<string>( LocalFilePersistence.DATA_FILES );
		// Sorts the known data files newest-first by last write time. Files that do not exist get
		// the default DateTime and sort last, so the first existing entry is the most recently
		// written save.
		tempList.Sort( delegate( string s1, string s2 ) {
			DateTime file1Date = File.Exists( datapath + "/" + s1 ) ? File.GetLastWriteTimeUtc( datapath + "/" + s1 ) : new DateTime();
			DateTime file2Date = File.Exists( datapath + "/" + s2 ) ? File.GetLastWriteTimeUtc( datapath + "/" + s2 ) : new DateTime();
			return file2Date.CompareTo( file1Date );
		} );

		string existingFile = tempList.FirstOrDefault(f=>File.Exists(datapath + "/" + f));

		if( existingFile == null ) {
			yield break;
		}

		byte[] saveFileData = File.ReadAllBytes( datapath + "/" + existingFile );

		string userKey = string.Empty;
		// Payers' uploads are keyed under a "p/" prefix followed by the user id.
		if( this.User.Stats.SumPurchases > 0 ) {
			userKey += "p/";
		}
		userKey += this.User.UserID;

		WWWForm form = new WWWForm();
		form.AddField("key", userKey);
		form.AddBinaryData("file", saveFileData, userKey, "binary/octet-stream");

		WWW www = new WWW("http://uploads.example", form);
		yield return www;

		// The date is recorded only after a successful upload, so a failed attempt is retried on a
		// later TryPublishBlob.
		if( string.IsNullOrEmpty(www.error) ) {
			this.User.SetDate("PublishBlob", DateTime.Now );
		}
	}

	public event System.Action<string> OnRewardLink;
	public event System.Action OnFBFriendsUpdated;

	/// <summary>
	/// Reports whether the fan page has been liked and grants the like reward once. An already
	/// granted reward reports true with 0. When Facebook is not ready or not logged in, neither
	/// branch runs and resultCallback is not invoked.
	/// </summary>
	public void CheckLike( Action<bool, double> resultCallback ) {

		if( this.User.GetResource( "LikeRewardGranted" ).Count >= 1 ) {
			resultCallback( true, 0 );
		} else if(this.FacebookReady == true && FB.IsLoggedIn) {
			FB.API("me/likes/"+FAN_PAGE_ID, Facebook.Unity.HttpMethod.GET, delegate( IGraphResult result ) {
				if(string.IsNullOrEmpty(result.Error)) {
					IDictionary<string, object> results = result.ResultDictionary;
					object data;
					if(results.TryGetValue("data", out data)) {
						List<object> resultData = (List<object>)data;
						// Any entry in the likes data counts as a like. The gift and the granted
						// marker are both stored so the reward cannot be given twice.
						if(resultData.Count > 0) {
							StatsManager.Instance.LogEvent( "fbFanPageLiked", new Dictionary<string, object>() {
								{  "playerLevel", this.User.Level.LevelNum.ToString() }
							} );
							this.User.UpdateResource(this.User.LastBundleConfig.GetGift("LikeReward"));
							this.User.UpdateResource( new Resource() { Name="LikeRewardGranted", Count=1 } );
							resultCallback( true, this.User.LastBundleConfig.GetGift("LikeReward").Count );
							return;
						}
					}
				}
				resultCallback( false, 0 );
			}, null);
		}
	}

	/// <summary>
	/// One-time reward for a logged-in Facebook user. It returns the gift amount the first time and
	/// 0 afterwards.
	/// </summary>
	public double GrantLoginReward() {
		if( FB.IsLoggedIn && this.User.GetResource( "FBLoginRewardGranted" ).Count < 1 ) {
			this.User.UpdateResource(this.User.LastBundleConfig.GetGift("FBLoginReward"));
			this.User.UpdateResource( new Resource() { Name="FBLoginRewardGranted", Count=1 } );
			return this.User.LastBundleConfig.GetGift("FBLoginReward").Count;
		}
		return 0;
	}

	/// <summary>
	/// Arrays have a fixed size, so the static array is rebuilt with the new backend appended. A
	/// backend already present is ignored.
	/// </summary>
	public void AddPersistence( IPersistence persistence ) {
		if( UserManager.Persistence.Contains( persistence ) ) {
			return;
		}
		List<IPersistence> persistenceList = UserManager.Persistence.ToList();
		persistenceList.Add( persistence );
		UserManager.Persistence = persistenceList.ToArray();
	}

	public void CheckFBRequests() {
		if( FB.IsLoggedIn ) {
			FB.API("me/apprequests", Facebook.Unity.HttpMethod.GET, delegate( IGraphResult result ) {
				if(string.IsNullOrEmpty(result.Error)) {
					IDictionary<string, object> results = result.ResultDictionary;
					object data;
					if(results.TryGetValue("data", out data)) {
						List<object> resultData = (List<object>)data;
						foreach( object o in resultData ) {
							Debug.Log("REQUEST: "+((Dictionary<string, object>)o)["id"]);
						}
					}
				}
			}, null);
		}
	}

	/// <summary>
	/// Deletes the request on Facebook first and grants the gift only after the deletion succeeds.
	/// On error neither the gift nor the callback happens.
	/// </summary>
	public void RedeemRequest( string id, string giftId, System.Action callback) {
		if( FB.IsLoggedIn ) {
			FB.API(id, Facebook.Unity.HttpMethod.DELETE, delegate( IGraphResult result ) {
				if(string.IsNullOrEmpty(result.Error)) {
					User.UpdateResource(User.LastBundleConfig.GetGift(giftId));
					callback();
				}
			}, null);
		}
	}

	/// <summary>
	/// Refreshes the friend cache from the Facebook friends list. Entries without an id are
	/// skipped. The user is saved and OnFBFriendsUpdated fires once after the whole list has been
	/// processed.
	/// </summary>
	public void UpdateFriends() {
		if( FB.IsLoggedIn ) {
			FB.API("me/friends?fields=installed,first_name,last_name,name,gender", Facebook.Unity.HttpMethod.GET, delegate( IGraphResult result ) {
				if(string.IsNullOrEmpty(result.Error)) {
					IDictionary<string, object> results = result.ResultDictionary;
					object data;
					if(results.TryGetValue("data", out data)) {
						List<object> resultData = (List<object>)data;
						foreach( object o in resultData ) {
							Dictionary<string, object> friendData = o as Dictionary<string, object>;
							string id = null;
							string name = null;
							string fname = null;
							string lname = null;
							string gender = null;
							bool installed = false;
							object res;
							if(friendData.TryGetValue("id", out res)) {
								id = (string)res;
								if(friendData.TryGetValue("name", out res)) {
									name = (string)res;
								}
								if(friendData.TryGetValue("first_name", out res)) {
									fname = (string)res;
								}
								if(friendData.TryGetValue("last_name", out res)) {
									lname = (string)res;
								}
								if(friendData.TryGetValue("gender", out res)) {
									gender = (string)res;
								}
								if(friendData.TryGetValue("installed", out res)) {
									installed = (bool)res;
								}
								UpdateFriend(id, installed, name, fname, lname, gender);
							}
						}
						this.Save(true);
						if( OnFBFriendsUpdated != null ) {
							OnFBFriendsUpdated();
						}
					}
				}
			}, null);
		}
	}

	/// <summary>
	/// Candidates are friends who have not installed and have not yet produced either bounty, minus
	/// those filtered by the invite-time check.
	/// </summary>
	public List<FBFriend> GetValidInviteFriends() {
		var canInvite = new List<FBFriend>();
		foreach( var id in this.User.FBFriends.Keys ) {
			var friend = this.User.FBFriends[id];
			//If we have not collected a bounty and they have not installed
			if( !friend.CollectedInviteBounty && !friend.CollectedInstallBounty && !friend.Installed ) {
				//Skip friends whose last invite is not yet in the past
				if( friend.LastInvite != null && friend.LastInvite >= DateTime.UtcNow - TimeSpan.FromDays(0) ) {
					continue;
				}
				canInvite.Add(friend);
			}
		}
		return canInvite;
	}

	/// <summary>
	/// Creates the friend record on first sight and refreshes its names every time. Installed is
	/// only ever set to true here, never cleared.
	/// </summary>
	public void UpdateFriend( string id, bool installed, string name, string fname, string lname, string gender ) {
		FBFriend friend;
		if( this.User.FBFriends.ContainsKey( id ) ) {
			friend = this.User.FBFriends[id];
		} else {
			friend = new FBFriend(){ ID=id };
			this.User.FBFriends[id] = friend;
		}
		friend.Name = name;
		friend.FirstName = fname;
		friend.LastName = lname;
		friend.Gender = gender;
		if( installed ) {
			friend.Installed = true;
			// The install bounty is paid once, only for a friend who was invited (LastInvite is
			// set), has a bounty name, and has not already paid either bounty. Its amount is also
			// added to the InviteBountyTotal resource.
			if( friend.LastInvite != null && !string.IsNullOrEmpty(friend.InstallBounty) && !friend.CollectedInstallBounty && !friend.CollectedInviteBounty ) {
				this.User.UpdateResource(this.User.LastBundleConfig.GetGift(friend.InstallBounty));
				this.User.GetResource("InviteBountyTotal").Count += this.User.LastBundleConfig.GetGift(friend.InstallBounty).Count;
				friend.CollectedInstallBounty = true;
			}
		}
	}

	/// <summary>
	/// Base multiplier is 1, or the override when set. It is multiplied by the first active
	/// bonus-XP modifier if that modifier lists "All" or this machine; an override of 2 with a 1.5
	/// modifier gives 3.
	/// </summary>
	public double GetExpMultiplier( string currentMachine = "None") {
		double multiplier = 1;
		if( !double.IsNaN( this.ExpMultiplierOverride ) ) {
			multiplier = this.ExpMultiplierOverride;
		}

		var activeModifier=Modifier.GetFirstActive<BonusXPModifier>();
		if(activeModifier!=null){
			if(activeModifier.Machines.IndexOf("All")!=-1 || activeModifier.Machines.IndexOf(currentMachine)!=-1){
				multiplier*=activeModifier.XPMultiplier;
			}
		}
		return multiplier;
	}

	/// <summary>
	/// Whole days since install in UTC, rounded down, so 36 hours gives 1. No install date gives 0.
	/// </summary>
	public double GetPlayerTenureDays() {
		if ( this.User.Stats.InstallDate.HasValue ) {
			return System.Math.Floor((DateTime.UtcNow - this.User.Stats.InstallDate.Value).TotalDays);
		}
		return 0;
	}

	/// <summary>
	/// After a level-table variant switch, the player's level may compute lower than one already
	/// granted. In that case exp is raised to that level's requirement, so the player does not sit
	/// below it.
	/// </summary>
	public void CheckPlayerLevelFallback() {
		if (this.User.Level.LevelNum < this.User.HighestGrantedLevel) {
			Level highestGrantedLevel = GameConfig.Instance.Levels.Find(l => l.LevelNum == this.User.HighestGrantedLevel);
			
			if (highestGrantedLevel != null) {
				this.User.Exp = highestGrantedLevel.RequiredExp;
			}
		}
	}

    /// <summary>
    /// Available when no claim has been recorded or when at least one day has passed since the last
    /// claim, as measured by Util.DaysSinceDate.
    /// </summary>
    public bool CanGetGiftFromRocket() {
        if (!User.SaleTimestamps.ContainsKey("GiftFromRocket") || Util.DaysSinceDate(User.SaleTimestamps["GiftFromRocket"]) >= 1) {
            return true;
        }
        return false;
    }

    public void ClaimedGiftFromRocket() {
        User.SaleTimestamps["GiftFromRocket"] = System.DateTime.Now;
    }

	/// <summary>
	/// Non-positive amounts add nothing, but the VIP state is still re-evaluated.
	/// </summary>
	public void AddVIPPoints( double amount, string source ) {

		if ( amount > 0 ) {
			this.User.AddVIPPoints( amount, source );
		}

		UpdateVIPData();
	}

	/// <summary>
	/// Compares the current tier with the last seen tier for the UI refresh and for
	/// CheckVipLevelUp. LastVipTier is updated only afterwards, because updating it earlier would
	/// hide the change from both.
	/// </summary>
	public void UpdateVIPData() {
		int currentTier = this.User.GetVIPTierIndex();

		UILogic uilogic = GameObject.FindObjectOfType<UILogic>();
		if( uilogic != null && this.GetExperiment("VIP_UIv2") == 1 && uilogic.CurrentSlotMachineUI != null ) {
			uilogic.CurrentSlotMachineUI.UpdateVIPUI( (this.LastVipTier != currentTier) );
		}

		this.CheckVipLevelUp();

		this.LastVipTier = currentTier;

	}

	/// <summary>
	/// Runs tier-change effects once per change: it updates the network tier, and for a first-time
	/// VIP it schedules first-time notifications and offers. It then schedules level-up
	/// notifications and offers, logs the event, and may show the VIP dialog.
	/// </summary>
	private void CheckVipLevelUp() {
		int currentTier = this.User.GetVIPTierIndex();

		// No tier change
		if( currentTier == this.LastVipTier ) {
			return;
		}

		int previousTier = this.LastVipTier;

		//Triggerd VIP notification
		// Rule: should check if this is the first time the user became a vip and schedule that notification first

		Talvirio.RocketNetwork.VipTier = currentTier;

		// A previous tier of -1 (never recorded) or 0 is treated as becoming VIP for the first
		// time.
		if (this.LastVipTier <= 0) {
			TriggerParams firstTimeParams = new TriggerParams();
			IncentiveManager.Instance.ScheduleTriggeredNotifications<VIPFirstTimeTrigger, TriggerParams>(firstTimeParams);

			SpecialOffer vipFirstOffer = SpecialOfferManager.Instance.GetActiveOffer<VIPFirstTimeTrigger, TriggerParams>(firstTimeParams);
			if (vipFirstOffer != null) {
				UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(vipFirstOffer));
			}
		}
		
		VIPLevelUpTriggerParams vipParams = new VIPLevelUpTriggerParams(currentTier);
		IncentiveManager.Instance.ScheduleTriggeredNotifications<VIPLevelUpTrigger, VIPLevelUpTriggerParams>( vipParams );

		SpecialOffer vipOffer = SpecialOfferManager.Instance.GetActiveOffer<VIPLevelUpTrigger, VIPLevelUpTriggerParams>( vipParams );
		if ( vipOffer != null ) {
			UnityRunner.Instance.StartCoroutine( SpecialOfferDialog.LoadSpecialOfferDialog( vipOffer ) );
		}

		StatsManager.Instance.LogEvent("vipLevelUp", new Dictionary<string, object>() {
				{ "vipTier", currentTier },
			});

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "vip_tier", new Dictionary<string, object>() { { "domain", currentTier.ToString() } });
        }

		UILogic uilogic = GameObject.FindObjectOfType<UILogic>();
		if (uilogic != null && !this.User.CanUseVIP2() ) {
			VIPMemberDialog vipMemberDialog;
			if ( this.GetExperiment("VIP_UIv2") == 1 && uilogic.CurrentSlotMachineUI != null ) {
				vipMemberDialog = uilogic.CurrentSlotMachineUI.UIShowVIPMemberDialog("VIPLevelUp", true);
			} else {
				vipMemberDialog = uilogic.ShowVIPMemberDialog(true, new Vector3(-340, 220, 0), "VIPLevelUp", VIPMemberDialog.AnimationType.Default );
			}

			// The closure keeps previousTier and currentTier from this call. After the dialog
			// closes, lobby machines whose VIP point requirement lies above the old tier and at or
			// below the new one play their unlock animation. With old 100 and new 1,000, a machine
			// needing 500 animates. Math.Max maps the -1 tier to index 0.
			vipMemberDialog.OnDialogClosed += delegate() {
				//Play vip reveal animation
				VIPTier[] tiers = PlatformConstants.GetConfig<VIPConfig>().Tiers;
				int oldPoints = tiers[Math.Max( previousTier, 0 )].PointRequirement;
				int newPoints = tiers[currentTier].PointRequirement;

				List<LobbyCard> result = Util.FindAllLobbyCards();

				IEnumerable<LobbyCard> vipLockedMachines = result.Where( card => card.VIPTier.PointRequirement > oldPoints && card.VIPTier.PointRequirement <= newPoints);
				foreach( var machineCard in vipLockedMachines ) {
					machineCard.PlayUnlockAnimation(false);
				}
			};
		}
	}

	/// <summary>
	/// Economy flow tracking is tagged as featured when the isFeatured resource is exactly 1.
	/// </summary>
	public void TrackInflow(string sourceName, double count) {
		this.User.Stats.TrackInflow(sourceName, count, this.User.GetResource("isFeatured").Count == 1);
	}

	public void TrackOutflow(string sourceName, double count) {
		this.User.Stats.TrackOutflow(sourceName, count, this.User.GetResource("isFeatured").Count == 1);
	}

	/// <summary>
	/// The per-channel mutes are always cleared, and the MuteAll setting alone drives the global
	/// listener volume. When muting, the current volume is saved first so it can be restored on
	/// unmute.
	/// </summary>
	public void UpdateGameVolume() {
		this.User.MuteMusic = this.User.MuteSound = false;
		if (this.User.MuteAll) {
			this.currentVolume = AudioListener.volume;
			AudioListener.volume = 0.0f;
		}
		else {
			AudioListener.volume = this.currentVolume;
		}
	}

	/// <summary>
	/// Favorites are stored as one comma-separated string. A machine already in the list is not
	/// added again, but the string is rewritten and the event is logged either way.
	/// </summary>
	public void AddToFavoriteMachines( string name, string source ) {
		string currentMachines = string.Empty;
		if( this.User.HasString("FavoriteMachines") ) {
			currentMachines = this.User.GetString("FavoriteMachines");
		}
		List<string> machineList = currentMachines.Split(',').ToList();
		if( !machineList.Contains( name ) ) {
			machineList.Add( name );
		}

		this.User.SetString("FavoriteMachines", string.Join(",",machineList.ToArray()) );

		StatsManager.Instance.LogEvent("AddToFavorites", new Dictionary<string, object>() {
			{ "Machine", name },
			{ "Source", source }
		} );
	}

	/// <summary>
	/// Removes only the first matching entry. The string is rewritten and the event logged even
	/// when the machine was not a favorite.
	/// </summary>
	public void RemoveFromFavoriteMachines( string name, string source ) {
		string currentMachines = string.Empty;
		if( this.User.HasString("FavoriteMachines") ) {
			currentMachines = this.User.GetString("FavoriteMachines");
		}
		List<string> machineList = currentMachines.Split(',').ToList();
		if( machineList.Contains( name ) ) {
			machineList.Remove( name );
		}

		this.User.SetString("FavoriteMachines", string.Join(",",machineList.ToArray()) );

		StatsManager.Instance.LogEvent("RemoveFromFavorites", new Dictionary<string, object>() {
			{ "Machine", name },
			{ "Source", source }
		} );
	}

	public List<string> GetFavoriteMachines() {
		List<string> machineList = new List<string>();
		if( this.User.HasString("FavoriteMachines") ) {
			string currentMachines = this.User.GetString("FavoriteMachines");
			machineList = currentMachines.Split(',').ToList();
		}
		return machineList;
	}

	public string GetFavoriteMachinesString() {
		if( this.User.HasString("FavoriteMachines") ) {
			return this.User.GetString("FavoriteMachines");
		}

		return string.Empty;
	}

	/// <summary>
	/// Only for users in variant 1 of AppleRateApp who are not payers and have not yet been
	/// flagged. The flag is set once more than 3 days have passed since install (UTC).
	/// </summary>
	public void CheckShouldShowIOSRateApp() {
		if( this.GetExperiment ( "AppleRateApp" ) == 1 && !Instance.User.HasFlag("RatedAppleApp") && !Instance.User.Stats.PayerStatus ) {
			int numberOfDaysToOffer = 3;
			if(System.DateTime.Compare(DateTime.UtcNow, Instance.User.Stats.InstallDate.Value.AddDays(numberOfDaysToOffer)) == 1) {
				Instance.User.SetFlag("RatedAppleApp");
			}
		}
	}
}
