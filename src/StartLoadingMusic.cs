/*
 * Init step that plays the LoadingMusic_uc clip from Resources through SlotsAudioManager at full
 * volume on the Music mixer group. It keeps the source across scene loads. HasLoadingMusic is
 * static and is set once any instance finds the clip. FadeLoadingMusic tweens the volume to zero
 * over the given time and then kills the source. It acts only on the source held by the instance
 * that ran Execute.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;

public class StartLoadingMusic : IInitStep {
    private AudioClip LoadingAudioClip;

    public static bool HasLoadingMusic = false;
    AudioSource LoadingMusic;
   
    public StartLoadingMusic() {
        
    }

    public string GetName() {
        return "StartLoadingMusic";
    }

    public IEnumerator Execute() {
        LoadingAudioClip = Resources.Load("Audio/LoadingMusic_uc") as AudioClip;

        if (LoadingAudioClip != null) {       
            LoadingMusic = SlotsAudioManager.Instance.PlayUnique(LoadingAudioClip);
            LoadingMusic.volume = 1.0f;
            LoadingMusic.outputAudioMixerGroup = SlotsAudioManager.Instance.GetMixerGroup("Music");
            GameObject.DontDestroyOnLoad(LoadingMusic);
            HasLoadingMusic = true;
        }

        yield return null;
    }

    public void FadeLoadingMusic(float time) {
        if (LoadingMusic != null) {
            HOTween.To(LoadingMusic, time, new TweenParms().Prop("volume", 0).OnComplete(StopLoadingMusic));
        }
    }
        
    void StopLoadingMusic() {
        if (LoadingMusic != null) {
            SlotsAudioManager.Instance.KillAudioSource(LoadingMusic);
        }
    }
}
