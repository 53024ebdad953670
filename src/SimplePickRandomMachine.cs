using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;


/// <summary>
/// Machine view for pick bonus rounds.
/// </summary>
public class SimplePickRandomMachine : SimpleMachineFeature
{
    public float TimeToWaitAfterEndBonus = 2.0f;

    public float ShowNonWinDuration = 2.0f;

    //array of items that the users will choose from. These should have tk2dUIItem components attached to them.
    public tk2dUIItem[] PickableItems;

    //The list of ways that the player can reveal a selection (ie: a scratch card or an egg)
    public RevealItem[] RevealItems;
    

    //Prefabs for the result of the picking. It can be lose, win, or big win
    public GameObject LosePrefab;
    public GameObject WinPrefab;
    public GameObject BigWinPrefab;

    public GameObject ShowNonWinPrefab;
    public GameObject ShowNonLosePrefab;

    //The level-wide display of the current bet amount
    public CreditAmountTarget BetAmountTarget;

    //Display of the running total multiplier
    public CreditAmountTarget MultiplierTotalDisplay;

    //Time to wait in seconds before prefab numbers are added to total multiplier
    public float MultiplierCountUpDelay;

    //Time to spend to complete count up of multiplier in seconds (how long does the count last)
    public float MultiplierCountUpTime;

    public bool RevealNonWinnings;


    private PickRandomBonusMachine PickMachine { get; set; }
    private WaitForSelectionOperation SelectOperation { get; set; }
    private double TotalWinnings { get; set; }

    private Queue<Resource> Winnings;
    private Queue<Resource> NonWinnings;

    private List<GameObject> SpawnedObjects = new List<GameObject>();

    /// <summary>
    /// Called when the view is initialized, this allows the engine and the view to connect to each other.
    /// </summary>
    /// <param name="machine">The ISlotMachine instance to initialize</param>
    /// <param name="root">The view for the SimpleMachine loaded in the slots framework.</param>
    public override void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
    {
        //If this is not the correct type of machine, warn the user and do not attempt to dynamic_cast machine
        if (!(machine is Engine.PickRandomBonusMachine))
        {
            throw new InvalidOperationException(
                "SimplePickRandomMachine (View) must have a PickRandomBunusMachine instance. Is the config correct?");
        }

        PickMachine = machine as Engine.PickRandomBonusMachine;

        //set up the multiplier display. Note that this is a separate control from the level-wide for the bet amount
        if (MultiplierTotalDisplay != null)
            MultiplierTotalDisplay.SetAmount((0));

        base.Init(machine, root);
    }

    /// <summary>
    /// Called when a spin is completed. This hook allows the view to redraw the machine as it transitions to the
    /// next state. Use this as an opportunity to do changing of the grid.
    /// </summary>
    public override void DoSpin(FeatureActionResult spin)
    {
        var user = UserManager.Instance.User;

        //set up the total winnings
        TotalWinnings = 0;

        var so = new SpinOptions();

        SlotLogic.PrespinSetup(Root.Logic.Config, so);
        Winnings = PickMachine.BuildWinnings(user.BetAmount,out NonWinnings, so.PRNG);
        SlotLogic.PostSpinSetup(Root.Logic.Config, so);

        //add it all up, punk
        foreach (var result in Winnings)
        {
            // Credits are paid to the user before any pick is made. This view keeps no journey
            // total, so only this round's credits count.
            if (result.Name == "Credits")
            {
                user.UpdateResource(result);
                TotalWinnings += result.Count;
            }
        }
        
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), TotalWinnings);

        // This is the round's multiplier. For example, 300 credits at a bet of 30 gives 10.
        double multiplier = TotalWinnings / user.BetAmount;

        UserManager.Instance.User.Stats.TrackWinMultiplier(Root.GetMachineName(), multiplier);

        // The tiers are tested from highest to lowest, so only one heartbeat win tier is recorded.
        if (multiplier >= Root.GetSlotConfig().UltraWinThreshold)
            StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
        else if (multiplier >= Root.GetSlotConfig().MegaWinThreshold)
            StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
        else if (multiplier >= Root.GetSlotConfig().BigWinThreshold)
            StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);

        if (
            user.HasTournamentForMachine(TournamentManager.GenerateTournamentName())
            && user.HasTournamantStarted(TournamentManager.GenerateTournamentName())
            && !user.HasTournamantExpired(TournamentManager.GenerateTournamentName()))
        {
            user.RecordSpin(TournamentManager.GenerateTournamentName(), user.BetAmount, TotalWinnings,
                TotalWinnings >= Root.GetSlotConfig().BigWinThreshold * user.BetAmount);
        }

        UserManager.Instance.Save(true);

        // The number of picks equals the number of queued winnings, so each pick dequeues exactly
        // one result.
        SelectOperation = new WaitForSelectionOperation(PickableItems, Winnings.Count);
        SelectOperation.OnItemSelected += OnItemSelected;
        OperationQueue.Push(SelectOperation);
        OperationQueue.Push(new WaitOperation(TimeToWaitAfterEndBonus));

        if (RevealNonWinnings)
        {
            OperationQueue.Push(new WaitOperation(ShowNonWinDuration));
            OperationQueue.Append(new LambdaOperation(RevealNonWinningsOnEnd));
        }

        OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
        OperationQueue.Push(new LambdaOperation(UpdateWinAmount));

        // The exit transition and the music change come before the UI rollup and OnExitMachine in
        // the queue.
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true)));
        OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(),
            3f, spin.CurrentView.GetCurrentMusicMixer(), spin.CurrentView.ShouldLoopCurrentMusic()));

        OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
        OperationQueue.Push(new LambdaOperation(UpdateWinUI));
        // OnExitMachine runs last. It finalizes with this round's total, then destroys everything
        // spawned.
        OperationQueue.Push(new LambdaOperation(OnExitMachine));
    
        OperationQueue.Execute();
    }

    private void RevealNonWinningsOnEnd()
    {
        var shuffle = NonWinnings.ToList();
        // Unpicked results are shuffled, so their placement varies between rounds.
        shuffle.Shuffle();
        var creditsShuffle = shuffle.FindAll(r => r.Name == "Credits");
        int i = 0;
        foreach (var item in PickableItems)
        {
            if (item.gameObject.activeSelf)
            {
                // When more items are still active than there are non-winnings, the extra items
                // reuse credit entries from the shuffled list, starting with its first credit.
                if(i < shuffle.Count)
                    ShowNonWin(item, shuffle[i]);
                else 
                   ShowNonWin(item, creditsShuffle[i - shuffle.Count]);
                 
                i++;
            }
        }
    }

    private void ShowNonWin(tk2dUIItem item, Resource resourceGrant)
    {
        GameObject spawned = null;
        // Only "EndBonus" and "Credits" names get a prefab. An item with any other result stays
        // visible.
        if (resourceGrant.Name == "EndBonus")
        {
            if (ShowNonLosePrefab != null)
            {
                spawned = ShowNonLosePrefab.InstantiateOnParent(item.gameObject.transform.parent);
                spawned.transform.localPosition = item.gameObject.transform.localPosition;
            }
        }
        else if (resourceGrant.Name == "Credits")
        {
            double multiplier = resourceGrant.Count / UserManager.Instance.User.BetAmount;
            if (ShowNonWinPrefab != null)
            {
                spawned = ShowNonWinPrefab.InstantiateOnParent(item.gameObject.transform.parent);
                spawned.transform.localPosition = item.gameObject.transform.localPosition;

                //run logic to paint in the numbers on the reward :)
                var alltextmesh = spawned.GetComponentsInChildren<tk2dTextMesh>();
                foreach (var tm in alltextmesh)
                {
                    // The multiplier is truncated to a whole number, so 12.8 shows as "12x". Text
                    // is greyed to set it apart from the picked prizes.
                    tm.text = string.Format("{0}x", (int)multiplier);
                    tm.color = new Color(0.5f,0.5f,0.5f);
                }
            }
        }

        //dim it if we spawned something
       

        if (spawned != null)
        {
            // The pick item is hidden only when a replacement was spawned, so no empty slot is
            // left behind.
            item.gameObject.SetActive(false);
            tk2dSprite[] spawnedSprites = spawned.GetComponentsInChildren<tk2dSprite>();
            foreach (var s in spawnedSprites)
            {
                s.color = new Color(0.5f, 0.5f, 0.5f);
            }
            SpawnedObjects.Add(spawned);
        }

      
    }

    private void UpdateWinAmount()
    {
        // This sets the win amount directly. UpdateWinUI later rolls it up with UpdateWin.
        Root.UI.CurrentSlotMachineUI.WinAmount = TotalWinnings;
    }

    private void UpdateWinUI()
    {
        if (Root.UI == null || Root.UI.CurrentSlotMachineUI == null)
            return;

        Root.Sound.Play(Sound.CreditsRollup, forceRestart: false);

        Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits
            , 2, false);

        Root.UI.CurrentSlotMachineUI.UpdateWin(TotalWinnings, true, false, 2f);
    }

    private void OnExitMachine()
    {
        //if we are exiting back to resource collection, change the state back to the view that we came from
        FinalizeExitBonus(TotalWinnings);

        //destroy stuff we spawned
        foreach (var go in SpawnedObjects)
        {
            GameObject.Destroy(go);
        }
        SpawnedObjects.Clear();
    }

    /// <summary>
    /// The raw string name of the item to be revealed as defined in the slot configuration
    /// </summary>
    [Serializable]
    public class RevealItem
    {
        public string Name;
        public GameObject RevealObject;
    }


    private void OnItemSelected(tk2dUIItem item)
    {
        var itemName = item.gameObject.name.ToLower();
        //if this is a revteal item, grab the selected index
        var revealItem = RevealItems.FirstOrDefault(i => i.Name.ToLower() == itemName);
        
        GameObject spawned = null;

        if (revealItem != null && revealItem.RevealObject != null)
        {
            spawned = GameObject.Instantiate(revealItem.RevealObject);
            SpawnedObjects.Add(spawned);
            spawned.transform.parent = item.gameObject.transform.parent;
            spawned.transform.localPosition = item.gameObject.transform.localPosition;
        }

        item.gameObject.SetActive(false);

        //dequeue it!
        var resourceGrant = Winnings.Dequeue();

        if (spawned != null)
        {
            if (resourceGrant.Name == "EndBonus")
            {
                if (LosePrefab != null)
                {
                    GameObject losePrefab = GameObject.Instantiate(LosePrefab);
                    losePrefab.transform.parent = spawned.transform;
                    losePrefab.transform.localPosition = Vector3.zero;
                }
            }
            else if (resourceGrant.Name == "Credits")
            {
                GameObject winPrefab = WinPrefab;
                double multiplier = resourceGrant.Count / UserManager.Instance.User.BetAmount;
                // Here the big-win cutoff is fixed at 10 times the bet, not taken from a field. At
                // a bet of 25, that means 250 credits.
                if (multiplier >= 10 && BigWinPrefab != null)
                {
                    winPrefab = BigWinPrefab;
                }

                if (winPrefab != null)
                {
                    GameObject win = GameObject.Instantiate(winPrefab);
                    win.transform.parent = spawned.transform;
                    // The win prefab keeps its own authored local offset inside the reveal object.
                    win.transform.localPosition = winPrefab.transform.localPosition;
                    SpawnedObjects.Add(win);

                    //run logic to paint in the numbers on the reward :)
                    var alltextmesh = win.GetComponentsInChildren<tk2dTextMesh>();
                    foreach (var winPrefabTextMesh in alltextmesh)
                    {
                        winPrefabTextMesh.text = string.Format("{0}x", (int)multiplier);
                    }
                    
                }



                //run logic to paint in the numbers to the level wide total :)
                if (MultiplierTotalDisplay != null)
                {
                    Sequence seq = new Sequence();
                    float countUpTime = 1f;
                    seq.AppendInterval(MultiplierCountUpDelay);
                    seq.AppendCallback(delegate()
                    {
                        if(MultiplierCountUpTime > 0)
                           countUpTime = MultiplierCountUpTime;
                        // The count-up runs in a HOTween sequence after the delay, so it does not
                        // block the pick queue.
                        MultiplierTotalDisplay.Increment(multiplier, true, MultiplierCountUpTime);

                    });
                    seq.Play();
                }
            }
        }
    }

    private void OnEnable()
    {
        //make all the items clickable again
        foreach (var item in PickableItems)
        {
            // Every pick item is reactivated, since the previous round hid the ones that were
            // picked or revealed.
            item.gameObject.SetActive(true);
        }

        //set up the level-wide bet display. This is the current bet.
        if (BetAmountTarget != null)
        {
            BetAmountTarget.SetAmount(UserManager.Instance.User.BetAmount);
        }

        if (MultiplierTotalDisplay != null)
        {
            // The running multiplier restarts at 0 on every enable, because this view does not
            // carry totals between rounds.
            MultiplierTotalDisplay.SetAmount(0);
        }

        //make sure the right snapshot is shown
        ChangeSnapshot();
    }
}
