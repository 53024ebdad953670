/*
 * Holds platform-wide settings as static fields: app identity, remote content bases, support
 * contacts, persistence backends, retention incentives, starting credits and a shared purchase
 * manager. Service configs such as payments, analytics, crash reporting, Facebook, VIP tiers and
 * UX options go into one list. Static field initializers run first, in written order, and the
 * static constructor runs after them and builds the list. GetConfig returns an entry by its exact
 * class.
 */
using Talvirio.Api;
using Engine;
using System.Collections.Generic;

using System.Linq;

public class PlatformConstants {
	/// <summary>
	/// Always false. This getter never detects a notch.
	/// </summary>
	public static bool hasPhoneNotch {
		get {
			return false;
		}
	}

	/// <summary>
	/// Marked readonly, yet still assignable in the static constructor. The empty list from this
	/// initializer is replaced there.
	/// </summary>
	static readonly List<object> PlatformConfigs = new List<object>();

	/// <summary>
	/// A single local file backend. Code using the array sees exactly one entry.
	/// </summary>
	public static IPersistence[] Persistence = new IPersistence[] { new LocalFilePersistence() };

	/// <summary>
	/// Each Init call returns the incentive, so it can serve directly as a list element. The first
	/// argument rises across entries: 1, 2, 3, 5, 7.
	/// </summary>
	public static List<Incentive> RetentionIncentives = new List<Incentive>(){ 
		new RetentionIncentive().Init(1.0, 500, 11000),
		new RetentionIncentive().Init(2.0, 500, 12000),
		new RetentionIncentive().Init(3.0, 500, 13000),
		new RetentionIncentive().Init(5.0, 500, 14000),
		new RetentionIncentive().Init(7.0, 500, 15000)
	};

	public static string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public static string FACEBOOK_STAGING_APP_ID = "YOUR_FACEBOOK_APP_ID";

	public static string APP_PREFIX = "hcl";
	public static string LINK_SCHEME = "HollywoodClassic";
	public static string FACEBOOK_LIKE_URL = "https://www.facebook.com/Hollywood-Jackpot-Slots-236409333504560/";
	public static string GAME_VERSION = "1.48.8";
	public static string STATS_GAME_VERSION = "1.49.0";
	public static string APP_TYPE = "slots";

	public static string REMOTE_BASE_PROD = "https://content.example";
	public static string REMOTE_BASE_STAGING = "https://staging-content.example";
	public static string REMOTE_BASE = REMOTE_BASE_PROD;
	public static string STORE_URL = "https://play.google.com/store/apps/details?id=com.CalreTro.HollywoodClassic";

	/// <summary>
	/// Built once from REMOTE_BASE when the type initializes, and it depends on REMOTE_BASE being
	/// declared above it. Reassigning REMOTE_BASE later does not update it. Moved above that line,
	/// it would read null and become just "/HollywoodJackpot".
	/// </summary>
	public static string REMOTE_GAME_BASE = REMOTE_BASE + "/HollywoodJackpot";
	/// <summary>
	/// Built from the prod base directly, so lobby card paths stay on prod even if REMOTE_BASE is
	/// switched to staging.
	/// </summary>
	public static string REMOTE_LOBBYCARD_BASE = REMOTE_BASE_PROD + "/HollywoodJackpot/Content/LobbyCards/";
	public static string REMOTE_LOBBYCARD_BANNERS = REMOTE_BASE_PROD + "/HollywoodJackpot/Content/LobbyCardBanners/";

	public static string SUPPORT_EMAIL = "HollywoodJackpotSupport@support.example";
	public static string SUPPORT_EMAIL_VIP = "HollywoodJackpotvip@support.example";
	public static string SUPPORT_FAQ = "https://support.example/";
	public static string ZENDESK_CS_NORMAL = "hollywoodjackpot";
	public static string ZENDESK_CS_VIP = "hollywoodjackpotvip";

	public static string HIGHEST_WIN_LEADERBOARD_NAME = "HWJHighestWinLeaderboard";

	public static string TERMS_OF_SERVICE_URL = "http://support.example/tos.html";

	public static string CONFIG_OVERRIDE_KEY = "configOverride";

	/// <summary>
	/// One shared instance, created when the type first initializes.
	/// </summary>
	public static PurchaseManager PurchaseManager = new PurchaseManager();

	public static string SMS_INVITE_URL = "http://bit.ly/HWJFriends";

	public static Incentive AfterNoonIncentive = new NoonIncentive().Init(2000.0);

	public static double StartingCredits = 20000;

	/// <summary>
	/// Runs after all static field initializers above have finished.
	/// </summary>
	static PlatformConstants() {
		PlatformConfigs = new List<object>
		{
	        new GooglePaymentConfig("YOUR_GOOGLE_PLAY_LICENSE_KEY" ),
            new RateAppConfig("market://details?id=com.CalreTro.HollywoodClassic"),
			new AppboyConfig("YOUR_APPBOY_API_KEY")
		};

		// Golden Platform Configs
        PlatformConfigs.Add(new AmplitudeConfig("YOUR_AMPLITUDE_KEY_1", "YOUR_AMPLITUDE_KEY_2")); // Amplitude
		PlatformConfigs.Add(new ParseConfig("YOUR_PARSE_KEY_1", "YOUR_PARSE_KEY_2", "YOUR_PARSE_KEY_3"));
		PlatformConfigs.Add(new BugsnagConfig("YOUR_BUGSNAG_API_KEY", Bugsnag.LogSeverity.Error));
		PlatformConfigs.Add(new FacebookConfig {
			Enabled = true,
			CreditGrantOnSignup = 10000
		});
	    PlatformConfigs.Add(new FacebookGiftConfig{
			Gifts = new List<OpenGraphGift> {new OpenGraphGift{
				ObjectId = "YOUR_OPEN_GRAPH_OBJECT_ID",
				Title = "Send Credits to your friends",
				Message = "Gift free credits to your friends",
				Data = "{\"type\":\"credits\"}"
			}}
		}    
        );
        // Looked up with is, unlike GetConfig's exact-type match, and patched after creation. If
        // the rate app entry were removed, the null check skips the changes.
        RateAppConfig rateAppConfig = PlatformConfigs.FirstOrDefault(o => o is RateAppConfig) as RateAppConfig;
		if ( rateAppConfig != null ) {
			rateAppConfig.CreditIncentive = 10000;
			rateAppConfig.CreditReviewIncentive = 20000;
		}
		PlatformConfigs.Add(new SweepstakesConfig{
			EmailCollectionReward = 20000
		});
		// Tiers are listed with rising PointRequirement, from 0 for the first up to 1,000,000 for
		// the last. The bonus percentages also rise tier by tier.
		PlatformConfigs.Add(new VIPConfig{
			PointsEarnedPerDollar = 100,
			GrandFatherCreditsPerDollar = 0f,
			Tiers = new VIPTier[] {
				new VIPTier {
					Name = "Bronze",
					CreditBonusPercent = 0f,
					DailyBonusPercent = 0f,
					HourlyBonusPercent = 0f,
					PointRequirement = 0,
					TierColor = Util.GetColor(117, 62, 33, 255)
				},
				new VIPTier {
					Name = "Silver",
					CreditBonusPercent = 0.1f,
					DailyBonusPercent = 1.5f,
					HourlyBonusPercent = 1.5f,
					PointRequirement = 500,
					TierColor = Util.GetColor(104, 104, 104, 255)
				},
				new VIPTier {
					Name = "Gold",
					CreditBonusPercent = 0.3f,
					DailyBonusPercent = 2f,
					HourlyBonusPercent = 2f,
					PointRequirement = 2500,
					TierColor = Util.GetColor(180, 134, 20, 255)
				},
				new VIPTier {
					Name = "Sapphire",
					CreditBonusPercent = 0.5f,
					DailyBonusPercent = 3f,
					HourlyBonusPercent = 3f,
					PointRequirement = 12500,
					TierColor = Util.GetColor(0,50,95, 255)
				},
				new VIPTier {
					Name = "Emerald",
					CreditBonusPercent = 0.75f,
					DailyBonusPercent = 5f,
					HourlyBonusPercent = 5f,
					PointRequirement = 40000,
					TierColor = Util.GetColor(1,66,13, 255)
				},
				new VIPTier {
					Name = "Ruby",
					CreditBonusPercent = 1f,
					DailyBonusPercent = 7f,
					HourlyBonusPercent = 7f,
					PointRequirement = 100000,
					TierColor = Util.GetColor(102, 0, 0, 255)
				},
				new VIPTier {
					Name = "Diamond",
					CreditBonusPercent = 1.5f,
					DailyBonusPercent = 10f,
					HourlyBonusPercent = 10f,
					PointRequirement = 500000,
					TierColor = Util.GetColor(74,161,154, 255)
				},
				new VIPTier {
					Name = "Black",
					CreditBonusPercent = 2f,
					DailyBonusPercent = 15f,
					HourlyBonusPercent = 15f,
					PointRequirement = 1000000,
					TierColor = Util.GetColor(57, 37, 85, 255)
				}
			}
		});
	    PlatformConfigs.Add(new UXConfig {
			 VariableWinSpeed = false,
			 DeluxeProgressives = true,
			 LevelUpMusic = "LevelUp_uc"
		});
        // The positional arguments are passed straight to TalvirioConfig, and their order must match
        // its constructor.
        PlatformConfigs.Add(new TalvirioConfig(
			"https://talvirio.example",
			"hollywood-casino",
			30f,
			4,
			30,
			16
		));
        PlatformConfigs.Add(new MarqueeRewardsConfig {
            LinkReward = 50000,
            ShowAtLevel = 2
        });
        PlatformConfigs.Add(new DailyBonusConfig{
            StreakMultiplier = 5000
        });
    }

    /// <summary>
    /// Compares each entry's runtime type with ConfigType exactly and returns the first match.
    /// Subclasses, interfaces and absent types give null.
    /// </summary>
    public static ConfigType GetConfig<ConfigType>() where ConfigType : class {
		if ( PlatformConfigs == null ) {
			return null;
		}

		return PlatformConfigs.FirstOrDefault(config => config.GetType() == typeof(ConfigType)) as ConfigType;
	}
}
