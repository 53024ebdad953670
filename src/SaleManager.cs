using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// Lazily created singleton holding the sales of the purchase config and deciding which one runs
/// now. A sale's start is kept in the user's SaleTimestamps under its key.
/// </summary>
public class SaleManager
{
    private static SaleManager instance;

    public static SaleManager Instance
    {
        get { return instance ?? (instance = new SaleManager()); }
    }

    private readonly List<Sale> m_sales = new List<Sale>();

    /// <summary>
    /// A sale fired by a CRM intervention; while set it is the active sale.
    /// </summary>
    public Sale InterventionSale { get; set; }

    public void ResetSales()
    {
        m_sales.Clear();
    }

    public void AddSale(Sale sale)
    {
        m_sales.Add(sale);
    }

    /// <summary>
    /// The intervention sale, else the highest-priority sale whose conditions hold and that is
    /// inside its window. A sale never started, or whose window and cooldown have both passed,
    /// starts now, with its reminder scheduled; one in its cooldown is skipped.
    /// </summary>
    public Sale ActiveSale
    {
        get
        {
            if (InterventionSale != null)
            {
                return InterventionSale;
            }
            User user = UserManager.Instance.User;
            if (user == null)
            {
                return null;
            }
            DateTime now = DateTime.UtcNow;
            foreach (Sale sale in m_sales.OrderByDescending(s => s.Priority))
            {
                if (!Condition.AreConditionsValid(sale.Conditions))
                {
                    continue;
                }
                DateTime start;
                if (!user.SaleTimestamps.TryGetValue(sale.Key, out start) || (sale.Duration > TimeSpan.Zero && now >= start + sale.Duration + sale.Cooldown))
                {
                    user.SaleTimestamps[sale.Key] = now;
                    IncentiveManager.Instance.FlushAndCreateSaleIncentive();
                    return sale;
                }
                if (sale.Duration == TimeSpan.Zero || now < start + sale.Duration)
                {
                    return sale;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A spin-wheel sale holds back the purchased credits until its wheel pays them.
    /// </summary>
    public bool DelayPurchaseGrant()
    {
        Sale sale = ActiveSale;
        return sale != null && sale.IsActionType(SaleActionType.SpinWheel);
    }

    /// <summary>
    /// Zero for a sale without an end or one not started.
    /// </summary>
    public TimeSpan CalculateTimeRemaining(Sale sale)
    {
        DateTime start;
        if (sale == null || sale.Duration == TimeSpan.Zero || UserManager.Instance.User == null || !UserManager.Instance.User.SaleTimestamps.TryGetValue(sale.Key, out start))
        {
            return TimeSpan.Zero;
        }
        TimeSpan remaining = start + sale.Duration - DateTime.UtcNow;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    /// <summary>
    /// Empty when nothing remains (no timer is shown); whole days past two days, otherwise
    /// hours:minutes:seconds, hours not wrapped at 24.
    /// </summary>
    public string FormatRemainingTime(Sale sale)
    {
        TimeSpan remaining = CalculateTimeRemaining(sale);
        if (remaining <= TimeSpan.Zero)
        {
            return string.Empty;
        }
        if (remaining.TotalDays > 2)
        {
            return string.Format("{0} Days", Math.Floor(remaining.TotalDays));
        }
        return string.Format("{0}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
    }
}
