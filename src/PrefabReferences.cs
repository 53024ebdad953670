/*
 * Turns the prefab list assigned in the inspector into a lookup keyed by lower-cased name, so
 * lookups ignore case. Null entries are skipped, and when two names collide the first one listed
 * wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrefabReferences : MonoBehaviour {

    public List<GameObject> Prefabs;

    private Dictionary<string, GameObject> PrefabMap { get; set; }

    // Use this for initialization
    void Awake()
    {
        PrefabMap = new Dictionary<string, GameObject>();

        if (Prefabs == null)
        {
            return;
        }

        foreach (var prefab in Prefabs)
        {
            if (prefab != null)
            {
                if (!PrefabMap.ContainsKey(prefab.name.ToLower()))
                {
                    PrefabMap.Add(prefab.name.ToLower(), prefab);
                }
            }
        }
    }

    public bool Contains(string name)
    {
        return PrefabMap.ContainsKey(name.ToLower());
    }

    public GameObject Get(string name)
    {
        // Throws KeyNotFoundException for an unknown name, so check Contains first.
        return PrefabMap[name.ToLower()];
    }

    public Dictionary<string, GameObject> ToLookupMap()
    {
        // Returns a copy, so changes by the caller do not touch the internal map.
        return new Dictionary<string, GameObject>(PrefabMap);
    }
}
