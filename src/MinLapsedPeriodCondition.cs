//Checks the X days since the last purchase packet

using UnityEngine;

/// <summary>
/// Valid when a last purchased package exists and the purchase-time check passes for Days converted
/// to hours, so 3 days becomes 72.
/// </summary>
public class MinLapsedPeriodCondition : Condition
{
	public MinLapsedPeriodCondition(int days)
	{
		this.Days = days;
	}

	public int Days { get; private set; }

	public override bool IsValid()
	{
		PurchasePackage package = PlatformConstants.PurchaseManager.LastPurchasedPackage;

		if (package == null)
		{
			return false;
		}

		return PurchasePackage.TimeSincePurchase(package.Name, this.Days * 24);

	}
    public const string ConfigKey = "MinLapsedPeriod";
}
