using System;

/// <summary>
/// Condition for number of days since a user last purchased
/// </summary>
public class LastPurchaseCondition : Condition
{
    public LastPurchaseCondition(int minDays, int maxDays)
    {
        this.MinDays = minDays;
        this.MaxDays = maxDays;

        // handle negative numbers for max days
        if (MaxDays < 1)
        {
            this.MaxDays = 9999999; // a few more orders of magnitude than one person could possibly live to be 27,378 years old...
        }
    }

    public int MinDays { get; private set; }
    public int MaxDays { get; private set; }

    public override bool IsValid()
    {
        // A player who has never purchased always fails, whatever the range.
        if (!UserManager.Instance.User.Stats.LastPurchase.HasValue)
        {
            return false;
        }

        // Floored whole days, so a purchase 47 hours ago counts as 1 day; both bounds are
        // inclusive.
        int days = (int)System.Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.LastPurchase.Value).TotalDays);

        return (this.MinDays <= days && days <= this.MaxDays);
    }
    public const string ConfigKey = "LastPurchase";
}
