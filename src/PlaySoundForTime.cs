/*
 * On Start, plays Sound as a unique source through SlotsAudioManager and kills that source after
 * PlayTime seconds. With no Sound it does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlaySoundForTime : MonoBehaviour
{
    public AudioClip Sound;

    public float PlayTime;
    public float DropTime;

    private AudioSource Audio;
    // Use this for initialization
    private void Start()
    {
        StartCoroutine(PlaySound());
    }

    private IEnumerator PlaySound()
    {
        if (this.Sound == null)
        {
            yield break;
        }
        var audio = SlotsAudioManager.Instance.PlayUnique(this.Sound);

        yield return new WaitForSeconds(this.PlayTime);

        // The source is killed even if the clip is longer than PlayTime, cutting it short.
        SlotsAudioManager.Instance.KillAudioSource(audio);
    }

}
