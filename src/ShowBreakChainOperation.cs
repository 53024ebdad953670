/*
 * Plays the chain-breaking animation for the last spin. Chain positions come from the spin's
 * ChainsDisplayMechanic, and the symbol under each chain comes from the
 * BreakingChainsSlotFeature's layout grid. The animation comes from the view's
 * ChainsMachineFeatureView. The operation waits until every break has called back, then completes.
 */
using System.Collections;
using System.Linq;
using Engine;
using UnityEngine;

public class ShowBreakChainOperation : MachineViewOperation {
    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="view">Machine.</param>
    public ShowBreakChainOperation(SimpleMachineView view) : base(view) {
        Skippable = false;
    }

    /// <summary>
    /// Operation logic.
    /// </summary>
    protected override IEnumerator Process() {
        // Get info from last spin
        var chainMechanic =
            View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(m => m is ChainsDisplayMechanic) as
            ChainsDisplayMechanic;
        if (chainMechanic == null || chainMechanic.ChainsToBreak == null) {
            yield break;
        }

        // Get info from the feature before spin
        var chainFeature = View.Machine.GetFeature<BreakingChainsSlotFeature>();
        if (chainFeature == null || chainFeature.ChainState == null) {
            yield break;
        }

        ChainLayout chainState = chainFeature.ChainState;

        // Get animated icons info
        var chainsFeature = View.GetComponent<ChainsMachineFeatureView>();
        if (chainsFeature == null) {
            Debug.LogError("Machine supports ChainsMachineFeature but machine doesnt have script attached to the view");
            yield break;
        }

        // Break chains
        int chainsToBreak = chainMechanic.ChainsToBreak.Count;
        if (chainsToBreak > 0) {
            chainsFeature.PlayBreakChainAudio();
        }

        foreach (Point2 p in chainMechanic.ChainsToBreak) {
            // Coordinates are truncated to ints, and the grid is indexed x first, then y.
            int x = (int) p.x;
            int y = (int) p.y;

            int previousSymbolId = chainState.Grid[x][y];
            chainsFeature.BreakChain(x, y, previousSymbolId, () => chainsToBreak--);
        }

        while (chainsToBreak > 0) {
            yield return null;
        }

        Complete();
    }
}
