/*
 * Schedules a notification for the start of a game event. Init gets its ID and event from the
 * virtual SetEventForcedNotifID and GetEvent. PromotionEventStartIncentive reuses the whole flow
 * with ID 3002 and the promotion event passed to its constructor, in place of 3001 and the
 * manager's next event.
 */
using System;
using Engine;
using System.Runtime.CompilerServices;
using UnityEngine;

public class EventStartIncentive : NotifIncentive
{
    public virtual void SetEventForcedNotifID()
    {
		ForcedNotifID = 3001;
    }

    public virtual GameEvent GetEvent()
    {
        return GameEventManager.Instance.NextEvent;
    }

    public Incentive Init()
    {
		SetEventForcedNotifID();
        CreationTime = DateTime.UtcNow;

		GameEvent nextEvent = GetEvent();
        TargetTime = Util.EnsureGoodTimingLocal(nextEvent.GetNextStartDate());
        ExpireTime = DateTime.MaxValue;

		// With a null or empty start title, Notif and Reward are left unset and nothing is fired,
		// which is why DeepCopy accepts a null Notif.
		if(nextEvent.StartNotifTitle != null && nextEvent.StartNotifTitle != String.Empty)
		{
            string str = String.Format("{0} {1}", nextEvent.StartNotifTitle, nextEvent.StartNotifSubtitle);
            Notif = new Notif
            {
                CreationTime = CreationTime,
                TargetTime = TargetTime,
                Title = nextEvent.StartNotifTitle,
                Subtitle = nextEvent.StartNotifSubtitle,
                TitleAndSub = str,
                ForcedID = ForcedNotifID
            };

            // The collect reward is named after the event key; for example, key Spring gives
            // SpringStartNotifCollect.
            Reward = new System.Collections.Generic.List<Resource>
            {
                new Resource { Name = nextEvent.Key + "StartNotifCollect", Count = 1 },
            };

            Notif.Fire();
        }
        return this;
    }

    public override Incentive DeepCopy()
    {
        var n = new EventStartIncentive();
        n.Collected = Collected;
        n.Reward = Reward == null ? null : Reward.DeepCopy();
        n.CreationTime = CreationTime;
        n.TargetTime = TargetTime;
        n.ExpireTime = ExpireTime;
        n.Notif = Notif != null ? Notif.DeepCopy() : null;

        return n;
    }
}

public class PromotionEventStartIncentive : EventStartIncentive
{
    private PromotionEvent promoEvent;

    public PromotionEventStartIncentive(PromotionEvent promotionEvent)
    {
        promoEvent = promotionEvent;
    }

    public override void SetEventForcedNotifID()
    {
		ForcedNotifID = 3002;
    }

    public override GameEvent GetEvent()
    {
        return promoEvent;
    }
}
