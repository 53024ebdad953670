/*
 * Activates all visible symbols on every reel of the view in a single step, then completes
 * immediately.
 */
using System.Collections;

public class SetAllSymbolsVisibleOperation : MachineViewOperation {
	public SetAllSymbolsVisibleOperation(SimpleMachineView view)
		: base(view) {
		Skippable = false;
	}

	protected override IEnumerator Process() {
		foreach (SimpleReelView reel in View.Reels) {
			reel.SetAllVisibleSymbolsActive(true);
		}

		Complete();
		yield break;
	}
}
