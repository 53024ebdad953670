/*
 * On start, finds one MultiplierBasedAudio in the scene, if any exists, and tells it to stop its
 * audio.
 */
using UnityEngine;

public class StopMultiplierAudio : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        var multiplierbased = FindObjectOfType<MultiplierBasedAudio>();
        if (multiplierbased != null)
        {
            multiplierbased.StopAudio();
        }
    }
}
