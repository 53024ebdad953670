/*
 * Holds the ad and attribution platform settings as a list of config objects, built once by the
 * static constructor. Callers fetch one by its exact class through GetConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class AdPlatformConstants
{
	/// <summary>
	/// The initializer's empty list is replaced by the static constructor. So GetConfig always
	/// reads the populated list.
	/// </summary>
	public static readonly List<object> AdPlatformConfigs = new List<object>();
	public static string STATS_GAME_VERSION = "1.48.9";
	public static string APP_NAME = "HollywoodJackpot";
	public static int APP_ID = 100001;

	static AdPlatformConstants() {
		var adjustSandboxAppTokens = new [] { "YOUR_ADJUST_APP_TOKEN" };
		var adjustSandboxToken = new [] { "YOUR_ADJUST_TOKEN" };
		// Seven slots, the last one null, are passed in order by index 0 to 6. Adding or removing
		// an entry shifts every later argument.
		var adjustSandboxEvents = new [] { "YOUR_ADJUST_EVENT_TOKEN_1", "YOUR_ADJUST_EVENT_TOKEN_2", "YOUR_ADJUST_EVENT_TOKEN_3", "YOUR_ADJUST_EVENT_TOKEN_4", "YOUR_ADJUST_EVENT_TOKEN_5", "YOUR_ADJUST_EVENT_TOKEN_6", null };
		string[] chartboostProdAppId = new string[] { "YOUR_CHARTBOOST_APP_ID" };
		string[] chartboostProdAppSigns = new[] { "YOUR_CHARTBOOST_APP_SIGNATURE" };
		string[] chartboostStagingAppId = new string[] { "YOUR_CHARTBOOST_STAGING_APP_ID_1", "YOUR_CHARTBOOST_STAGING_APP_ID_2", "YOUR_CHARTBOOST_STAGING_APP_ID_3" };
		string[] chartboostStagingAppSigns = { "YOUR_CHARTBOOST_STAGING_APP_SIGNATURE" };

		AdPlatformConfigs = new List<object>
		{
		    new AdjustPlatformConfig(adjustSandboxAppTokens.First(), adjustSandboxToken.First(), adjustSandboxEvents[0], adjustSandboxEvents[1], adjustSandboxEvents[2], adjustSandboxEvents[3], adjustSandboxEvents[4], adjustSandboxEvents[5], adjustSandboxEvents[6]),
			new ChartboostConfig("YOUR_CHARTBOOST_DEFAULT_APP_ID", "YOUR_CHARTBOOST_DEFAULT_APP_SIGNATURE"),
			new AdMobConfig("YOUR_ADMOB_AD_UNIT_ID_1", "YOUR_ADMOB_AD_UNIT_ID_2", "YOUR_ADMOB_APP_ID", null),
            new MoPubConfig(chartboostProdAppId, chartboostProdAppSigns, chartboostStagingAppId, chartboostStagingAppSigns),
		};
	}

	/// <summary>
	/// Returns the first entry whose runtime type is exactly ConfigType. A base class or interface
	/// type finds nothing and yields null.
	/// </summary>
	public static ConfigType GetConfig<ConfigType>() where ConfigType : class {
		if ( AdPlatformConfigs == null ) {
			return null;
		}

		Type searchType = typeof(ConfigType);

		// For example, GetConfig<ChartboostConfig>() returns the second list entry. Asking for a
		// type that isn't listed returns null.
		return AdPlatformConfigs.FirstOrDefault(config => config.GetType() == searchType) as ConfigType;
	}
}
