/// <summary>
/// Valid when the package's purchase state matches Purchased, so false targets users who have not
/// bought it.
/// </summary>
public class HasPurchasedCondition : Condition
{
    public const string ConfigKey = "HasPurchased";

	public HasPurchasedCondition(string packageName, bool purchased)
	{
		this.PackageName = packageName;
		this.Purchased = purchased;
	}

	public string PackageName { get; private set; }
	public bool Purchased { get; private set; }

	public override bool IsValid()
	{
		return (this.Purchased == PurchasePackage.HasPurchased(this.PackageName));
	}
}
