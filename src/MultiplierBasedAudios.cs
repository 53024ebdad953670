/*
 * Plays every clip whose win range contains a spin's multiplied payout when a machine stops, and
 * cuts those clips off when the next spin starts. OnSpinStopped starts the sources and a timer
 * coroutine as long as the longest chosen clip. While that timer runs, isPlaying is true. That
 * lets OnSpinStart tell the audio is being cut short, play EndEarlyClip, then stop and destroy
 * every source.
 */
using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
#region Note
/// <summary>
/// Add this script to an object in the scene along with a number of Audio events.
/// When the machine stops, we get the amount won, weighted by the multiplier.
/// Then, if it meets the conditions, begin playing the given clips.
/// </summary>
#endregion
public class MultiplierBasedAudios : MonoBehaviour
{
    #region Private Variables
    /// <summary>
    /// Sources started for the current win. OnSpinStart stops them, destroys their game objects and
    /// empties the list.
    /// </summary>
    private List<AudioSource> CurrentAudioSources = new List<AudioSource>();

    private bool isPlaying;

    private float timer;

    private Coroutine TimerCoroutine;
    #endregion

    #region Editor Variables
    public AudioClip EndEarlyClip;

    public AudioMixerGroup MixerGroup;

    public SimpleMachineView[] AttachedMachines;

    public List<MultiplierAudioEvent> MultiplierAudioEvents;
    #endregion

    #region Public Functions
    public void Awake()
    {
        foreach (SimpleMachineView machine in AttachedMachines)
        {
            machine.OnSpinStoppedReceiver += OnSpinStopped;
            machine.OnSpinStartReceiver += OnSpinStart;
        }
    }

    public void OnSpinStopped(Spin spin)
    {
        // timer ends up holding the longest matching clip length, so clips of 2.5 and 4 seconds
        // give 4.
        timer = 0;
        double amount = 0;
        foreach (Winning winning in spin.Result.Winnings)
        {
            amount += winning.Payout.Amount * winning.Multiplier;

            // Any FreeSpin reward leaves before a clip is chosen, so free-spin results start no
            // audio here and leave any running timer untouched.
            if(winning.Payout.RewardType == "FreeSpin")
            {
                return;
            }
        }

        foreach (var mEvent in MultiplierAudioEvents)
        {
            // Ranges are half-open, so an amount of 10 with events [0, 10) and [10, 50) matches
            // only the second. Overlapping ranges each start their own clip.
            if (mEvent.MultiplierLowInclusive <= amount
                && mEvent.MultiplierHighExclusive > amount)
            {
                if (mEvent.Clip.length > timer)
                {
                    timer = mEvent.Clip.length;
                }

                AudioSource audio = SlotsAudioManager.Instance.PlayNewSource(mEvent.Clip);
                audio.outputAudioMixerGroup = MixerGroup;
                CurrentAudioSources.Add(audio);
            }
        }

        // Stopping the previous timer first keeps at most one timer coroutine alive. With no
        // match, timer stays 0 and no new timer starts.
        StopTimer();
        if(timer > 0)
        {
            TimerCoroutine = StartCoroutine(CoTimer(timer));
        }
    }

    public void OnSpinStart(Spin spin)
    {
        StopTimer();
        // isPlaying is still true only when the new spin began before the longest clip's time ran
        // out.
        if (isPlaying)
        {
            isPlaying = false;
            if (EndEarlyClip != null)
            {
                SlotsAudioManager.Instance.Play(EndEarlyClip, 1, 0, -1, MixerGroup);
            }
        }
        foreach (AudioSource source in CurrentAudioSources)
        {
            source.Stop();
            Destroy(source.gameObject);
        }
        CurrentAudioSources.Clear();
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Stopping the coroutine mid-wait skips its closing line, so isPlaying keeps its value until
    /// OnSpinStart clears it.
    /// </summary>
    void StopTimer()
    {
        if (TimerCoroutine != null)
        {
            StopCoroutine(TimerCoroutine);
            TimerCoroutine = null;
        }
    }

    IEnumerator CoTimer(float time)
    {
        isPlaying = true;
        yield return new WaitForSeconds(time);
        isPlaying = false;
    }
    #endregion
}

[Serializable]
public class MultiplierAudioEvent
{
    public AudioClip Clip;

    public float MultiplierLowInclusive;
    public float MultiplierHighExclusive;
}
