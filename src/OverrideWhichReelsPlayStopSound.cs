using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Audio;

public class OverrideWhichReelsPlayStopSound : MonoBehaviour
{
    /// <summary>
    /// Keeps the original reel stop sound. Turn off if material isn't wanted.
    /// </summary>
    public bool PlayOriginalReelSound;

    /// <summary>
    /// Unlimited amount of reels may stop with this sound. Please make sure to match the act of having a reel stop to the sound.
    /// </summary>
    public List<ReelStopEvent> ReelStopEvents;
    public AudioMixerGroup MixerGroup;

    /// <summary>
    /// Plays the custom sound for a listed reel. Returns true only when a custom clip played and
    /// the original stop sound should also play. Otherwise returns false.
    /// </summary>
    public bool RunReel(int reelIndex)
    {
        if (Contains(reelIndex))
        {
            // If several events share a reel number, only the first one's clip is used.
            AudioClip audio = ReelStopEvents.Find((ReelStopEvent reelEvent) => reelEvent.ReelNumber == reelIndex).AudioClip;

            if (audio != null)
            {
                SlotsAudioManager.Instance.Play(audio, 1f, 0f, -1f, MixerGroup);
                if (PlayOriginalReelSound)
                    return true;
            }
        }
        return false;
    }

    public bool Contains(int reelIndex)
    {
        return ReelStopEvents.Any((ReelStopEvent reelEvent) => reelEvent.ReelNumber == reelIndex);
    }
}

[System.Serializable]
public class ReelStopEvent
{
    public int ReelNumber;
    public AudioClip AudioClip;
}
