using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The machine's own sounds, found by clip name (case ignored); they take the place of the sounds
/// of the same name in Resources.
/// </summary>
public class AudioClipReferences : MonoBehaviour
{
    public List<AudioClip> Clips;

    private Dictionary<string, AudioClip> ClipMap { get; set; }

    void Awake()
    {
        ClipMap = new Dictionary<string, AudioClip>();

        if (Clips == null)
        {
            return;
        }

        foreach (var clip in Clips)
        {
            // Among names differing only in case, the first listed wins.
            if (clip != null && !ClipMap.ContainsKey(clip.name.ToLower()))
            {
                ClipMap.Add(clip.name.ToLower(), clip);
            }
        }
    }

    public bool Contains(string name)
    {
        return ClipMap.ContainsKey(name.ToLower());
    }

    /// <summary>
    /// Null for a name not listed.
    /// </summary>
    public AudioClip Get(string name)
    {
        AudioClip clip;
        return ClipMap.TryGetValue(name.ToLower(), out clip) ? clip : null;
    }

    public Dictionary<string, AudioClip> ToLookupMap()
    {
        return new Dictionary<string, AudioClip>(ClipMap);
    }
}
