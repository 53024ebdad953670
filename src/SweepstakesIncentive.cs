/*
 * Schedules a sweepstakes notification at the delivery time of an EventNotification. It reuses the
 * EventStartIncentive ID hook with an offset added to 3005; for example, additionalID 2 gives
 * forced ID 3007.
 */
using System;
using Engine;
public class SweepstakesIncentive : EventStartIncentive
{
    public string Name;

    int addId;
    
    EventNotification sweepstakesNotification;

    public SweepstakesIncentive(EventNotification incentive, int additionalID)
    {
        sweepstakesNotification = incentive;
        Name = sweepstakesNotification.Name;
	    addId = additionalID;
    }

	public override void SetEventForcedNotifID()
    {
		ForcedNotifID = 3005 + addId;        
	}

    /// <summary>
    /// This Init hides the base Init rather than overriding it, so a call through an
    /// EventStartIncentive reference runs the base version instead.
    /// </summary>
    public SweepstakesIncentive Init()
    {
        CreationTime = DateTime.UtcNow;

		SetEventForcedNotifID();
		
		TargetTime = Util.EnsureGoodTimingLocal(sweepstakesNotification.ScheduledDelivery);
		ExpireTime = DateTime.MaxValue;
		
		// A Notif and Reward are built only when Title is not null and SubTitle is not empty.
		if (sweepstakesNotification.Title != null && sweepstakesNotification.SubTitle != String.Empty)
		{
            Notif = new Notif
            {
	            ForcedID = ForcedNotifID,
                CreationTime = CreationTime,
                TargetTime = TargetTime,
                Title = sweepstakesNotification.Title,
                Subtitle = sweepstakesNotification.SubTitle,
                TitleAndSub = String.Format("{0} {1}", sweepstakesNotification.Title, sweepstakesNotification.SubTitle)
            };
            
		    Logger.Log("Notification Attempt: " + Notif.Title + " " + TargetTime);
		    
            Reward = new System.Collections.Generic.List<Resource>
            {
                new Resource { Name = sweepstakesNotification.Name + "StartNotifCollect", Count = 1 },
            };                    

            // TimeSpan.Days truncates, so a target up to just under six days away still fires.
            // Later targets are built but not fired.
            if((TargetTime - DateTime.Now).Days <= 5)
            {
                Logger.Log("Notification Firing: " + Notif.Title + " " + TargetTime + " How far out?");                        
                Notif.Fire();
            }
        }
        return this;
    }

    public override Incentive DeepCopy()
    {
        // The copy shares the same EventNotification instance.
        var n = new SweepstakesIncentive(sweepstakesNotification, addId) { Name = Name, ForcedNotifID = ForcedNotifID };
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif != null ? Notif.DeepCopy() : null;

        return n;
    }
}
