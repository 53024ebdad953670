/// <summary>
/// Valid when the user's VIP tier index lies within the inclusive lower and upper tiers.
/// </summary>
public class VIPRangeCondition : Condition
{
    public VIPRangeCondition(int lowerTier, int upperTier)
    {
        this.LowerVIP = lowerTier;
        this.UpperVIP = upperTier;
    }

    public int LowerVIP { get; private set; }
    public int UpperVIP { get; private set; }

    public override bool IsValid()
    {
        int vipTier = UserManager.Instance.User.GetVIPTierIndex();
        return (LowerVIP <= vipTier && vipTier <= UpperVIP);
    }
    public const string ConfigKey = "VIPRange";
}
