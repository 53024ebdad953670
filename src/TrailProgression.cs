using System;
using Engine;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// This class should be used in order to implement a progressive trail.
/// Iniialize this class with a view and exisitng trail items
/// List should be in order starting at the beginning of trail and ending at the end.
/// </summary>
public class TrailProgression : MonoBehaviour
{
    // // Standard Data Members Used for Init // //
    public SimpleMachineView AttachedMachine;

    //// Optional Object Data Members to Add ////
    public List<TrailEffect> TrailItems;
    /// <summary>
    /// Optional overlay cloned under the machine UI to block input while the trail animates.
    /// </summary>
    public GameObject UIBlocker;
    /// <summary>
    /// Added to the blocker scale only on screens with aspect between 2.1 and 2.17 and only when x
    /// is positive.
    /// </summary>
    public UnityEngine.Vector3 XYScaleAdditionFor19by9;
    public float TimeBetweenAnimation;
    public float TimeBeforeNextAutoSpin;
    public GameObject Tint;
    /// <summary>
    /// TimeForTint + TimeAfterTint must not exceed TimeBetweenAnimation; Init throws otherwise, and
    /// the per-item wait would go negative.
    /// </summary>
    [Header("Tint Time Must Sum Less Than Time Between Animation")]
    public float TimeForTint;
    public float TimeAfterTint;
    public AudioSource LightsOffSound;
    /// <summary>
    /// Number of lit trail items shown locally; it lags the machine's TrailPosition until the
    /// animation finishes.
    /// </summary>
    protected int TrailPosition = 0;
    private GameObject InGameUIBlocker;
    private tk2dSprite InGameUIBlockerSprite;
    private double totalWin;
    private bool IsProgressingThroughTrail = false;
    private PersistentStateMachineTutorial PersistentTutorial;
    private int machTrailPosition;
    protected tk2dSprite tint;

    /// <summary>
    /// A Tint is a screen wide covering that looks nice when a certain number of potions is reached.
    /// Use this if the trail inside the potion fills up while you're viewing it.
    /// ResetTrailItems also calls a lights down sound that you should give a reference to.
    /// Start Should Come After Init
    /// </summary>
    // Use this for initialization
    public virtual void Start()
    {
        // Requires AttachedMachine to be assigned before Start.
        PersistentTutorial = AttachedMachine.Root.gameObject.GetComponent<PersistentStateMachineTutorial>();
        ResetTrailItems();
    }

    /// <summary>
    /// To add an in game UI Blocker, add it to the assets prefab and assign it to UIBLocker
    /// Assert that you want to add potions / a background progression here so it is called at init time and not when enabled is called
    /// This class handles safe data casting and error generation.
    /// TimeForTint < TimeForAutospinWait
    /// </summary>
    public virtual void Init() 
    {
        // The blocker is created at most once, even if Init runs again.
        if (UIBlocker && !InGameUIBlocker)
        {
            // Throws if no ClassicMachineSpecificUI exists, since .gameObject is read before the
            // null check.
            var parentObject = FindObjectOfType<ClassicMachineSpecificUI>().gameObject;
            if(parentObject)
            {
                var localScale = UIBlocker.transform.localScale;
                var localPosition = UIBlocker.transform.localPosition;

                // Example: 2340x1080 gives 2.1667, inside the range, so the extra scale applies.
                float ratio = (float)Screen.width / (float)Screen.height;
                if (ratio > 2.1f && ratio < 2.17f && XYScaleAdditionFor19by9.x > 0)
                {
                    //19.5:9 devices
                    localScale = new Vector3(localScale.x + XYScaleAdditionFor19by9.x, localScale.y + XYScaleAdditionFor19by9.y, 1f);
                }


                // Position and scale are read from the prefab and set after parenting, so the new
                // parent's transform does not change them.
                var gameObject = Instantiate(UIBlocker);
                gameObject.transform.parent = parentObject.transform;

                gameObject.transform.localPosition = localPosition;
                gameObject.transform.localScale = localScale;

                InGameUIBlocker = gameObject;
                InGameUIBlockerSprite = gameObject.GetComponent<tk2dSprite>();
            } 
        }

        // Example: tint 0.3 plus after 0.2 with 0.4 between animations throws.
        if (TimeForTint + TimeAfterTint > TimeBetweenAnimation)
        {
            throw new Exception("Tint time must be less than the total animation time");
        }
            
    }

    public virtual void OnEnable()
    {
        ResetTrailItems();
    }

    /// <summary>
    /// Invoked by the state machine only when image backup is done.
    /// Animate the trail and set the state machine member with the current trail position.
    /// </summary>
    public virtual float ProgressThroughTrail() {
        var machine = AttachedMachine.Machine as PersistentStateMachine;

        machTrailPosition = machine.TrailPosition;
        // When the machine did not advance, or the local position is past the trail end, the trail
        // is reset instead.
        if (machTrailPosition <= TrailPosition || TrailPosition > machine.Trail.NumItems)
        {
            ResetTrailItems();
        }
        else
        {
            var numAdditionalPotions = machTrailPosition - TrailPosition;
            StartCoroutine(AnimatePotions(numAdditionalPotions));
            // Keeps the win counter from clearing on the autospin, so wins add up across the
            // trail.
            AttachedMachine.ResetWinCounterOnSpin = false;
            // The autospin begins only once the last item has animated plus
            // TimeBeforeNextAutoSpin.
            StartCoroutine(Autospinning(numAdditionalPotions, machTrailPosition));
            return numAdditionalPotions * TimeBetweenAnimation;
        }

        return 0f;
    }

    public virtual void DisableButtons()
    {
        var machine = AttachedMachine.Machine as PersistentStateMachine;
        var machTrailPosition = machine.TrailPosition;

        // Clears the win display only once per trail run; ResetTrailItems clears the flag.
        if (!IsProgressingThroughTrail)
        {
            AttachedMachine.Root.UI.CurrentSlotMachineUI.ResetWinAmount();
            IsProgressingThroughTrail = true;
        }
        // Blocker and bet lock apply only when the trail is about to advance, matching the test in
        // ProgressThroughTrail.
        if (machTrailPosition > TrailPosition && TrailPosition < machine.Trail.NumItems)
        {
            if (InGameUIBlocker)
            {
                InGameUIBlocker.SetActive(true);
                HOTween.To(InGameUIBlockerSprite, 0.6f, new TweenParms()
                    .Prop("color", Color.white)
                    .Ease(EaseType.Linear));
            }
            AttachedMachine.Root.UI.CurrentSlotMachineUI.SetBetButtonStates(false);
        }
    }

    /// <summary>
    /// Animate Potions in sequence until the number of additional potions is reached
    /// </summary>
    public virtual IEnumerator AnimatePotions(int numAdditionalPotions)
    {
        for(var i = 0; i < numAdditionalPotions; i++)
        {
            // One shared tint is created on demand and destroyed when it fades out in
            // ResetTrailItems.
            if (!tint)
            {
                tint = Instantiate(Tint, transform)
                    .GetComponent<tk2dSprite>();
            }
            // Indexes from the TrailPosition at the time of each step; it must not change
            // mid-animation or items get skipped. Needs TrailPosition + numAdditionalPotions <=
            // TrailItems.Count.
            foreach (var gameObject in TrailItems[TrailPosition + i].Effects)
            {
                gameObject.SetActive(true);
                // Each effect is moved 60 units toward the camera and straight back in the same
                // frame, so its net position stays the same.
                gameObject.transform.Translate(new Vector3(0, 0, -60));
            }
            foreach (var gameObject in TrailItems[TrailPosition + i].Effects)
            {
                gameObject.transform.Translate(new Vector3(0, 0, 60));
            }

            // Example: 1.0 between, 0.3 tint, 0.2 after gives a 0.5s wait per item.
            yield return new WaitForSeconds(TimeBetweenAnimation - TimeAfterTint - TimeForTint);
        }
    }

    /// <summary>
    /// This will auto spin the machine, we recommend spinning for the very last potion to fill only.
    /// Replace / add buttons OnSpinStopped and OnReadyForNextSpin to update this if you have balance on the screen
    /// </summary>
    public virtual IEnumerator Autospinning(int numPotions, int machTrailPosition)
    {
        // Any earlier autospin is cancelled so the wait is not cut short by a spin already
        // running.
        StopAutospinning();

        yield return new WaitForSeconds(numPotions * TimeBetweenAnimation + TimeBeforeNextAutoSpin);

        StartCoroutine(AttachedMachine.Root.TryOneAutoSpin());
        AttachedMachine.Root.EnableForceAutospin();

        TrailPosition = machTrailPosition;

        // Force-autospin is turned off right after the one spin starts, so only a single spin
        // results.
        StopAutospinning();
    }

    public virtual IEnumerator Autospinning(float timeDelay)
    {
        StopAutospinning();

        yield return new WaitForSeconds(timeDelay);

        StartCoroutine(AttachedMachine.Root.TryOneAutoSpin());
        AttachedMachine.Root.EnableForceAutospin();

        // Uses the position stored by the last ProgressThroughTrail call, not a parameter.
        TrailPosition = machTrailPosition;

        StopAutospinning();
    }

    /// <summary>
    /// Potions back to previous state, tint gracefully leaves
    /// </summary>
    public virtual void ResetTrailItems()
    {
        // The blocker fades on every reset, even when TrailPosition is already 0.
        if (InGameUIBlocker)
        {
            HOTween.To(InGameUIBlockerSprite, 0.6f, new TweenParms()
                .Prop("color", Color.clear)
                .Ease(EaseType.Linear)
                .OnComplete(() => { InGameUIBlocker.SetActive(false); }));
        }
        if (TrailPosition != 0) // if the trailPosition is 0, nothing else needs to happen.  If it's higher than it has been progressing through the trail and we need to lights down.
        {
            StopAutospinning();
            if (LightsOffSound != null)
            {
                LightsOffSound.Play();
            }

            foreach (var trailItems in TrailItems)
            {
                foreach (var item in trailItems.Effects)
                {
                    item.SetActive(false);
                }
            }
            if (tint)
            {
                HOTween.To(tint, 0.6f, new TweenParms()
                    .Prop("color", Color.clear)
                    .Ease(EaseType.Linear)
                    .OnComplete(() => { Destroy(tint.gameObject); }));
            }

            
            // Bet buttons come back only when a lit trail is reset; a reset at position 0 leaves
            // them as they were.
            TrailPosition = 0;

            AttachedMachine.Root.UI.CurrentSlotMachineUI.SetBetButtonStates(true);
        }

        IsProgressingThroughTrail = false;
    }

    public void StopAutospinning()
    {
        AttachedMachine.Root.DisableForceAutospin();
        AttachedMachine.Root.StopAutospin();
    }
}

/// <summary>
/// Serializable so the list of effects per item can be set in the inspector.
/// </summary>
[Serializable]
/// <summary>
/// A class which just holds a list of potion items;
/// This way, every potion can be constructed from many game objects and we can do multiplayer features.
/// </summary>
public class TrailEffect
{
    public List<GameObject> Effects;
}
