using System.Collections;
using System.Linq;

using UnityEngine;

public class ShowReplayWinOperation : MachineViewOperation
{
    public ShowReplayWinOperation(SimpleMachineView view, bool isReplay = false, int replayCount = 0) : base(view)
    {
        Skippable = true;
        IsReplay = isReplay;
        TotalReplays = replayCount;
    }

    public bool Instant
    {
        get;
        set;
    }

    public bool IsReplay
    {
        get;
        set;
    }

    public int TotalReplays
    {
        get;
        set;
    }

    protected override IEnumerator Process()
    {
        UILogic ui = View.Root.UI;
        double winAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
        double betAmount = View.LastSpinResult.Spin.BetAmount;
        double winRatio = 0;
        if (betAmount > 0)
        {
            // Ratio of win to bet picks the sound; a zero bet leaves it at 0, which plays no
            // sound.
            winRatio = winAmount / betAmount;
        }
        PlayWinSound(winRatio);

        // The win is reset to zero first so the following update rolls up from zero instead of
        // adding to the earlier value.
        if (View.Machine.Config.StickyWinningReset)
        {
            // for the scenario that win dialog or big win animation is called with delta mode
            // we reset the big win ui when showing this ShowReplayWinOperation for not delta mode
            // because the big win animation is to animate the update of big win ui from 0 to max win in paytable of this machine
            ui.CurrentSlotMachineUI.UpdateWin(0.0, false, true);
            ui.CurrentSlotMachineUI.UpdateWin(winAmount, false, Instant);
        }
        else if (IsReplay)
        {
            // The replay shows an equal share of the total, e.g. 300 credits over 2 replays shows
            // 100, rolled up over 2 seconds; the cast assumes a classic machine UI.
            double displayTo = winAmount / (TotalReplays + 1);
            
            if (displayTo <= winAmount)
            {
                ((ClassicMachineSpecificUI)ui.CurrentSlotMachineUI).UpdateWin(displayTo, true, false, 2.0f);
            }
        }
        else
        {
            ui.CurrentSlotMachineUI.UpdateWin(winAmount, IsWinDelta(), Instant);
        }

        // The counter is bumped once in Process and again in OnSkippedOrCompleted when skipped.
        View.CurrentWinDisplay++;
        yield break;
    }

    protected override void OnSkippedOrCompleted()
    {
        // On skip the full award is shown instantly.
        if(WasSkipped) {
            View.Root.UI.CurrentSlotMachineUI.UpdateWin(View.LastSpinResult.Spin.GetCreditsAwarded(), IsWinDelta(), true);
            View.CurrentWinDisplay++;
        }
    }

    private void PlayWinSound(double winRatio)
    {
        if (winRatio == 0)
        {
            return;
        }

        if (View.Machine.Config == null || View.Machine.Config.WinSounds == null)
        {
            return;
        }
        
        foreach (var winSound in View.Machine.Config.WinSounds)
        {
            // The first sound whose range holds the ratio plays; MinWin is inclusive, MaxWin
            // exclusive.
            if (winRatio >= winSound.MinWin && winRatio < winSound.MaxWin)
            {
                View.Root.Sound.Play(winSound.SoundName);
                break;
            }
        }
    }

    /// <summary>
    /// A delta win is used on secondary machines or once a locked reel buff has used more than its
    /// first turn, e.g. 8 of 10 turns left.
    /// </summary>
    private bool IsWinDelta()
    {
        bool isWinDelta = false;
        bool lockedReels = false;
        // Check locked reels stuff for win animation, if buff time left is over 0 we want to use update win animation
        // If all buffs are done being used, then wins should behave normally
        var bm = UserManager.Instance.User.BuffManager.GetLockedReels(View.Machine.Config.Name);
        if (bm.Length > 0)
        {
            foreach (var br in bm)
            {
                if ((br != null) && br.TurnsRemaining < (br.TotalTurns - 1))
                {
                    lockedReels = true;
                }
            }
        }

        if (lockedReels || !View.LastSpinResult.IsPrimaryMachine)
        {
            isWinDelta = true;
        }

        return isWinDelta;
    }
}
