/*
 * Runs the active bonus-machine modifier's LoseBonusFeature coroutine for the last spin and
 * completes once it finishes. The modifier is looked up by machine config name and the
 * primary-machine flag. With no spin or no active modifier, the operation completes without doing
 * anything.
 */
using System.Collections;

using Engine;

using UnityEngine;

public class LoseBasicFeatureOperation : MachineViewOperation {
    public LoseBasicFeatureOperation(SimpleMachineView view, Spin lastSpin)
        : base(view) {
        Skippable = false;
        SkipBlock = true;
        AutoComplete = true;

        LastSpin = lastSpin;
    }

    private Spin LastSpin { get; set; }

    protected override IEnumerator Process() {
        if (LastSpin == null) {
            Complete();
            yield break;
        }

        BaseBonusFeatureModifier featureModifier = GameEventManager.Instance.GetActiveBonusMachineEvent(View.Machine.Config.Name,
            View.LastSpinResult.IsPrimaryMachine);

        if (featureModifier != null) {
            yield return UnityRunner.Instance.StartCoroutine(featureModifier.LoseBonusFeature(View, LastSpin));
        }

        Complete();
    }
}
