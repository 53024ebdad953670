/*
 * Package module whose credit amount is the user's current piggy bank balance, read again on every
 * call, so grant values, stats and resource grants follow the balance at the time they are asked
 * for.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class PiggyBankModule : IPackageModule
{
    protected float m_creditValue;

    public PiggyBankModule() : base()
    {
        UpdateCreditValue();
    }

    private void UpdateCreditValue()
    {
        m_creditValue = (float)UserManager.Instance.User.MoneyInThePiggyBank;
    }

    public double GetGrantValue(string resourceName)
    {
        // Only Credits has a value; any other resource name returns 0.
        UpdateCreditValue();

        if (resourceName == "Credits")
        {
            return m_creditValue;
        }

        return 0;
    }

    public void Grant()
    {
        // Granting collects the current piggy bank by name and does nothing when there is none.
        PiggyBank piggyBank = PiggyBankManager.Instance.GetCurrentPiggyBank();
        if (piggyBank != null)
        {
            PiggyBankManager.Instance.CollectMoneyInThePiggyBank(piggyBank.Name);
        }
    }

    public Dictionary<string, object> SendStats()
    {
        UpdateCreditValue();

        StatsManager.Instance.AppendHeartbeatStatsData(
            "Inflow",
            "piggybank",
            m_creditValue);

        return new Dictionary<string, object>()
        {
            {"credits", m_creditValue}
        };
    }

    public List<Resource> CalculateResourceGrants()
    {
        UpdateCreditValue();

        return new List<Resource>()
        {
            new Resource()
            {
                Name = "Credits",
                Count = m_creditValue
            }
        };
    }
}
