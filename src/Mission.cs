using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// A goal played on one machine, from a stage of the Campaign config: reach Goal within SpinLimit
/// spins and TimeLimit from the first spin (no limit when zero), at the mission's own bets.
/// </summary>
public class Mission
{
    public Mission(Dictionary<string, object> value, Stage stage)
    {
        Key = value["Key"] as string;
        Type = value["Type"] as string;
        Machine = value["Machine"] as string;
        Stage = stage;
        Goal = Convert.ToDouble(value["Goal"]);
        SpinLimit = value.ContainsKey("SpinLimit") ? Convert.ToInt32(value["SpinLimit"]) : 0;
        TimeLimit = value.ContainsKey("TimeLimit") ? TimeSpan.FromMinutes(Convert.ToDouble(value["TimeLimit"])) : TimeSpan.Zero;
        Bets = value.ContainsKey("Bets") ? (value["Bets"] as List<object>).Select(b => new Bet { BetAmount = Convert.ToDouble(b) }).ToList() : null;
        Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>, Key) : new List<Condition>();
    }

    /// <summary>
    /// Builds the subclass that matches the entry's Type; unknown types are logged and give null.
    /// </summary>
    public static Mission ParseMission(Dictionary<string, object> value, Stage stage)
    {
        switch (value["Type"] as string)
        {
            case CollectSymbolsMission.ConfigKey:
                return new CollectSymbolsMission(value, stage);
            case WinCreditsMission.ConfigKey:
                return new WinCreditsMission(value, stage);
            case FreeMaxBetMission.ConfigKey:
                return new FreeMaxBetMission(value, stage);
            case BreakChainsMission.ConfigKey:
                return new BreakChainsMission(value, stage);
            default:
                UnityEngine.Debug.LogError("Mission type not recognized: " + value["Type"]);
                return null;
        }
    }

    public string Key { get; private set; }
    public string Type { get; private set; }
    public string Machine { get; private set; }
    public Stage Stage { get; private set; }
    public double Goal { get; private set; }
    public int SpinLimit { get; private set; }
    public TimeSpan TimeLimit { get; private set; }

    /// <summary>
    /// The bets the machine offers during the mission; null keeps the machine's own.
    /// </summary>
    public List<Bet> Bets { get; private set; }
    public List<Condition> Conditions { get; private set; }
}
