/*
 * Displays a credit amount in a text mesh and rolls it up to a new value with a HOTween sequence.
 * It plays a looping roll-up sound during the count and an ending chime after it. Increment builds
 * the main sequence: a start delay, the loop sound, a linear tween of RollupAmount, then cleanup
 * of the loop, the chime, CompleteCallback and optional muting of other loops. When useAudioDelay
 * is set, a second sequence starts the loop sound after StartAudioDelay and the LerpSound
 * coroutine fades it in. SetAmount, a new Increment and OnDestroy each kill the running sequences
 * first, so a new call replaces any roll-up in progress.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using System;
using UnityEngine.Audio;

public class CreditAmountTarget : MonoBehaviour
{
    public tk2dTextMesh TextField;
    public GameObject SomeCreditBackground;
    public GameObject NoCreditBackground;

    [Header("Audio")]
    public AudioClip RollUpLoopAudio;
    public AudioMixerGroup MusicMixerGroup;
    public float RollUpVolume = 1f;
    public AudioClip EndingChimeAudio;
    public AudioMixerGroup EndingChimeMixerGroup;
    public float EndingChimeVolume = 1f;

    /// <summary>
    /// Source returned by SlotsAudioManager.Loop; CleanSound stops it and hands it back to the
    /// manager, and LerpSound changes its volume.
    /// </summary>
    private AudioSource RollUpLoopSource { get; set; }
    private AudioSource EndingChimeAudioSource { get; set; }

    [Space(10)]
    public float StartRollupDelay;
    public float RollUpTimeOverride;

    public bool IsDelta;

    public bool StopMusicOnEndingChime;

    public bool UpdateWinValue;

    /// <summary>
    /// Invoked when the tween has completed.
    /// </summary>
    public event System.Action CompleteCallback;

    private Sequence m_tweenSequence;
    private Sequence m_tweenSequenceAudio;
    /// <summary>
    /// Value the text is heading for. Increment with delta adds to it, and the audio and background
    /// choices test whether it is above zero.
    /// </summary>
    private double m_targetAmount;

    [Space(10)]
    public bool useAudioDelay;

    public float StartAudioDelay;

    public float SoundRiseTime = 1f;
    public float StartAudioRiseTime = 1.5f;

    public float StartingVolume;

    public float EndingVolume = 1f;

    private Coroutine LerpSoundCoroutine;

    private double m_rollup;
    /// <summary>
    /// HOTween drives this property by its name string "RollupAmount", so renaming it breaks the
    /// roll-up. Each tween step reformats the text through the setter.
    /// </summary>
    public double RollupAmount
    {
        set
        {
            m_rollup = value;
            FormatAmount(m_rollup);
        }
        get { return m_rollup; }
    }

    public bool UseMultiplierBasedAudio;

    /// <summary>
    /// Jumps the text straight to creditAmount with no animation or sound. RollupAmount keeps its
    /// old value, and a later Increment tweens from that value.
    /// </summary>
    public void SetAmount(double creditAmount)
    {
        if (m_tweenSequence != null)
        {
            m_tweenSequence.Kill();
        }
        if (m_tweenSequenceAudio != null)
        {
            m_tweenSequenceAudio.Kill();
        }
        m_targetAmount = creditAmount;
        FormatAmount(creditAmount);
    }

    /// <summary>
    /// Starts a roll-up from the current RollupAmount to a new target. With delta the target is
    /// relative: m_targetAmount 500 and Increment(200, true) give 700, while without delta 200 is
    /// the target itself. durationSeconds is replaced when RollUpTimeOverride is positive, and it
    /// is not used when UseMultiplierBasedAudio is set.
    /// </summary>
    public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1f)
    {
        if (m_tweenSequence != null)
        {
            m_tweenSequence.Kill();
        }
        if (m_tweenSequenceAudio != null)
        {
            m_tweenSequenceAudio.Kill();
        }
        // Stops a loop left over from an interrupted roll-up, because killing the sequence skips
        // its own CleanSound step.
        CleanSound();

        if (RollUpTimeOverride > 0)
        {
            durationSeconds = RollUpTimeOverride;
        }

        double targetAmount = 0;
        if (!delta)
        {
            targetAmount = creditAmount;
        }
        else
        {
            targetAmount = m_targetAmount + creditAmount;
        }

        m_targetAmount = targetAmount;

        // The background swap happens at once, before the roll-up starts, and only when both
        // backgrounds are assigned.
        if (SomeCreditBackground != null && NoCreditBackground != null)
        {
            if (m_targetAmount > 0)
            {
                SomeCreditBackground.SetActive(true);
                NoCreditBackground.SetActive(false);
            }
            else
            {
                SomeCreditBackground.SetActive(false);
                NoCreditBackground.SetActive(true);
            }
        }

        m_tweenSequence = new Sequence();
        m_tweenSequence.AppendInterval(StartRollupDelay);
        // Without the audio delay, the loop starts right after StartRollupDelay as a step of the
        // main sequence. With the delay, the second sequence below starts the loop instead.
        if (!useAudioDelay)
        { 
            m_tweenSequence.AppendCallback(() =>
            {
                if (RollUpLoopAudio != null && m_targetAmount > 0)
                {
                    RollUpLoopSource = SlotsAudioManager.Instance.Loop(RollUpLoopAudio, 1f);
                    RollUpLoopSource.volume = RollUpVolume;
                    if(MusicMixerGroup != null)
                        RollUpLoopSource.outputAudioMixerGroup = MusicMixerGroup;
                }
            });
        }
        if (UseMultiplierBasedAudio)
        {
            // The duration comes from the scene's MultiplierBasedAudio.lastTime, so the count
            // lasts as long as that object says.
            m_tweenSequence.Append(
            HOTween.To(this, UnityEngine.Object.FindObjectOfType<MultiplierBasedAudio>().lastTime,
                new TweenParms().Prop("RollupAmount", new PlugDouble(m_targetAmount)).Ease(EaseType.Linear))
            );
        }
        else
        {
            m_tweenSequence.Append(
                    HOTween.To(this, durationSeconds,
                        new TweenParms().Prop("RollupAmount", new PlugDouble(m_targetAmount)).Ease(EaseType.Linear))
                    );
        }
        // The loop is stopped before the chime plays. Both the loop and the chime are skipped for
        // a target of zero or below.
        m_tweenSequence.AppendCallback(CleanSound);
        m_tweenSequence.AppendCallback(() =>
        {
            if (EndingChimeAudio != null && m_targetAmount > 0)
            {
                EndingChimeAudioSource = SlotsAudioManager.Instance.PlayUnique(EndingChimeAudio);
                EndingChimeAudioSource.volume = EndingChimeVolume;
                if (EndingChimeMixerGroup != null)
                    EndingChimeAudioSource.outputAudioMixerGroup = EndingChimeMixerGroup;
            }

            if (CompleteCallback != null)
            {
                CompleteCallback();
            }

            // Silences each AudioSource in the scene whose GameObject is named
            // "LoopingAudioSource", except the chime that just started.
            if (StopMusicOnEndingChime)
            {
                AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
                foreach(AudioSource audioSource in audioSources)
                {
                    if (audioSource != EndingChimeAudioSource && audioSource.gameObject.name == "LoopingAudioSource")
                        audioSource.volume = 0;
                }
            }
        });

        m_tweenSequence.Play();

        if (!useAudioDelay)
            return;

        // Runs alongside the main sequence, so StartAudioDelay is counted from the same moment as
        // StartRollupDelay, not after it.
        m_tweenSequenceAudio = new Sequence();
        m_tweenSequenceAudio.AppendInterval(StartAudioDelay);
        m_tweenSequenceAudio.AppendCallback(() =>
        {
            if (RollUpLoopAudio != null && m_targetAmount > 0)
            {
                RollUpLoopSource = SlotsAudioManager.Instance.Loop(RollUpLoopAudio, 1f);
                RollUpLoopSource.volume = RollUpVolume;
                if (MusicMixerGroup != null)
                    RollUpLoopSource.outputAudioMixerGroup = MusicMixerGroup;
                // Stops an earlier fade that is still running, so two coroutines never write the
                // volume at once.
                if (LerpSoundCoroutine != null)
                {
                    StopCoroutine(LerpSoundCoroutine);
                    LerpSoundCoroutine = null;
                }
                LerpSoundCoroutine = StartCoroutine(LerpSound());
            }
        });

        m_tweenSequenceAudio.Play();
    }

    /// <summary>
    /// Called as a sequence step, at the start of Increment and on destroy, so the loop sound ends
    /// however the roll-up ends.
    /// </summary>
    public void CleanSound()
    {
        if (RollUpLoopSource != null)
        {
            RollUpLoopSource.Stop();
            SlotsAudioManager.Instance.KillAudioSource(RollUpLoopSource);
        }
    }

    /// <summary>
    /// The win frame is written before the sequences are completed, so it shows RollupAmount as it
    /// was when destruction began.
    /// </summary>
    void OnDestroy()
    {
        CleanSound();
        // Always update the winframe amount just in-case
        if (UpdateWinValue && GameObject.Find("WinFrameWinText") != null)
        {
            tk2dTextMesh winTextMesh = GameObject.Find("WinFrameWinText").GetComponent<tk2dTextMesh>();
            if (winTextMesh != null)
            {
                winTextMesh.text = Util.CreditFormat(RollupAmount, false, false, Util.DecimalFormat.NoDecimals, false);
            }
        }

        if (m_tweenSequence != null)
        {
            m_tweenSequence.Complete();
            m_tweenSequence.Kill();
        }

        if (m_tweenSequenceAudio != null)
        {
            m_tweenSequenceAudio.Complete();
            m_tweenSequenceAudio.Kill();
        }

        if (LerpSoundCoroutine != null)
            StopCoroutine(LerpSoundCoroutine);
    }

    private void FormatAmount(double creditAmount)
    {
        if (TextField != null)
        {
            TextField.text = Util.CreditFormat(creditAmount, false, false, Util.DecimalFormat.NoDecimals, false);
        }
    }

    /// <summary>
    /// Sets the loop to StartingVolume, which replaces RollUpVolume, waits StartAudioRiseTime, then
    /// lerps linearly to EndingVolume over SoundRiseTime. With StartingVolume 0, EndingVolume 1 and
    /// SoundRiseTime 2, the volume is 0.5 one second into the rise. The final assignment puts
    /// EndingVolume in place even when the last frame's timer overshoots.
    /// </summary>
    private IEnumerator LerpSound()
    {
        RollUpLoopSource.volume = StartingVolume;
        yield return new WaitForSeconds(StartAudioRiseTime);

        float timer = 0;

        while (timer <= SoundRiseTime && RollUpLoopSource != null)
        {
            RollUpLoopSource.volume = Mathf.Lerp(StartingVolume, EndingVolume, (timer / SoundRiseTime));
            timer += Time.deltaTime;
            yield return null;

        }
        if (RollUpLoopSource != null)
            RollUpLoopSource.volume = EndingVolume;

        LerpSoundCoroutine = null;
    }

}
