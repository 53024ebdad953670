/*
 * Builds piggy bank definitions from dictionary-shaped config; ParsePiggyBanks maps each list
 * entry through the constructor, and contribution tiers keep their config order, which
 * PiggyBankManager relies on when it picks a percentage.
 */
using System;
using System.Collections.Generic;

public class PiggyBank
{
    public PiggyBank(Dictionary<string, object> value)
    {
        // The Name, ImgName, PurchaseLimit and Contribution keys must all be present, or the
        // lookup throws KeyNotFoundException.
        Name = value["Name"] as string;
        ImgName = value["ImgName"] as string;
        PurchaseLimit = Convert.ToInt32(value["PurchaseLimit"]);

        PiggyBankContributions = new List<PiggyBankContribution>();
        List<object> contribution = value["Contribution"] as List<object>;
        // Each element must be a Dictionary<string, object>, because the foreach casts it; a
        // missing list throws.
        foreach (Dictionary<string, object> c in contribution)
        {
            // Percentages are stored as fractions, so a config value of 5 becomes 0.05.
            var newContribution = new PiggyBankContribution()
            {
                Cutoff = Convert.ToDouble(c["Cutoff"]),
                Percentage = Convert.ToDouble(c["Percentage"]) / 100
            };
            PiggyBankContributions.Add(newContribution);
        }
    }

    public static List<PiggyBank> ParsePiggyBanks(List<object> config)
    {
        List<PiggyBank> plist = new List<PiggyBank>();

        // An item that is not a dictionary becomes null and makes the constructor throw.
        foreach(object item in config)
        {
            var itemAsDict = item as Dictionary<string, object>;
            plist.Add(new PiggyBank(itemAsDict));
        }

        return plist;
    }

    public string Name { get; private set; }
    public string ImgName { get; private set; }
    public int PurchaseLimit { get; private set; }
    public List<PiggyBankContribution> PiggyBankContributions { get; private set; }
}
