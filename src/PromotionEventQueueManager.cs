/*
 * Gathers one event from each promotion queue, in list order. ActiveEvents asks each queue for its
 * active event and passes a flag that is true while fewer than MaxRunningEvents events have been
 * collected, so earlier queues get the free slots first. NextScheduledEvents collects each queue's
 * next scheduled event. Both lists come back empty while no user is loaded. ExpireEvents calls
 * Expire on every queue.
 */
using System.Collections.Generic;

/// <summary>
/// The promotion event queues of the FeatureEvents config; at most MaxRunningEvents of their
/// events run at once, the earlier queues first.
/// </summary>
public class PromotionEventQueueManager
{
    public PromotionEventQueueManager()
    {
        Queues = new List<PromotionEventQueue>();
        // One running slot by default, so only the first queue that yields an event sees a free
        // slot.
        MaxRunningEvents = 1;
    }

    public List<PromotionEventQueue> Queues { get; private set; }
    public int MaxRunningEvents { get; set; }

    public List<PromotionEvent> ActiveEvents
    {
        get
        {
            var result = new List<PromotionEvent>();
            if (UserManager.Instance.User == null)
            {
                return result;
            }
            foreach (PromotionEventQueue queue in Queues)
            {
                // The flag is computed before this queue's event is added. With MaxRunningEvents
                // 1, the first queue is asked with true; once an event is in the list, every later
                // queue is asked with false. What a queue returns when it gets false is up to
                // GetActiveEvent.
                PromotionEvent active = queue.GetActiveEvent(result.Count < MaxRunningEvents);
                if (active != null)
                {
                    result.Add(active);
                }
            }
            return result;
        }
    }

    public List<PromotionEvent> NextScheduledEvents
    {
        get
        {
            var result = new List<PromotionEvent>();
            if (UserManager.Instance.User == null)
            {
                return result;
            }
            foreach (PromotionEventQueue queue in Queues)
            {
                PromotionEvent next = queue.GetNextScheduledEvent();
                if (next != null)
                {
                    result.Add(next);
                }
            }
            return result;
        }
    }

    public void ExpireEvents()
    {
        foreach (PromotionEventQueue queue in Queues)
        {
            queue.Expire();
        }
    }
}
