/*
 * Lazy singleton that holds the parsed piggy bank definitions and tracks the user's current bank.
 * The current bank comes from the first package on PiggyBankPage whose matching bank the user may
 * still buy, and both the package and the bank are cached until CollectMoneyInThePiggyBank clears
 * them. OnBet adds a share of each bet when the PiggyBank experiment is on, with the share picked
 * from the bank's tiers by the package's credits grant and capped at the highest cutoff.
 */
using System.Collections.Generic;
using UnityEngine;

public class PiggyBankManager
{
    // Singleton
    protected static PiggyBankManager instance = null;
    public static PiggyBankManager Instance {
        get
        {
            if (instance == null)
            {
                instance = new PiggyBankManager();
            }

            return instance;
        }
    }

    public PiggyBankManager()
    {
        PiggyBanks = new List<PiggyBank>();
    }

    public List<PiggyBank> PiggyBanks { get; private set; }

    /// <summary>
    /// The cached bank and package are not reset here, so GetCurrentPiggyBank can keep returning a
    /// bank from the previous list until CollectMoneyInThePiggyBank clears them.
    /// </summary>
    public void ParsePiggyBanks(List<object> piggyBanks)
    {
        PiggyBanks = new List<PiggyBank>();
        PiggyBanks.AddRange(PiggyBank.ParsePiggyBanks(piggyBanks));
    }

    /// <summary>
    /// Clears both caches after the user collects, then calls GetCurrentPiggyBank only to refill
    /// them with the next eligible bank.
    /// </summary>
    public void CollectMoneyInThePiggyBank(string bankToPurchase)
    {
        UserManager.Instance.User.CollectMoneyInThePiggyBank(bankToPurchase);
        m_currentPiggyBank = null;
        m_currentPiggyBankPackage = null;
        GetCurrentPiggyBank();
    }

    private PiggyBank m_currentPiggyBank;
    /// <summary>
    /// A found bank is returned without being checked again; a null result is not cached, so the
    /// lookup repeats on each call.
    /// </summary>
    public PiggyBank GetCurrentPiggyBank()
    {
        if (m_currentPiggyBank == null)
        {
            PurchasePackage pigPackage = GetCurrentPiggyBankPackage();
            if (pigPackage != null)
            {
                m_currentPiggyBank = PiggyBanks.Find(b => b.Name == pigPackage.Name);
            }
        }
        return m_currentPiggyBank;
    }

    private PurchasePackage m_currentPiggyBankPackage = null;
    /// <summary>
    /// Walks the page's packages in order. A bank bought before qualifies while its purchase count
    /// is below PurchaseLimit or the limit is -1; a bank never bought qualifies unless the limit is
    /// 0. For example, a limit of 2 with 1 purchase is offered, and with 2 purchases it is skipped.
    /// If none qualify, the result is null and it is recomputed on the next call.
    /// </summary>
    public PurchasePackage GetCurrentPiggyBankPackage()
    {
        if (m_currentPiggyBankPackage == null)
        {
            var user = UserManager.Instance.User;
            List<PurchasePackage> PiggyBankPurchases = PlatformConstants.PurchaseManager.GetPackagesForPage("PiggyBankPage");
            if (PiggyBankPurchases.Count > 0)
            {
                foreach (var package in PiggyBankPurchases)
                {
                    // iterate through piggybanks and find one that we haven't collected yet.
                    PiggyBank bank = PiggyBanks.Find(b => b.Name == package.Name);
                    // A package without a matching bank definition gives a null bank here, and
                    // is skipped.
                    if (bank == null)
                    {
                        continue;
                    }
                    if (user.PiggyBanksPurchased.ContainsKey(bank.Name))
                    {
                        if (bank.PurchaseLimit > user.PiggyBanksPurchased[bank.Name] || bank.PurchaseLimit == -1)
                        {
                            m_currentPiggyBankPackage = package;
                            break;
                        }
                    }
                    else if (bank.PurchaseLimit != 0)
                    {
                        m_currentPiggyBankPackage = package;
                        break;
                    }
                }
            }

        }
        return m_currentPiggyBankPackage;
    }

    /// <summary>
    /// Does nothing unless the PiggyBank experiment value is 1.
    /// </summary>
    public void OnBet(double bet)
    {
        if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
        {
            double contribution = CalculateContribution(bet);
            UserManager.Instance.User.MoneyInThePiggyBank += contribution;
        }
    }

    /// <summary>
    /// Returns bet times the tier percent, capped so the bank stops at its cutoff. Example: cutoff
    /// 500,000, percent 0.05, bet 20,000: with 490,000 saved it returns 1,000; with 499,500 saved
    /// the sum 500,500 passes the cutoff, so it returns 500.
    /// </summary>
    public double CalculateContribution(double bet)
    {

        double percent = CalculateContributionPercent();

        PiggyBank pigBank = GetCurrentPiggyBank();

        if (pigBank == null)
        {
            return 0;
        }
        //use to find higest cut off. 
        double cutoff = 0;
        // The loop keeps the largest positive cutoff, but any negative cutoff ends it and leaves
        // the cutoff negative, which turns the cap off. For example, tiers of 100,000, 500,000 and
        // -1 give -1, so there is no cap.
        foreach (var c in pigBank.PiggyBankContributions)
        {

            if (c.Cutoff > cutoff)
            {
                //we are cycling through all 
                cutoff = c.Cutoff;
            }
            else if (c.Cutoff < 0)
            {
                cutoff = c.Cutoff;// chaange so that future request work
                break;// this must be the last one  
            }
        }
        double currentMoney = UserManager.Instance.User.MoneyInThePiggyBank;
        if (currentMoney + (bet * percent) > cutoff && cutoff > 0)
        {
            //they should pay the remainder because this contribution puts the bank over the cutoff
            return (cutoff - currentMoney);
        }
        else
        {
            return bet * percent;
        }
    }

    /// <summary>
    /// Picks the first tier, in list order, whose cutoff exceeds the package's Credits grant or is
    /// negative; with no bank or no matching tier the result is 0. Example: tiers {1,000,000 at
    /// 0.05} and {-1 at 0.02} with a 2,000,000-credit package give 0.02.
    /// </summary>
    public double CalculateContributionPercent()
    {
        double percent = 0;
        PiggyBank pigBank = GetCurrentPiggyBank();
        if (pigBank != null)
        {
            PurchasePackage pigPackage = GetCurrentPiggyBankPackage();

            foreach (var c in pigBank.PiggyBankContributions)
            {
                if (pigPackage.GetGrantValue("Credits") < c.Cutoff || c.Cutoff < 0)
                {
                    percent = c.Percentage;
                    break;
                }
            }

        }

        return percent;
    }

    /// <summary>
    /// True when the contribution percent is zero within float tolerance, which includes having no
    /// current bank.
    /// </summary>
    public bool IsPiggyBankFull()
    {
        double percent = CalculateContributionPercent();
        return Mathf.Approximately((float)percent, 0);
    }
}
