/*
 * Stops nothing and starts every reel spinning. The reels either go to full speed at once or ramp
 * up one reel after another, and the spin sound plays at the start. Process reads which reels the
 * last spin result holds and starts the audio. It then either calls SpinReels directly or starts
 * one acceleration coroutine per reel on UnityRunner, with an optional wall-clock delay between
 * reels. Every spin request goes through SpinSingleReel, which checks the user's locked-reel buffs
 * before telling a reel to spin and raising OnReelSpun. On skip or completion, pending coroutines
 * are stopped and the reels not in ReelsToIgnore are set to full Speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpinAllReelsOperation : MachineViewOperation
{
    /// <summary>
    /// Seconds between acceleration ticks. It is also the limit at or below which the ramp is
    /// dropped.
    /// </summary>
    private const float ACCELERATION_STEP = 0.05f;

    public SpinAllReelsOperation(SimpleMachineView view, float speed = 2f, float accelerationSeconds = 0f, float delayBetweenReels = 0f, AudioClip customSound = null, bool useSound = true)
        : base(view)
    {
        Speed = speed;

        if (view.Root.IsTurboModeEnabled())
        {
        }

        AccelerationSeconds = accelerationSeconds;
        Skippable = true;
        SpinSoundIndex = -1;

        DelayBetweenReels = delayBetweenReels;
        CustomSound = customSound;
        UseSound = useSound;

        // A ramp of one tick or less counts as no ramp. For example, 0.05 becomes 0, so Process
        // spins every reel at full Speed at once.
        if (AccelerationSeconds <= ACCELERATION_STEP)
        {
            AccelerationSeconds = 0f;
        }
    }

    public AudioClip CustomSound { get; set; }

    public float Speed { get; set; }

    public float AccelerationSeconds { get; set; }

    public float DelayBetweenReels { get; set; }

    public bool DisableSound { get; set; }
    public bool UseSound { get; set; }

    public Action<SimpleReelView> OnReelSpun { get; set; }

    public int SpinSoundIndex { get; set; }

    /// <summary>
    /// Acceleration coroutines started by Process, kept so OnSkippedOrCompleted can stop them. It
    /// stays null when no ramp is used.
    /// </summary>
    private List<Coroutine> RunningCoroutines { get; set; }

    /// <summary>
    /// Reel indices held by a HoldReelsDisplayMechanic in the last result. SpinReels leaves these
    /// reels alone, and Process adds no inter-reel delay after them.
    /// </summary>
    private List<int> ReelsToIgnore { get; set; }

    protected override IEnumerator Process()
    {
        LockedReelsFeatureView lockedReelsView = View.GetComponent<LockedReelsFeatureView>();
        if (lockedReelsView != null)
        {
            // Any locked-reels end effect is finished before the reels start moving. That view
            // also decides whether the default spin sound is muted for its respin.
            lockedReelsView.CompleteEndVFXEarly();

            //Can't play sounds during Lassoed Wilds respin since it must have its own audio
            DisableSound = lockedReelsView.DisableDefaultReelSpinSoundDuringRespin;
        }

        ReelsToIgnore = new List<int>();

        // Only the first HoldReelsDisplayMechanic in the last result is used, and its list
        // replaces the empty default.
        Engine.HoldReelsDisplayMechanic holdReels = View.LastSpinResult.Spin.Result.DisplayMechanics.FirstOrDefault(d => d is Engine.HoldReelsDisplayMechanic) as Engine.HoldReelsDisplayMechanic;
        if (holdReels != null)
        {
            ReelsToIgnore = holdReels.ReelsToHold;
        }

        // DisableSound, or UseSound set to false, silences both the default spin sound and a
        // custom clip.
        if (!DisableSound && UseSound)
        {
            if (CustomSound == null)
            {
                View.Root.Sound.Play(Sound.ReelSpin, false, SpinSoundIndex);
            }
            else
            {
                SlotsAudioManager.Instance.PlayUnique(CustomSound);
            }
        }

        View.Root.ResetMusicIdle();

        // immediately start spinning all reels
        if (AccelerationSeconds == 0)
        {
            SpinReels(Speed);
        }
        else
        {
            // Ramp path: reels start one after another, and each reel raises its own speed over
            // AccelerationSeconds.
            RunningCoroutines = new List<Coroutine>();

            // kick off a coroutine for each reel to start spinning
            for (int r = 0; r < View.Reels.Count; ++r)
            {
                // if skipped, break
                if (WasSkipped)
                {
                    break;
                }

                // start coroutine that will handle accelerating and then spin
                Coroutine coroutine = UnityRunner.Instance.StartCoroutine(SpinReelWithAcceleration(r));
                // Every reel gets a coroutine here, held reels included. Only the delay below
                // skips held reels.
                RunningCoroutines.Add(coroutine);

                // add a delay between reels
                if (DelayBetweenReels > 0 && !ReelsToIgnore.Contains(r))
                {
                    // The delay uses wall-clock time and is polled once per frame. A skip ends the
                    // wait at once, and the loop then breaks before starting more reels.
                    DateTime stopTime = DateTime.Now + TimeSpan.FromSeconds(DelayBetweenReels);
                    while (DateTime.Now < stopTime && !WasSkipped)
                    {
                        yield return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls SpinSingleReel every 0.05 seconds with a rising fraction of Speed. For example, 0.2
    /// seconds gives about 4 ticks at 25, 50, 75 and 100 percent. The coroutine stops early if the
    /// operation is skipped.
    /// </summary>
    private IEnumerator SpinReelWithAcceleration(int reelIndex)
    {
        // how many times will we increase speed?
        float accelerateTimes = AccelerationSeconds / ACCELERATION_STEP;

        // linearly increase reel spin
        for (int i = 0; i < accelerateTimes; i++)
        {
            if (WasSkipped)
            {
                break;
            }

            // With a fractional tick count the last tick goes past Speed. For example, 0.12 / 0.05
            // = 2.4 runs i = 0, 1 and 2, giving fractions of about 0.42, 0.83 and 1.25.
            SpinSingleReel(reelIndex, Speed * ((i + 1) / accelerateTimes));
            yield return new WaitForSeconds(ACCELERATION_STEP);
        }
    }

    private void SpinReels(float speed)
    {
        for (int i = 0; i < View.Reels.Count; ++i)
        {
            // If ReelsToIgnore is still null, as before Process sets it, no reel is spun.
            if (ReelsToIgnore != null && !ReelsToIgnore.Contains(i))
            {
                SpinSingleReel(i, speed);
            }
        }
    }

    /// <summary>
    /// Spins one reel unless a locked-reel buff for that reel says it must stay put. The rule
    /// depends on whether the machine has a LockedReelsFeature, uses the MultiStickyRespin pattern,
    /// or neither.
    /// </summary>
    private void SpinSingleReel(int reelIndex, float speed)
    {
        //do not spin a reel if the user has a buff with turns remaining
        LockedReelBuff[] locked = UserManager.Instance.User.BuffManager.GetLockedReels(this.View.Machine.Config.Name, null);
        bool dontDoNormalSpin = false;
        if (locked.Length > 0)
        {
            // Only the first buff matching this reel index counts.
            LockedReelBuff b = locked.FirstOrDefault(l => l.ReelIndex == reelIndex);
            if (b != null)
            {
                LockedReelsFeature lrf = View.Machine.GetFeature<Engine.LockedReelsFeature>();
                if (lrf != null)
                {
                    // AutoSpinHint is written per matching reel, so the last reel checked decides
                    // its value.
                    View.AutoSpinHint = b.TurnsRemaining > 0;
                    // With the feature present, a reel the feature reports as locked is held once
                    // at least one of the buff's turns is used. For example, 3 of 3 turns left
                    // still spins, and 2 of 3 does not.
                    if (lrf.IsReelLocked(reelIndex) && b.TurnsRemaining != b.TotalTurns)
                    {
                        dontDoNormalSpin = true;
                    }
                }
                else if (View.Machine.Config.StickyPattern == "MultiStickyRespin")
                {
                    // The reel is held once more than one turn is used. For example, with 3 total
                    // turns, 2 remaining still spins and 1 remaining is held. A forced-locked buff
                    // is held regardless of turns.
                    bool reelTookTurn = b.TurnsRemaining < b.TotalTurns - 1 && b.ReelIndex == reelIndex;
                    if (reelTookTurn || b.IsForcedLocked)
                    {
                        dontDoNormalSpin = true;
                    }
                }
                else
                {
                    dontDoNormalSpin = false;
                    View.AutoSpinHint = b.TurnsRemaining > 0;
                    // Returning here skips both the spin and OnReelSpun for this reel.
                    if (b.TurnsRemaining < b.TotalTurns - 1) return;
                }
            }
        }

        if (!dontDoNormalSpin)  //no need to spin if we have a buff which already did it
        {
            // The reel gets the last spin result along with the speed.
            View.Reels[reelIndex].Spin(speed, View.LastSpinResult.Spin);

            // if the reel view can accept multiple reel infos, then send it!
            if (OnReelSpun != null)
            {
                // OnReelSpun fires only for reels that actually received a spin call.
                OnReelSpun(View.Reels[reelIndex]);
            }
        }
    }

    /// <summary>
    /// Stops any acceleration coroutines first, so none can change a reel's speed afterwards.
    /// SpinReels then puts each non-ignored reel at full Speed, which covers a reel left partway
    /// through its ramp.
    /// </summary>
    protected override void OnSkippedOrCompleted()
    {
        if (RunningCoroutines != null)
        {
            // kill any coroutines that may be spinning
            foreach (Coroutine coroutine in RunningCoroutines)
            {
                UnityRunner.Instance.StopCoroutine(coroutine);
            }

            RunningCoroutines = null;
        }


        // force all reels to spin to full speed
        SpinReels(Speed);

        // Hitting the spacebar should unflash the last win box.
        View.Root.UI.CurrentSlotMachineUI.LastWinBoxLastPaid();
    }
}
