using UnityEngine;

/// <summary>
/// The extra reels of a machine whose reels merge into a mega reel: the mega reel, and the reel
/// that stands in for the merged ones' place.
/// </summary>
public class ExtraReelsHolder : MonoBehaviour
{
    public SimpleReelView MegaReelPlaceholder;
    public SimpleReelView OriginalReelPlaceholder;
}
