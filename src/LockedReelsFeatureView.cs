/*
 * Runs the locked-reels feature's visuals and audio on a slot machine. Start waits for the machine
 * view to initialise and checks that the engine feature and its config exist, and deactivates the
 * machine object if they don't. HandleLockedReelsTrigger reads the first active LockedReelBuff and
 * uses its turn counts to do one of three things: enter the feature (trigger VFX, music crossfade,
 * enter sound, multiplier text, forced autospin), show a per-spin win, or end it. Credit wins
 * build up in CurrentTotalCreditWins across the feature, and ShowCompleteVFX uses that total to
 * choose between a big-win operation and a plain win-label update. The Spawned* fields hold the
 * live VFX instances, which DestroyAllVFX tears down.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// View component for locked reels feature.
/// Drives the VFX, audio and multiplier animation when reel locks are triggered.
/// </summary>
public class LockedReelsFeatureView : MonoBehaviour {
	public GameObject VFXOnTrigger;

	public GameObject VFXOnWin;

	public GameObject VFXOnComplete;

	public GameObject VFXFirstMultiplierReplacement;

	/// <summary>
	/// Seconds the trigger sequence waits before it clears TriggerVFXStarted and sets
	/// VFXTriggerComplete.
	/// </summary>
	public float DelayBeforeFirstRespin;

	/// <summary>
	/// Position that CompleteEndVFXEarly jumps LockedReelsBigWinSequence to when a non-zero
	/// EndingTotal still has to roll up.
	/// </summary>
	public float EndBigWinRollUpTime;

	public bool ShouldDestroyTriggerVFXBeforeRespin;

	public bool DisableAnticipationDuringRespin;

	/// <summary>
	/// When this is set and the engine reports LockedReelResult.OnSpinEnd, ShowWin skips the win
	/// VFX and the multiplier update for that spin.
	/// </summary>
	public bool DisableLastSpinWinPrefabFromShowing;
	[Header("Feature Audio")]
	public bool DisableDefaultReelSpinSoundDuringRespin;

	public AudioClip FeatureMusic;
	public AudioMixerGroup MusicMixerGroup;

	public AudioClip FeatureEnterSound;
	public AudioMixerGroup EnterMixerGroup;

	public AudioClip FeatureExitSound;
	public AudioMixerGroup ExitMixerGroup;

	/// <summary>
	/// Played in list order, one clip per feature spin that still has turns left, wrapping back to
	/// the first clip.
	/// </summary>
	public List<AudioClip> WinningStreakAudio;
	public AudioMixerGroup StreakAudioMixer;

	public float CrossFadeTime;

	private const float SCALE_ZOOM_SPEED = 0.2f;

	[Header("Multiplier Animation Timing")]
	public float AniScaleUpTime;
	public float AniDelayTime;
	public float AniScaleDownTime;
	public float AniDisplaySparkTime;

	/// <summary>
	/// Applied to x and y only, so a text scale of (1,1,1) grows to (4,4,1) at the peak of the
	/// animation.
	/// </summary>
	private const float MULTIPLIER_ANIMATION_SCALE_AMOUNT = 4;

	public bool AutoSpinStartState { get; set; }

	/// <summary>
	/// Sum of credit awards from every feature spin, the trigger spin included. It is zeroed after
	/// the completion display or an early completion.
	/// </summary>
	public double CurrentTotalCreditWins { get; private set; }

	//machine feature reference
	public LockedReelsFeature MachineFeature { get; set; }

	public bool VFXTriggerComplete { get; set; }

	public bool TriggerVFXStarted { get; set; }


	private GameObject SpawnedVFX { get; set; }
	private GameObject SpawnedWinVFX { get; set; }
	private GameObject SpawnedCompleteVFX { get; set; }
	private GameObject SpawnedFirstMultiplierReplacementVFX { get; set; }
	
	SimpleMachineView MachineView { get; set; }

	/// <summary>
	/// Set to zero on trigger. A non-zero value sends CompleteEndVFXEarly down the roll-up path.
	/// </summary>
	double EndingTotal { get; set; }

	/// <summary>
	/// CompleteEndVFXEarly does nothing unless this and SpawnedCompleteVFX are both non-null.
	/// </summary>
	Sequence LockedReelsBigWinSequence { get; set; }

	tk2dTextMesh MultiplierText { get; set; }

	/// <summary>
	/// Index into WinningStreakAudio, reset to zero by InitOnce.
	/// </summary>
	int StreakAudioIndex { get; set; }

	// Use this for initialization
	void Start() {
		MachineView = GetComponent<SimpleMachineView>();
		// If the load check fails, the whole machine game object is deactivated, not just this
		// component.
		MachineView.SubscribeToInit(() => {
			if (IsFeatureProperlyLoaded()) {
				InitOnce();
			} else {
				MachineView.gameObject.SetActive(false);
			}
		});
	}

	// actual functionality occurs here
	public void HandleLockedReelsTrigger() {
		// Keeps only locked-reel buffs that apply to this machine's name and bet resource.
		List<Buff> buffs = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(MachineView.Machine.Config.Name, MachineView.Machine.Config.BetResource).Where(b => b is LockedReelBuff).ToList();

		// The spin's award is added only when at least one winning pays credits.
		if (MachineView.LastSpinResult.Spin.Result.Winnings.FirstOrDefault(win => win.Payout.IsCredits) != null) {
			CurrentTotalCreditWins += MachineView.LastSpinResult.Spin.GetCreditsAwarded();
		}

		foreach (Buff triggerBuff in buffs) {
			LockedReelBuff buff = (LockedReelBuff)triggerBuff;
			//displays the first set of locked reels until they have spun
			if (buff.TotalTurns == buff.TurnsRemaining && buff.TurnsRemaining != 0) {
				// A buff whose remaining turns still equal its total, e.g. 5 of 5, is on its
				// trigger spin.
				StartTriggerVFXSequence();
				ResetWinGUI();
				EndingTotal = 0;
				TransitionToFeatureMusic();
				PlayFeatureEnterSound();
				InitMultiplierText();
				// Bet buttons stay disabled and autospin is forced until the buff reaches zero
				// turns, when both are restored below.
				MachineView.Root.UI.CurrentSlotMachineUI.SetBetButtonStates(false);

				MachineView.Root.EnableForceAutospin();
			} else if (buff.TurnsRemaining != 0) {
				// Later spins with turns left, e.g. 3 of 5, show the per-spin win.
				ShowWin();
			}

			//when locked reels are not displaying, turn off the active buff
			if (buff.TurnsRemaining == 0) {
				// Reached when the buff has no turns left. A buff with zero total turns also comes
				// here without ever passing through the entry branch.
				TransitionBackToBaseMachineMusic();

				//revert the credit label to the actual credits the user has
				MachineView.Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false);
				MachineView.Root.UI.CurrentSlotMachineUI.SetBetButtonStates(true);
				MachineView.Root.DisableForceAutospin();
				// Must run before anything resets CurrentTotalCreditWins, because it reads the
				// total to pick the ending display.
				ShowCompleteVFX();

				//if we "enabled" autospin with force autospin, need to stop it here
				if (!AutoSpinStartState) {
					MachineView.Root.StopAutospin();
				}
			} else 
				PlayWinningStreakAudio();
			
			//only the first locked reel buff is handled
			break;
		}
	}

	/// <summary>
	/// Skips ahead through the ending. With no EndingTotal it removes the completion VFX and
	/// finishes the sequence. Otherwise it jumps the sequence to the roll-up end and sets the
	/// on-screen counter to the final amount.
	/// </summary>
	public void CompleteEndVFXEarly() {
		if (LockedReelsBigWinSequence != null && SpawnedCompleteVFX != null) {
			if (EndingTotal == 0) {
				DestroyVFX(SpawnedCompleteVFX);
				if (LockedReelsBigWinSequence != null) {
					LockedReelsBigWinSequence.Complete();
				}
			} else {
				LockedReelsBigWinSequence.GoToAndPlay(EndBigWinRollUpTime);
				CreditAmountTarget amountTarget = SpawnedCompleteVFX.GetComponentInChildren<CreditAmountTarget>();
				if (amountTarget != null) {
					amountTarget.SetAmount(EndingTotal);
					amountTarget.Increment(EndingTotal, false, 0.01f);
					amountTarget.CleanSound();
					// The totals are cleared only when the completion VFX holds a
					// CreditAmountTarget.
					CurrentTotalCreditWins = 0;
					EndingTotal = 0;
				}
			}
		}
	}

	/// <summary>
	/// Acts only on spins with a credit payout. The previous win VFX is destroyed first so that
	/// only one exists at a time.
	/// </summary>
	void ShowWin() {
		if (MachineView.LastSpinResult.Spin.Result.Winnings.FirstOrDefault(win => win.Payout.IsCredits) != null) {
			DestroyVFX(SpawnedWinVFX);
			if (MachineFeature.LockedReelResult.OnSpinEnd && DisableLastSpinWinPrefabFromShowing) {
				Debug.LogWarning("skipping ShowWinVFX due to prefab override");
			}
			else {
				// Invoke looks the method up by its name string, so renaming ShowWinVFX stops the
				// delayed spawn without any compile error.
				Invoke("ShowWinVFX", AniDisplaySparkTime);
				UpdateMultiplierText();
				UpdateMultiplierAnimation();
			}
		}
		// The first-multiplier replacement is removed on every later spin with turns left, so it
		// is visible only until the first respin result.
		DestroyVFX(SpawnedFirstMultiplierReplacementVFX);
	}

	void InitOnce() {
		if (VFXOnTrigger == null) {
			Debug.LogWarning("No VFXOnTrigger linked for locked reels.  Is this intended?");
		}
		StreakAudioIndex = 0;
	}

	void PlayWinningStreakAudio() {
		if (WinningStreakAudio != null && WinningStreakAudio.Count > 0) {
			// The mixer group is assigned to the source after PlayUnique returns it.
			AudioSource streakAudio = SlotsAudioManager.Instance.PlayUnique(WinningStreakAudio[StreakAudioIndex]);

			if (StreakAudioMixer != null) {
				streakAudio.outputAudioMixerGroup = StreakAudioMixer;
			}

			// With three clips the order is 0, 1, 2, 0, and so on.
			StreakAudioIndex++;
			if (StreakAudioIndex >= WinningStreakAudio.Count) {
				StreakAudioIndex = 0;
			}
		}
	}

	void InitMultiplierText() {
		if (SpawnedVFX != null) {
			// MultiplierText is looked up only when the trigger VFX exists. UpdateMultiplierText
			// and UpdateMultiplierAnimation do nothing while it is null.
			MultiplierText = SpawnedVFX.GetComponentInChildren<tk2dTextMesh>();
			if (MultiplierText != null) {
				MultiplierText.text = "x" + MachineFeature.CurrentMultiplier;
				if (VFXFirstMultiplierReplacement != null) {
					SpawnedFirstMultiplierReplacementVFX = Util.InstantiateOnParent(VFXFirstMultiplierReplacement, MachineView.transform);
					// The replacement prefab stands in for the first multiplier value, so the text
					// is blanked until UpdateMultiplierText writes the next value.
					MultiplierText.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Updates the text mesh for the multiplier locked reels VFX
	/// example: x2, x3, x4 or x8, etc.
	/// </summary>
	void UpdateMultiplierText() {
		if (MultiplierText != null) {
			MultiplierText.text = "x" + MachineFeature.CurrentMultiplier;
		}
	}

	void UpdateMultiplierAnimation() {
		if (MultiplierText != null) {
			HOTween.Complete(MultiplierText);

			// The current scale is captured as the value the bounce returns to.
			Vector3 originalScale = new Vector3(MultiplierText.transform.localScale.x, MultiplierText.transform.localScale.y, MultiplierText.transform.localScale.z);
			Vector3 newScale = new Vector3(MultiplierText.transform.localScale.x * MULTIPLIER_ANIMATION_SCALE_AMOUNT, MultiplierText.transform.localScale.y * MULTIPLIER_ANIMATION_SCALE_AMOUNT, MultiplierText.transform.localScale.z);

			Sequence multiplierSeq = new Sequence();
			// Scales up with a cubic ease-in, holds for AniDelayTime, then bounces back to the
			// captured scale.
			multiplierSeq.Append(HOTween.To(MultiplierText.transform, AniScaleUpTime, new TweenParms().Prop("localScale", newScale).Ease(EaseType.EaseInCubic)));
			multiplierSeq.AppendInterval(AniDelayTime);
			multiplierSeq.Append(HOTween.To(MultiplierText.transform, AniScaleDownTime, new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutBounce)));
			multiplierSeq.Play();
		}	
	}

	void TransitionToFeatureMusic() {
		// Both transitions require FeatureMusic, so the base music is restored only in setups
		// where it would have been swapped out.
		if (MachineView.Music != null && FeatureMusic != null) {
			AudioSource newAudio = SlotsAudioManager.Instance.Loop(FeatureMusic);
			if (MusicMixerGroup != null) {
				newAudio.outputAudioMixerGroup = MusicMixerGroup;
			}
			MachineView.Root.CrossfadeTo(newAudio, CrossFadeTime);
		}
	}

	void TransitionBackToBaseMachineMusic() {
		if (MachineView.Music != null && FeatureMusic != null) {
			AudioSource newAudio = SlotsAudioManager.Instance.Loop(MachineView.Music);
			if (MachineView.MusicMixerGroup != null) {
				newAudio.outputAudioMixerGroup = MachineView.MusicMixerGroup;
			}
			MachineView.Root.CrossfadeTo(newAudio, CrossFadeTime);
		}
	}

	//reset the value in the GUI before respins begin
	//the GUI normally displays credit value, upon a respin it switches to credit wins from locked reels
	void ResetWinGUI() {
		// Finishes any running win roll-up before the label is set to zero, so an old roll-up
		// can't overwrite the zero.
		MachineView.Root.UI.CurrentSlotMachineUI.CompleteUpdateWin();
		MachineView.Root.UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
	}

	/// <summary>
	/// Runs the checks in order and logs only the first missing piece. MachineFeature is assigned
	/// here as a side effect.
	/// </summary>
	bool IsFeatureProperlyLoaded() {
		if (MachineView == null) {
			Debug.LogError("Failed to initialize LockedReelsFeatureView because the machine view is not linked to this feature.");
			return false;
		}

		//get a reference to the machine feature
		MachineFeature = MachineView.Machine.GetFeature<LockedReelsFeature>();
		if (MachineFeature == null) {
			Debug.LogError("LockedReelsFeature Not found in engine?!");
			return false;
		}

		// pull locked reels configs from machine config
		List<LockedReelsConfig> lockedReelsConfigs = MachineView.Machine.Config.LockedReelsConfigs;
		if (lockedReelsConfigs == null) {
			Debug.LogError("Missing LockedReels feature tab in the for: " + MachineView.Machine.Config.Name);
			return false;
		}

		return true;
	}

	void StartTriggerVFXSequence() {
		TriggerVFXStarted = true;
		VFXTriggerComplete = false;

		//add the locked reels VFX over top of the game when the locked reels are triggered
		if (VFXOnTrigger != null && SpawnedVFX == null) {
			// Spawns only when no trigger instance is live, so a second trigger reuses the
			// existing one.
			SpawnedVFX = Util.InstantiateOnParent(VFXOnTrigger, MachineView.transform);

			if (SpawnedVFX != null) {
				Sequence vfxTriggerSequence = new Sequence();

				vfxTriggerSequence.AppendInterval(DelayBeforeFirstRespin);
				// Runs once the delay has elapsed and marks the trigger phase as finished.
				vfxTriggerSequence.AppendCallback(() => {
					TriggerVFXStarted = false;
					VFXTriggerComplete = true;
					if (ShouldDestroyTriggerVFXBeforeRespin) {
						// This destroys the SpawnedVFX instance, leaving the VFXOnTrigger prefab
						// asset untouched.
						DestroyVFX(SpawnedVFX);
					}
				});
				vfxTriggerSequence.Play();
			}
		}
	}

	//destroys the given locked reels VFX if it exists
	void DestroyVFX(GameObject spawnedVFX) {
		if (spawnedVFX != null) {
			// Unity destroys the object at the end of the frame. The field keeps its reference,
			// which then compares equal to null, so later null checks allow a fresh spawn.
			MonoBehaviour.Destroy(spawnedVFX);
		}
	}

	/// <summary>
	/// Called through Invoke after AniDisplaySparkTime.
	/// </summary>
	void ShowWinVFX() {
		if (VFXOnWin != null) {
			SpawnedWinVFX = Util.InstantiateOnParent(VFXOnWin, MachineView.transform);
		}
	}

	void ShowCompleteVFX() {
		// The ending display needs a completion prefab, a positive total and no completion VFX
		// already spawned.
		if (VFXOnComplete != null && CurrentTotalCreditWins > 0 && SpawnedCompleteVFX == null) {
			// Wins as a multiple of the bet: 500 credits on a bet of 50 gives 10, which is
			// compared with the machine's big-win threshold.
			double winMultiplerAmout = CurrentTotalCreditWins / MachineView.LastSpinResult.Spin.BetAmount;
			if (winMultiplerAmout >= MachineView.Machine.Config.BigWinThreshold) {
				// The VFX teardown is queued as an operation after the custom win operation
				// instead of running now, and no exit sound plays on this path.
				MachineView.PushOperationToQueue(new ShowCustomWinOperation(MachineView, CurrentTotalCreditWins));
				MachineView.AppendOperationToQueue(new LambdaOperation(() => {
					DestroyAllVFX();
				}));

			}
			else {
				DestroyAllVFX();
				PlayFeatureExitSound();
				// Below the threshold, the accumulated total goes straight to the win label.
				MachineView.Root.UI.CurrentSlotMachineUI.UpdateWin(CurrentTotalCreditWins, false, false);
			}
			
			// Cleared so the next feature run starts from zero.
			CurrentTotalCreditWins = 0;
		}
		else {
			// With no prefab or no wins, teardown and the exit sound happen immediately.
			DestroyAllVFX();
			PlayFeatureExitSound();
		}
	}

	/// <summary>
	/// Each instance is checked for null by DestroyVFX, so calling this repeatedly is harmless.
	/// </summary>
	void DestroyAllVFX() {
		DestroyVFX(SpawnedVFX);
		DestroyVFX(SpawnedWinVFX);
		DestroyVFX(SpawnedFirstMultiplierReplacementVFX);
		DestroyVFX(SpawnedCompleteVFX);
	}

	void PlayFeatureEnterSound() {
		if (FeatureEnterSound != null) {
			AudioSource enterSound = SlotsAudioManager.Instance.PlayUnique(FeatureEnterSound);

			if (EnterMixerGroup != null) {
				enterSound.outputAudioMixerGroup = EnterMixerGroup;
			}
		}
	}

	void PlayFeatureExitSound() {
		if (FeatureExitSound != null) {
			AudioSource exitSound = SlotsAudioManager.Instance.PlayUnique(FeatureExitSound);

			if (ExitMixerGroup != null) {
				exitSound.outputAudioMixerGroup = ExitMixerGroup;
			}
		}
	}
}
