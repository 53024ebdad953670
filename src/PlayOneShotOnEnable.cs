/*
 * Plays AudioClip through SlotsAudioManager when the object is enabled, or when it is disabled if
 * TriggerOnEnable is false. With a positive DelayPlayTime, the clip plays after that wait.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

public class PlayOneShotOnEnable : MonoBehaviour
{
    public AudioClip AudioClip;
    public AudioMixerGroup AudioMixerGroup;
    public float DelayPlayTime;
    [Tooltip("Set this bool to true to trigger on enable or false to trigger on disable.  If set to disabled, DelayPlayTime can't be greater than 0f")]
    public bool TriggerOnEnable = true;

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
        if (DelayPlayTime <= 0f)
        {
            SlotsAudioManager.Instance.Play(AudioClip, 1, 0, -1, AudioMixerGroup);
        }
        else
        {
            // Unity cannot start a coroutine on an inactive object, which is why the tooltip
            // forbids a delay when triggering on disable.
            StartCoroutine(DelayPlay());
        }
    }

    IEnumerator DelayPlay()
    {
        yield return new WaitForSeconds(DelayPlayTime);
        SlotsAudioManager.Instance.Play(AudioClip, 1, 0, -1, AudioMixerGroup);
    }
}
