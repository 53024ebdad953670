/*
 * Plays basic-feature anticipation for the primary machine's last spin: the first anticipating
 * result's index goes to the scene's BasicFeatureUI, and its coroutine is awaited. With no spin, a
 * secondary machine, no anticipation or no such UI, it simply completes.
 */
using System.Collections;
using System.Linq;

using Engine;

using UnityEngine;

public class ShowBasicFeatureOperation : MachineViewOperation {
	public ShowBasicFeatureOperation(SimpleMachineView view, Engine.Spin lastSpin)
		: base(view) {
		Skippable = false;
		SkipBlock = true;
		AutoComplete = true;

		LastSpin = lastSpin;
	}

	private Spin LastSpin { get; set; }

	protected override IEnumerator Process() {
		if (LastSpin == null || !View.LastSpinResult.IsPrimaryMachine) {
			Complete();
			yield break;
		}

		if (LastSpin.Result.AnyBasicFeaturesAnticipating) {
			BasicFeatureResult featureResult = LastSpin.Result.BasicFeatureResults.First(f => f.IsAnticipating);
			BasicFeatureUI basicFeatureUI = Object.FindObjectOfType<BasicFeatureUI>();

			if (basicFeatureUI != null) {
				yield return UnityRunner.Instance.StartCoroutine(basicFeatureUI.CoShowAnticipation(featureResult.AnticipationIndex));
			}
		}

		Complete();
	}
}
