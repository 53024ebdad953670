using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// VIP user extensions.
/// </summary>
public static class VIPUserEx
{
	private const string VIP2Experiment = "VIP2Master";
	private const string VIPPointKey = "VIPPoints";
	private const string VIPLastSeenKey = "VIPLastSeenTier";
	private const string VIP2RewardStat = "VIPNewTierGift";
	private const string VIP3DateKey = "VIP3EndDate";

	public static string VIPLevelNone = "None";

	/// <summary>
	/// Gets the current VIP points for the active user.
	/// </summary>
	public static double GetVIPPoints(this User user)
	{
		if (user == null || user.Resources == null || !user.Resources.ContainsKey(VIPPointKey))
		{
			return 0;
		}
		
		return user.GetResource(VIPPointKey).Count;
	}
	
	/// <summary>
	/// Adds to the user's VIP points. Fires off tracking.
	/// </summary>
	public static void AddVIPPoints(this User user, double amount, string source)
	{
		// The tier is read before and after the update so that crossing into a new tier can be
		// told apart from a plain point gain.
		VIPTier previousTier = user.GetVIPTierConfig();
		user.UpdateResource(new Resource { Name = VIPPointKey, Count = amount });

		// check for the new VIP tier
		VIPTier newTier = user.GetVIPTierConfig();
		bool shouldShowVIP2RewardDialog =
			user.CanUseVIP2() &&
			newTier != null &&
			newTier != previousTier &&
			newTier.CreditReward > 0;
		if (shouldShowVIP2RewardDialog)
		{
			UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
			if (uiLogic != null)
			{
				// The reward is built now but only granted in the close handler, so closing the
				// dialog is what pays it out.
				Engine.Resource reward = new Engine.Resource
				{
					Name = "Credits",
					Count = newTier.CreditReward,
				};

				// show the dialog, reward will be granted when the player closes the dialog
				VIP2RewardDialog dialog = uiLogic.ShowVIPRewardDialog(newTier);
				dialog.OnDialogClosed += () => 
				{
					user.UpdateResource(reward);
					StatsManager.Instance.LogEvent(VIP2RewardStat, new Dictionary<string, object>
					{
						{ "tier", newTier.Name },
					}, false, 0L, false, 0d);

					// user credits update
					var reu = uiLogic.CurrentSlotMachineUI;
					if (reu != null)
					{
						reu.UpdateCredits(user.Credits, false, false);
					}
				};
			}
		}
		
		// Tracking runs whether or not a tier was crossed or the dialog could be found.
		user.Stats.TrackVIPPointInflow(source, amount);
	}
	
	/// <summary>
	/// Gets the configuration for the user's current VIP tier.
	/// </summary>
	public static VIPTier GetVIPTierConfig(this User user, VIPTier[] tiers)
	{
		int currentTier = user.GetVIPTierIndex(tiers);
		return currentTier < 0 ? null : tiers[currentTier];
	}

	/// <summary>
	/// Gets the configuration for the user's current VIP tier.
	/// </summary>
	public static VIPTier GetVIPTierConfig(this User user)
	{
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		return vipConfig == null ? null : user.GetVIPTierConfig(vipConfig.Tiers);
	}

	/// <summary>
	/// Gets the index of the user's current VIP tier. -1 means they aren't yet a VIP.
	/// </summary>
	public static int GetVIPTierIndex(this User user, VIPTier[] tiers)
	{
		int currentTier = 0;
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		// Version 3 tiers come from timed purchase status, not from points, so the points rule is
		// skipped entirely.
		if (config.Version == 3)
		{
			currentTier = user.GetVIPIndexV3(tiers);
		}
		else
		{
			double currentPoints = user.GetVIPPoints();
			// Finds the first tier the player has not reached, so the tier held is the one before
			// it; with requirements 0, 100, 500 and 250 points, the first miss is index 2 and the
			// result is 1.
			int vipIndex = Array.FindIndex(tiers, t => currentPoints < t.PointRequirement);
			// No miss means every requirement is met, so the result becomes the last tier.
			if (vipIndex < 0)
			{
				vipIndex = tiers.Length;
			}
			currentTier = vipIndex - 1;
		}
		return currentTier;
	}
	
	/// <summary>
	/// Gets the index of the user's current VIP tier. -1 means they aren't yet a VIP.
	/// </summary>
	public static int GetVIPTierIndex(this User user)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		return config == null ? 0 : user.GetVIPTierIndex(config.Tiers);
	}

	/// <summary>
	/// Returns the last seen VIP tier.
	/// </summary>
	public static int LastSeenVIPTier(this User user)
	{
		if (!user.Resources.ContainsKey(VIPLastSeenKey))
		{
			return -1;
		}
		
		return (int)user.GetResource(VIPLastSeenKey).Count;
	}
	
	/// <summary>
	/// Updates the last seen VIP tier for this user.
	/// </summary>
	public static void SetLastSeenVIPTier(this User user, int tier)
	{
		user.SetResource(VIPLastSeenKey, tier);
	}

	/// <summary>
	/// Helper to check that the user is in the VIP2 experiment.
	/// </summary>
	public static bool CanUseVIP2(this User user)
	{
		return UserManager.Instance.GetExperiment(VIP2Experiment) > 0;
	}

	public static void SetVIPStatusV3(this User user, int price)
	{
		var config = PlatformConstants.GetConfig<VIPConfig>();
		// Every tier whose qualifying price is met gets its timer restarted, not just the highest,
		// so a large purchase also extends the lower tiers.
		foreach (VIPTier tier in config.Tiers.Reverse())
		{
			if (price >= tier.QualifyingPrice)
			{
				user.SetDate("VIP3EndDate_"+tier.Name, DateTime.UtcNow.AddDays(tier.DaysActive));
			}
		}
	}

	public static void AdminAddVIPStatusV3(this User user, string tier, double days)
	{
		DateTime time = DateTime.UtcNow;
		// Days are added on top of an existing end date when there is one, else from now; a date
		// already past still serves as the base.
		var now = user.GetDate("VIP3EndDate_" + tier);
		if (now.HasValue)
		{
			time = now.Value;
		}
		
		user.SetDate("VIP3EndDate_" + tier, time.AddDays(days));
	}

	public static int GetVIPIndexV3(this User user, VIPTier[] tiers)
	{
		// find the last date we have a set date for that is active
		int currentTier = tiers.Count()-1;
		foreach (VIPTier tier in tiers.Reverse())
		{
			// The "None" tier ends the scan, so the index stops there instead of going below it,
			// unless a tier above it is still active.
			if (tier.Name == VIPLevelNone)
			{
				break;
			}

			var date = user.GetDate("VIP3EndDate_"+tier.Name);
			if (date.HasValue)
			{
				TimeSpan? interval = date - DateTime.UtcNow;
				if (interval != null && ((TimeSpan)interval).TotalMilliseconds > 0)
				{
					break;
				}
				currentTier --;
			}
			else
			{
				currentTier --;
			}
		}
		return currentTier;
	}

	public static DateTime GetExpirationDateV3(this User user)
	{
		var config = PlatformConstants.GetConfig<VIPConfig>();
		int indexV3 = user.GetVIPIndexV3(config.Tiers);
		
		// The index found above selects the tier whose end date is read; if no date is set, the
		// default DateTime is returned.
		var now = user.GetDate("VIP3EndDate_" + config.Tiers[indexV3].Name);
		if (now != null)
		{
			return now.Value;
		}
		return new DateTime();
	}
}
