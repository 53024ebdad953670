/*
 * Parses a one-bank config list and checks each field, then shows that an entry which is not a
 * dictionary makes the parse throw instead of being skipped.
 */
using System;
using System.Collections.Generic;
using Xunit;

[Collection("Engine")]
public class PiggyBankTests
{
    [Fact]
    public void ParsePiggyBanksReadsCutoffsAndPercentagesAndRefusesANonDictionaryEntry()
    {
        var bank = new Dictionary<string, object>
        {
            { "Name", "Gold" }, { "ImgName", "gold_pig" }, { "PurchaseLimit", 3L },
            { "Contribution", new List<object>
                {
                    new Dictionary<string, object> { { "Cutoff", 1000L }, { "Percentage", 5L } },
                    new Dictionary<string, object> { { "Cutoff", 5000.0 }, { "Percentage", 2.5 } },
                } },
        };

        var banks = PiggyBank.ParsePiggyBanks(new List<object> { bank });

        Assert.Single(banks);
        Assert.Equal("Gold", banks[0].Name);
        Assert.Equal(3, banks[0].PurchaseLimit);
        // One cutoff is a long and one a double, and both come out as doubles.
        Assert.Equal(new[] { 1000.0, 5000.0 }, banks[0].PiggyBankContributions.ConvertAll(c => c.Cutoff));
        // Percentages are given in whole percent and divided by 100, so 5 gives 0.05 and 2.5 gives
        // 0.025.
        Assert.Equal(new[] { 0.05, 0.025 }, banks[0].PiggyBankContributions.ConvertAll(c => c.Percentage));
        Assert.ThrowsAny<Exception>(() => PiggyBank.ParsePiggyBanks(new List<object> { "not a bank" }));
    }
}
