/*
 * Runs a pick bonus in which the player opens items until the result's picks run out, then
 * highlights the items that revealed the winning asset. DoSpin credits the spin's credit winnings
 * at once and queues a selection step sized to the number of picks. It also queues a delay, any
 * transitions and the destruction of the items. OnItemSelected reveals the picks in the order the
 * result lists them. OnEnable builds fresh items at each location, and OnQueueEmpty restarts
 * autospin and hands control back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class SimpleMatchThreeMachine : SimpleMachineFeature
{
    public GameObject PickableObject; //Prefab reference
    public Transform[] PickableLocations;
    private SimpleMatchThreePickItem[] PickableItems;

    private PickMatchThreeBonusMachine PickMachine { get; set; }

    public GameObject LosePrefab, WinPrefab, BigWinPrefab;

    private WaitForSelectionOperation SelectOperation { get; set; }

    private double TotalWinnings { get; set; }

    private List<GameObject> SpawnedObjects = new List<GameObject>();

    public CreditAmountTarget BetAmountTarget;

    public float TimeToWaitAfterEndBonus = 2.0f;

    public CreditAmountTarget MultiplierTotalDisplay;

    public float MultiplierCountUpDelay;

    public float MultiplierCountUpTime;

    public string WinningAsset { get; set; }

    private Queue<PickRandomResult> Picks { get; set; }

    private int TotalPicks { get; set; }

    private List<Resource> Winnings;

    private List<Resource> NonWinnings;

    private Resource WinningResource { get; set; }
    private List<SimpleMatchThreePickItem> MatchingItems { get; set; }

    private List<PickRandomResult> AllPicks { get; set; }

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        if (!(machine is PickMatchThreeBonusMachine))
        {
            throw new InvalidOperationException("SimplePickMatchThree (View) must have a PickMatchThreeBonusMachine instance. Is the config correct?");
        }

        PickMachine = machine as PickMatchThreeBonusMachine;

        // The array is sized to the locations here, and OnEnable fills it with new item instances.
        PickableItems = new SimpleMatchThreePickItem[PickableLocations.Length];

        if (MultiplierTotalDisplay != null)
        {
            MultiplierTotalDisplay.SetAmount(0.0d);
        }

        base.Init(machine, root);
    }

    private void CheckForTransition()
    {
        // A secondary machine gets its entry transition queued when it bets a resource other than
        // credits and the user holds more than zero of it. The balance is read when DoSpin runs,
        // not when the step executes.
        foreach (var secondary in Root.SecondaryMachines)
        {
            if (secondary.Config.BetResource != "Credits")
            {
                if (UserManager.Instance.User.GetResource(secondary.Config.BetResource).Count > 0.0d)
                {
                    OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("Enter" + secondary.Config.BetResource), null, false));
                    secondary.View.FlushBackgroundQueue();
                }
            }
        }
    }

    public void OnEnable()
    {
        for (int i = 0; i < PickableLocations.Length; ++i)
        {
            // Each enable makes a new item per location. DoSpin's final step destroys them, so the
            // next enable starts from fresh items.
            PickableItems[i] = Util.InstantiateOnParent(PickableObject, PickableLocations[i]).GetComponent<SimpleMatchThreePickItem>();
            PickableItems[i].transform.localPosition = Vector3.zero;
        }
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        var user = UserManager.Instance.User;

        TotalWinnings = 0.0d;
        MatchingItems = new List<SimpleMatchThreePickItem>();
        SpinOptions options = new SpinOptions();
        SlotLogic.PrespinSetup(Root.Logic.Config, options);

        Winnings = spin.Spin.Result.WinningResources;
        Picks = new Queue<PickRandomResult>(spin.Spin.Result.TotalPicks.Cast<PickRandomResult>());
        WinningAsset = spin.Spin.Result.WinningAssetName;

        // Removed before being added, so only one handler is attached however many spins run.
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
        OperationQueue.OnQueueEmpty += OnQueueEmpty;

        SlotLogic.PostSpinSetup(Root.Logic.Config, options);

        // Credits are added to the user and to the total right away. Any other resource is kept as
        // WinningResource; if several appear, the last one is kept.
        foreach (Resource reward in Winnings)
        {
            if (reward.Name == "Credits")
            {
                user.UpdateResource(reward);
                TotalWinnings += reward.Count;
            }

            else
            {
                WinningResource = reward;
            }
        }

        // The step waits for one selection per pick, and OnItemSelected handles each selection.
        SelectOperation = new WaitForSelectionOperation(PickableItems, Picks.Count);
        SelectOperation.OnItemSelected += OnItemSelected;
        OperationQueue.Push(SelectOperation);

        WaitOperation delayBeforeCheckingTransition = new WaitOperation(2.0f, true);
        OperationQueue.Push(delayBeforeCheckingTransition);

        // Called now, so any transition steps it pushes land after the 2 second wait and before
        // item cleanup.
        CheckForTransition();

        OperationQueue.Push(new LambdaOperation(() =>
        {
            foreach (SimpleMatchThreePickItem item in PickableItems)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }
        }));

        OperationQueue.Execute(false);
    }

    private void OnItemSelected(tk2dUIItem item)
    {
        SimpleMatchThreePickItem matchItem = item as SimpleMatchThreePickItem;
        // Picks are revealed in result order whichever item is tapped, so the outcome does not
        // depend on which item the player chooses.
        PickRandomResult pick = Picks.Dequeue();
        matchItem.Select(pick.Asset);

        if (pick.Asset == WinningAsset)
        {
            MatchingItems.Add(matchItem);
        }

        // After the last pick, every item that showed the winning asset enters its match state
        // together. For example, with picks A, B, A and winning asset A, the first and third items
        // tapped match.
        if (Picks.Count == 0)
        {
            foreach (SimpleMatchThreePickItem match in MatchingItems)
            {
                match.Match();
            }
        }
    }

    protected virtual void OnQueueEmpty()
    {
        // Unlike the fishing machine's handler, this one stays attached and acts on every empty
        // queue while OnIdle has subscribers.
        if (OnIdle != null)
        {
            Root.StartAutospin();
            OnIdle();
        }
    }
}
