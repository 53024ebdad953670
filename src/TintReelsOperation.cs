/*
 * Tints reel symbols in a single step. With a Mask, only the symbols the view selects through it
 * get TintColor; without one, every reel is tinted in full. The coroutine ends at once with no
 * wait.
 */
using Engine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TintReelsOperation : MachineViewOperation
{
    public TintReelsOperation(SimpleMachineView view, Color color)
        : base(view)
    {
        TintColor = color;
    }

    /// <summary>
    /// Set after construction and before the operation runs; if left null, all reels are tinted.
    /// </summary>
    public MachineMask Mask { get; set; }
    private Color TintColor { get; set; }

    protected override IEnumerator Process()
    {
        if (Mask != null)
        {
            View.MaskSymbols(Mask, delegate(SimpleSymbol s) { s.SetTint(TintColor); });
        }
        else
        {
            for (int reelIndex = 0; reelIndex < View.Reels.Count; reelIndex++)
            {
                View.Reels[reelIndex].SetSymbolTint(TintColor);
            }
        }
        yield break;
    }
}
