/*
 * First stops every reel on a random losing layout, then shows the UI effect, spins all reels
 * again and lands them on the real result with a landing effect per reel. FindCompleteLossStop
 * supplies the fake first stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class RespinAllHype : HypeEffect
{
    public override IEnumerator BeginHype(SlotMachineView view)
    {
        GameObject landReelEffect = GetVFX("reelland");
        GameObject respinStartEffect = GetVFX("respinstart");
        GameObject uiEffect = GetVFX("UI");

        List<int> lossStop = FindCompleteLossStop();

        float stopTime = SlotConfig.SpinTimeBetweenEachStop;

        // Reels stop one at a time, one stop interval apart.
        for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
        {
            int stopIndex = lossStop[reelIndex];
            view.Reels[reelIndex].CompleteSpinAt(stopIndex);
            yield return new WaitForSeconds(stopTime);
        }

        BaseMachineSpecificUI ui = view.UI.CurrentSlotMachineUI;
        if (ui != null)
        {
            // The UI effect is placed only when the current machine UI has this child path.
            Transform container = ui.transform.Find("Anchor (LowerCenter)/BottomUI");
            if (container != null)
            {
                AttachVFXToParent(uiEffect, container);
            }
        }

        yield return new WaitForSeconds(0.4f);

        AttachMachineVFX(respinStartEffect, view);
        view.StartSpinningAllReels();

        yield return new WaitForSeconds(2.0f);

        for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
        {
            int stopIndex = Result.FinalPositions[reelIndex];
            view.Reels[reelIndex].CompleteSpinAt(stopIndex);

            // The landing effect appears halfway through each reel's interval: with a 0.5-second
            // interval it is attached 0.25 seconds after the stop call.
            yield return new WaitForSeconds(stopTime / 2);
            AttachVFXToReel(landReelEffect, view.Reels[reelIndex]);
            yield return new WaitForSeconds(stopTime / 2);
        }

        yield return new WaitForSeconds(1);
        ClearVFX();
    }

    /// <summary>
    /// Tries up to 100 random stop sets and returns the first with no winnings; if every try wins,
    /// the last random set is returned even though it may win.
    /// </summary>
    private List<int> FindCompleteLossStop()
    {
        int attempts = 0;
        List<int> stops = new List<int>(SlotConfig.ReelCount);
        for (int i = 0; i < SlotConfig.ReelCount; ++i)
        {
            stops.Add(0);
        }

        for (; attempts < 100; ++attempts)
        {
            // Randomize stops
            for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
            {
                stops[reelIndex] = Rand.Next(SlotConfig.Layout[reelIndex].Count);
            }

            var winnings = Machine.GetWinningsForStop(stops);
            if (winnings.Length == 0)
            {
                return stops;
            }
        }

        return stops;
    }
}
