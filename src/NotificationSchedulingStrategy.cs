/*
 * Turns a config dictionary into a strategy that yields a notification's next target and expiry
 * times. ParseConfig picks the subclass by the Type key. FixedTime gives one set instant, while
 * HoursFrom gives a time counted from now on every read. Both report DateTime.MaxValue as the
 * expiry.
 */
using System;
using Engine;
using System.Collections.Generic;

public abstract class NotificationSchedulingStrategy
{
    public abstract DateTime NextTargetTime { get; }
    
    public abstract DateTime NextExpireTime { get; }

    protected NotificationSchedulingStrategy()
    {
    }

    public static NotificationSchedulingStrategy ParseConfig(Dictionary<string, object> config)
    {
        string type = config["Type"] as string;
        switch (type)
        {
            case "FixedTime":
                string target = config["Target"] as string;
                DateTime fixedTime;
                // On a failed parse, fixedTime keeps the DateTime.MinValue that TryParse sets, and
                // it is still used after the error is logged.
                if (!DateTime.TryParse(target, out fixedTime))
                {
                    UnityEngine.Debug.LogError("FixedTime scheduling strategy expected a valid DateTime string, instead received: " + target);
                }

                // UseLocalTime defaults to true when the key is absent or its value is not a bool.
                bool isLocal = config.ContainsKey("UseLocalTime") ? (config["UseLocalTime"] as bool? ?? true) : true;

                return new FixedTimeNotificationSchedulingStrategy(fixedTime, isLocal);
            case "HoursFrom":
                return new HoursFromTriggerNotificationSchedulingStrategy(Convert.ToDouble(config["Hours"]));
            default:
                // Unknown types log an error and return null, which callers then store as their
                // strategy.
                UnityEngine.Debug.LogError("NotificationSchedulingStrategy type not recognized: " + type);
                return null;
        }
    }
}

public class FixedTimeNotificationSchedulingStrategy : NotificationSchedulingStrategy
{
    protected DateTime m_fixedTime;
    protected bool m_isLocal;

    public FixedTimeNotificationSchedulingStrategy(DateTime fixedTime, bool isLocal = true)
    {
        // SpecifyKind only relabels the value as local or UTC; it does not shift the clock time.
        m_fixedTime = DateTime.SpecifyKind(fixedTime, isLocal ? DateTimeKind.Local : DateTimeKind.Utc);
        m_isLocal = isLocal;
    }
    
    public override DateTime NextTargetTime
    {
        get
        {
            if (m_isLocal)
            {
                return Util.EnsureGoodTimingLocal(m_fixedTime);
            }
            else
            {
                return Util.EnsureGoodTiming(m_fixedTime);
            }
        }
    }

    
    public override DateTime NextExpireTime
    {
        get { return DateTime.MaxValue; }
    }
}

public class HoursFromTriggerNotificationSchedulingStrategy : NotificationSchedulingStrategy
{
    protected double m_hoursFromTrigger;

    public HoursFromTriggerNotificationSchedulingStrategy(double hoursFromTrigger)
    {
        m_hoursFromTrigger = hoursFromTrigger;
    }

    public override DateTime NextTargetTime
    {
        get
        {
            // Computed on each read, so two reads an hour apart differ by an hour. For example, 48
            // hours gives now plus two days.
            return Util.EnsureGoodTiming(System.DateTime.UtcNow + TimeSpan.FromHours(m_hoursFromTrigger));
        }
    }

    
    public override DateTime NextExpireTime
    {
        get { return DateTime.MaxValue; }
    }
}
