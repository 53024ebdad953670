/*
 * Schedules a one-time limited offer reminder some days ahead and records the local calendar day
 * that contains it as a cancel range. Init sets no reward. The title, subtitle and combined text
 * all come from the same string key.
 */
using System;
using Engine;

public class LocalMailboxOneTimeOfferIncentive : NotifIncentive
{
	public DateTime CancelRangeMin;
	public DateTime CancelRangeMax;

	public LocalMailboxOneTimeOfferIncentive() : base() {}

	public Incentive Init(double daysFromNow, int forcedID)
	{
		ForcedNotifID = forcedID;
		CreationTime = DateTime.UtcNow;
		TargetTime = Util.EnsureGoodTiming(DateTime.UtcNow + TimeSpan.FromDays(daysFromNow));

		DateTime t = Util.ConvertToLocal(TargetTime);

		// Min and max are the local midnights before and after the target. Example: a target at
		// 15:00 local gives min = target minus 15 hours and max = target plus 9 hours.
		CancelRangeMin = TargetTime - TimeSpan.FromHours(t.TimeOfDay.TotalHours);
		CancelRangeMax = TargetTime + TimeSpan.FromHours(24 - t.TimeOfDay.TotalHours);

		ExpireTime = TargetTime + TimeSpan.FromDays(1);
		
		Notif = new Notif
		{
			CreationTime = CreationTime,
			TargetTime = TargetTime,
			Title = string.Format(GameStringsUtil.GetString("LocalMailboxLimitedTimeOfferIncentiveTitle")),
			Subtitle = string.Format(GameStringsUtil.GetString("LocalMailboxLimitedTimeOfferIncentiveTitle")),
			TitleAndSub = string.Format(GameStringsUtil.GetString("LocalMailboxLimitedTimeOfferIncentiveTitle")),
			ForcedID = ForcedNotifID
		};

		Notif.Fire();
		return this;
	}

	public override Incentive DeepCopy()
	{
		var n = new LocalMailboxOneTimeOfferIncentive();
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
