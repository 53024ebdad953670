/*
 * Decides whether a spin's win earns a Big, Mega or Ultra win celebration and plays it. The
 * constructor computes the win-to-bet ratio and picks the tier animation and its durations.
 * Process then either runs the EnterBigWin transition with that prefab swapped in, or spawns the
 * prefab and waits out AnimationDuration. Skip ends it early, and OnSkippedOrCompleted starts the
 * credit rollup and destroys the animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Engine;

using JetBrains.Annotations;

using UnityEngine;

public class ShowBigWinOperation : MachineViewOperation {
	public ShowBigWinOperation(SimpleMachineView view, Winning winJackpot = null, double? creditOverrideAmount = null, bool scalingProgAwarded = false, bool skippable = false)
		: base(view) {
		Skippable = skippable;
		SkipBlock = true;
		AutoComplete = false;

		ScalingProgAwarded = scalingProgAwarded;

		// Without a config or a spin nothing is computed, so ShouldShow stays false here.
		if (View.Machine.Config == null || View.LastSpinResult.Spin == null) {
			return;
		}

		CreditsAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
		if (creditOverrideAmount.HasValue) {
			CreditsAmount = creditOverrideAmount.Value;
		}

		if (winJackpot != null) {
			// Progressive wins are excluded from the total win shown in the big win.
			JackpotAmount = winJackpot.Payout.Amount;
			CreditsAmount -= JackpotAmount;
		}

		double bet = View.LastSpinResult.Spin.BetAmount;
		if (bet > 0) {
			// A credit override replaces the award before the jackpot is taken off. Example: 500
			// credits, a 200 jackpot payout and a bet of 10 give CreditsAmount 300 and WinRatio
			// 30; with a bet of 0 the ratio stays 0.
			WinRatio = CreditsAmount / bet;
			CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, View.Machine.Config);
		}

		// A scaling progressive award forces the celebration even below the big win threshold.
		if (!ScalingProgAwarded && WinRatio < View.Machine.Config.BigWinThreshold) {
			return;
		}
		ShouldShow = true;

		// Tiers are tried from highest to lowest. A tier without a prefab falls through to the
		// next, and a positive per-machine duration override replaces the rollup time.
		if (WinRatio >= View.Machine.Config.UltraWinThreshold && View.Root.UltraWinAnimation.Prefab != null) {
			AnimationToUse = View.Root.UltraWinAnimation;
			if (View.Machine.Config.UltraWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.UltraWinDurationOverride;
			}
		}
		else if (WinRatio >= View.Machine.Config.MegaWinThreshold && View.Root.MegaWinAnimation.Prefab != null) {
			AnimationToUse = View.Root.MegaWinAnimation;
			if (View.Machine.Config.MegaWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.MegaWinDurationOverride;
			}
		}
		else if (WinRatio >= View.Machine.Config.BigWinThreshold && View.Root.BigWinAnimation.Prefab != null) {
			// Reduce the Big Win display by X amount, allowing for skippability.
			// Otherwise Big Wins will take much longer than Mega Wins to skip through.
			float BigWinMaxDur = 10.0f;
			UXConfig uXConfig = PlatformConstants.GetConfig<UXConfig>();
			if (uXConfig != null) {
				if (uXConfig.BigWinMaxDuration > 0) {
					BigWinMaxDur = uXConfig.BigWinMaxDuration;
				}
			}

			// The Big Win animation lasts as many seconds as the win ratio, up to the cap: ratio 6
			// with a cap of 10 gives 6 seconds, ratio 30 gives 10.
			if (WinRatio > BigWinMaxDur) {
				View.Root.BigWinAnimation.Duration = BigWinMaxDur;
			}
			else {
				View.Root.BigWinAnimation.Duration = (float)WinRatio;
			}

			AnimationToUse = View.Root.BigWinAnimation;
			// A positive override sets both the rollup time and the animation length, winning over
			// the ratio-based length.
			if (View.Machine.Config.BigWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.BigWinDurationOverride;
				View.Root.BigWinAnimation.Duration = CreditRollupDuration;
			}
		}

		if (AnimationToUse != null) {
			AnimationDuration = AnimationToUse.Duration;
		}

		if ((UnityEngine.Object.FindObjectOfType<MultiplierBasedAudio>()) != null) {
			// A MultiplierBasedAudio in the scene replaces the duration with its time plus two
			// seconds, so a time of 8 gives 10.
			AnimationDuration = (UnityEngine.Object.FindObjectOfType<MultiplierBasedAudio>()).GetTime() + 2;
		}

	}

	public bool ShouldShow { get; private set; }

	public float AnimationDuration { get; private set; }

	// -- CALL THIS FUNCTION WHEN SCALING PROG WINS ARE SCORED TO HAVE BIG WINS RESPECT THEM --
	private void AccountForScalingProgAward(){
		CreditsAmount = View.LastSpinResult.Spin.GetCreditsAwarded();
		CreditsAmount -= JackpotAmount;

		double bet = View.LastSpinResult.Spin.BetAmount;
		if (bet > 0) {
			WinRatio = CreditsAmount / bet;
			CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, View.Machine.Config);
		}

		if (!ScalingProgAwarded && WinRatio < View.Machine.Config.BigWinThreshold) {
			return;
		}
		ShouldShow = true;

		if (WinRatio >= View.Machine.Config.UltraWinThreshold && View.Root.UltraWinAnimation.Prefab != null) {
			AnimationToUse = View.Root.UltraWinAnimation;
			if (View.Machine.Config.UltraWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.UltraWinDurationOverride;
			}
		}
		else if (WinRatio >= View.Machine.Config.MegaWinThreshold && View.Root.MegaWinAnimation.Prefab != null) {
			AnimationToUse = View.Root.MegaWinAnimation;
			if (View.Machine.Config.MegaWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.MegaWinDurationOverride;
			}
		}
		else if (WinRatio >= View.Machine.Config.BigWinThreshold && View.Root.BigWinAnimation.Prefab != null) {
			// Reduce the Big Win display by X amount, allowing for skippability.
			// Otherwise Big Wins will take much longer than Mega Wins to skip through.
			float BigWinMaxDur = 10.0f;
			UXConfig uXConfig = PlatformConstants.GetConfig<UXConfig>();
			if (uXConfig != null)
			{
				if (uXConfig.BigWinMaxDuration > 0)
				{
					BigWinMaxDur = uXConfig.BigWinMaxDuration;
				}
			}

			if (WinRatio > BigWinMaxDur) {
				View.Root.BigWinAnimation.Duration = BigWinMaxDur;
			}
			else {
				View.Root.BigWinAnimation.Duration = (float)WinRatio;
			}

			AnimationToUse = View.Root.BigWinAnimation;
			if (View.Machine.Config.BigWinDurationOverride > 0) {
				CreditRollupDuration = View.Machine.Config.BigWinDurationOverride;
				View.Root.BigWinAnimation.Duration = CreditRollupDuration;
			}
		}

		if (AnimationToUse != null) {
			AnimationDuration = AnimationToUse.Duration;
		}

	}

	/// <summary>
	/// Completion comes from OnTransitionComplete on the transition path, or after the wait loop on
	/// the direct path.
	/// </summary>
	protected override IEnumerator Process() {

		if (ScalingProgAwarded) {
			AccountForScalingProgAward();
		}

		if (!ShouldShow) {
			Complete();
			yield break;
		}

		// With ShouldShow set but no usable animation, this completes without showing anything.
		if (AnimationToUse == null) {
			Complete();
			yield break;
		}

		View.Root.ResetMusicIdle();

		if (!View.DisableBigWinMusicFade) {
			View.Root.MuteCurrentMusic();
			// The fade-in is called with 2 and AnimationDuration minus 1.5, e.g. 8.5 for a
			// 10-second animation.
			View.Root.StartFadeInCurrentMusic(2f, AnimationDuration - 1.5f);
		}

		// The found transition is edited in place: each swappable step gets the chosen prefab, the
		// view as parent and AnimationDuration. Its spawned instance is captured for Skip, the
		// credit counter and cleanup.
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
						TrySetCreditTarget(t.SpawnedInstance);
						AnimationInstance = t.SpawnedInstance;
					}
				};
			}

			TransitionToUse.OnComplete += OnTransitionComplete;
			TransitionToUse.Trigger(true);
		}
		else {
			// The direct path polls each frame until EndAnimationTime, which Skip can pull forward
			// to one second from now.
			AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);
			TrySetCreditTarget(AnimationInstance);

			if (AnimationDuration > 0) {
				EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(AnimationDuration);

				while (DateTime.Now < EndAnimationTime) {
					yield return null;
				}
			}

			Complete();
		}
	}

	/// <summary>
	/// Acts once, and only after an animation instance exists. It always returns false and ends the
	/// operation through the shortened wait or DelayedSkip.
	/// </summary>
	public override bool Skip() {
		if (IsSkipped || AnimationInstance == null) {
			return false;
		}

		IsSkipped = true;

		EndAnimationTime = DateTime.Now + TimeSpan.FromSeconds(1);

		if (TransitionToUse != null) {
			UXConfig uXConfig = PlatformConstants.GetConfig<UXConfig>();
			if (uXConfig != null) {
				if (uXConfig.UnskippableBigWins) {
					// With UnskippableBigWins the transition is skipped only after the full
					// animation duration; otherwise, or without a UX config, after one second.
					UnityRunner.Instance.StartCoroutine(DelayedSkip(AnimationDuration));
				}
				else {
					UnityRunner.Instance.StartCoroutine(DelayedSkip(1f));
				}
			}
			else {
				UnityRunner.Instance.StartCoroutine(DelayedSkip(1f));
			}
		}

		return false;
	}

	private IEnumerator DelayedSkip(float seconds) {
		// A skippable operation completes before the wait; the transition is skipped afterwards
		// only if TransitionToUse is still set.
		if (Skippable) {
			Complete();
		}

		yield return new WaitForSeconds(seconds);

		if (TransitionToUse != null) {
			TransitionToUse.Skip();
		}
	}

	protected override void OnSkippedOrCompleted() {
		View.Root.ResetMusicIdle();

		// The rollup uses CreditsAmount, which excludes any jackpot payout.
		View.Root.UI.CurrentSlotMachineUI.StartUpdateCreditsAnimations(CreditsAmount, View.IsSecondaryMachine());

		TransitionToUse = null;

		if (AnimationInstance == null) {
			return;
		}

		UnityEngine.Object.Destroy(AnimationInstance);
		AnimationInstance = null;
	}

	private UnityEngine.GameObject AnimationInstance { get; set; }

	[CanBeNull]
	private SimpleTransition TransitionToUse { get; set; }

	[CanBeNull]
	public SimpleMachineRoot.WinAnimation AnimationToUse;

	private double WinRatio { get; set; }

	private bool IsSkipped { get; set; }

	private DateTime EndAnimationTime { get; set; }

	private float CreditRollupDuration { get; set; }

	private double CreditsAmount { get; set; }

	private bool ScalingProgAwarded { get; set; }

	/// <summary>
	/// Kept so a recomputation can subtract the jackpot again; 0 when none was passed.
	/// </summary>
	private double JackpotAmount { get; set; }

	private void OnTransitionComplete() {
		if (!View.DisableBigWinMusicFade) {
			View.Root.StartFadeMusic();
		}

		if (TransitionToUse != null) {
			TransitionToUse.OnComplete -= OnTransitionComplete;
		}

		Complete();
	}

	private void TrySetCreditTarget(GameObject instance) {
		CreditAmountTarget creditTarget = instance.GetComponentInChildren<CreditAmountTarget>();
		double ratio = CreditsAmount / View.LastSpinResult.Spin.BetAmount;
		// The rollup time is requested with false as the third argument; a result of about 0 falls
		// back to 60 percent of the animation duration, e.g. 6 seconds for 10.
		float duration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(ratio, View.Machine.Config, false);
		if (Mathf.Approximately(duration, 0)) {
			duration = AnimationToUse.Duration * .6f;
		}

		if (creditTarget != null) {
			creditTarget.Increment(CreditsAmount, false, duration);
		}
	}
}
