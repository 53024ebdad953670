/*
 * When the object starts, after an optional Delay, plays Audio through SlotsAudioManager as a
 * one-shot, a loop or a unique source, and routes any kept source to MusicMixerGroup. OnDestroy
 * stops the manager and the kept source.
 */
using UnityEngine;
using System.Collections;

public class PlayAudioScript : MonoBehaviour {
    public AudioClip Audio;
	public UnityEngine.Audio.AudioMixerGroup MusicMixerGroup;
	public bool OneShot = true;
	public float Volume = 1f;
    public float Delay;
    public bool Loop;
    
    private AudioSource PlayingSource;
	
	IEnumerator Start () {
	    if (Audio==null || SlotsAudioManager.Instance == null)
	        yield break;
	    if (Delay > 0)
	        yield return new WaitForSeconds(Delay);
	    // Checked again after the wait, because the clip or the manager may be gone by then.
	    if (Audio==null || SlotsAudioManager.Instance == null)
	        yield break;
		if (OneShot) {
            // Only the loop and unique paths keep an AudioSource. A plain one-shot is not tracked,
            // so the mixer group is not applied to it.
            if (Loop)
                PlayingSource = SlotsAudioManager.Instance.Loop(Audio, Volume, 0.0f, 5f, null, 0f);
            else
                SlotsAudioManager.Instance.Play(Audio, Volume, 0.0f, -1.0f, null);
		} else {
			PlayingSource = SlotsAudioManager.Instance.PlayUnique(Audio);
			PlayingSource.volume = Volume;
		}
		
		if (MusicMixerGroup != null && PlayingSource != null)
			PlayingSource.outputAudioMixerGroup = MusicMixerGroup;
	}

	void OnDestroy() {
		if (SlotsAudioManager.Instance != null)
			SlotsAudioManager.Instance.Stop();
		
		if (PlayingSource != null) {
			PlayingSource.Stop();
			// The source's whole GameObject is destroyed, not only the source.
			Destroy(PlayingSource.gameObject);
			PlayingSource = null;
		}
	}
}
