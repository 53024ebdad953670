using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.Utilities;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;


    /// <summary>
    /// Machine view for pick bonus rounds that can continue into another bonus.
    /// </summary>
    public class SimplePickRandom2Machine : SimpleMachineFeature
    {
        public float TimeToWaitAfterEndBonus = 2.0f;

        public float ShowNonWinDuration = 2.0f;

        //array of items that the users will choose from. These should have tk2dUIItem components attached to them.
        public tk2dUIItem[] PickableItems;

        //The list of ways that the player can reveal a selection (ie: a scratch card or an egg)
        public RevealItem[] RevealItems;
        
        public double BigWinThreshhold = 100;


        //Prefabs for the result of the picking. lose, continue, or win
        public GameObject LosePrefab;
        public GameObject ContinuePrefab;
        public GameObject WinPrefab;
        public GameObject BigWinPrefab;

        //Prefab for the non-picked rewards
        public GameObject NonPickWinPrefab;
        public GameObject NonPickBigWinPrefab;
        public GameObject NonPickLosePrefab;
        public GameObject NonPickContinuePrefab;

        //The level-wide display of the current bet amount
        public CreditAmountTarget BetAmountTarget;

        //Display of the running total multiplier
        public CreditAmountTarget MultiplierTotalDisplay;

        //Time to wait in seconds before prefab numbers are added to total multiplier
        public float MultiplierCountUpDelay;

        //Time to spend to complete count up of multiplier in seconds (how long does the count last)
        public float MultiplierCountUpTime;

        // after revealing, does the non-picked wins get shown as well
        public bool RevealNonWinnings;

        public SimpleMachineFeature NextMachineView;
        public SimpleTransition NextTransition;
        public string NextBonusResource;

        private PickRandom2BonusMachine PickMachine { get; set; }
        private WaitForSelectionOperation SelectOperation { get; set; }
        private double TotalWinnings { get; set; }
        private bool GoingToNextMachine;

        private Queue<Engine.Resource> Winnings;
        private Queue<Engine.Resource> NonWinnings;

        private List<GameObject> SpawnedObjects = new List<GameObject>();

        /// <summary>
        /// Called when the view is initialized, this allows the engine and the view to connect to each other.
        /// </summary>
        /// <param name="machine">The ISlotMachine instance to initialize</param>
        /// <param name="root">The view for the SimpleMachine loaded in the slots framework.</param>
        public override void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
        {
            //If this is not the correct type of machine, warn the user and do not attempt to dynamic_cast machine
            if (!(machine is Engine.PickRandom2BonusMachine))
            {
                throw new InvalidOperationException(
                    "SimplePickRandom2Machine (View) must have a PickRandom2BunusMachine instance. Is the config correct?");
            }

            PickMachine = machine as Engine.PickRandom2BonusMachine;

            //set up the multiplier display. Note that this is a separate control from the level-wide for the bet amount
            if (MultiplierTotalDisplay != null)
                MultiplierTotalDisplay.SetAmount((0));

            var opqueue = OperationQueue;
            // This is subscribed once per Init. OnQueueEmpty is what starts autospin on the next
            // machine and raises OnIdle.
            opqueue.OnQueueEmpty += OnQueueEmpty;

            base.Init(machine, root);
        }

        private void OnEnable()
        {
            var user = UserManager.Instance.User;
            //make all the items clickable again
            foreach (var item in PickableItems)
            {
                item.gameObject.SetActive(true);
            }

            //set up the level-wide bet display. This is the current bet.
            if (BetAmountTarget != null)
            {
                BetAmountTarget.SetAmount(UserManager.Instance.User.BetAmount);
            }

            if (MultiplierTotalDisplay != null && Root != null)
            {
                // The multiplier display is restored from the journey total, so a chained bonus
                // shows the running total from earlier rounds. For example, a journey total of 750
                // at a bet of 25 displays 30.
                double result = user.GetResource("JourneyTotalWin").Count / user.BetAmount;
                MultiplierTotalDisplay.SetAmount(result);
            }

            // The per-round total is reset on every enable. DoSpin then adds only this round's
            // credits to it.
            TotalWinnings = 0;
            base.OnEnable();
        }

        /// <summary>
        /// Called when a spin is completed. This hook allows the view to redraw the machine as it transitions to the
        /// next state. Use this as an opportunity to do changing of the grid.
        /// </summary>
        public override void DoSpin(FeatureActionResult spin)
        {
            var user = UserManager.Instance.User;

            GoingToNextMachine = false;
            var so = new SpinOptions();
            SlotLogic.PrespinSetup(Root.Logic.Config, so);
            // Winnings are drawn once per spin, between PrespinSetup and PostSpinSetup, using the
            // PRNG from these options. The queue order is the reveal order, so the first pick
            // always gets the first result, whichever item is clicked.
            Winnings = PickMachine.BuildWinnings(user.BetAmount,out NonWinnings, so.PRNG);
            SlotLogic.PostSpinSetup(Root.Logic.Config, so);

            // All credits are paid to the user and saved here, before any item is picked. The
            // picks only reveal a payout that is already decided and granted.
            foreach (var result in Winnings)
            {
                if (result.Name == "Credits")
                {
                    user.UpdateResource(result);
                    // JourneyTotalWin keeps adding up across chained bonus rounds. Only
                    // FinalizeJourney resets it, so a continue result carries the running total
                    // into the next machine.
                    user.UpdateResource(new Engine.Resource {Name = "JourneyTotalWin", Count = result.Count});
                    TotalWinnings += result.Count;
                }

                // One continue result anywhere in the queue is enough to route this round to the
                // next machine instead of the exit transition.
                if (ResourceIsContinue(result))
                {
                    GoingToNextMachine = true;
                }

            }
            
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), TotalWinnings);

            // This is the whole round's multiplier, not a single pick's. For example, 500 credits
            // won at a bet of 25 gives 20.
            double multiplier = TotalWinnings / user.BetAmount;

            UserManager.Instance.User.Stats.TrackWinMultiplier(Root.GetMachineName(), multiplier);

            // The tiers are tested from highest to lowest, so a spin counts toward only one of
            // EpicWin, MegaWin or BigWin.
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
                // The big-win flag compares credits with threshold times bet, which matches
                // multiplier >= BigWinThreshold. For example, a threshold of 10 at a bet of 25
                // needs 250 credits.
                user.RecordSpin(TournamentManager.GenerateTournamentName(), user.BetAmount, TotalWinnings,
                    TotalWinnings >= Root.GetSlotConfig().BigWinThreshold * user.BetAmount);
            }
            
            UserManager.Instance.Save(true);

            // Selection ends after as many picks as there are queued winnings. OnItemSelected then
            // dequeues exactly once per pick and the queue is never read past empty.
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
            OperationQueue.Push(new LambdaOperation(UpdateWinUI));

            // A continue result goes to the next bonus, and the journey total is left in place for
            // it. Otherwise the journey is finalized, the bonus exits and the music switches back
            // to the spin view's track.
            if (GoingToNextMachine && NextTransition != null)
            {
                OperationQueue.Push(new LambdaOperation(PreTransitionToNextMachine));
                OperationQueue.Push(new ShowTransitionOperation(NextTransition));
            }
            else
            {
                // FinalizeJourney is queued ahead of the exit transition, so the accumulated
                // journey total is passed to FinalizeExitBonus before leaving.
                OperationQueue.Push(new LambdaOperation(FinalizeJourney));
                OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus", true)));
                OperationQueue.Push(
                        new ChangeMusicOperation(this, spin.CurrentView.GetCurrentMusic(),
                            3f, spin.CurrentView.GetCurrentMusicMixer(),
                            spin.CurrentView.ShouldLoopCurrentMusic()));
            }

            // CleanUp is queued after the transition step in both branches, so revealed prizes
            // stay spawned until then.
            OperationQueue.Push(new LambdaOperation(CleanUp));
            OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

            OperationQueue.Execute();
        }

        private void RevealNonWinningsOnEnd()
        {
            // Unpicked results are shuffled, so the positions of the prizes that were not picked
            // vary between rounds.
            var shuffle = NonWinnings.ToList();
            shuffle.Shuffle();
            var creditsShuffle = shuffle.FindAll(r => r.Name == "Credits");
            int i = 0;
            foreach (var item in PickableItems)
            {
                if (item.gameObject.activeSelf)
                {
                    // When more items are still active than there are non-winnings, the extra
                    // items reuse credit entries from the shuffled list, starting with its first
                    // credit.
                    if (i < shuffle.Count)
                        ShowNonWin(item, shuffle[i]);
                    else
                        ShowNonWin(item, creditsShuffle[i - shuffle.Count]);

                    i++;
                }
            }
        }

        private void ShowNonWin(tk2dUIItem item, Resource resourceGrant)
        {
            // The pick item is hidden, and the non-picked prefab takes its local position under
            // the same parent.
            item.gameObject.SetActive(false);

            GameObject nonPickedPrefab = GetNonPickedRewardPrefab(resourceGrant);
            if (nonPickedPrefab != null)
            {
                GameObject spawned = GameObject.Instantiate(nonPickedPrefab);
                spawned.transform.parent = item.transform.parent;
                spawned.transform.localPosition = item.transform.localPosition;
                // The spawned prefab is tracked so CleanUp can destroy it when the round ends.
                SpawnedObjects.Add(spawned);

                SetItemMultiplierText(spawned, resourceGrant);
            }
        }

        private void UpdateWinAmount()
        {
            Root.UI.CurrentSlotMachineUI.UpdateWin(TotalWinnings, true, false, 2f);
        }

        private void UpdateWinUI()
        {
            if (Root.UI == null || Root.UI.CurrentSlotMachineUI == null)
                return;

            Root.Sound.Play(Sound.CreditsRollup, forceRestart:false);

            Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits
                , 2, false);
        }

        private void FinalizeJourney()
        {
            User user = UserManager.Instance.User;
            double endcount = user.GetResource("JourneyTotalWin").Count;
            user.SetResource("JourneyTotalWin", 0);
            FinalizeExitBonus(endcount);
        }

        private void CleanUp()
        {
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
            // The match against RevealItems ignores case. An item with no matching entry shows no
            // reveal visuals but still takes the next result.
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
            var result = Winnings.Dequeue();

            if (spawned != null)
            {
                GameObject prefab = GetPickedRewardPrefab(result);
                if (prefab != null)
                {
                    GameObject reward = GameObject.Instantiate(prefab);
                    // The reward prefab is parented to the reveal object and centred on it.
                    reward.transform.parent = spawned.transform;
                    reward.transform.localPosition = Vector3.zero;
                    SpawnedObjects.Add(reward);

                    SetItemMultiplierText(reward, result);
                }
            }

            if (ResourceIsCredits(result))
            {
                // This is a single pick's multiplier of the current bet. It is added to the
                // running total display after MultiplierCountUpDelay seconds.
                double multiplier = result.Count / UserManager.Instance.User.BetAmount;

                //run logic to paint in the numbers to the level wide total :)
                if (MultiplierTotalDisplay != null)
                {
                    Sequence seq = new Sequence();
                    float countUpTime = 1f;
                    seq.AppendInterval(MultiplierCountUpDelay);
                    seq.AppendCallback(delegate()
                    {
                        if (MultiplierCountUpTime > 0)
                            countUpTime = MultiplierCountUpTime;
                        MultiplierTotalDisplay.Increment(multiplier, true, MultiplierCountUpTime);

                    });
                    seq.Play();
                }
            }
        }

        private GameObject GetPickedRewardPrefab(Resource resource)
        {
            if (ResourceIsEnd(resource))
                return LosePrefab;
            if (ResourceIsContinue(resource))
                return ContinuePrefab;
            if (ResourceIsCredits(resource))
            {
                double multiplier = resource.Count / UserManager.Instance.User.BetAmount;
                // BigWinThreshhold is a multiplier of the bet, separate from the slot config's
                // BigWinThreshold. If BigWinPrefab is unassigned, big wins fall back to WinPrefab.
                if (multiplier >= BigWinThreshhold && BigWinPrefab != null)
                    return BigWinPrefab;
                else
                    return WinPrefab;
            }

            // Resources that are not end, continue or credits get no prefab, and nothing is
            // spawned for them.
            return null;
        }

        private GameObject GetNonPickedRewardPrefab(Resource resource)
        {
            if (ResourceIsEnd(resource))
                return NonPickLosePrefab;
            if (ResourceIsContinue(resource))
                return NonPickContinuePrefab;
            if (ResourceIsCredits(resource))
            {
                double multiplier = resource.Count / UserManager.Instance.User.BetAmount;
                if (multiplier >= BigWinThreshhold && NonPickBigWinPrefab != null)
                    return NonPickBigWinPrefab;
                else
                    return NonPickWinPrefab;
            }

            return null;
        }

        private void SetItemMultiplierText(GameObject obj, Resource resource)
        {
            double multiplier = resource.Count / UserManager.Instance.User.BetAmount;

            //run logic to paint in the numbers on the reward :)
            var alltextmesh = obj.GetComponentsInChildren<tk2dTextMesh>();
            foreach (var winPrefabTextMesh in alltextmesh)
            {
                // The multiplier is truncated to a whole number, so 2.5 times the bet shows as
                // "2x".
                winPrefabTextMesh.text = string.Format("{0}x", (int)multiplier);
            }
        }

        private void PreTransitionToNextMachine()
        {
            // The next bonus's resource is set to 1 before the transition plays.
            UserManager.Instance.User.SetResource(NextBonusResource, 1);
            if (NextMachineView != null)
                NextMachineView.FlushBackgroundQueue();
        }

        protected virtual void OnQueueEmpty()
        {
            if (OnIdle != null)
            {
                // Autospin is started and the last machine is set before OnIdle is raised, and
                // only while a handler is attached.
                if (GoingToNextMachine)
                {
                    Root.StartAutospin();
                    Root.SetLastMachine(NextMachineView.Machine);
                }

                OnIdle();
            }
        }

        private bool ResourceIsEnd(Resource resource)
        {
            // Names are compared against the machine config without regard to case.
            return Util.EqualsIgnoreCase(resource.Name, PickMachine.Config.EndResource);
        }

        private bool ResourceIsContinue(Resource resource)
        {
            return Util.EqualsIgnoreCase(resource.Name, PickMachine.Config.ContinueResource);
        }
        private bool ResourceIsCredits(Resource resource)
        {
            return Util.EqualsIgnoreCase(resource.Name, "Credits");
        }
    }
