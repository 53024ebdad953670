using UnityEngine;
using UnityEngine.Audio;

public class QuickStopSound : MonoBehaviour {

    /// <summary>
    /// Sound that plays when Quick Stop is activated. If left blank, no sound plays.
    /// </summary>
    public AudioClip QuickStopAudioClip;
    public AudioMixerGroup MixerGroup;

    /// <summary>
    /// Plays nothing when no clip is assigned.
    /// </summary>
    public void Play()
    {
        if (QuickStopAudioClip == null)
        {
            return;
        }

        SlotsAudioManager.Instance.Play(QuickStopAudioClip, 1f, 0f, -1f, MixerGroup);
    }
}
