/// <summary>
/// Valid when the credits the user had at session start lie within the inclusive bounds. A negative
/// max removes the upper limit.
/// </summary>
public class PlayerSessionStartCreditsCondition : Condition
{
	public PlayerSessionStartCreditsCondition(long minCredits, long maxCredits)
	{
		this.MinCredits = minCredits;
		this.MaxCredits = maxCredits;

		// handle negative numbers for max credits
		if (MaxCredits < 0)
		{
			this.MaxCredits = long.MaxValue;
		}
	}

	public long MinCredits { get; private set; }
	public long MaxCredits { get; private set; }

	public override bool IsValid()
	{
		double credits = UserManager.Instance.SessionStartingCredits;

		return (this.MinCredits <= credits && credits <= this.MaxCredits);
	}
    public const string ConfigKey = "PlayerSessionStartCredits";
}
