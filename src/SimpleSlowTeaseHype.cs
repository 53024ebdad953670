/*
 * Slow-tease hype: every reel except one stops in order under a lock effect. The remaining reel
 * keeps spinning under an unlocked effect and is slowed in growing steps for about four seconds.
 * It then waits a random extra time before landing and waits for its stop event before the effects
 * are cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SimpleSlowTeaseHype : SimpleHypeEffect
{
    public override IEnumerator Process()
    {
        var lockEffect = GetVFX("lock");
        var unlockedEffect = GetVFX("unlocked");

        // A near-hit hint fixes the teased reel. Otherwise an OrderedLinePayout hint picks the
        // last reel, and if there is no hint any reel from 0 to ReelCount-1 can be picked.
        var randomReel = Rand.Next(SlotConfig.ReelCount);
        if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
        {
            randomReel = Result.HypeHint.NearHit.ReelIndex;
        }
        else if (Result.HypeHint != null && Result.HypeHint.Payout is Engine.OrderedLinePayout)
        {
            randomReel = SlotConfig.ReelCount - 1;
        }

        for (var reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
        {
            if (reelIndex == randomReel) continue;
            View.Reels[reelIndex].StopAt(Result.FinalPositions[reelIndex]);
            AttachVFXToReel(lockEffect, View.Reels[reelIndex]);
            yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
        }

        View.ShowHypeObjects(false);
        AttachVFXToReel(unlockedEffect, View.Reels[randomReel]);

        // The slow interval starts at 1333 ms and is cut by 0.7 each time: 933, 653, 457, 319,
        // 223. Slowdowns therefore land near 1333, 2266, 2919, 3376, 3695 and 3918 ms, about six
        // within the 4000 ms. Each one scales the speed by 0.65, with a floor of 0.2.
        var waitMilliseconds = 4000;
        var slowEveryMs = waitMilliseconds / 3;
        long lastSlow = 0;
        Stopwatch timer = new Stopwatch();
        timer.Start();

        float minSpeed = 0.2f;
        while (timer.ElapsedMilliseconds < waitMilliseconds)
        {
            if (timer.ElapsedMilliseconds - lastSlow >= slowEveryMs)
            {
                lastSlow = timer.ElapsedMilliseconds;
                View.Reels[randomReel].ScaleSpeed(0.65f);
                slowEveryMs = (int)(slowEveryMs * 0.7f); // Slow down
                if (View.Reels[randomReel].VelocityY < minSpeed)
                {
                    View.Reels[randomReel].VelocityY = minSpeed;
                }
            }
            yield return null;
        }

        yield return new WaitForSeconds(Random.Range(0f, 3f));
        timer.Stop();
        timer = null;

        View.Reels[randomReel].StopAt(Result.FinalPositions[randomReel]);
        var waiting = true;
        View.Reels[randomReel].OnReelStopped += (v) => waiting = false;
        while (waiting)
        {
            yield return null;
        }
        // Assigning null removes every OnReelStopped subscriber, including the waiting lambda.
        View.Reels[randomReel].OnReelStopped = null;

        ClearVFX();
        View.ShowHypeObjects(true);
    }
}
