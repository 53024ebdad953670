/*
 * Plays the bonus win celebration for a given credit amount when its ratio to the bet reaches the
 * big win threshold. The constructor decides whether to show it and for how long. Process runs the
 * EnterBigWin transition with BonusWinAnimation swapped into its swappable steps, or spawns the
 * animation directly and waits. OnSkippedOrCompleted starts the credit rollup and destroys the
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Engine;

using UnityEngine;

public class ShowBonusWinOperation : MachineViewOperation {
	public ShowBonusWinOperation(SimpleMachineView view, double creditAmount)
		: base(view) {
		Skippable = false;
		SkipBlock = true;
		AutoComplete = false;
		CreditAmount = creditAmount;

		if (View.Machine.Config != null && View.LastSpinResult.Spin != null) {
			double bet = View.LastSpinResult.Spin.BetAmount;
			if (bet > 0) {
				// Example: 400 credits on a bet of 10 give ratio 40. With a bet of 0 the ratio
				// stays 0, so it shows only if the threshold is 0 or below.
				WinRatio = creditAmount / bet;
				CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, view.Machine.Config);
			}

			if (WinRatio >= View.Machine.Config.BigWinThreshold) {
				ShouldShow = true;
				AnimationToUse = View.Root.BonusWinAnimation;
				if (AnimationToUse != null) {
					// The animation runs one second past the rollup, e.g. 5 seconds for a 4-second
					// rollup; without a rollup time it keeps its own duration.
					AnimationDuration = CreditRollupDuration > 0 ? CreditRollupDuration + 1 : AnimationToUse.Duration;
				}
			}
		}
	}

	public bool ShouldShow { get; private set; }

	private double WinRatio { get; set; }

	private GameObject AnimationInstance { get; set; }

	private bool IsSkipped { get; set; }

	public float AnimationDuration { get; private set; }

	private DateTime EndAnimationTime { get; set; }

	private float CreditRollupDuration { get; set; }

	protected override IEnumerator Process() {
		if (!ShouldShow) {
			Complete();
			yield break;
		}

		if (AnimationToUse != null) {
			TransitionToUse = View.Root.FindTransition("EnterBigWin");
			if (TransitionToUse != null) {
				// Select the operations that spawn animations
				IEnumerable<SimpleTransition.TransitionStep> swappableOperations = TransitionToUse.Steps.Where(s => s.Swappable);

				// Replace the spawned animations on the operations
				foreach (SimpleTransition.TransitionStep operation in swappableOperations) {
					operation.PrefabToSpawn = new[] { AnimationToUse.Prefab };
					operation.Parent = View.transform;
					operation.DurationSeconds = AnimationDuration;

					operation.OnExecute += t => {
						if (t.SpawnedInstance != null) {
							// The spawned instance is kept so Skip can act and
							// OnSkippedOrCompleted can destroy it.
							AnimationInstance = t.SpawnedInstance;
						}
					};
				}

				// Completion comes from OnTransitionComplete, which unsubscribes itself before
				// completing.
				TransitionToUse.OnComplete += OnTransitionComplete;
				TransitionToUse.Trigger();
			}
			else {
				AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);

				if (AnimationDuration > 0) {
					EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(AnimationDuration);

					while (DateTime.Now < EndAnimationTime) {
						yield return null;
					}
				}

				Complete();
			}
		}
	}

	/// <summary>
	/// Acts once, and only after an instance exists, always returning false. The direct-path wait
	/// ends within a second, and the transition is skipped one second later.
	/// </summary>
	public override bool Skip() {
		if (!IsSkipped && AnimationInstance != null) {
			IsSkipped = true;
			EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(1);

			if (TransitionToUse != null) {
				UnityRunner.Instance.StartCoroutine(DelayedSkip(1f));
			}
		}

		return false;
	}

	private IEnumerator DelayedSkip(float seconds) {
		yield return new WaitForSeconds(seconds);

		if (TransitionToUse != null) {
			TransitionToUse.Skip();
		}
	}

	protected override void OnSkippedOrCompleted() {
		View.Root.ResetMusicIdle();


		// The rollup uses the full amount given to the constructor.
		View.Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(CreditAmount, View.IsSecondaryMachine());

		TransitionToUse = null;

		if (AnimationInstance != null) {
			UnityEngine.Object.Destroy(AnimationInstance);
			AnimationInstance = null;
		}
	}

	private SimpleTransition TransitionToUse { get; set; }

	private readonly SimpleMachineRoot.WinAnimation AnimationToUse;
	private double CreditAmount;

	private void OnTransitionComplete() {
		if (TransitionToUse != null) {
			TransitionToUse.OnComplete -= OnTransitionComplete;
		}

		Complete();
	}
}
