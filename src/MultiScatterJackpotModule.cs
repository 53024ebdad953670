using UnityEngine;
/// <summary>
/// Base script for MultiScatter Jackpot Modules
/// </summary>
public class MultiScatterJackpotModule : MonoBehaviour
{
    /// <summary>
    /// These are read by MultiScatterJackpotFeatureView, which reports any that are not linked.
    /// </summary>
    public tk2dTextMesh CountText;
    public tk2dTextMesh RewardText;

    public AudioClip Sound;
}
