/*
 * Fades a list of music sources to silence after a stretch in which the idle count is not reset,
 * and can fade them back in. Init registers the first source and starts FadeMusicIfIdle. That loop
 * waits until IdleElapsedTime reaches 15 seconds, lowers volume over another 15 seconds while
 * EnableMusicFade holds, then restarts itself. Callers keep music up by calling
 * ResetIdleElapsedTime. Init must run first, because AddMusicToFade adds to the list Init creates.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class MusicIdleFade : MonoBehaviour
{
    private const float IDLE_MUSIC_FADE_TIME = 15f;
    private const float MUSIC_FADE_TIME = 4f;

    /// <summary>
    /// Gate for the idle fade. StartFadeMusic sets it, and each pass of FadeMusicIfIdle clears it
    /// when the pass ends.
    /// </summary>
    private bool EnableMusicFade { get; set; }
    private float IdleElapsedTime { get; set; }
    private System.Collections.Generic.List<AudioSource> MusicsToFade { get; set; }

    public void Init(AudioSource music)
    {
        this.MusicsToFade = new System.Collections.Generic.List<AudioSource>();
        this.MusicsToFade.Add(music);
        StartFadeMusic();
        StartCoroutine(FadeMusicIfIdle());
    }

    /// <summary>
    /// Also re-arms the idle fade and restarts the idle count before the fade-in begins after
    /// delay.
    /// </summary>
    public void StartFadeInCurrentMusic(float durationSeconds = MUSIC_FADE_TIME, float delay = 0f)
    {
        StartFadeMusic();

        this.StopCoroutine(FadeInCurrentMusic(durationSeconds, delay));
        StartCoroutine(FadeInCurrentMusic(durationSeconds, delay));
    }

    public void ResetIdleElapsedTime()
    {
        IdleElapsedTime = 0f;
    }

    public void AddMusicToFade(AudioSource moreMusic)
    {
        if (moreMusic != null)
        {
            this.MusicsToFade.Add(moreMusic);
        }
    }

    private void StartFadeMusic()
    {
        EnableMusicFade = true;
        ResetIdleElapsedTime();
    }

    private void ResetMusicIdle()
    {
        if (this.MusicsToFade != null)
        {
            foreach (AudioSource music in this.MusicsToFade)
            {
                music.volume = 1f;
            }
            EnableMusicFade = false;
        }
    }

    private IEnumerator FadeInCurrentMusic(float durationSeconds, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        if (this.MusicsToFade != null)
        {
            // The fade-in runs only if some source is below 0.1 volume. Every source, louder ones
            // included, then follows the same ramp from 0 toward 1.
            var firstMusic = this.MusicsToFade.FirstOrDefault((m) => m.volume < 0.1f);
            if (firstMusic != null)
            {
                var elapsed = 0.0f;
                while (elapsed < durationSeconds)
                {
                    foreach (AudioSource music in this.MusicsToFade)
                    {
                        music.volume = Mathf.Lerp(0, 1, elapsed / durationSeconds);
                    }
                    yield return null;
                    // Elapsed advances by fixedDeltaTime once per frame rather than by the frame's
                    // own time. At a fixedDeltaTime of 0.02 and 60 frames per second, a 4-second
                    // fade takes 200 frames, about 3.3 real seconds.
                    elapsed += Time.fixedDeltaTime;
                }
            }
        }
    }

    private IEnumerator FadeMusicIfIdle()
    {
        // Idle time is counted in fixedDeltaTime steps, one per frame, so ResetIdleElapsedTime at
        // any point during this wait restarts the 15-second count.
        while (IdleElapsedTime < IDLE_MUSIC_FADE_TIME)
        {
            yield return null;
            IdleElapsedTime += Time.fixedDeltaTime;
        }

        if (this.MusicsToFade != null && EnableMusicFade)
        {
            var elapsed = 0.0f;
            while (elapsed < IDLE_MUSIC_FADE_TIME && EnableMusicFade)
            {
                foreach (AudioSource music in this.MusicsToFade)
                {
                    // Every source above 0 gets the same ramp value, so 7.5 elapsed seconds give
                    // 0.5. Silent sources are skipped.
                    if (music.volume > 0)
                    {
                        music.volume = Mathf.Lerp(1, 0, elapsed / IDLE_MUSIC_FADE_TIME);
                    }
                }
                yield return null;
                elapsed += Time.fixedDeltaTime;
            }

            // If the ramp ran to the end, volume is pinned at 0. If EnableMusicFade was cleared
            // partway, every source returns to full volume.
            if (EnableMusicFade)
            {
                foreach (AudioSource music in this.MusicsToFade)
                {
                    music.volume = 0f;
                }
            }
            else
            {
                foreach (AudioSource music in this.MusicsToFade)
                {
                    music.volume = 1f;
                }
            }
        }

        // Each pass ends with a fresh idle count and fading disabled. A later pass therefore
        // lowers volume only if StartFadeMusic has set EnableMusicFade again by the time the idle
        // wait ends.
        IdleElapsedTime = 0f;
        EnableMusicFade = false;
        this.StopCoroutine(FadeMusicIfIdle());
        StartCoroutine(FadeMusicIfIdle());
    }
}
