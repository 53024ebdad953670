/// <summary>
/// Valid when the user's payer status equals the configured value.
/// </summary>
public class IsPayerCondition : Condition
{
    public IsPayerCondition(bool val)
    {
        Value = val;
    }

    public bool Value { get; private set; }

    public override bool IsValid()
    {
		return Value == UserManager.Instance.User.Stats.PayerStatus;
    }

    public const string ConfigKey = "IsPayer";
}
