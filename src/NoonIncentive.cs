/*
 * Schedules a daily credits reminder at a fixed local evening hour. It rewards the given credit
 * amount plus one DailyNotifCollect.
 */
using System;
using Engine;
public class NoonIncentive : NotifIncentive
{
    public Incentive Init(double rewardCount)
    {
        ForcedNotifID = 1000;
        CreationTime = DateTime.UtcNow;

        double hoursTillNotif = 0;

        // Both branches equal 42 minus the current local hour, so the target is always 18:00 local
        // on the next day, before EnsureGoodTiming adjusts it. Example: at 10:00 the wait is 32
        // hours and at 20:00 it is 22 hours; both land on tomorrow at 18:00.
        if (System.DateTime.Now.TimeOfDay.TotalHours < 18)
            hoursTillNotif = 42 - System.DateTime.Now.TimeOfDay.TotalHours;
        else
            hoursTillNotif = 24 - (System.DateTime.Now.TimeOfDay.TotalHours - 18);
        
        TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromHours(hoursTillNotif));
        ExpireTime = DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = string.Format(GameStringsUtil.GetString("NoonIncentiveTitle"), rewardCount),
            Subtitle = string.Format(GameStringsUtil.GetString("NoonIncentiveSubtitle"), rewardCount),
            TitleAndSub = string.Format(GameStringsUtil.GetString("NoonIncentiveTitleAndSub"), rewardCount),
            ForcedID = ForcedNotifID
        };

        Reward = new System.Collections.Generic.List<Resource>
        {
            new Resource { Name = "Credits", Count = rewardCount },
            new Resource { Name = "DailyNotifCollect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new NoonIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();

        return n;
    }
}
