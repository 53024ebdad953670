/*
 * Looks up a sprite collection by string key, pairing each key with the atlas at the same list
 * index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AtlasMap : MonoBehaviour
{
    public List<string> Keys;
    public List<tk2dSpriteCollectionData> Atlases;

    public tk2dSpriteCollectionData GetAtlas(string key)
    {
        // A count mismatch only logs; the lookup still goes ahead.
        if (Keys.Count != Atlases.Count)
        {
            Debug.LogError("AtlasMap has different number of Keys and Atlases!");
        }
        var index = Keys.IndexOf(key);

        if (index != -1)
        {
            return Atlases[index];
        }
        Debug.LogError("Atlas: " + key + " does not exist in this AtlasMap!");
        // Missing keys yield null after logging.
        return null;
    }
}
