/// <summary>
/// Valid when the user's current credits lie within the inclusive min and max. A negative max is
/// treated as no upper limit.
/// </summary>
public class PlayerCreditsCondition : Condition
{
    public PlayerCreditsCondition(long minCredits, long maxCredits)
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
        // The credits are held as a double and compared against the long bounds.
        double credits = UserManager.Instance.User.Credits;

        return (this.MinCredits <= credits && credits <= this.MaxCredits);
    }
    public const string ConfigKey = "PlayerCredits";
}
