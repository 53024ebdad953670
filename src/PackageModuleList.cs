/*
 * Composite package module that passes each IPackageModule call on to its child modules and folds
 * the results: grant values are summed, grants run in list order, stats are merged by key and
 * resource grants are combined by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class PackageModuleList : IPackageModule
{
    protected List<IPackageModule> m_modules;

    public PackageModuleList(List<IPackageModule> modules)
    {
        m_modules = modules;
    }

    public List<IPackageModule> GetModules()
    {
        return m_modules;
    }

    public double GetGrantValue(string resourceName)
    {
        // Example: two children granting 500 and 250 Credits give 750; an empty list gives 0.
        return m_modules.Sum(module => module.GetGrantValue(resourceName));
    }

    public void Grant()
    {
        foreach (IPackageModule module in m_modules)
        {
            module.Grant();
        }
    }

    public Dictionary<string, object> SendStats()
    {
        Dictionary<string, object> allStats = new Dictionary<string, object>();

        foreach (IPackageModule module in m_modules)
        {
            Dictionary<string, object> stats = module.SendStats();

            foreach (KeyValuePair<string, object> kvp in stats)
            {
                if (allStats.ContainsKey(kvp.Key))
                {
                    // Numeric duplicates are added as doubles, so a credits value of 500f from two
                    // modules becomes 1000.0; a non-numeric duplicate keeps the first value and
                    // logs an error.
                    if (kvp.Value is float || kvp.Value is int || kvp.Value is double)
                    {
                        double val1 = Convert.ToDouble(allStats[kvp.Key]);
                        double val2 = Convert.ToDouble(kvp.Value);
                        allStats[kvp.Key] = val1 + val2;
                    }
                    else
                    {
                        Debug.LogError("Attempted to replace existing stat (key: " + kvp.Key + ", value: " + allStats[kvp.Key] + ") with new value: " + kvp.Value);
                    }
                }
                else
                {
                    allStats.Add(kvp.Key, kvp.Value);
                }
            }
        }

        return allStats;
    }

    public List<Resource> CalculateResourceGrants()
    {
        Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        foreach (IPackageModule module in m_modules)
        {
            List<Resource> res = module.CalculateResourceGrants();

            foreach (Resource r in res)
            {
                // Each Resource is copied, so adding counts into the dictionary entry never
                // changes the objects a child module returned.
                Resource tmp = new Resource();
                tmp.Name = r.Name;
                tmp.Count = r.Count;

                if (resources.ContainsKey(tmp.Name))
                {
                    resources[tmp.Name].Count += tmp.Count;
                }
                else
                {
                    resources.Add(tmp.Name, tmp);
                }
            }
        }

        return resources.Values.ToList();
    }
}
