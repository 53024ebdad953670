/*
 * On the first and last spins of a merge feature, swaps between the normal reel layout and one
 * enlarged reel, and keeps the bottom free-spin counter current. The constructor copies the reel
 * indices and the two placeholder reels from the display mechanic and the view's ExtraReelsHolder.
 * Process reads the mechanic's current spin count each time it runs. Process never calls Complete,
 * so the default AutoComplete finishes the operation once Process returns.
 */
using UnityEngine;
using System.Collections;
using Engine;
using UnityEngine.Audio;

public class MergeMegaReelOperation : MachineViewOperation
{
    private SimpleReelView MegaReelPlaceHolder;
    private SimpleReelView OriginalReelPlaceHolder;
    private int[] ReelsToMerge;
    private int ReelToDisplay;
    private Vector3 ShowReelOriginalPosition;
    private Vector3 ShowReelOriginalScale;
    private bool isLastSpin;
    private bool isFirstSpin;

    /// <summary>
    /// With a null mechanic, every field stays at its default and Process exits at once. Otherwise
    /// the view must carry an ExtraReelsHolder, and ReelToDisplay must index View.Reels.
    /// </summary>
    public MergeMegaReelOperation(SimpleMachineView view, MergeMegaReelDisplayMechanic displayMechanic) : base(view)
    {
        Skippable = false;
        MergeMegaReelDisplayMechanic = displayMechanic;
        if (MergeMegaReelDisplayMechanic != null)
        {
            ReelsToMerge = displayMechanic.ReelsToMerge;
            ReelToDisplay = displayMechanic.ReelToDisplay;
            MegaReelPlaceHolder = view.GetComponent<ExtraReelsHolder>().MegaReelPlaceholder;
            OriginalReelPlaceHolder = view.GetComponent<ExtraReelsHolder>().OriginalReelPlaceholder;
            ShowReelOriginalPosition = View.Reels[ReelToDisplay].gameObject.transform.position;
            ShowReelOriginalScale = View.Reels[ReelToDisplay].gameObject.transform.localScale;
        }
    }

    private MergeMegaReelDisplayMechanic MergeMegaReelDisplayMechanic { get; set; }

    protected override IEnumerator Process()
    {
       
        if (MergeMegaReelDisplayMechanic == null)
        {
            yield break;
        }

        if (MegaReelPlaceHolder == null)
        {
            Debug.LogError("Extra Reel Not Set Up");
        }

        // When MaxSpins is 1, spin 1 is both first and last: SwapOriginal runs, then SwapMegaReel,
        // so the mega layout is what stays on screen.
        isFirstSpin = MergeMegaReelDisplayMechanic.CurrentSpin <= 1;
        isLastSpin = MergeMegaReelDisplayMechanic.CurrentSpin >= MergeMegaReelDisplayMechanic.MaxSpins;

        if (View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI.BottomUIOverride != null)
        {
            // The counter shows CurrentSpin, minus one on the last spin. For example, with
            // MaxSpins 5, spin 3 shows "3" and spin 5 shows "4".
            int bottomSpinLeft = MergeMegaReelDisplayMechanic.CurrentSpin;
            if (isLastSpin)
            {
                bottomSpinLeft--;
            }
            View.Root.UI.CurrentSlotMachineUI.BottomUIOverride.FreeSpinButtonCounterText.text = (bottomSpinLeft) + "";
            View.Root.UI.CurrentSlotMachineUI.BottomUIOverride.InfoText.text = bottomSpinLeft + " Free Spin(s)";
        }

        // Fires one spin before the last: with MaxSpins 5 it fires on spin 4. It sets the lock
        // flag and stores 3 in the delay resource.
        if (MergeMegaReelDisplayMechanic.CurrentSpin == MergeMegaReelDisplayMechanic.MaxSpins - 1)
        {
            UserManager.Instance.User.SetFlag("FeatureSpinLocked");
            UserManager.Instance.User.SetResource("TransitionSpinLockDelay", 3);
        }

        // Middle spins leave the layout as it is, so the reels are only moved on the first and
        // last spins.
        if (!isFirstSpin && !isLastSpin)
        {
            yield break;
        }
        if (isFirstSpin)
        {
            SwapOriginal();
        }

        if (isLastSpin)
        {
            SwapMegaReel();
        }
        
           
       }


    /// <summary>
    /// Hides every reel listed in ReelsToMerge. It then shows the display reel and moves and scales
    /// it onto the mega placeholder. This works even if the display reel is in the merge list,
    /// because SetVisible(true) runs after the loop. The mega voice line plays last.
    /// </summary>
    private void SwapMegaReel()
    {
        SimpleReelView showReel = View.Reels[ReelToDisplay];

        for (int i = 0; i < ReelsToMerge.Length; i++)
        {
            View.Reels[ReelsToMerge[i]].SetVisible(false);
        }

        showReel.SetVisible(true);
        showReel.gameObject.transform.position = MegaReelPlaceHolder.gameObject.transform.position;
        showReel.gameObject.transform.localScale = MegaReelPlaceHolder.gameObject.transform.localScale;
        
        SlotsAudioManager.Instance.Play(View.Root.AudioReferences.Get("mega_spin_vo_talvirioCat"), 1, 0, -1, (AudioMixerGroup)null);

    }

    /// <summary>
    /// Makes the merged reels visible again and puts the display reel back on the original
    /// placeholder's position and scale.
    /// </summary>
    private void SwapOriginal()
    {
        SimpleReelView showReel = View.Reels[ReelToDisplay];

        for (int i = 0; i < ReelsToMerge.Length; i++)
        {
            View.Reels[ReelsToMerge[i]].SetVisible(true);
        }

        showReel.gameObject.transform.position = OriginalReelPlaceHolder.gameObject.transform.position;
        showReel.gameObject.transform.localScale = OriginalReelPlaceHolder.gameObject.transform.localScale;
    }
}
