/*
 * Chooses which store packages to display. From the candidates it keeps one valid entry per
 * package name, orders them by catalogue price, and trims the list to an expected count,
 * optionally positioned around the last package bought.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PackageDisplaySet
{
	public PackageDisplaySet()
	{
		PotentialPackages = new List<DisplayPackage>();
	}

	public PackageDisplaySet(IEnumerable<DisplayPackage> potentialPackages)
	{
		PotentialPackages = new List<DisplayPackage>(potentialPackages);
	}

	public List<DisplayPackage> PotentialPackages
	{
		get;
		private set;
	}

	public void AddPackage(DisplayPackage package)
	{
		PotentialPackages.Add(package);
	}


	public List<DisplayPackage> GetValidPackages(int expected, string lastPurchasedPackage = "")
	{
		Dictionary<string, DisplayPackage> finalPackages = new Dictionary<string, DisplayPackage>();

		// Display packages are already ordered by price, so we can assert that whatever fits with
		// the highest priority will be included in the final package (and thus bundles will + priority
		// will always be preferred.
		foreach (DisplayPackage dp in PotentialPackages)
		{
			if (!dp.IsValid())
			{
				continue;
			}

			// When names repeat, the entry with the higher Priority wins; on equal priority the
			// first one seen is kept.
			if (!finalPackages.ContainsKey(dp.PackageName) || finalPackages[dp.PackageName].Priority < dp.Priority)
			{
				finalPackages[dp.PackageName] = dp;
			}
		}

		// An expected count of -1 skips this shortfall warning, and the method still returns what
		// it found.
		if (expected != -1 && finalPackages.Count < expected)
		{
			UnityEngine.Debug.LogError("Cannot find enough valid purchase packages for user!");
		}
		List<DisplayPackage> ret = finalPackages.Values.ToList();

		//The packages need to be pre-ordered by price for the dynamic experiment
		ret.Sort(
			delegate (DisplayPackage p1, DisplayPackage p2)
			{
				return p1.Priority - p2.Priority;
			});

		ret.Sort(
			delegate (DisplayPackage p1, DisplayPackage p2)
			{
				// This second sort, by catalogue price, decides the final order. GetPackageByName
				// must find every name, or dereferencing its result here throws.
				return PlatformConstants.PurchaseManager.GetPackageByName(p1.PackageName).Price - PlatformConstants.PurchaseManager.GetPackageByName(p2.PackageName).Price;
			});

		if (expected > 0)
		{
			if (UserManager.Instance.GetExperiment("DeluxeDynamicBuyPage") == 1 && lastPurchasedPackage != string.Empty)
			{
				int index = ret.IndexOf(ret.Find(a => a.PackageName == lastPurchasedPackage));

				if (index >= 0)
				{//The package was found

					// Example with 6 packages and 3 expected: a last purchase at index 4 leaves
					// only 2, so indexes 3 to 5 are returned. At index 2 the window starts one
					// earlier and returns indexes 1 to 3.
					if (ret.Count - index < expected)
					{//Not enough packages after the just bought one
							return ret.GetRange(System.Math.Max(0, ret.Count - expected), System.Math.Min(expected, ret.Count));
					}
					else
					{

						if (index > 0)
						{
							index--;
						}
						return ret.GetRange(index, expected);
					}
				}

			}
			// Without the experiment, a last purchase, or a match, the cheapest expected packages
			// are returned. An expected count of 0 or less returns all of them.
			return ret.Take(expected).ToList();
		}
		return ret;
	}
}

public class DisplayPackage
{
	public DisplayPackage(string name, int priority, IEnumerable<Condition> conditions, string badgeText = "")
	{
		PackageName = name;
		Priority = priority;
		Conditions = new List<Condition>(conditions);
		BadgeText = badgeText;
	}
		
	public string PackageName
	{
		get;
		private set;
	}

	public int Priority
	{
		get;
		private set;
	}

	public List<Condition> Conditions
	{
		get;
		private set;
	}
		
	public string BadgeText
	{
		get;
		private set;
	}
		
	public bool IsValid()
	{
		return Condition.AreConditionsValid(Conditions);
	}
}
