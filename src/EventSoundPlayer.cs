/*
 * Plays the free-spin or wild win sound and ducks every other AudioSource in the scene for the
 * clip's length. Only one Instance is kept, and later copies destroy themselves. Each sound plays
 * at most once per spin: PlaySound clears its ready flag, and the spin-start handler on each
 * machine in DeluxeMachines sets both flags again. The running coroutine and the DuckedVolumes map
 * it fills are shared, so a new sound can undo a ducking that was cut short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventSoundPlayer : MonoBehaviour 
{
    public static EventSoundPlayer Instance;

    public DeluxeMachine[] DeluxeMachines;

    private bool FreeIsReady = true;
    public AudioClip FreeWinSpinSound;
	
    private bool WildIsReady = true;
    public AudioClip WildWinSound;

	[UnityEngine.Range(0, 1)]
	public float VolumeDropRatio;

	public float DropDelay;
	public bool AllSoundsStartVolumeAt1;

    private Coroutine DropAndPlayCoroutine;
    /// <summary>
    /// Holds the original volumes of the sources ducked by the current run, and is null when no run
    /// has ducked anything.
    /// </summary>
    private Dictionary<AudioSource, float> DuckedVolumes;

    public enum SoundEvent{
        free, 
        wild
    }

    private void OnEnable() 
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            Instance = this;
        }

        if (DeluxeMachines.Length <= 0)
        {
            Debug.LogError("Machines not set up");
        }

        else foreach(DeluxeMachine machine in DeluxeMachines)
        {
            // Re-arms both sounds at the start of each spin on any listed machine.
            machine.OnSpinStartReceiver += delegate(Engine.Spin spin) 
            {
                FreeIsReady = true;
                WildIsReady = true;
            };
        }
    }

    public void PlaySound(SoundEvent eventType)
    {
        switch (eventType)
        {
            default: break;
            case SoundEvent.free: if (FreeIsReady) 
            {
                // Only one ducking run is active. Stopping one midway restores the volumes it
                // ducked before the next run records the originals.
                if (DropAndPlayCoroutine != null)
                {
                    StopCoroutine(DropAndPlayCoroutine);
                    DropAndPlayCoroutine = null;
                    RestoreDuckedVolumes();
                }

                DropAndPlayCoroutine = StartCoroutine(DropAndPlay(FreeWinSpinSound));
                 FreeIsReady = false; } break;
            case SoundEvent.wild: if (WildIsReady) 
            { 
                if (DropAndPlayCoroutine != null) 
                {
                    StopCoroutine(DropAndPlayCoroutine);
                    DropAndPlayCoroutine = null;
                    RestoreDuckedVolumes();
                }

                DropAndPlayCoroutine = StartCoroutine(DropAndPlay(WildWinSound));
                 WildIsReady = false; } break;
        }
    }

    private void RestoreDuckedVolumes()
    {
        if (DuckedVolumes == null) return;
        foreach (KeyValuePair<AudioSource, float> entry in DuckedVolumes)
        {
            // Puts back the recorded volume, or with AllSoundsStartVolumeAt1 forces full volume
            // instead.
            if (entry.Key != null) entry.Key.volume = AllSoundsStartVolumeAt1 ? 1 : entry.Value;
        }
        DuckedVolumes = null;
    }

	public IEnumerator DropAndPlay(AudioClip sound)
	{
        if (DropDelay > 0) yield return new WaitForSeconds(DropDelay);

        GetComponent<AudioSource>().PlayOneShot(sound);
		AudioSource[] otherAudioSources = GameObject.FindObjectsOfType<AudioSource>();

        Dictionary<AudioSource, float> originalVolumes = new Dictionary<AudioSource, float>();
        // This is published before any ducking, so a run stopped during the clip can be undone by
        // RestoreDuckedVolumes.
        DuckedVolumes = originalVolumes;

		foreach (AudioSource source in otherAudioSources)
        {
            if (source == null || source.gameObject == gameObject) continue;

            originalVolumes.Add(source, source.volume);
            // With VolumeDropRatio 0.3, a source at 0.8 drops to 0.24 until the clip ends.
            source.volume *= VolumeDropRatio;
        }

		yield return new WaitForSeconds(sound.length);

		foreach (AudioSource source in otherAudioSources) 
		{
			if (source == null || source.gameObject == gameObject) continue;

			if (!AllSoundsStartVolumeAt1)
			{
				source.volume = originalVolumes[source];
			}
			else
			{
				source.volume = 1;
			}
		}
		DuckedVolumes = null;
	}
}
