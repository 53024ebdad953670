/*
 * Drives a pick-a-fish bonus view: it shows one fish per payout, sends eliminated fish away, and
 * lets the player press spin and then swipe to hook the winning fish. DoSpin reads the payouts
 * from the spin result and lays out the whole run as steps on OperationQueue. Button and swipe
 * handlers complete the waiting steps so the queue moves on. Fishes, the stored default positions
 * and the tween fields are shared between those steps and ResetScene, which OnEnable calls to put
 * the scene back before a run. OnExitMachine queues the closing steps and hands control back
 * through OnIdle.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;
using Random = UnityEngine.Random;

public class SimpleFishingMachine : SimpleMachineFeature
{
    public GameObject View;
    public GameObject Scene;
    public bool JackpotCaught { get; private set; }
    public Transform[] FishContainers;
    public GameObject[] FishObjects;
    private List<SimpleFishObject> Fishes;

    /// <summary>
    /// Copies the eliminated indices and appends the selected index when one is set and not already
    /// listed. Eliminated {2,4} with selection 1 gives {2,4,1}. Adding to a copy leaves the
    /// machine's own list unchanged.
    /// </summary>
    public List<int> AllChosenFish
    {
        get
        {
            List<int> chosenFish = new List<int>(m_memoryWheelMachine.EliminatedFish);
            if (m_selectedIndex != -1 && !chosenFish.Contains(m_selectedIndex))
            {
                chosenFish.Add(m_selectedIndex);
            }
            return chosenFish;
        }
    }

    public GameObject Hook;
    public GameObject HookRotationContainer;
    public tk2dUIItem SpinButton;
    public tk2dUIItem TouchObject;
    public GameObject PassiveBubbleAnimation;
    public GameObject BubbleAnimation;
    public GameObject BubbleAnimationParent;
    public AudioSource SwipeSound;
    public GameObject WinDialog;
    public GameObject RegularWinLayer;
    public GameObject JackpotWinLayer;
    public tk2dTextMesh WheelMultiplierText;
    public tk2dTextMesh BetMultiplierText;
    public tk2dTextMesh WinText;
    public tk2dTextMesh WedgeText;
    public tk2dBaseSprite WedgeArt;

    public event Action OnComplete;
    private Resource m_creditReward;
    private SimpleFishObject m_winningFish;

    /// <summary>
    /// -1 means no fish has been chosen; DoSpin sets it from the IndexRemoved payout.
    /// </summary>
    private int m_selectedIndex = -1;

    private List<Vector3> m_defaultFishLocations;
    private Vector3 m_defaultHookLocation;
    private Vector3 m_defaultSceneLocation;
    private Vector3 m_winDialogLocation;
    private Tweener m_SwayTween;

    /// <summary>
    /// The sign is flipped on every sway leg so the hook alternates sides. It starts at -1, so the
    /// first leg uses +1.
    /// </summary>
    private int m_index = -1;

    private GameObject m_BubbleAnimationObj;
    private SimpleMemoryWheelBonusMachine m_memoryWheelMachine;

    private WaitForSelectionOperation m_selectOperation;
    private WaitForActionOperation m_actionOperation;

    public override void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        // The view reads EliminatedFish, AvailablePayouts and Config.Payouts from the memory wheel
        // machine type, so any other machine is rejected with an exception.
        if (!(machine is SimpleMemoryWheelBonusMachine))
        {
            throw new InvalidOperationException("SimpleFishingMachine (View) must have a SimpleMemoryWheelBonusMachine instance. Is the config correct?");
        }

        m_memoryWheelMachine = (SimpleMemoryWheelBonusMachine)machine;
        m_defaultFishLocations = new List<Vector3>();
        // Default positions are captured here so ResetScene can put the hook, scene and win dialog
        // back after a run moves them.
        m_defaultHookLocation = Hook.transform.localPosition;
        m_defaultSceneLocation = Scene.transform.localPosition;

        m_winDialogLocation = WinDialog.transform.localPosition;

        base.Init(machine, root);
    }

    public void SetFish()
    {
        Fishes = new List<SimpleFishObject>();

        // FishContainers needs at least as many entries as FishObjects. Fish i sits in container
        // i, and that list position is also its payout index in InitView.
        for (int i = 0; i < FishObjects.Length; ++i)
        {
            GameObject fish = Util.InstantiateOnParent(FishObjects[i], FishContainers[i]);
            fish.transform.localPosition = Vector3.zero;
            Fishes.Add(fish.GetComponent<SimpleFishObject>());
        }

        foreach (SimpleFishObject fish in Fishes)
        {
            // Defaults are taken from the parent containers. The elimination, pull-in and winner
            // tweens move the container, while floating moves the fish inside it.
            m_defaultFishLocations.Add(fish.transform.parent.localPosition);
        }
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        // Activating the object runs OnEnable when it was inactive, which resets the scene before
        // InitView lays out this run.
        gameObject.SetActive(true);
        InitView(UserManager.Instance.User.BetAmount);

        User user = UserManager.Instance.User;

        SpinResult result = spin.Spin.Result;

        foreach (Winning winning in result.Winnings)
        {
            Payout pay = winning.Payout;

            // Each Credits payout overwrites m_creditReward, so when there are several only the
            // last one counts. Later steps read its Count, so the result is expected to carry a
            // Credits payout.
            if (pay.RewardType == "Credits")
            {
                m_creditReward = new Resource
                {
                    Name = pay.RewardType,
                    Count = pay.Amount
                };
            }
            else if (pay.RewardType == "IndexRemoved")
            {
                m_selectedIndex = (int)pay.Amount;
                m_winningFish = Fishes[m_selectedIndex];
            }
        }

        // The jackpot flag is set when the chosen index is 0. It is also set when only one payout
        // remains available, whatever the index.
        JackpotCaught = m_selectedIndex == 0 || m_memoryWheelMachine.AvailablePayouts.Count == 1;

        UserManager.Instance.Save(true);

        // Wait a bit so you can see the wheel and its eliminated payouts
        if (m_memoryWheelMachine.EliminatedFish.Count > 0)
        {
            OperationQueue.Push(new WaitOperation(2.0f));
        }

        // view related setup
        OperationQueue.Push(new LambdaOperation(() => { SpinButton.gameObject.SetActive(true); }));

        // wait for spin onClick has completed.
        List<tk2dUIItem> spinButtons = new List<tk2dUIItem>() {SpinButton};
        // One press of the spin button completes this step, and SpinButton_OnClick handles that
        // press.
        m_selectOperation = new WaitForSelectionOperation(spinButtons, 1);
        m_selectOperation.OnItemSelected += SpinButton_OnClick;

        OperationQueue.Push(m_selectOperation);

        //Delay before showing the spin wheel and swipe animation
        OperationQueue.Push(new WaitOperation(1.0f));

        // set up the swiping UI
        OperationQueue.Push(new LambdaOperation(SetUpSwipeUI));

        // wait for action operation to complete. general coroutine that listens to an action to complete the operation
        m_actionOperation = new WaitForActionOperation();
        // This step stays pending until Swiped calls SetComplete. That holds AfterSwipedAnimation
        // and everything after it back until the player swipes.
        OperationQueue.Push(m_actionOperation);

        OperationQueue.Push(new LambdaOperation(AfterSwipedAnimation));

        OperationQueue.Push(new WaitOperation(1.0f));

        //Play music and set spin button states once animation finishes
        OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
        OperationQueue.Push(new ChangeMusicOperation(
            this, 
            spin.CurrentView.GetCurrentMusic(), 
            3.0f, 
            spin.CurrentView.GetCurrentMusicMixer(), 
            spin.CurrentView.ShouldLoopCurrentMusic()));
        OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

        OperationQueue.Push(new LambdaOperation(UpdateWinUi));
        OperationQueue.Push(new LambdaOperation(OnExitMachine));
        OperationQueue.Push(new LambdaOperation(() => { Root.MainMachineView.gameObject.SetActive(false); }));

        // transition out
        OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("ExitBonus"), null, false));

        // The mastery check runs now, while DoSpin builds the queue, so its result is fixed before
        // any queued step executes. The mastery step is queued after the exit transition.
        bool INTERNAL_USE_ONLY_MasteryXpForBonusExists = false;
        if (UserManager.Instance.GetExperiment("MachineMastery") > 0)
        {
            INTERNAL_USE_ONLY_MasteryXpForBonusExists = UserManager.Instance.WinUpdatesBiggestWinForMachineMastery(Root.GetMachineName(), m_creditReward.Count);
        }

        if (INTERNAL_USE_ONLY_MasteryXpForBonusExists)
        {
            MachineMasteryLevel mastery = UserManager.Instance.GetMasteryLevelForMachine(Root.GetMachineName());
            OperationQueue.Push(new ShowMasteryOperation(Root.MainMachineView, mastery));
        }
        
        OperationQueue.Execute();
    }

    private void InitView(double bet)
    {
        // The order of Fishes is matched to the order of Config.Payouts through payoutIndex. Each
        // payout must be a MegaWheelPayout, or the cast throws.
        int payoutIndex = 0;
        foreach (SimpleFishObject fish in Fishes)
        {
            if (m_memoryWheelMachine.EliminatedFish.Contains(payoutIndex))
            {
                fish.Value.gameObject.SetActive(false);
                Vector3 containerPosition = fish.transform.parent.localPosition;
                if (fish.IsFlipped)
                {
                    // Eliminated fish move their container 50 units along x over 2 seconds:
                    // flipped ones to +x and the rest to -x. Meanwhile the scale tween mirrors
                    // them on x after 0.2 seconds.
                    containerPosition.x += 50;
                }
                else
                {
                    containerPosition.x -= 50;
                }

                HOTween.To(fish.ScaleContainer.transform, 0.5f, new TweenParms()
                     .Prop("localScale", new Vector3(-1.0f, 1.0f, 1.0f))
                     .Delay(0.2f));

                HOTween.To(fish.transform.parent, 2.0f, new TweenParms()
                    .Prop("localPosition", containerPosition)
                    .Ease(EaseType.EaseInBack));
            }
            else
            {
                fish.Value.gameObject.SetActive(true);
                // The label shows the payout's multiplier times the bet, with no decimals; for
                // example, a multiplier of 5 and a bet of 200 show 1000.
                fish.Value.text = Util.CreditFormat(((MegaWheelPayout)m_memoryWheelMachine.Config.Payouts[payoutIndex]).BetMultiplier * bet, false, false, Util.DecimalFormat.NoDecimals);
                // Zero is the fish's local centre inside its container, so it floats around the
                // container position.
                fish.StartFloat(Vector3.zero);
            }

            ++payoutIndex;
        }

        StartHookSway();
        View.SetActive(true);
    }

    //Sway effect helper methods
    public void StartHookSway()
    {
        if (m_SwayTween != null)
        {
            m_SwayTween.Kill();
        }

        m_index = m_index * -1;
        // Both bounds are equal, so every leg takes 2 seconds after a 0.125 second delay. Only the
        // angle varies, from 1 to 3 degrees, with its side set by m_index.
        float randomTime = Random.Range(2.0f, 2.0f);
        float randomDelay = Random.Range(0.125f, 0.125f);
        float randomRotation = Random.Range(1.0f, 3.0f) * m_index;

        // OnComplete re-enters StartHookSway, so the sway keeps running until ResetScene or
        // AfterSwipedAnimation kills m_SwayTween.
        m_SwayTween = HOTween.To(HookRotationContainer.transform, randomTime, new TweenParms()
                 .Prop("localRotation", Quaternion.Euler(0.0f, 0.0f, randomRotation))
                 .OnComplete(StartHookSway)
                 .Delay(randomDelay));
    }

    //Defaults
    private void ResetScene()
    {
        // Fish are built on the first reset, and later resets reuse them.
        if (Fishes == null)
        {
            SetFish();
        }

        int index = 0;
        foreach (SimpleFishObject fish in Fishes)
        {
            // The guard skips any fish without a stored default and leaves it where it is.
            if (m_defaultFishLocations != null && m_defaultFishLocations.Count > index)
            {
                fish.transform.parent.localPosition = m_defaultFishLocations[index];
                fish.ResetObject();
                fish.gameObject.SetActive(true);
                // Labels stay hidden until InitView shows them for the fish still in play.
                fish.Value.gameObject.SetActive(false);
            }
            ++index;
        }

        Hook.transform.localPosition = m_defaultHookLocation;

        if (m_SwayTween != null)
        {
            m_SwayTween.Kill();
        }

        HookRotationContainer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

        Scene.transform.localPosition = m_defaultSceneLocation;

        WinDialog.SetActive(false);
        WinDialog.transform.localPosition = m_winDialogLocation;

        // Both inputs start hidden, and the queued steps show them only when DoSpin's sequence
        // reaches them.
        TouchObject.gameObject.SetActive(false);
        SpinButton.gameObject.SetActive(false);
    }

    private void SpinButton_OnClick(tk2dUIItem button)
    {
        Sequence jiggleSequence = new Sequence();
        // The first callback hides the button and the passive bubbles. For every fish still in
        // play, it stops the float, hides the label and pulls the container over 1 second to a
        // point 2.4 below the hook and 0.2 lower in z.
        jiggleSequence.AppendCallback(() =>
        {
            SpinButton.gameObject.SetActive(false);
            PassiveBubbleAnimation.gameObject.SetActive(false);

            int index = 0;
            foreach (SimpleFishObject fish in Fishes)
            {
                if (!m_memoryWheelMachine.EliminatedFish.Contains(index))
                {
                    fish.StopFloat();
                    fish.Value.gameObject.SetActive(false);

                    Vector3 fishDestination = Hook.transform.localPosition;
                    fishDestination.y -= 2.4f;
                    fishDestination.z -= 0.2f;

                    HOTween.To(fish.transform.parent, 1.0f, new TweenParms()
                        .Prop("localPosition", fishDestination)
                        .Ease(EaseType.EaseInBack));
                }
                ++index;
            }
        });
        jiggleSequence.AppendInterval(0.3f);
        // The bubble object made 0.3 seconds later is kept so AfterSwipedAnimation can hide it.
        // The queue's 1 second wait after the press lets this callback run first.
        jiggleSequence.AppendCallback(() =>
        {
            m_BubbleAnimationObj = Util.InstantiateOnParent(BubbleAnimation, BubbleAnimationParent.transform);
        });
        jiggleSequence.Play();
    }

    private void SetUpSwipeUI()
    {
        TouchObject.gameObject.SetActive(true);
        TouchObject.OnRelease += Swiped;
    }

    private void Swiped()
    {
        SwipeSound.gameObject.SetActive(true);
        SlotsAudioManager.Instance.Play(SwipeSound);
        TouchObject.gameObject.SetActive(false);
        // Completing the action step lets the queue move on to AfterSwipedAnimation.
        m_actionOperation.SetComplete();
    }

    private void AfterSwipedAnimation()
    {
        Sequence fishSequence = new Sequence();
        fishSequence.AppendCallback(() =>
        {
            // The winner rises 46 units in total and moves 252 lower in z. At the same time the
            // hook rises 140 and the scene drops 45.
            Vector3 winnerPosition = m_winningFish.transform.parent.localPosition;
            winnerPosition.y += 45;
            winnerPosition.y += 1;
            winnerPosition.z += -252;

            Vector3 hookDestination = Hook.gameObject.transform.localPosition;
            hookDestination.y += 140;

            Vector3 sceneDestination = Scene.gameObject.transform.localPosition;
            sceneDestination.y -= 45;

            Quaternion destinationUpright = Quaternion.Euler(0.0f, 0.0f, 90.0f);
            Quaternion destinationDefault = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            Vector3 destinationScale = new Vector3(1.5f, 1.5f, 1.5f);

            if (m_SwayTween != null)
            {
                m_SwayTween.Kill();
            }

            HookRotationContainer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            // The winner snaps to 90 degrees, then turns back to 0 and grows to 1.5 over 0.4
            // seconds after a 0.1 second delay.
            m_winningFish.RotationContainer.transform.localRotation = destinationUpright;

            if (m_winningFish.IsFlipped)
            {
                // A flipped winner's animator is turned 180 degrees about y; ResetObject turns it
                // back.
                m_winningFish.Animator.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            }

            HOTween.To(m_winningFish.transform.parent, 0.7f, new TweenParms()
                .Prop("localPosition", winnerPosition)
                .Ease(EaseType.EaseOutBack));

            HOTween.To(m_winningFish.RotationContainer.transform, 0.4f, new TweenParms()
                .Prop("localRotation", destinationDefault)
                .Delay(0.1f));

            HOTween.To(m_winningFish.ScaleContainer.transform, 0.4f, new TweenParms()
                .Prop("localScale", destinationScale)
                .Delay(0.1f));

            HOTween.To(Hook.gameObject.transform, 0.3f, new TweenParms()
                .Prop("localPosition", hookDestination));

            HOTween.To(Scene.gameObject.transform, 0.3f, new TweenParms()
                .Prop("localPosition", sceneDestination));

            // m_BubbleAnimationObj must exist by now, which relies on SpinButton_OnClick having
            // run its second callback.
            m_BubbleAnimationObj.SetActive(false);
        });

        // After 0.75 seconds the move tweens have all ended (the longest takes 0.7), so the dialog
        // appears over a settled scene.
        fishSequence.AppendInterval(0.75f);

        fishSequence.AppendCallback(() =>
        {
            WinDialog.SetActive(true);

            if (WinText != null)
            {
                WinText.text = Util.CreditFormat(m_creditReward.Count, false, false, Util.DecimalFormat.NoDecimals);
            }
        });
        fishSequence.Play();
    }

    void Update()
    {
    }

    private void UpdateWinUi()
    {
        Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);
        Root.UI.CurrentSlotMachineUI.UpdateWin(m_creditReward.Count, true, false);
    }

    private void OnExitMachine()
    {
        // Runs as a queued step, then pushes the closing steps and starts the queue again.
        FinalizeExitBonus(m_creditReward.Count);

        OperationQueue.Push(new ShowBetButtonStateOperation(this, true));
        OperationQueue.Push(new ShowLevelUpOperation(Root.MainMachineView));
        OperationQueue.Push(new ShowBonusWinOperation(Root.MainMachineView, m_creditReward.Count));
        OperationQueue.Push(new ShowLevelUpOperation(Root.MainMachineView));
        
        OperationQueue.Push(new LambdaOperation(() =>
        {
            // In DoSpin, m_creditReward is only assigned for Credits payouts, so this check holds
            // whenever the value came from there. The bet is cast to int and the win to long for
            // the post, which drops any fraction.
            if (m_creditReward.Name == "Credits")
            {
                // Tournaments: Since the machine won, we count it as an instance eligible to qualify for a tournament (since we wrapped a spin around the feature)
                RTTournamentManager.Instance.TryPostResults((int)UserManager.Instance.User.BetAmount, (long)m_creditReward.Count);
            }
        }));

        // Removing the handler before adding it keeps a single OnQueueEmpty handler however many
        // bonuses run.
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
        OperationQueue.OnQueueEmpty += OnQueueEmpty;

        OperationQueue.Execute();
    }

    protected virtual void OnQueueEmpty()
    {
        // With no OnIdle subscriber, the handler stays attached and does nothing. Otherwise it
        // detaches itself before calling OnIdle, so it fires once per exit.
        if (OnIdle != null)
        {
            OperationQueue.OnQueueEmpty -= OnQueueEmpty;
            
            OnIdle();
        }
    }

    private void OnEnable()
    {
        ResetScene();
        ChangeSnapshot();
    }
}
