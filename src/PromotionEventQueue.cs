using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// A queue of promotion events from the FeatureEvents config: its events run one after another,
/// each for Duration hours, with Gap hours between two, starting over after the last. The index of
/// the running event and its dates are kept on the user.
/// </summary>
public class PromotionEventQueue
{
    public PromotionEventQueue(Dictionary<string, object> queueData)
    {
        Name = queueData["Name"] as string;
        EventKeys = (queueData["Events"] as List<object>).Select(e => e as string).ToList();
        Duration = TimeSpan.FromHours(Convert.ToDouble(queueData["Duration"]));
        Gap = queueData.ContainsKey("Gap") ? TimeSpan.FromHours(Convert.ToDouble(queueData["Gap"])) : TimeSpan.Zero;
    }

    public string Name { get; private set; }
    public List<string> EventKeys { get; private set; }
    public TimeSpan Duration { get; private set; }
    public TimeSpan Gap { get; private set; }

    private string CurrentKey
    {
        get { return "PromotionQueue_" + Name + "_Current"; }
    }

    /// <summary>
    /// The event running now. When the last one has ended and its gap passed, and mayStart, the
    /// next event whose conditions hold starts now.
    /// </summary>
    public PromotionEvent GetActiveEvent(bool mayStart)
    {
        User user = UserManager.Instance.User;
        DateTime now = DateTime.Now;
        int current = (int)user.GetResource(CurrentKey).Count - 1;
        DateTime nextStart = now;
        PromotionEvent running = GetEvent(current);
        if (running != null)
        {
            DateTime? end = running.EndDate;
            if (end.HasValue && now < end.Value)
            {
                return running.StartDate <= now ? running : null;
            }
            PromotionEvent.Expire(running.Key);
            nextStart = (end ?? now) + Gap;
        }
        if (!mayStart || nextStart > now)
        {
            return null;
        }
        for (int i = 1; i <= EventKeys.Count; i++)
        {
            int index = (current + i) % EventKeys.Count;
            PromotionEvent next = GetEvent(index);
            if (next != null && Condition.AreConditionsValid(next.Conditions))
            {
                SetWindow(next, now);
                user.SetDate(next.Key + "_StartDate", next.ScheduledStartDate);
                user.SetDate(next.Key + "_EndDate", next.ScheduledEndDate);
                user.SetResource(CurrentKey, index + 1);
                return next;
            }
        }
        return null;
    }

    /// <summary>
    /// The event that follows the running one (or the gap), with its scheduled window set; null if
    /// the queue has none.
    /// </summary>
    public PromotionEvent GetNextScheduledEvent()
    {
        int current = (int)UserManager.Instance.User.GetResource(CurrentKey).Count - 1;
        PromotionEvent running = GetEvent(current);
        PromotionEvent next = GetEvent((current + 1) % EventKeys.Count);
        if (next == null || next == running)
        {
            return null;
        }
        DateTime start = running != null && running.EndDate.HasValue ? running.EndDate.Value + Gap : DateTime.Now;
        SetWindow(next, start < DateTime.Now ? DateTime.Now : start);
        return next;
    }

    public void Expire()
    {
        foreach (string key in EventKeys)
        {
            PromotionEvent.Expire(key);
        }
    }

    private void SetWindow(PromotionEvent promotionEvent, DateTime start)
    {
        promotionEvent.ScheduledStartDate = start;
        promotionEvent.ScheduledEndDate = start + Duration;
    }

    private PromotionEvent GetEvent(int index)
    {
        if (index < 0 || EventKeys.Count == 0)
        {
            return null;
        }
        string key = EventKeys[index % EventKeys.Count];
        return GameEventManager.Instance.PromotionEvents.FirstOrDefault(p => p.Key == key);
    }
}
