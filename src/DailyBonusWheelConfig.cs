/*
 * Builds the daily bonus wheel's outcomes from config and draws a weighted credit reward.
 * ParseConfig must run first. It reads the required CreditReward and Weight and the optional
 * IsJackpot from each entry, builds a WeightedTable from the weights, and creates the random
 * source. GetWeightedReward then draws a number below the table's Sum and returns the reward of
 * the selected result.
 */
using System.Collections.Generic;
using Engine;
using System;

public class DailyBonusWheelConfig
{
    private List<DailyBonusResult> results;
    private WeightedTable<DailyBonusResult> Table;
    private System.Random rand;

    public string TextColor;
    public string JackpotColor;

    public DailyBonusWheelConfig()
    {
    }

    public List<DailyBonusResult> PossibleResults
    {
        get
        {
            return results;
        }
    }

    public void ParseConfig(List<object> weightedConfigList)
    {
        List<DailyBonusResult> results = new List<DailyBonusResult>();

        // Each element is cast to a dictionary, so an entry of any other type throws
        // InvalidCastException; a missing CreditReward or Weight throws KeyNotFoundException.
        foreach (Dictionary<string, object> config in weightedConfigList)
        {
            DailyBonusResult result = new DailyBonusResult();
            result.CreditReward = Convert.ToDouble(config["CreditReward"]);
            result.Weight = (float)Convert.ToDouble(config["Weight"]);
            result.IsJackpot = config.ContainsKey("IsJackpot") ? (bool)config["IsJackpot"] : false;

            results.Add(result);
        }

        this.results = results;
        // The table uses each weight cast to int, so 2.9 counts as 2 and 0.5 counts as 0.
        this.Table = new WeightedTable<DailyBonusResult>(w => (int)w.Weight, results);

        rand = new System.Random();
    }

    public double GetWeightedReward()
    {
        var res = this.Table.Select(rand.Next(this.Table.Sum));
        return res.CreditReward;
    }
}
