using UnityEngine;
using System;

[Serializable]
public class VIPConfig
{
    public VIPTier[] Tiers { get; set; }
    /// <summary>
    /// Defaults to 1. A higher value tells the app that stored configs are stale and the newer one
    /// should be fetched.
    /// </summary>
    public int Version = 1; //So we can have old configs out on the web and know to go get the new one
    public int PointsEarnedPerDollar { get; set; }
    /// <summary>
    /// Credits per dollar, a separate rate from the VIP points earned per dollar.
    /// </summary>
    public float GrandFatherCreditsPerDollar { get; set; }

    public VIPConfig()
    {
    }
}

/// <summary>
/// One VIP level. PointRequirement is the points needed to reach it, and the percent fields scale
/// bonuses.
/// </summary>
[Serializable]
public class VIPTier
{
    public VIPTier()
    {
    }

    public string Name { get; set; }
    public float CreditBonusPercent { get; set; }
    public float DailyBonusPercent { get; set; }
    public float HourlyBonusPercent { get; set; }
    public int PointRequirement { get; set; }
    public Color TierColor { get; set; }
    public float CreditReward { get; set; }

    public bool ExclusiveVIPContent { get; set; }
    public bool PrioritySupport { get; set; }
    public bool DedicatedHost { get; set; }

    public int DaysActive { get; set; }
    public int QualifyingPrice { get; set; }
}
