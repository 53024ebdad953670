/*
 * Valid when enough time and enough other purchases have passed since the named package was
 * bought.
 */
using System;
using UnityEngine;

//Checks number of hours since last purchase reward
public class PurchaseCooldownCondition : Condition
{
	public PurchaseCooldownCondition(float daysDelay, float hoursDelay, int purchasesToDelay, string packageName)
	{
		// Negative inputs count as zero. For example, 1.5 days and 3 hours give 36 + 3 = 39 hours.
		this.Hours = (Mathf.Max(0, daysDelay) * 24) + Math.Max(0, hoursDelay);
		this.PurchasesToDelay = purchasesToDelay;
		this.PackageName = packageName;
	}

	public float Hours { get; private set; }
	public int PurchasesToDelay { get; private set; }
	public string PackageName { get; private set; }

	public override bool IsValid()
	{
		return PurchasePackage.TimeSincePurchase(this.PackageName, this.Hours) && PurchasePackage.PurchasesSincePurchase(this.PackageName, this.PurchasesToDelay);
	}
    public const string ConfigKey = "PurchaseCooldown";
}
