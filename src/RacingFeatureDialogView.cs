using UnityEngine;

/// <summary>
/// The dialog of a race's end: the place the player's contender finished, and the collect button
/// that takes the prize.
/// </summary>
public class RacingFeatureDialogView : MonoBehaviour
{
    public GameObject EndGoalReachedDialog;
    public tk2dTextMesh PlacementText;
    public tk2dUIItem CollectButton;

    public bool PrizeCollected { get; private set; }

    public void ShowEndGoalReachedDialog(int placement)
    {
        PrizeCollected = false;
        if (EndGoalReachedDialog == null)
        {
            return;
        }
        if (PlacementText != null)
        {
            PlacementText.text = placement.Ordinal();
            PlacementText.Commit();
        }
        EndGoalReachedDialog.SetActive(true);
        if (CollectButton != null)
        {
            CollectButton.OnClick -= Collect;
            CollectButton.OnClick += Collect;
        }
    }

    private void Collect()
    {
        CollectButton.OnClick -= Collect;
        EndGoalReachedDialog.SetActive(false);
        PrizeCollected = true;
    }
}
