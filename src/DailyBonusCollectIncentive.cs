/*
 * Builds the hourly and daily bonus reminders. Each Init fills in the times, builds a Notif with
 * the same target and forced ID, sets a single collect reward, and then fires the Notif. DeepCopy
 * rebuilds an equal object with a copied Notif. The parameterless Init methods of both classes use
 * forced ID 2000 and the same minute duration from the user record. So they compute the same
 * delay, and they hand the same ID to the cancel inside Notif.Fire.
 */
using System;
using System.Collections.Generic;
using Engine;

public class HourlyBonusCollectIncentive : NotifIncentive
{
    public Incentive Init()
    {
	    ForcedNotifID = 2000;
        CreationTime = DateTime.UtcNow;
        TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromMinutes(UserManager.Instance.User.DailyBonusMinuteDuration));
        ExpireTime = DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = GameStringsUtil.GetString("HourlyBonusIncentiveTitle"),
            Subtitle = GameStringsUtil.GetString("HourlyBonusIncentiveSubtitle"),
            TitleAndSub = GameStringsUtil.GetString("HourlyBonusIncentiveTitleAndSub"),
	        ForcedID = ForcedNotifID
        };

        Reward = new List<Resource>
        {
            new Resource { Name = "HourlyBonusNotifCollect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

	/// <summary>
	/// Schedules relative to a time the caller gives rather than to now: lastScheduleTime plus the
	/// config's HoursFrom, converted to local time. HoursFrom is only set for configs of type
	/// HoursFrom. For any other type it is 0, and the target is lastScheduleTime itself.
	/// </summary>
	public Incentive Init(NotificationConfig notificationConfig, DateTime lastScheduleTime)
	{
		ForcedNotifID = notificationConfig.ForcedID;
		CreationTime = DateTime.UtcNow;
        TargetTime = Util.EnsureGoodTimingLocal(Util.ConvertToLocal(lastScheduleTime.AddHours(notificationConfig.HoursFrom)));
		ExpireTime = DateTime.MaxValue;
        UnityEngine.Debug.Log(" CreationTime: " + CreationTime + "  TargetTime: " + TargetTime + " ExpireTime: " + ExpireTime);
		Notif = new Notif
		{
			CreationTime = CreationTime,
			TargetTime = TargetTime,
			Title = notificationConfig.Title,
			Subtitle = notificationConfig.Subtitle,
			TitleAndSub = notificationConfig.Title + "\n" + notificationConfig.Subtitle,
			ForcedID = ForcedNotifID
		};
		
		Reward = new List<Resource>
        {
            new Resource { Name = "HourlyBonusNotifCollect", Count = 1 },
        };
		
		Notif.Fire();
		return this;
	}

    public override Incentive DeepCopy()
    {
        var n = new HourlyBonusCollectIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();

        return n;
    }
}

public class DailyBonusCollectIncentive : NotifIncentive
{
    public Incentive Init()
    {
        ForcedNotifID = 2000;
        CreationTime = DateTime.UtcNow;
        TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromMinutes(UserManager.Instance.User.DailyBonusMinuteDuration));
        ExpireTime = DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = GameStringsUtil.GetString("DailyBonusIncentiveTitle"),
            Subtitle = GameStringsUtil.GetString("DailyBonusIncentiveSubtitle"),
            TitleAndSub = GameStringsUtil.GetString("DailyBonusIncentiveTitleAndSub"),
            ForcedID = ForcedNotifID
        };

        Reward = new List<Resource>
        {
            new Resource { Name = "DailyBonusNotifCollect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

    public Incentive Init(string notifName, List<NotificationConfig> notificationConfigs)
    {
        // List.Find returns null when no config has this name, so the name must exist or the next
        // line throws.
        NotificationConfig notificationConfig = notificationConfigs.Find(n => n.Name == notifName);
        ForcedNotifID = notificationConfig.ForcedID;
        CreationTime = DateTime.UtcNow;
        // Subtracting 0001-01-01 00:00 turns the local NextTargetTime into a span counted from
        // that date. Only when the configured time lies on that date is the span just a time of
        // day.
        var midnightTargetTime = new DateTime(0001, 01, 01, 00, 00, 00);
        var customTargetTime = (Util.ToLocal(notificationConfig.NextTargetTime) - midnightTargetTime);
        var currentTime = Util.ToLocal(CreationTime);
        // Strips the hours, minutes and seconds from tomorrow's local time to reach the next local
        // midnight, then adds the span; milliseconds are not stripped. Example: now 14:25:07 local
        // and a configured 09:30 on 0001-01-01 give tomorrow 09:30 local, converted back to UTC.
        TargetTime = Util.ConvertToUTC(currentTime.AddDays(1)
            .AddSeconds(-currentTime.Second)
            .AddMinutes(-currentTime.Minute)
            .AddHours(-currentTime.Hour) + customTargetTime);
        ExpireTime = DateTime.MaxValue;
        Notif = new Notif
        {
            CreationTime = CreationTime,
            TargetTime = TargetTime,
            Title = notificationConfig.Title,
            Subtitle = notificationConfig.Subtitle,
            TitleAndSub = notificationConfig.Title + "\n" + notificationConfig.Subtitle,
            ForcedID = ForcedNotifID
        };

        Reward = new List<Resource>
        {
            new Resource { Name = "DailyBonusNotifCollect", Count = 1 },
        };

        Notif.Fire();
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new DailyBonusCollectIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif.DeepCopy();

        return n;
    }
}	
