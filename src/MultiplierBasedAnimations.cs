using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#region Note
/// <summary>
/// Add this script to an object in the scene along with a number of Animation events.
/// When the machine stops, we get the amount won, weighted by the multiplier.
/// Then, if it meets the conditions, begin animating the given objects.
/// 
/// This is not optimal, but is fairly good for just one animation.
/// </summary>
#endregion
public class MultiplierBasedAnimations : MonoBehaviour
{
    #region Editor Variables
    public SimpleMachineView[] AttachedMachines;

    public List<MultiplierAnimationEvent> MultiplierAnimationEvents;
    #endregion

    #region Public Functions
    /// <summary>
    /// Subscribes in Awake, so AttachedMachines must be assigned in the scene before play starts.
    /// </summary>
    public void Awake()
    {
        foreach(var machine in AttachedMachines)
        {
            machine.OnSpinStoppedReceiver += OnSpinStopped;   
        }
    }

    /// <summary>
    /// The total is the sum of payout times multiplier. Every event whose range [low, high)
    /// contains it runs, so overlapping ranges can run together.
    /// </summary>
    public void OnSpinStopped(Spin spin)
    {
        double amount = 0;
        foreach (Winning winning in spin.Result.Winnings)
        {
            // Two winnings of 5 at x2 and 3 at x1 give 13.
            amount += winning.Payout.Amount * winning.Multiplier;
        }

        foreach(var mEvent in MultiplierAnimationEvents)
        {
            // Events missing either object are skipped entirely, even though the coroutine checks
            // each one separately.
            if (mEvent == null
                || mEvent.TurnOn == null
                || mEvent.TurnOff == null)
            {
                continue;
            }

            if (mEvent.MultiplierLowInclusive <= amount
                && mEvent.MultiplierHighExclusive > amount)
            {
                StartCoroutine((AnimateCoroutine(mEvent)));
            }
        }
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Swaps the two objects for Duration seconds, then swaps them back. Overlapping runs on the
    /// same objects can restore them early.
    /// </summary>
    IEnumerator AnimateCoroutine(MultiplierAnimationEvent mEvent)
    {
        if (mEvent.TurnOn != null)
        {
            mEvent.TurnOn.SetActive(true);
        }
        if (mEvent.TurnOff != null)
        {
            mEvent.TurnOff.SetActive(false);
        }

        yield return new WaitForSeconds(mEvent.Duration);

        if (mEvent.TurnOn != null)
        {
            mEvent.TurnOn.SetActive(false);
        }
        if (mEvent.TurnOff != null)
        {
            mEvent.TurnOff.SetActive(true);
        }
    }
    #endregion
}

[Serializable]
public class MultiplierAnimationEvent
{
    public GameObject TurnOn;
    public GameObject TurnOff;

    public float Duration;

    public float MultiplierLowInclusive;
    public float MultiplierHighExclusive;
}
