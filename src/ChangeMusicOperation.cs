/*
 * Switches the machine's music through the feature's root. The clip, duration, optional mixer
 * group and loop flag are stored at construction. All the work runs in the OnSkippedOrCompleted
 * override, which resets the root's idle timer before playing the clip.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Audio;
using Engine;

public class ChangeMusicOperation : MachineOperation
{
    private AudioClip Music { get; set; }
    private float DurationSeconds { get; set; }
    private SimpleMachineFeature Feature { get; set; }
    private AudioMixerGroup MixerGroup { get; set; }
    private bool LoopMusic { get; set; }

    public ChangeMusicOperation(SimpleMachineFeature feature, AudioClip music, float durationSeconds, AudioMixerGroup mixerGroup = null, 
        bool loopMusic = true)
    {
        Feature = feature;
        Skippable = true;
        Music = music;
        DurationSeconds = durationSeconds;
        MixerGroup = mixerGroup;
        LoopMusic = loopMusic;
    }

    protected override void OnSkippedOrCompleted()
    {
        Feature.Root.ResetIdleElapsedTime();
        Feature.Root.PlayMachineMusic(Music, DurationSeconds, MixerGroup, LoopMusic);
    }
}
