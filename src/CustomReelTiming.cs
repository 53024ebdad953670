using UnityEngine;

/// <summary>
/// Holds per-reel stop timings for other code to read.
/// </summary>
public class CustomReelTiming : MonoBehaviour {

    /// <summary>
    /// Enter custom wheel timings here. This script is used if you want to change the stopping speed/arrangement of the wheels
    /// </summary>
    public float[] ReelTimings;
}
