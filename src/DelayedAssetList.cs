/*
 * Scene-persistent holder of sprite collections, fonts and shaders that other components look up
 * by name in their Awake. Instance returns the object found in the scene, or creates a new one
 * with no assets assigned. Either way the result is cached in a static field.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayedAssetList : MonoBehaviour
{

    public List<tk2dSpriteCollectionData> Collections;
    public List<tk2dFontData> Fonts;
    public List<Shader> Shaders;

    private static DelayedAssetList instance;

    public static DelayedAssetList Instance
    {
        get
        {
            // Unity's null check also treats a destroyed instance as null, so a destroyed instance
            // triggers a new search.
            if (instance == null)
            {
                instance = FindObjectOfType<DelayedAssetList>();

                if (instance == null)
                {
                    instance = new GameObject("DelayedAssetList").AddComponent<DelayedAssetList>();
                }
            }

            return instance;
        }
    }

    void Awake()
    {
        // Kept across scene loads so the cached static instance stays usable.
        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        DontDestroyOnLoad(this.gameObject);
    }

}
