/// <summary>
/// Valid only when the user's VIP tier index equals the configured tier.
/// </summary>
public class VIPTierCondition : Condition
{
    public VIPTierCondition(int tier)
    {
		this.VIP = tier;
    }
    public int VIP { get; private set; }

    public override bool IsValid()
    {
		return UserManager.Instance.User.GetVIPTierIndex() == this.VIP;
    }
    public const string ConfigKey = "VIPTier";
}
