using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// A stage of the campaign (Campaign.Stages in the remote config): the missions to pick from and
/// the rewards for finishing one of them. Stages are played in ID order.
/// </summary>
public class Stage
{
    public enum StageType
    {
        Standard,
        MachineUnlock
    }

    public enum StageState
    {
        Unknown,
        Locked,
        Active,
        Completed
    }

    public Stage(Dictionary<string, object> value)
    {
        ID = Convert.ToInt32(value["ID"]);
        Type = value.ContainsKey("Type") ? (StageType)Enum.Parse(typeof(StageType), value["Type"] as string) : StageType.Standard;
        Description = value.ContainsKey("Description") ? value["Description"] as string : string.Empty;
        Rewards = value.ContainsKey("Rewards") ? (value["Rewards"] as List<object>).Select(r =>
        {
            var d = r as Dictionary<string, object>;
            return new Resource { Name = d["Name"] as string, Count = Convert.ToDouble(d["Count"]) };
        }).ToList() : new List<Resource>();
        Missions = (value["Missions"] as List<object>).Select(m => Mission.ParseMission(m as Dictionary<string, object>, this)).Where(m => m != null).ToList();
    }

    public static List<Stage> ParseStages(List<object> config)
    {
        return config.Select(s => new Stage(s as Dictionary<string, object>)).OrderBy(s => s.ID).ToList();
    }

    public int ID { get; private set; }
    public StageType Type { get; private set; }
    public string Description { get; private set; }
    public List<Resource> Rewards { get; private set; }
    public List<Mission> Missions { get; private set; }

    /// <summary>
    /// The missions whose conditions hold now, in config order.
    /// </summary>
    public List<Mission> GetEligibleMissions()
    {
        return Missions.FindAll(m => Condition.AreConditionsValid(m.Conditions));
    }
}
