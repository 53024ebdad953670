/*
 * Parses one notification definition from a loosely typed dictionary: name, forced ID, texts,
 * optional rewards and conditions, a trigger and a scheduling strategy. Target and expiry times
 * are not stored; they are read from the strategy on each access.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class NotificationConfig
{
    /// <summary>
    /// Name, ForcedID, Title, Subtitle, Trigger and SchedulingStrategy are read with the indexer,
    /// so a missing key throws KeyNotFoundException. Rewards and Conditions are optional.
    /// </summary>
    public NotificationConfig(Dictionary<string, object> value)
    {        
        Name = value["Name"] as string;        
        ForcedID = Convert.ToInt32(value["ForcedID"]);
        Title = value["Title"] as string;
        Subtitle = value["Subtitle"] as string;
        Rewards = new List<Resource>();
        if (value.ContainsKey("Rewards") && value["Rewards"] != null)
        {
            List<object> rewards = value["Rewards"] as List<object>;

            foreach (Dictionary<string, object> rewardData in rewards)
            {
                Resource reward = new Resource
                {
                    Name = rewardData["Name"] as string,
                    Count = Convert.ToDouble(rewardData["Count"])
                };
                Rewards.Add(reward);
            }
        }
        
        Conditions = value.ContainsKey("Conditions")
            ? Condition.ParseConditions(value["Conditions"] as List<object>, string.Empty)
            : new List<Condition>();

       
        Trigger = global::Trigger.ParseTrigger(value["Trigger"]);

        Dictionary<string, object> schedulingStrategyConfig = value["SchedulingStrategy"] as Dictionary<string, object>;
        
        m_schedulingStrategy = NotificationSchedulingStrategy.ParseConfig(schedulingStrategyConfig);

        // HoursFrom is only set for the HoursFrom strategy and stays 0 otherwise.
        if (schedulingStrategyConfig["Type"].Equals("HoursFrom"))
        {
            HoursFrom = Convert.ToDouble(schedulingStrategyConfig["Hours"]);
        }
    }

    public static List<NotificationConfig> ParseNotificationConfigs(List<object> config)
    {
        List<NotificationConfig> notificationConfigs = new List<NotificationConfig>();
        
        foreach (object obj in config)
        {
            // A non-dictionary element becomes null here, and the constructor then throws on its
            // first lookup.
            Dictionary<string, object> value = (obj as Dictionary<string, object>);
            notificationConfigs.Add(new NotificationConfig(value));
        }
        
        return notificationConfigs;
    }

    public string Name { get; private set; }

    public int ForcedID { get; private set; }

    public string Title { get; private set; }
    
    public string Subtitle { get; private set; }

    public List<Resource> Rewards { get; private set; }

    protected NotificationSchedulingStrategy m_schedulingStrategy;

    public List<Condition> Conditions { get; private set; }

    public Trigger Trigger { get; private set; }

    public double HoursFrom { get; private set; }

    /// <summary>
    /// For an unrecognised strategy type, ParseConfig returned null, so reading these properties
    /// throws.
    /// </summary>
    public DateTime NextTargetTime
    {
        get { return m_schedulingStrategy.NextTargetTime; }
    }
    
    public DateTime NextExpireTime
    {
        get { return m_schedulingStrategy.NextExpireTime; }
    }
}
