/*
 * Holds two re-engagement reminders. WelcomeBackBonusIncentive schedules the next welcome-back
 * bonus for an evening hour with forced ID 2001. RetentionIncentive schedules a credits reward a
 * given number of days ahead, with a forced ID from the caller and a cancel range covering the
 * local day of the target.
 */
using System;
using System.Collections.Generic;
using Engine;

public class WelcomeBackBonusIncentive : NotifIncentive
{
    public Incentive Init(int nextBonusAmount)
    {
        ForcedNotifID = 2001;
        CreationTime = DateTime.UtcNow;
        
        double hoursTillNotif = 0;

        // Both branches equal 44 minus the current local hour, so the target is 20:00 local on the
        // next day. Unlike most of the other incentives, it is not passed through
        // EnsureGoodTiming. Example: at 9:00 the wait is 35 hours.
        if (System.DateTime.Now.TimeOfDay.TotalHours < 20)
            hoursTillNotif = 44 - System.DateTime.Now.TimeOfDay.TotalHours;
        else
            hoursTillNotif = 24 - (System.DateTime.Now.TimeOfDay.TotalHours - 20);
        
        TargetTime = System.DateTime.UtcNow + System.TimeSpan.FromHours(hoursTillNotif);
        ExpireTime = System.DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = string.Format(GameStringsUtil.GetString("WelcomeBackBonusIncentiveTitle"), nextBonusAmount),
            Subtitle = GameStringsUtil.GetString("WelcomeBackBonusIncentiveSubtitle"),
            TitleAndSub = string.Format(GameStringsUtil.GetString("WelcomeBackBonusIncentiveTitleAndSub"), nextBonusAmount),
            ForcedID = ForcedNotifID
        };

        Reward = new System.Collections.Generic.List<Resource>
        {
            new Resource { Name = "WelcomeBackBonusNotifCollect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new WelcomeBackBonusIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();

        return n;
    }
}

public class RetentionIncentive : NotifIncentive
{
	public DateTime CancelRangeMin;
	public DateTime CancelRangeMax;

    public Incentive Init(double daysFromNow, int rewardAmount, int forcedID)
    {
        ForcedNotifID = forcedID;
        CreationTime = DateTime.UtcNow;
        TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromDays(daysFromNow));

		// As in the one-time offer, min and max are the local midnights around the target. For
		// example, a target at 08:00 local gives the target minus 8 hours and the target plus 16
		// hours, and the incentive expires a day after the target.
		DateTime t = Util.ConvertToLocal(TargetTime);

		CancelRangeMin = TargetTime - TimeSpan.FromHours(t.TimeOfDay.TotalHours);
		CancelRangeMax = TargetTime + TimeSpan.FromHours(24 - t.TimeOfDay.TotalHours);

		ExpireTime = TargetTime + TimeSpan.FromDays(1);
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = string.Format(GameStringsUtil.GetString("RetentionIncentiveTitle"), rewardAmount),
            Subtitle = string.Format(GameStringsUtil.GetString("RetentionIncentiveSubtitle"), rewardAmount),
            TitleAndSub = string.Format(GameStringsUtil.GetString("RetentionIncentiveTitleAndSub"), rewardAmount),
            ForcedID = ForcedNotifID
        };

        Reward = new List<Resource>
        {
            new Resource { Name = "Credits", Count = rewardAmount },
            new Resource { Name = "RetentionD" + daysFromNow + "Collect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new RetentionIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();
		n.CancelRangeMin = CancelRangeMin;
		n.CancelRangeMax = CancelRangeMax;
		
        return n;
    }
}
