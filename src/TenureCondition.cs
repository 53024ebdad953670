using System;

/// <summary>
/// Condition for a user's days in game since they registered
/// </summary>
public class TenureCondition : Condition
{
    public TenureCondition(int minDays, int maxDays)
    {
        this.MinDays = minDays;
        this.MaxDays = maxDays;

        // handle negative numbers for max tenure
        if (MaxDays < 1)
        {
            this.MaxDays = 9999999; // a few more orders of magnitude than one person could possibly live to be 27,378 years old...
        }
    }

    public int MinDays { get; private set; }
    public int MaxDays { get; private set; }

    public override bool IsValid()
    {
        // With no install date, now is used, so tenure counts as day 0. Days are floored, so 1.9
        // days counts as 1.
        int days = (int)System.Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);

        return (this.MinDays <= days && days <= this.MaxDays);
    }
    public const string ConfigKey = "Tenure";
}
