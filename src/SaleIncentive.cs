/*
 * Schedules a reminder tied to the active sale and rewards one collect item named after the sale
 * key; for example, key Summer gives SummerSaleNotifCollect.
 */
using System;
using Engine;
public class SaleIncentive : NotifIncentive
{
    public Incentive Init()
    {
        ForcedNotifID = 3000;
        CreationTime = DateTime.UtcNow;
        // Needs an active sale, and a stored timestamp under that sale's key in the user record,
        // before any time can be computed.
        var activeSale = SaleManager.Instance.ActiveSale;
        var saleTimestamp = UserManager.Instance.User.SaleTimestamps[activeSale.Key];
        // Schedule the notif for the end of the sale plus its cooldown.
        TargetTime = Util.EnsureGoodTiming(saleTimestamp + activeSale.Duration + activeSale.Cooldown);
        ExpireTime = DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = string.Format(GameStringsUtil.GetString("SaleIncentiveTitle"), activeSale.PercentageDiscount*100),
            Subtitle = string.Format(GameStringsUtil.GetString("SaleIncentiveSubtitle"), activeSale.PercentageDiscount * 100),
            TitleAndSub = string.Format(GameStringsUtil.GetString("SaleIncentiveTitleAndSub"), activeSale.PercentageDiscount * 100),
            ForcedID = ForcedNotifID
        };

        Reward = new System.Collections.Generic.List<Resource>
        {
            new Resource { Name = activeSale.Key + "SaleNotifCollect", Count = 1 },
        };

        // Fire only schedules if the computed target is still in the future.
        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new SaleIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();

        return n;
    }
}
