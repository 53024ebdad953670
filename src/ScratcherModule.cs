/*
 * Package module that grants scratcher tickets. Its resource key is built once, at construction,
 * from ScratcherManager's selected scratcher, so later selection changes do not affect this
 * module. GetGrantValue reports the quantity only for that exact key, Grant adds the quantity to
 * the user's resources, CalculateResourceGrants returns the same resource without granting it, and
 * SendStats reports the key and the count.
 */
using System.Collections.Generic;
using Engine;

public class ScratcherModule : IPackageModule
{
    // Instance Data

    protected ScratcherDataObject m_data;
    protected string m_scratcherResourceKey;

    // Constructor

    public ScratcherModule(ScratcherDataObject data)
    {
        m_data = data;
        // The key is captured now; for example, a selected scratcher key K gives "Scratcher_K".
        m_scratcherResourceKey = "Scratcher_" + ScratcherManager.Instance.SelectedScratcher.Key;
    }

    // IPackageModule Implementation

    public double GetGrantValue(string resourceName)
    {
        // Any other resource name, including other scratcher keys, reports 0.
        if (resourceName == m_scratcherResourceKey)
        {
            return m_data.Quantity;
        }
        else
        {
            return 0;
        }
    }

    public void Grant()
    {
        UserManager.Instance.User.UpdateResource(new Resource()
        {
            Name = m_scratcherResourceKey,
            Count = m_data.Quantity
        });
    }

    public Dictionary<string, object> SendStats()
    {
        var userDataToSend = new Dictionary<string, object>();
        userDataToSend.Add("scratcherKey", m_scratcherResourceKey);
        userDataToSend.Add("scratcherCount", m_data.Quantity);

        return userDataToSend;
    }

    public List<Resource> CalculateResourceGrants()
    {
        return new List<Resource>() {
            new Resource()
            {
                Name = m_scratcherResourceKey,
                Count = m_data.Quantity
            }
        };
    }
}
