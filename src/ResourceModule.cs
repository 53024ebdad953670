/*
 * Grants a fixed resource list to the current user and reports it as stats, grant values and
 * resource lists.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourceModule : IPackageModule
{
    protected List<Resource> m_resources;

    public ResourceModule( List<Resource> resources )
    {
        m_resources = resources;
    }

    public double GetGrantValue( string resourceName )
    {
        // Uses the first resource whose name matches exactly, case included; 0 when none does.
        var resource = m_resources.Find( r => r.Name == resourceName );

        return resource != null ? resource.Count : 0;
    }

    public virtual void Grant()
    {
        foreach ( var resource in m_resources )
        {
            UserManager.Instance.User.UpdateResource( resource );
        }
    }

    public Dictionary<string, object> SendStats()
    {
        // Keys are lowercased names, so two resources differing only in case make ToDictionary
        // throw.
        return m_resources.ToDictionary( resource => resource.Name.ToLower(), resource => (object)resource.Count );
    }

    public List<Resource> CalculateResourceGrants()
    {
        // Returns the held list itself, so changes by a caller affect later grants.
        return m_resources;
    }
}
