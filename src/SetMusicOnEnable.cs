/*
 * Asks the scene's SimpleMachineRoot to play AudioClip as machine music when the object is
 * enabled, or when it is disabled if TriggerOnEnable is false. It passes the cross-fade duration,
 * mixer group, loop flag and idle-fade flag through.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class SetMusicOnEnable : MonoBehaviour
{
    public AudioClip AudioClip;
    public AudioMixerGroup AudioMixerGroup;
    public float DelayPlayTime;
    public float CrossFadeDuration;
    public bool LoopMusic;

    public bool FadeOnIdle = true;

    [Tooltip("Set this bool to true to trigger on enable or false to trigger on disable.  If set to disabled, DelayPlayTime can't be greater than 0f")]
    public bool TriggerOnEnable = true;

    private SimpleMachineRoot _SimpleMachineRoot;

    /// <summary>
    /// Looks the root up on first use and caches it. While none is found, each access searches the
    /// scene again.
    /// </summary>
    private SimpleMachineRoot SimpleMachineRoot
    {
        get
        {
            if (_SimpleMachineRoot == null)
            {
                _SimpleMachineRoot = FindObjectOfType<SimpleMachineRoot>();
            }
            return _SimpleMachineRoot;
        }
    }

    void OnEnable()
    {
        if (TriggerOnEnable)
        {
            HandleAudio();
        }
    }

    void OnDisable()
    {
        if (!TriggerOnEnable)
        {
            HandleAudio();
        }
    }

    void HandleAudio()
    {
        // With no delay but no root found, control falls through to DelayPlay. That waits
        // DelayPlayTime, even if zero or less, then tries the lookup once more and plays nothing
        // if it still fails.
        if (DelayPlayTime <= 0f && SimpleMachineRoot != null)
        {
            SimpleMachineRoot.PlayMachineMusic(AudioClip, CrossFadeDuration, AudioMixerGroup, LoopMusic, this.FadeOnIdle);
        }
        else
        {
            // Starting this coroutine needs an active object, so a positive delay does not work
            // with triggering on disable.
            StartCoroutine(DelayPlay());
        }
    }

    IEnumerator DelayPlay()
    {
        yield return new WaitForSeconds(DelayPlayTime);
        if (SimpleMachineRoot != null)
        {
            SimpleMachineRoot.PlayMachineMusic(AudioClip, CrossFadeDuration, AudioMixerGroup, LoopMusic, this.FadeOnIdle);
        }
    }
}
