/*
 * Updates the displayed credits to the user's balance after a spin, unless a basic feature was
 * hit. A positive manual time uses a timed update with SpecificAmount when that is positive, else
 * the balance. Otherwise the regular update runs, instantly under turbo spin.
 */
using System.Collections;

using Engine;

using UnityEngine;

public class ShowCreditsOperation : MachineViewOperation {
	public ShowCreditsOperation(SimpleMachineView view, float manualTime = 0, double specificAmount = 0)
		: base(view) {
		if (UserManager.Instance.User.TurboSpin) {
			Instant = true;
		}

		Skippable = true;

		ManualTime = manualTime;

		SpecificAmount = specificAmount;
	}

	public bool Instant { get; set; }

	private float ManualTime { get; set; }

	private double SpecificAmount { get; set; }

	protected override IEnumerator Process() {
		if (View.LastSpinResult.Spin.Result.AnyBasicFeaturesHit) {
			yield break;
		}

		if (ManualTime > 0) {
			View.Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(SpecificAmount > 0 ? SpecificAmount : UserManager.Instance.User.Credits, ManualTime, false);
		}
		else {
			View.Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, Instant, false);
		}
	}
}
