/*
 * Pick-one bonus view in which the player selects an item; the matching secondary machine's bet
 * resource is then credited and a transition into that machine may be queued. DoSpin queues a
 * deselect step and a single-selection wait, then runs the queue. OnItemSelected awards the
 * resource and records TransitionMachine. When the queue drains, OnQueueEmpty restores autospin,
 * hands TransitionMachine to Root as the last machine and clears it.
 */
using System.Linq;

public class SimpleSelectOneView : SimpleMachineFeature
{
    public SelectOneItemObject[] PickableItems;
    private WaitForSelectionOperation SelectOperation { get; set; }
    private Engine.ISlotMachine TransitionMachine { get; set; }
    /// <summary>
    /// Rejects any machine that is not a ConsumeOneResourceMachine. The subscription here binds
    /// this class's own OnQueueEmpty, while base.Init binds the base one, so both run when the
    /// queue empties.
    /// </summary>
    public override void Init(Engine.ISlotMachine machine, SimpleMachineRoot root)
    {
        if (!(machine is Engine.ConsumeOneResourceMachine))
        {
            throw new System.InvalidOperationException("SimpleSelectOne (View) must have a ConsumeOneResourceMachine instance. Is the config correct?");
        }

        OperationQueue.OnQueueEmpty += OnQueueEmpty;
        base.Init(machine, root);
    }

    /// <summary>
    /// Only the first secondary machine that uses a non-Credits bet resource the user holds (count
    /// above 0) wins. Its music is looped and crossfaded in over 2 seconds, an "Enter" plus
    /// resource transition is appended, and that machine's background queue is flushed.
    /// </summary>
    private void CheckForTransition()
    {
        // Look in SecondaryMachines for matching bet resource.
        foreach (var sm in Root.SecondaryMachines)
        {
            if (sm.Config.BetResource != "Credits")
            {
                if (UserManager.Instance.User.GetResource(sm.Config.BetResource).Count > 0)
                {
                    var newLoopMusic = SlotsAudioManager.Instance.Loop(sm.View.Music, 0f, 0f, 5f, null);
                    if (MusicMixerGroup != null)
                    {
                        newLoopMusic.outputAudioMixerGroup = MusicMixerGroup;
                    }

                    Root.CrossfadeTo(newLoopMusic, 2f);
                    OperationQueue.Append(new ShowTransitionOperation(Root.FindTransition("Enter" + sm.Config.BetResource), null, false));
                    sm.View.FlushBackgroundQueue();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The same Root.Logic.Config and SpinOptions go through prespin and postspin setup before the
    /// selection is queued.
    /// </summary>
    public override void DoSpin(FeatureActionResult spin)
    {
        Root.ResetMusicIdle();

        var user = UserManager.Instance.User;

        // Stop autospin, if it's going on.
        Root.StopAutospin();

        var spinOptions = new Engine.SpinOptions();
        SlotLogic.PrespinSetup(Root.Logic.Config, spinOptions);
        SlotLogic.PostSpinSetup(Root.Logic.Config, spinOptions);

        // Select a box.
        SelectOperation = new WaitForSelectionOperation(PickableItems, 1);
        SelectOperation.OnItemSelected += OnItemSelected;
        OperationQueue.Push(new LambdaOperation(OnExitMachine));
        OperationQueue.Push(SelectOperation);
        OperationQueue.Execute(false);
    }

    void OnExitMachine()
    {
        foreach (var item in PickableItems)
        {
            item.Deselect();
        }
    }

    /// <summary>
    /// The award count comes from the config of the secondary machine whose bet resource name
    /// matches the picked item, and it is added to the user's current count. For example, 2 held
    /// plus SelectedResourceCount 3 stores 5.
    /// </summary>
    void OnItemSelected(tk2dUIItem item)
    {
        var selectedBox = item as SelectOneItemObject;
        var user = UserManager.Instance.User;
        var selectedMachine = Root.Logic.SecondaryMachines.Where(s => s.GetBetResourceName() == selectedBox.ResourceName).FirstOrDefault();
        var amountToAward = new Engine.Resource() { Count = ((Engine.MachineConfig)selectedMachine.Config).SelectedResourceCount, Name = selectedBox.ResourceName };

        var availableResource = user.GetResource(selectedBox.ResourceName);
        user.SetResource(selectedBox.ResourceName, availableResource.Count + amountToAward.Count);

        TransitionMachine = selectedMachine;
        selectedBox.Select();
        CheckForTransition();
    }

    /// <summary>
    /// Does nothing unless OnIdle is assigned. Clearing TransitionMachine after SetLastMachine
    /// stops a later idle from handing over a stale machine.
    /// </summary>
    protected virtual void OnQueueEmpty()
    {
        if (OnIdle != null)
        {
            Root.UI.CurrentSlotMachineUI.UpdateWin(0, false);
            Root.StartAutospin();
            Root.SetLastMachine(TransitionMachine);
            OnIdle();
            TransitionMachine = null;
        }
    }
}
