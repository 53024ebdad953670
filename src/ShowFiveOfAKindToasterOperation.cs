/*
 * Decides after a spin whether any line win shows its symbol on five or more reels and, if so,
 * shows the five-of-a-kind toaster. Process does the check synchronously, completes, then yields
 * one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SlotMachineLogic;
using Engine;
using UnityEngine;

public class ShowFiveOfAKindToasterOperation : MachineViewOperation
{
    public ShowFiveOfAKindToasterOperation(SimpleMachineView view) : base(view)
    {
        this.Skippable = false;
    }

    protected override IEnumerator Process()
    {
        TryShowToaster();
        Complete();
        yield return null;
    }

    private void TryShowToaster()
    {
        bool showToaster = false;
        // Progressive jackpot wins are passed over, as are wins without a payout or symbol and
        // scatter payouts, whose type is compared in lowercase.
        List<Winning> winnings = View.Root.LastSpinResult.Spin.Result.Winnings;

        if (winnings.Count > 0)
        {
            foreach (Winning win in winnings)
            {
                if (win is WinningProgressiveJackpot)
                    continue;

                if (win.Payout == null || win.Payout.Type.ToLower() == "scatter" || win.Payout.Symbol == null)
                {
                    continue;
                }

                var winningSymbol = win.Payout.Symbol.Name.ToLower();
                var matchCount = 0;

                // Only the first Reels.Count entries of WinningSymbolsWithPosition are compared,
                // one per reel index, by lowercase name. If the list is shorter than the reel
                // count, the win counts zero matches. With five reels all showing the payout
                // symbol, matchCount reaches 5.
                if (View.WinningSymbolsWithPosition.Count >= View.Reels.Count)
                {
                    for (int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
                    {
                        if (View.WinningSymbolsWithPosition[reelIndex].Symbol.Name.ToLower() == winningSymbol)
                        {
                            matchCount++;
                        }
                    }
                }

                if (matchCount >= 5)
                {
                    showToaster = true;
                }
            }
        }

        if (showToaster)
        {
            // The toaster slides in for 0.5 seconds, stays 3 and leaves in 0.5, 4 seconds in all,
            // moving between the fixed start and end positions.
            var toaster = new ToasterConfig()
            {
                AnimateInTimeInSec = 0.5f,
                AnimateStayOnTimeInSec = 3f,
                AnimateOutTimeInSec = 0.5f,
                StartPosition = new Vector3(232f, 75f, -21f),
                EndPosition = new Vector3(232f, -100f, -21f)
            };

            View.Root.UI.ShowFiveOfAKindToaster(toaster);
        }
    }

}
