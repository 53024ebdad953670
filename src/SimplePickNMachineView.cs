using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Machine view of the pick that opens free spins: the player picks as many items as the round
/// has picks; each shows the next prize drawn (as a multiple of the bet), and the free spins pay
/// their sum.
/// </summary>
public class SimplePickNMachineView : SimpleMachineFeature
{
    public tk2dUIItem[] PickableItems;
    public GameObject PrizePrefab;
    public float TimeToWaitAfterPicks = 2.0f;

    private Queue<PickRandomResult> Picks;
    private List<GameObject> SpawnedObjects = new List<GameObject>();

    public override void DoSpin(FeatureActionResult spin)
    {
        Picks = new Queue<PickRandomResult>(spin.Spin.Result.TotalPicks.Cast<PickRandomResult>());

        var select = new WaitForSelectionOperation(PickableItems, Picks.Count);
        select.OnItemSelected += OnItemSelected;
        OperationQueue.Push(select);
        OperationQueue.Push(new WaitOperation(TimeToWaitAfterPicks));
        OperationQueue.Push(new LambdaOperation(OnExitMachine));
        OperationQueue.Execute();
    }

    private void OnItemSelected(tk2dUIItem item)
    {
        PickRandomResult pick = Picks.Dequeue();
        item.gameObject.SetActive(false);
        if (PrizePrefab == null)
        {
            return;
        }

        GameObject prize = PrizePrefab.InstantiateOnParent(item.transform.parent);
        prize.transform.localPosition = item.transform.localPosition;
        double multiplier = pick.Reward.Name == User.CreditsResource ? pick.Reward.Count / UserManager.Instance.User.BetAmount : pick.Reward.Count;
        foreach (tk2dTextMesh text in prize.GetComponentsInChildren<tk2dTextMesh>())
        {
            text.text = string.Format("{0}x", multiplier);
            text.Commit();
        }
        SpawnedObjects.Add(prize);
    }

    private void OnExitMachine()
    {
        FinalizeExitBonus(0.0);
        foreach (GameObject spawned in SpawnedObjects)
        {
            Destroy(spawned);
        }
        SpawnedObjects.Clear();
        foreach (tk2dUIItem item in PickableItems)
        {
            item.gameObject.SetActive(true);
        }
    }
}
