using UnityEngine;

/// <summary>
/// A position value meant to be read by reel-effect code.
/// </summary>
public class OverrideSymbolPositionSoundCheck : MonoBehaviour
{
    /// <summary>
    /// Play this position's special sequence if value is between 1-15. This sequence will take precedent over NearWinSpecialSound. Avoid using more than one reel effect script at a time. 
    /// </summary>
    public int PositionToCheck;
}
