using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// The raffle that opens a machine event's bonus ("Raffle" in the event's config): once
/// TriggerCount tokens are collected, every token is a ticket that wins with WinChance (one at
/// least wins), and each winning ticket draws a prize from Prizes by weight: its Multiplier times
/// the qualifying bet, in credits.
/// </summary>
public class RaffleEventTrigger
{
    /// <summary>
    /// One raffle: the tickets in it and the prize of each winning ticket.
    /// </summary>
    public class RaffleData
    {
        public int Total { get; set; }
        public List<Resource> Winnings { get; set; }
    }

    private readonly List<KeyValuePair<double, double>> m_prizes = new List<KeyValuePair<double, double>>();

    public RaffleEventTrigger(Dictionary<string, object> value)
    {
        TriggerCount = Convert.ToInt32(value["TriggerCount"]);
        WinChance = value.ContainsKey("WinChance") ? Convert.ToDouble(value["WinChance"]) : 0;
        foreach (Dictionary<string, object> prize in value["Prizes"] as List<object>)
        {
            m_prizes.Add(new KeyValuePair<double, double>(Convert.ToDouble(prize["Weight"]), Convert.ToDouble(prize["Multiplier"])));
        }
    }

    public int TriggerCount { get; private set; }
    public double WinChance { get; private set; }

    public bool IsTriggered(double tokens)
    {
        return tokens >= TriggerCount;
    }

    public RaffleData Draw(int tickets, double bet, Random random)
    {
        var winnings = new List<Resource>();
        for (int i = 0; i < tickets; i++)
        {
            if (random.NextDouble() < WinChance || (i == tickets - 1 && winnings.Count == 0))
            {
                winnings.Add(new Resource { Name = "Credits", Count = DrawMultiplier(random) * bet });
            }
        }
        return new RaffleData { Total = tickets, Winnings = winnings };
    }

    private double DrawMultiplier(Random random)
    {
        double roll = random.NextDouble() * m_prizes.Sum(p => p.Key);
        foreach (KeyValuePair<double, double> prize in m_prizes)
        {
            roll -= prize.Key;
            if (roll < 0)
            {
                return prize.Value;
            }
        }
        return m_prizes[m_prizes.Count - 1].Value;
    }
}
