/*
 * Schedules an evening reminder before a mailbox offer ends and keeps the offer's ID in
 * TalvirioId. Init sets no reward.
 */
using System;
using Engine;

public class LocalMailboxOfferIncentive : NotifIncentive
{
    public string TalvirioId;
    
	public LocalMailboxOfferIncentive() : base() {}

	public Incentive Init(string endTimeStamp, string title, string talvirioId, int forcedID)
	{
        ForcedNotifID = forcedID;
        // DateTime.Parse throws on a string it cannot read. The times here are local, and only
        // ExpireTime is converted to UTC.
        DateTime endTime = DateTime.Parse(endTimeStamp);
        var currentTime = DateTime.Now;
        var difference = endTime - currentTime;
        // Example: now is Monday 10:00 and the end is Wednesday 20:00, a gap of 58 hours. Two
        // whole days are added to reach Wednesday. Wednesday 22:00 is past the end, so the target
        // moves back to Tuesday at hour 22.
        if (difference.TotalHours >= 24)
        {
           var numberOfDays = ((int)difference.TotalHours) / 24;
           currentTime = currentTime.AddDays(numberOfDays);
        }
        CreationTime = DateTime.Now;
		// The notification goes at 22:00 on the chosen day, or the day before when that is after
		// the end.
		if (currentTime.Date.AddHours(22) > endTime) currentTime = currentTime.AddDays(-1);
		TargetTime = Util.SetFixedTime(currentTime, 22);
        ExpireTime = Util.ConvertToUTC(endTime);
        TalvirioId = talvirioId;
        string desc = "Your Mailbox Offer Is About to Expire!" + title;
		Notif = new Notif
		{
			CreationTime = CreationTime,
			TargetTime = TargetTime,
			Title = "Your Mailbox Offer Is About to Expire!",
			Subtitle = title,
			TitleAndSub = desc,
			ForcedID = ForcedNotifID
		};

		Notif.Fire();
		return this;
	}

	public override Incentive DeepCopy()
	{
		var n = new LocalMailboxOfferIncentive();
		n.Collected = Collected;
		n.Reward = Reward == null ? null : Reward.DeepCopy();
		n.CreationTime = CreationTime;
		n.TargetTime = TargetTime;
		n.ExpireTime = ExpireTime;
		n.Notif = Notif.DeepCopy();
        n.TalvirioId = TalvirioId;
		return n;
	}
}
