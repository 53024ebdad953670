/*
 * Runs a wheel bonus ahead of free spins: a highlight steps around a ring of selection boxes and
 * lands on each index the engine result picked, passing boxes already won, then hands off to the
 * free-spin machine. Init finds the wheel config and the free-spin view and checks prefab counts.
 * DoSpin resets the view, copies the result into SelectedIndexes and ToSkipIndexes, fills the box
 * texts and queues the intro operation, then the StartSelection coroutine. Each landing goes
 * through SelectionComplete to CheckNextSpin, which restarts StartSelection after a short tween or
 * queues the exit. CurrentSelectedNum is the shared cursor into SelectedIndexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class PreFSWheelMachine : SimpleMachineFeature
{
    //Prefab
    public List<GameObject> SelectionBoxes;
    /// <summary>
    /// Indexed in step with SelectionBoxes: the Select list is the moving highlight, and the
    /// Selected list marks boxes already won; CheckSkipSelector reads the Selected list to step
    /// over them.
    /// </summary>
    public List<GameObject> SelectionVFXSelect;
    public List<GameObject> SelectionVFXSelected;
    public GameObject SelectWinVFX;

    public GameObject QuickGUI;
    public GameObject StartGUI;
    public GameObject StartTitle;
    public GameObject StartPart1;
    public GameObject StartPart2;
    public GameObject BlackOverlay;
    public tk2dTextMesh WheelSelectionTextNum;
    public tk2dTextMesh BonusSymbolsLandedTextNum;

    public GameObject SelectionRemainingGUI;
    public tk2dTextMesh SelectionRemainingTextNum;
    public tk2dTextMesh CreditsRewardPerRespinBonusLandingTextNum;
    public GameObject EndGUI;
    public GameObject EndGUIInfo;
    public tk2dUIItem SkipButton;
    public GameObject FreeSpinView;

    /// <summary>
    /// Passed to PreFSWheelBonusOperation when DoSpin creates it.
    /// </summary>
    public bool QuickBonusMode;

    //Code
    public Engine.PreFSWheelConfig Config {get;private set;}
    /// <summary>
    /// Set with an as-cast in Init, so it stays null when the machine is another type.
    /// </summary>
    public Engine.PreFSWheelBonusMachine BonusMachine { get; private set; }
    public Engine.PreFSWheelBonusResult BonusResult {get; private set;}
    public List<tk2dSprite> SelectionButton { get; private set; }
    public List<tk2dTextMesh> SelectionTexts { get; private set; }
    /// <summary>
    /// Target box indexes in the order the engine picked them; CurrentSelectedNum is the cursor
    /// into this list and CurrentSelectedIndex is the value at that cursor.
    /// </summary>
    public List<int> SelectedIndexes { get; private set; }
    /// <summary>
    /// Boxes the highlight must pass over: entries eliminated in an earlier round plus each box
    /// landed in this round.
    /// </summary>
    public List<int> ToSkipIndexes { get; private set; }

    public int CurrentSelectedIndex {get; private set;}
    public int CurrentSelectedNum { get; private set; }
    public int CurrentBonusSymbolsNum { get; private set; }
    public bool AutoSpinHint { get; private set; }

    public PreFSWheelBonusOperation BonusGUIOperation { get; private set; }

    /// <summary>
    /// Tween for the remaining-count panel between landings; SkipClicked clears it before stopping
    /// the selection coroutine.
    /// </summary>
    public Sequence CurrentSelectSequence { get; private set; }
    /// <summary>
    /// Loop flag for StartSelection; clearing it ends the coroutine after its current wait.
    /// </summary>
    public bool IsSelectionSpinning { get; private set; }
    public SimpleMachineFeature FreeSpinMachine { get; private set; }
    /// <summary>
    /// Sum of BetMultiplier over earlier-eliminated entries, added to the running credit total in
    /// CheckNextSpin.
    /// </summary>
    public double PreviouslyEliminatedMultiplierTotal { get; private set; }


    public override void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
    {
        BonusMachine = machine as Engine.PreFSWheelBonusMachine;
        base.Init(machine, root);

        AutoSpinHint = false;

        SkipButton.OnDownUIItem += SkipClicked;

        // Config takes the last secondary machine whose config is a PreFSWheelConfig; the count
        // check below reads Config.NumItems, so one must be found.
        foreach(SimpleMachineRoot.SecondaryMachine item in Root.SecondaryMachines)
        {
            if(item.Config is Engine.PreFSWheelConfig)
            {
                Config = item.Config as Engine.PreFSWheelConfig;//Get our own config for these specific items
            }

            if(item.ConfigSuffix == "_freespin_config")//Get the FS machine for future use
            {
                // The as-cast leaves FreeSpinMachine null if that view is not a HypeMachine, and
                // later code calls its methods directly.
                FreeSpinMachine = item.View as HypeMachine;
            }
        }

        if (SelectionBoxes != null)
        {
            SelectionButton = new List<tk2dSprite>();
            SelectionTexts = new List<tk2dTextMesh>();
            foreach (GameObject item in SelectionBoxes)
            {
                // Each box contributes its first child sprite and text mesh, so a box without
                // either adds null and the lists stay index-aligned with SelectionBoxes.
                SelectionButton.Add(item.GetComponentInChildren<tk2dSprite>());
                SelectionTexts.Add(item.GetComponentInChildren<tk2dTextMesh>());
            }

            // Each per-box list is read with the same box index elsewhere, so all counts must
            // match each other and the config's item count.
            if (SelectionBoxes.Count != SelectionVFXSelect.Count
                || SelectionBoxes.Count != SelectionVFXSelected.Count
                || SelectionBoxes.Count != SelectionButton.Count
                || SelectionButton.Count != SelectionTexts.Count
                || SelectionButton.Count != Config.NumItems)
            {
                throw new Exception("Check prefab linkage/content consistency.  There should be a same number of selection boxes as the text mesh, VFX, tk2dsprites, and number of rows in the bonus config");
            }
        }
        else
        {
            throw new Exception("Prefab selection boxes not linked in bonus machine");
        }
    }

    public override void DoSpin(FeatureActionResult spin)
    {
        // ResetGUIData also reallocates SelectedIndexes and ToSkipIndexes, which the loops below
        // fill.
        ResetGUIData();
        // BonusResult.Selected must hold at least one entry, since the first target is read from
        // SelectedIndexes at position 0 further down.
        BonusResult = spin.Spin.Result as Engine.PreFSWheelBonusResult;

        //Set actual wheel results
        foreach(Engine.PreFSWheelResult item in BonusResult.Selected)
        {
            SelectedIndexes.Add(item.Index);

            //Set our wheel texts
            for (int i = 0; i < Config.NumItems; i++)
            {
                // Each box label shows its config multiplier times the current bet, rounded to
                // whole credits; a multiplier of 2.5 at a bet of 40 shows 100.
                double equivalentCredits = Config.Results[i].BetMultiplier * UserManager.Instance.User.BetAmount;
                SelectionTexts[i].text = Util.CreditFormat(Math.Round(equivalentCredits), true, true, Util.DecimalFormat.OptionalDecimals);
            }
        }

        //Set previously eliminated data + show previous creds
        PreviouslyEliminatedMultiplierTotal = 0;
        // Earlier-eliminated boxes are both passed over by the highlight and counted toward the
        // credit total before any new landing.
        foreach (Engine.PreFSWheelResult item in BonusResult.PreviouslyEliminated)
        {
            ToSkipIndexes.Add(item.Index);
            PreviouslyEliminatedMultiplierTotal += item.BetMultiplier;
        }

        //Set the symbol numbers
        if (BonusResult.PreviouslyEliminated.Count == 0)
        {
            // A first entry counts bonus symbols from the main machine's last spin; a retrigger
            // counts them from the free-spin machine's last spin.
            CurrentBonusSymbolsNum = GetNumBonusSymbolsLanded(true);
        }
        else//retrigger
        {
            CurrentBonusSymbolsNum = GetNumBonusSymbolsLanded(false);
            PlayMachineAudio(Config.Name, "vo_retrigger_activated", string.Empty, true);
        }

        if(BonusSymbolsLandedTextNum != null)//update the symbols text
        {
            BonusSymbolsLandedTextNum.text = CurrentBonusSymbolsNum + "";
        }

        //Set selection indexes
        CurrentSelectedIndex = SelectedIndexes[CurrentSelectedNum];
        // Shows how many landings this round has; SelectionRemainingTextNum mirrors it when
        // linked.
        WheelSelectionTextNum.text = BonusResult.Selected.Count + "";
        if (SelectionRemainingTextNum != null)
            SelectionRemainingTextNum.text = WheelSelectionTextNum.text;

        // we need to create an operation object so that it can suppress the default behavior
        BonusGUIOperation = new PreFSWheelBonusOperation(this, QuickBonusMode);

        // Queue order: the intro operation runs first, then the retrigger lambda, then the lambda
        // that starts the selection.
        OperationQueue.ClearBackgroundQueue();
        OperationQueue.Push(BonusGUIOperation);
        OperationQueue.Push(new LambdaOperation(() => {
            // On a retrigger the symbol text switches to the main-machine count and EndGUI is
            // shown before the wheel starts.
            if(BonusResult.PreviouslyEliminated.Count > 0)
            {
                BonusSymbolsLandedTextNum.text = GetNumBonusSymbolsLanded(true) + "";
                EndGUI.SetActive(true);
            }
        }));
        //start spin sequence
        OperationQueue.Push(new LambdaOperation(() => {
            StartCoroutine("StartSelection");
        }));

        OperationQueue.Execute();
    }

    private void ResetGUIData()
    {
        //Reset data
        gameObject.transform.localScale = new Vector3(1, 1, 1);
        // Scale and position are reset on each entry, placing the wheel at x = -59 while keeping
        // its current y and z.
        gameObject.transform.localPosition = new Vector3(-59, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
        gameObject.SetActive(true);

        CurrentSelectedIndex = 0;
        CurrentSelectedNum = 0;
        SelectedIndexes = new List<int>();
        ToSkipIndexes = new List<int>();

        //Reset all gui to default
        HideSelectEffects(true);
        // Passing true clears the won markers from a previous round as well; StartSelection
        // re-marks the ToSkipIndexes boxes.
        SelectWinVFX.SetActive(false);

        InitOrDisableGUISection("QuickGUI", false);
        InitOrDisableGUISection("StartGUI", false);
        InitOrDisableGUISection("RemainingGUI", false);
        InitOrDisableGUISection("EndGUI", false);

        FreeSpinView.SetActive(false);

        //Hide the slot machine UI and tournament window while the wheel is shown
        UILogic uiLogic = FindObjectOfType<UILogic>();
        // The slot UI and the tournament window's parent are hidden only when a UILogic with a
        // current slot machine UI exists.
        if (uiLogic != null && uiLogic.CurrentSlotMachineUI != null)
        {
            uiLogic.CurrentSlotMachineUI.gameObject.SetActive(false);
            if (uiLogic.TournamentWindow != null)
            {
                Transform tournamentParent = uiLogic.TournamentWindow.transform.parent;
                if (tournamentParent != null)
                    tournamentParent.gameObject.SetActive(false);
            }
        }
    }

    private int GetNumBonusSymbolsLanded(bool isFromMain)
    {
        // Returns the Count of the first winning whose payout is a bonus, or 0 when there is none;
        // isFromMain picks the main machine or the free-spin machine as the source.
        int symbols = 0;

        List<Engine.Winning> winnings = new List<Engine.Winning>();
        if (isFromMain)
            winnings = Root.MainMachineView.LastSpinResult.Spin.Result.Winnings;
        else
            winnings = (FreeSpinMachine as HypeMachine).LastSpinResult.Spin.Result.Winnings;

        foreach(Engine.Winning item in winnings)
        {
            if(item.Payout.IsBonus)
            {
                symbols = item.Payout.Count;
                break;
            }
        }

        return symbols;
    }

    /// <summary>
    /// Turns off the moving highlight on every box; the won markers go off only when
    /// hideSelectedAlso is true, because CheckSkipSelector depends on them staying on.
    /// </summary>
    private void HideSelectEffects(bool hideSelectedAlso = false)
    {
        for (int i = 0; i < SelectionBoxes.Count; i++)
        {
            SelectionVFXSelect[i].SetActive(false);

            if (hideSelectedAlso)
                SelectionVFXSelected[i].SetActive(false);
        }
    }

    /// <summary>
    /// A press while the intro info animation is still running finishes it; a press after that
    /// stops the wheel and lands on the current target at once.
    /// </summary>
    private void SkipClicked(tk2dUIItem clickedUIItem)
    {
        if(BonusGUIOperation != null)
        {
            if (BonusGUIOperation.InfoAnimationSequence.isComplete)
            {
                if (CurrentSelectSequence != null)
                {
                    CurrentSelectSequence.Clear();
                }

                // StopCoroutine by name only stops coroutines that were started by name;
                // StartSelection is started by name for this reason.
                StopCoroutine("StartSelection");
                IsSelectionSpinning = false;

                //Just to be safe, only trigger if we go correct indexes
                if (CurrentSelectedNum < SelectedIndexes.Count)
                {
                    // Lands on CurrentSelectedIndex directly, which also moves on through
                    // CheckNextSpin to the next target or the exit.
                    SelectionComplete();
                }
            }
            else
            {
                BonusGUIOperation.InfoAnimationSequence.Complete();
            }
        }
    }

    /// <summary>
    /// Steps the highlight one box per wait in two phases: while fastSelectCounter is positive the
    /// delay grows by 0.01 s per step; once it reaches zero the delay grows by 0.2 s per step up to
    /// 2 s, and the loop stops on the box equal to CurrentSelectedIndex. With 10 boxes and a
    /// counter of 20, nineteen fast steps raise the delay from 0.01 s to 0.20 s, and at most nine
    /// slow steps then reach the cap.
    /// </summary>
    private IEnumerator StartSelection()
    {
        float selectionSpeed = 0.01f;
        // Integer Random.Range excludes its upper bound, so the start box is between 0 and Count -
        // 2.
        int selectionIndex = UnityEngine.Random.Range(0, SelectionBoxes.Count - 1);
        IsSelectionSpinning = true;

        // Gives between 2N and 3N - 1 steps before the slowing phase, for N boxes.
        int fastSelectCounter = UnityEngine.Random.Range(SelectionBoxes.Count * 2, SelectionBoxes.Count * 3);

        foreach (int item in ToSkipIndexes)
        {
            // Boxes won earlier are marked before the loop so CheckSkipSelector steps over them.
            SelectionVFXSelected[item].SetActive(true);
        }

        while (IsSelectionSpinning)
        {
            selectionIndex++;

            fastSelectCounter--;

            selectionIndex = CheckSkipSelector(selectionIndex);

            //Do fast swap around first
            if(fastSelectCounter <= 0)
            {
                fastSelectCounter = 0;

                // Once the counter is at zero it is only ever raised to one and decremented again,
                // so every later step stays in this slowing branch.
                if((CurrentSelectedIndex - selectionIndex) > 5 || (CurrentSelectedIndex - selectionIndex) < 0)
                {
                    fastSelectCounter++;
                }

                selectionSpeed += 0.2f;

                if (selectionSpeed >= 2f)
                    selectionSpeed = 2f;
                
                if (selectionIndex == CurrentSelectedIndex)
                {
                    // Cleared before SelectionComplete so this loop exits after its current wait
                    // instead of stepping past the landed box.
                    IsSelectionSpinning = false;

                    SelectionComplete();
                }

            }
            else
            {
                selectionSpeed += 0.01f;
            }

            // Tick clip names use the one-based box number in two digits, so box index 0 plays
            // wheel_tick_01.
            PlayMachineAudio(Config.Name, "wheel_tick_" + string.Format("{0:00}", selectionIndex + 1), string.Empty, false);

            HideSelectEffects();
            SelectionVFXSelect[selectionIndex].SetActive(true);
            
            yield return new WaitForSeconds(selectionSpeed);
        }
    }

    /// <summary>
    /// Marks the current target as won, moves the win marker onto it and adds it to ToSkipIndexes
    /// so later selections this round pass over it, then hands off to CheckNextSpin.
    /// </summary>
    private void SelectionComplete()
    {
        PlayMachineAudio(Config.Name, "wheel_tick_land", string.Empty, false);

        EndGUI.SetActive(true);

        HideSelectEffects();

        //Show win logo
        SelectWinVFX.transform.localPosition = SelectionBoxes[CurrentSelectedIndex].transform.localPosition;
        SelectWinVFX.SetActive(true);

        //Add ourselves 
        ToSkipIndexes.Add(CurrentSelectedIndex);

        //Show done sprite for actual win
        SelectionVFXSelected[CurrentSelectedIndex].SetActive(true);

        CheckNextSpin();
    }

    /// <summary>
    /// Wraps an index past the last box to 0, then advances over boxes whose won marker is active,
    /// stopping and returning 0 if it runs past the last box.
    /// </summary>
    private int CheckSkipSelector(int index)
    {
        if (index >= SelectionVFXSelect.Count)
            index = 0;

        while(SelectionVFXSelected[index] != null && SelectionVFXSelected[index].activeSelf)
        {
            index++;

            if(index >= SelectionVFXSelect.Count)
            {
                index = 0;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Advances CurrentSelectedNum and shows the credits won so far, then either replays the
    /// selection for the next target or, after the last one, queues the exit to free spins.
    /// </summary>
    private void CheckNextSpin()
    {
        InitOrDisableGUISection("RemainingGUI", false);
        double equivalentCredits = 0;

        CurrentSelectedNum++;

        // CurrentSelectedIndex moves only while targets remain, so after the last landing it still
        // names the last box.
        if(CurrentSelectedNum < SelectedIndexes.Count)
        {
            CurrentSelectedIndex = SelectedIndexes[CurrentSelectedNum];
        }

        //Calculate total selected so far
        equivalentCredits += (PreviouslyEliminatedMultiplierTotal * UserManager.Instance.User.BetAmount);
        // Credits so far are the earlier-eliminated total plus each landed multiplier, times the
        // bet; with an eliminated total of 5, landed multipliers 2 and 3 and a bet of 10, the text
        // after the second landing reads 50 + 20 + 30 = 100.
        for (int i =0;i < CurrentSelectedNum;i ++)
        {
            equivalentCredits += BonusResult.Selected[i].BetMultiplier * UserManager.Instance.User.BetAmount;
        }

        CreditsRewardPerRespinBonusLandingTextNum.text = Math.Round(equivalentCredits) + "";

        if (CurrentSelectedNum < BonusResult.Selected.Count)
        {
            InitOrDisableGUISection("RemainingGUI", true);//Show remaining gui
            SelectionRemainingTextNum.text = (SelectedIndexes.Count - CurrentSelectedNum) + "";//Update remaining GUI numbers


            // The remaining panel slides from x = 60, where InitOrDisableGUISection parks it, to 0
            // over 0.2 s, holds for 1 s, slides to -60 and then restarts StartSelection by name.
            CurrentSelectSequence = new Sequence();
            CurrentSelectSequence.Append(HOTween.To(SelectionRemainingGUI.transform, 0.2f, new TweenParms().Prop("localPosition", new Vector3(0, 0, 0)).Ease(EaseType.EaseInBack)));
            CurrentSelectSequence.AppendInterval(1);
            CurrentSelectSequence.Append(HOTween.To(SelectionRemainingGUI.transform, 0.2f, new TweenParms().Prop("localPosition", new Vector3(-60, 0, 0)).Ease(EaseType.EaseInBack)));
            CurrentSelectSequence.AppendCallback(() => {
                StartCoroutine("StartSelection");
            });
            CurrentSelectSequence.Play();
        }
        else
        {
            PlayMachineAudio(Config.Name, "vo_instruction_round", string.Empty, true);

            InitOrDisableGUISection("EndGUI", true);
            
            // After the last landing the queue waits 6 s, runs the exit and voice-over, plays the
            // EnterFreeSpin transition and then switches to the free-spin machine's music.
            OperationQueue.Push(new WaitOperation(6f, true));

            OperationQueue.Push(new LambdaOperation(() => {
                OnExitMachine();
                PlayMachineAudio(Config.Name, "vo_free_spins_start", string.Empty, true);
            }));
            OperationQueue.Push(new ShowTransitionOperation(Root.FindTransition("EnterFreeSpin")));

            OperationQueue.Append(new ChangeMusicOperation(
                this,
                FreeSpinMachine.GetCurrentMusic(),
                3.0f,
                FreeSpinMachine.GetCurrentMusicMixer(),
                FreeSpinMachine.ShouldLoopCurrentMusic()
            ));


            OperationQueue.Execute();
        }
    }

    /// <summary>
    /// Shows or hides one named section; an unknown name does nothing, and a section is left alone
    /// when its objects are not linked. Moved sections are parked at x = 60.
    /// </summary>
    public void InitOrDisableGUISection(string section, bool show)
    {
        float offset = 60;
        switch (section)
        {
            case "QuickGUI":
                if(QuickGUI != null)
                {
                    QuickGUI.SetActive(show);
                }
                if (BlackOverlay != null)
                    BlackOverlay.SetActive(show);

                // QuickGUI also copies the total selection count into the remaining counter.
                if(SelectionRemainingTextNum != null)
                    SelectionRemainingTextNum.text = WheelSelectionTextNum.text;

                break;
            case "StartGUI":
                // The start objects are touched only when all four are linked; the title sits one
                // unit lower than the two parts.
                if(StartGUI != null && StartTitle != null && StartPart1 != null && StartPart2 != null)
                {
                    StartGUI.SetActive(show);
                    StartTitle.SetActive(show);
                    StartPart1.SetActive(show);
                    StartPart2.SetActive(show);

                    StartTitle.transform.localPosition = new Vector3(offset, -1f);
                    StartPart1.transform.localPosition = new Vector3(offset, 0f);
                    StartPart2.transform.localPosition = new Vector3(offset, 0f);
                }

                break;
            case "RemainingGUI":
                if(SelectionRemainingGUI != null)
                {
                    SelectionRemainingGUI.SetActive(show);
                    SelectionRemainingGUI.transform.localPosition = new Vector3(offset, 0f);
                }
                
                break;
            case "EndGUI":
                if (EndGUI != null && EndGUIInfo != null)
                {
                    EndGUI.SetActive(show);
                    EndGUIInfo.SetActive(show);
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Unsubscribes before calling OnIdle so the handler runs once; with no OnIdle it stays
    /// subscribed and runs again the next time the queue empties.
    /// </summary>
    protected virtual void OnQueueEmpty()
    {
        if (OnIdle != null)
        {
            OperationQueue.OnQueueEmpty -= OnQueueEmpty;
            OnIdle();
        }
    }

    public void RemoveOnQueueEmpty()
    {
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
    }

    /// <summary>
    /// Leaves the wheel: calls FinalizeExitBonus with 0.0 and true, resets the selection cursor and
    /// every GUI section, sets the free-spin GUI count to 0 and arranges for OnQueueEmpty to run
    /// when the queue drains.
    /// </summary>
    private void OnExitMachine()
    {
        FinalizeExitBonus(0.0, true);

        CurrentSelectedNum = 0;

        //Reset all gui to default
        InitOrDisableGUISection("QuickGUI", false);
        InitOrDisableGUISection("StartGUI", false);
        InitOrDisableGUISection("RemainingGUI", false);
        InitOrDisableGUISection("EndGUI", false);

        (FreeSpinMachine as HypeMachine).UpdateFreeSpinAndBonusGUI(0);

        // Removing before adding keeps at most one OnQueueEmpty subscription however often this
        // runs.
        OperationQueue.OnQueueEmpty -= OnQueueEmpty;
        OperationQueue.OnQueueEmpty += OnQueueEmpty;
    }
}
