/*
 * Speeds up the reels, alternating between two behaviours, and keeps them spinning for four
 * seconds. It then lands each reel on the real result with a landing effect, one stop interval
 * apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuperSpinHype : HypeEffect
{
    public override IEnumerator BeginHype(SlotMachineView view)
    {
        GameObject startEffect = GetVFX("onstart");
        GameObject reelStartEffect = GetVFX("reelonstart");
        GameObject landReelEffect = GetVFX("reelland");

        if (startEffect != null)
        {
            AttachMachineVFX(startEffect, view);
        }    

        for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
        {
            // Odd-indexed reels are cancelled and restarted at speed 20, while even ones are
            // raised to 40: with five reels, 1 and 3 run slower than 0, 2 and 4.
            if ((reelIndex % 2) == 1)
            {
                view.Reels[reelIndex].CancelSpinAnimation();
                view.Reels[reelIndex].StartSpin(20.0f, false);
                view.Reels[reelIndex].ChangeReelSpeeds(20);
            }
            else
            {
                view.Reels[reelIndex].ChangeReelSpeeds(40);
            }

            AttachVFXToReel(reelStartEffect, view.Reels[reelIndex]);
        }

        yield return new WaitForSeconds(4);

        float stopTime = SlotConfig.SpinTimeBetweenEachStop;

        for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
        {
            view.Reels[reelIndex].CompleteSpinAt(Result.FinalPositions[reelIndex]);
            AttachVFXToReel(landReelEffect, view.Reels[reelIndex]);
            yield return new WaitForSeconds(stopTime);
        }

        ClearVFX();
    }
}
