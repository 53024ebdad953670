/*
 * Package module that grants VIP points. The int given to the constructor is kept as a float,
 * GetGrantValue reports it only for "VIPPoints", Grant adds it through UserManager with the source
 * "purchase", and CalculateResourceGrants returns the same amount as a resource without granting
 * it.
 */
using Engine;
using System.Collections.Generic;

public class VIPModule : IPackageModule
{
    // Instance Data

    protected float m_points;

    // Constructor

    public VIPModule(int points) 
    {
        m_points = points;
    }

    // IPackageModule Implementation

    public double GetGrantValue(string resourceName)
    {
        // Any name other than "VIPPoints" reports 0.
        if (resourceName == "VIPPoints")
        {
            return m_points;
        }
        else
        {
            return 0;
        }
    }

    public void Grant()
    {
        UserManager.Instance.AddVIPPoints(m_points, "purchase");
    }

    public Dictionary<string, object> SendStats()
    {
        var userDataToSend = new Dictionary<string, object>();
        userDataToSend.Add("vippoints", m_points);

        return userDataToSend;
    }

    public List<Resource> CalculateResourceGrants() {
        return new List<Resource>() {
            new Resource() {
                Name = "VIPPoints",
                Count = m_points
            }
        };
    }
}
