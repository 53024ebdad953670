/*
 * Describes a package grant of a single currency. The amount and a base amount are fixed at
 * construction, optionally rounded. They can then be read back by name, granted to the user,
 * reported to stats, or listed as resource grants.
 */
using System;
using System.Collections.Generic;
using Engine;

public class CurrencyModule : IPackageModule
{
    public const string BaseCurrencyPrefix = "Base_";

    protected float m_quantity;
    protected float m_base;
    protected string m_currencyName;

    public CurrencyModule(string currencyName, float quantity, float baseValue, bool roundValues = true)
    {
        m_currencyName = currencyName;
        if (roundValues)
        {
            m_quantity = PurchaseUtils.RoundCurrencyGrant(currencyName, quantity);
            m_base = PurchaseUtils.RoundCurrencyGrant(currencyName, baseValue);
        }
        else
        {
            m_quantity = quantity;
            m_base = baseValue;
        }
    }

    /// <summary>
    /// An exact name gives the quantity, the prefix plus the name gives the base, and anything else
    /// gives 0. For the currency "Credits", "Credits" returns m_quantity, "Base_Credits" returns
    /// m_base and "VIPPoints" returns 0.
    /// </summary>
    public double GetGrantValue(string resourceName)
    {
        if (resourceName == m_currencyName)
        {
            return m_quantity;
        }
        else if (resourceName == BaseCurrencyPrefix + m_currencyName)
        {
            return m_base;
        }
        else
        {
            return 0;
        }
    }

    public void Grant()
    {
        Resource resource = new Resource();
        resource.Name = m_currencyName;
        resource.Count = m_quantity;

        UserManager.Instance.User.UpdateResource(resource);
        // Also stores the granted amount under a separate resource, overwriting the earlier value
        // rather than adding to it.
        UserManager.Instance.User.SetResource("PurchaseSweetenerLastCurrencyPurchase", m_quantity);
    }

    public Dictionary<string, object> SendStats()
    {
        if (m_currencyName == "Credits")
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "purchase", m_quantity);
        }
        else
        {
            UserManager.Instance.User.Stats.TrackGenericInflow("purchase", m_currencyName, m_quantity);
        }

        var dictionary = new Dictionary<string, object>();
        // The key is the lower-cased currency name; for example, a grant of 500 credits yields
        // {"credits": 500}.
        dictionary[m_currencyName.ToLower()] = m_quantity;
        return dictionary;
    }

    public List<Resource> CalculateResourceGrants()
    {
        var grants = new List<Resource>();
        grants.Add(new Resource() { Name = m_currencyName, Count = m_quantity });
        return grants;
    }
}

public class FixedCurrencyDataObject : IModuleDataObject
{
    public const string Type = "FixedCurrency";
    public string Currency { get; set; }
    public float Amount { get; set; }
	public bool IncludeVIP { get; set; }
}
