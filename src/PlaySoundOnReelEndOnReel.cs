using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

/// <summary>
/// Used to play tunes during spin. A way to bypass having Wings activated at all times during spin are allow for continual sound.
/// </summary>
public class PlaySoundOnReelEndOnReel : MonoBehaviour
{
    /// <summary>
    /// Sound/Music during spin
    /// </summary>
    public List<AudioClip> SoundEffects;
    public AudioMixerGroup MixerGroup;

    /// <summary>
    /// At which reel the tune will begin
    /// </summary>
    public int StartReel;

    /// <summary>
    /// At which reel the tune will end
    /// </summary>
    public int EndReel;

    private bool PlayedOnce;
    private bool StoppedOnce;
    private List<AudioSource> InstantiatedAudioSources = new List<AudioSource>();

    /// <summary>
    /// Calls are expected in stop order. Reel 0 or lower resets the flags for a new spin. A quick
    /// stop cuts every playing sound and skips the start and end checks.
    /// </summary>
    public void Run(int reelNum, bool quickStop)
    {
        if (reelNum <= 0)
        {
            PlayedOnce = false;
            StoppedOnce = false;
        }

        if (quickStop)
        {
            CleanSounds();
            return;
        }

        // Start and end are each handled once per spin. If StartReel and EndReel are equal, the
        // sound starts and stops on the same call.
        if (reelNum >= StartReel && !PlayedOnce)
        {
            StartSound();
        }

        if (reelNum >= EndReel && !StoppedOnce)
        {
            EndSound();
        }
    }

    /// <summary>
    /// Clears sources still playing from an earlier start before creating new ones, so they do not
    /// stack.
    /// </summary>
    private void StartSound()
    {
        PlayedOnce = true;

        if (InstantiatedAudioSources != null)
        {
            CleanSounds();
        }

        PlaySounds();
    }

    private void EndSound()
    {
        StoppedOnce = true;

        if (InstantiatedAudioSources == null)
        {
            return;
        }

        CleanSounds();
    }

    private void PlaySounds()
    {
        foreach (AudioClip Sound in SoundEffects)
        {
            AudioSource instantiatedSource = SlotsAudioManager.Instance.PlayNewSource(Sound);
            instantiatedSource.outputAudioMixerGroup = MixerGroup;
            InstantiatedAudioSources.Add(instantiatedSource);
        }
    }

    /// <summary>
    /// Stops and destroys every source this component created, then empties the list.
    /// </summary>
    private void CleanSounds()
    {
        foreach (AudioSource AudioInstantiated in InstantiatedAudioSources)
        {
            if (InstantiatedAudioSources != null)
            {
                AudioInstantiated.Stop();
                Destroy(AudioInstantiated.gameObject);
            }
        }

        InstantiatedAudioSources.Clear();
    }
}
