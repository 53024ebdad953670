/*
 * Super-anticipation hype: reels stop one after another under a lock effect. The last reel gets an
 * unlocked effect and an extra 3-second hold before it stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleSuperAnticipation : SimpleHypeEffect
{
    public override IEnumerator Process()
    {
        View.ShowHypeObjects(false);
        GameObject lockEffect = GetVFX("lock");
        GameObject unlockedEffect = GetVFX("unlocked");

        for (var reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
        {
            // The hold comes before StopAt, so the last reel keeps spinning for those 3 seconds.
            if (reelIndex == SlotConfig.ReelCount - 1)
            {
                AttachVFXToReel(unlockedEffect, View.Reels[reelIndex]);
                yield return new WaitForSeconds(3f);
            }
            else
            {
                AttachVFXToReel(lockEffect, View.Reels[reelIndex]);
            }

            View.Reels[reelIndex].StopAt(Result.FinalPositions[reelIndex]);

            yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
        }

        ClearVFX();
        View.ShowHypeObjects(true);
    }
}
