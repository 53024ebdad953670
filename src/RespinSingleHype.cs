/*
 * Shows a near miss. All reels stop on the real result except one, which first lands on a fake
 * stop that pays no more than the real one. The other reels then get lock effects and the chosen
 * reel an unlocked effect, and that reel spins alone for two seconds before landing on its real
 * position. FindWorseReelStop picks the reel and stop, starting from the reel named by the
 * result's hype hint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class RespinSingleHype : HypeEffect
{
    public override IEnumerator BeginHype(SlotMachineView view)
    {
        GameObject lockEffect = GetVFX("lock");
        GameObject unlockedEffect = GetVFX("unlocked");

        int respinReelIndex = -1;
        int fakeReelStop = -1;

        int hintReelIndex = -1;
        // A near-hit hint names its reel and an ordered line payout hint points at the last reel;
        // without a hint the search starts on a random reel.
        if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
        {
            hintReelIndex = Result.HypeHint.NearHit.ReelIndex;
        }
        else if (Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout)
        {
            hintReelIndex = SlotConfig.ReelCount - 1;
        }

        // If no reel has a suitable fake stop, the effect ends without moving any reels.
        if (!FindWorseReelStop(out respinReelIndex, out fakeReelStop, hintReelIndex))
        {
            yield break;
        }

        float stopTime = SlotConfig.SpinTimeBetweenEachStop;

        for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; ++reelIndex)
        {
            int stopIndex = Result.FinalPositions[reelIndex];
            if (reelIndex == respinReelIndex)
            {
                stopIndex = fakeReelStop;
            }

            view.Reels[reelIndex].CompleteSpinAt(stopIndex);
            yield return new WaitForSeconds(stopTime);
        }

        yield return new WaitForSeconds(0.3f);

        for (int stopIndex = 0; stopIndex < SlotConfig.ReelCount; ++stopIndex)
        {
            if (lockEffect != null && stopIndex != respinReelIndex)
            {
                AttachVFXToReel(lockEffect, view.Reels[stopIndex]);
            }
            else if (unlockedEffect != null && stopIndex == respinReelIndex)
            {
                AttachVFXToReel(unlockedEffect, view.Reels[stopIndex]);
            }
        }

        view.Reels[respinReelIndex].StartSpin();
        view.Reels[respinReelIndex].ChangeReelSpeeds(40);

        yield return new WaitForSeconds(2);
        view.Reels[respinReelIndex].CompleteSpinAt(Result.FinalPositions[respinReelIndex]);

        // Waits for the reel's completion event before clearing effects, so the lock effects stay
        // until the real stop has landed.
        bool waiting = true;
        view.Reels[respinReelIndex].OnSpinCompleted += delegate { waiting = false; };
        while (waiting)
        {
            yield return null;
        }

        ClearVFX();
    }

    /// <summary>
    /// Walks every reel once, starting at the hint reel or a random one and wrapping: starting at 3
    /// of 5 reels visits 3, 4, 0, 1, 2. On each reel it walks the stops from a random blank stop,
    /// or from a random stop if the reel has no blanks, and skips the real stop. When the spin is
    /// not a hit, any stop that wins is rejected; otherwise the first stop whose best credit payout
    /// is at most the real one is returned.
    /// </summary>
    private bool FindWorseReelStop(out int reelIndex, out int stopIndex, int hintReelIndex = -1)
    {
        reelIndex = -1;
        stopIndex = -1;

        double bestPayoutAmount = GetHighestPayoutAmount(Machine.GetWinningsForStop(Result.FinalPositions));

        int startReel = Rand.Next(SlotConfig.Layout.Count);
        if (hintReelIndex >= 0)
        {
            startReel = hintReelIndex;
        }

        for (int i = 0; i < SlotConfig.Layout.Count; ++i)
        {
            int currReel = (startReel + i) % SlotConfig.Layout.Count;
            var layout = SlotConfig.Layout[currReel];

            // Only the reel under test differs from the real result; the other reels keep their
            // final positions.
            var newStops = new List<int>(Result.FinalPositions);
            var blanks = new List<int>();
            for (int j = 0; j < layout.Count; ++j)
            {
                if (layout[j].Symbol.Name == "Blank")
                {
                    blanks.Add(j);
                }
            }

            int startStop = Rand.Next(layout.Count);
            if (blanks.Count > 0)
            {
                startStop = blanks[Rand.Next(blanks.Count)];
            }

            for (int j = 0; j < layout.Count; ++j)
            {
                int currStop = (startStop + j) % layout.Count;
                if (currStop == Result.FinalPositions[currReel])
                {
                    continue;
                }

                newStops[currReel] = currStop;
                var newWinnings = Machine.GetWinningsForStop(newStops);
                if (!IsHit && newWinnings.Length > 0)
                {
                    continue;
                }

                var payout = GetHighestPayoutAmount(newWinnings);
                if (payout <= bestPayoutAmount)
                {
                    reelIndex = currReel;
                    stopIndex = currStop;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the largest credit payout at a scale of 1.0 and ignores non-credit payouts; no
    /// winnings, or only non-credit ones, give 0.
    /// </summary>
    private double GetHighestPayoutAmount(Winning[] winnings)
    {
        if (winnings.Length == 0)
        {
            return 0;
        }

        double payoutAmount = 0;
        User user = UserManager.Instance.User;
        foreach (var win in winnings)
        {
            if (!win.Payout.IsCredits)
            {
                continue;
            }

            double currPayoutAmount = win.Payout.GetScaledPayout(1.0, user, win.Multiplier, null).Count;
            if (currPayoutAmount > payoutAmount)
            {
                payoutAmount = currPayoutAmount;
            }
        }

        return payoutAmount;
    }
}
