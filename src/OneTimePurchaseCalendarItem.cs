/*
 * Calendar entry for a one-time purchase offer. Its credits, package name, override amount and
 * multiplier come only from the award config, and GetCreditGrantAmount turns them into the number
 * of credits to grant.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;

public class OneTimePurchaseCalendarItem : CalendarItem
{
	public const string ItemType = "OneTimePurchase";
	public string Credits;
	public string PackageName;
	public float PackageAmountOverride;
	public float PackageMultiplier;

	public OneTimePurchaseCalendarItem (Dictionary<string, object> value) : base (value)
	{
		Credits = AwardConfig.ContainsKey("Credits") ? AwardConfig ["Credits"] as string : null;
		PackageName = AwardConfig.ContainsKey("PackageName") ? AwardConfig ["PackageName"] as string : null;
		// The award config holds these as strings, parsed with the invariant culture so the
		// decimal separator is always a dot. A missing key gives 0.
		PackageAmountOverride = AwardConfig.ContainsKey("PackageAmountOverride") ? (float)Convert.ToDouble(AwardConfig["PackageAmountOverride"] as string, System.Globalization.CultureInfo.InvariantCulture) : 0.0f;
		PackageMultiplier = AwardConfig.ContainsKey("PackageMultiplier") ? (float)Convert.ToDouble(AwardConfig["PackageMultiplier"] as string, System.Globalization.CultureInfo.InvariantCulture) : 0.0f;
	}

	/// <summary>
	/// A positive override is returned as is. Otherwise a multiplier above 1 scales the package's
	/// Credits grant, and an active sale raises it further: 1000 credits with multiplier 2 and
	/// discount 0.5 give 1000 × 2 × 1.5 = 3000. Any other case returns 0.
	/// </summary>
	public float GetCreditGrantAmount()
	{
		float creditGrantAmount = 0;
		PurchasePackage purchaseitem = PlatformConstants.PurchaseManager.GetPackageByName(PackageName);
		
        if (PackageAmountOverride > 0)
        {
            creditGrantAmount = PackageAmountOverride;
        }
        else if (PackageMultiplier > 1)
		{
            if (SaleManager.Instance.ActiveSale != null)
            {
                creditGrantAmount = ((float)purchaseitem.GetGrantValue("Credits") * PackageMultiplier * (SaleManager.Instance.ActiveSale.PercentageDiscount + 1));
            }
            else
            {
                creditGrantAmount = ((float)purchaseitem.GetGrantValue("Credits") * PackageMultiplier);
            }
        }

		return creditGrantAmount;
	}
}
