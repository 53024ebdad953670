/*
 * Runs the active bonus-machine modifier's PlayBonusFeature coroutine for the last spin, first
 * logging a playBonusMachineModifier stats event with the feature name. The modifier is found by
 * machine config name and primary-machine flag. With no spin or no modifier, it completes at once.
 */
using System.Collections;
using System.Collections.Generic;

using Engine;

using UnityEngine;

public class PlayBasicFeatureOperation : MachineViewOperation {
	public PlayBasicFeatureOperation(SimpleMachineView view, Engine.Spin lastSpin)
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
			StatsManager.Instance.LogEvent("playBonusMachineModifier", new Dictionary<string, object> {
				{ "FeatureName", featureModifier.FeatureName },
			});

			yield return UnityRunner.Instance.StartCoroutine(featureModifier.PlayBonusFeature(View, LastSpin));
		}

		Complete();
	}
}
