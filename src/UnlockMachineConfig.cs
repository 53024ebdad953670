using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class UnlockMachineConfig
{
    List<UnlockTier> UnlockTiers;

	public UnlockMachineConfig()
	{

	}

	/// <summary>
	/// Each entry must be a dictionary with Count, Cost and Name keys. A missing key throws, and
	/// any earlier tiers are replaced.
	/// </summary>
	public void ParseConfig(List<object> tierList)
	{
	    UnlockTiers = new List<UnlockTier>();

		foreach(var tierConfig in tierList)
		{
			var tierDict = (Dictionary<string, object>)tierConfig;
			UnlockTier newTier = new UnlockTier();

			newTier.TierCount = Convert.ToInt32(tierDict["Count"]);
			newTier.Cost = Convert.ToInt32(tierDict["Cost"]);
			newTier.Name = tierDict["Name"] as string;

			UnlockTiers.Add(newTier);
		}
	}

	public Resource GetUnlockCost()
	{
		UnlockTier currentTier = null;

		// The tiers are expected in ascending TierCount order. With thresholds 0, 5 and 10 and a
		// count of 7, the loop keeps 5 and stops at 10.
		foreach(var tier in UnlockTiers)
		{

			if(UserManager.Instance.User.GetResource("MachineUnlockCount").Count >= tier.TierCount)
			{
				currentTier = tier;
			}
			else
			{
				break;
			}
		}

		if(currentTier == null)
		{
			Debug.LogError("No qualifying unlock cost tier, using lowest tier available");

			// If the list is empty, this index throws.
			currentTier = UnlockTiers[0];
		}

		return new Resource{Name = currentTier.Name, Count = currentTier.Cost};
	}
}

public class UnlockTier
{
    public int TierCount;
    public int Cost;
    public string Name;
}
