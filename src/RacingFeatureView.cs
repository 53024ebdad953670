using Engine;
using UnityEngine;

/// <summary>
/// The race of the racing feature: the contender the player backs, shown at its place, and at
/// the goal once it has reached it.
/// </summary>
public class RacingFeatureView : MonoBehaviour
{
    public tk2dTextMesh PlacementText;
    public GameObject GoalMarker;

    public void UpdateProgressView()
    {
        RacingFeature feature = GetComponent<SimpleMachineView>().Machine.GetFeature<RacingFeature>();
        if (feature == null || feature.ChosenContender == null)
        {
            return;
        }
        if (PlacementText != null)
        {
            PlacementText.text = feature.ChosenContender.Placement.Ordinal();
            PlacementText.Commit();
        }
        if (GoalMarker != null)
        {
            GoalMarker.SetActive(feature.GoalReached);
        }
    }
}
