/*
 * Takes over the music when enabled. It silences its own AudioSource, stops every other
 * AudioSource after StopOthersDelay (fading them first if asked), and plays its own clip after
 * StartSelfDelay. The two coroutines run independently, so the delays overlap rather than add.
 */
using UnityEngine;
using System.Collections;

public class EndMainMusic : MonoBehaviour
{
    public float StopOthersDelay;
    public float StartSelfDelay;
    [Space(10)]
    public bool WillFadeOutOthers;
    public float FadeOutTime;

    private void OnEnable() 
    {
        GetComponent<AudioSource>().playOnAwake = false;
        GetComponent<AudioSource>().Stop();
        
        StartCoroutine(StopOtherAudio());
        StartCoroutine(StartThisAudio());
    }

    private IEnumerator StopOtherAudio()
    {
        yield return new WaitForSeconds(StopOthersDelay);

       
       // Sources are gathered once, after the delay, so any created later are not affected.
       AudioSource[] otherAudioSources = GameObject.FindObjectsOfType<AudioSource>();

        if (WillFadeOutOthers)
        {
            float timer = 0;
            while (timer <= FadeOutTime)
            {
                foreach (AudioSource source in otherAudioSources)
                {
                    if (source != null && source.gameObject != gameObject)
                    {
                        // Volume runs from 1 down to 0 whatever its starting level, so 0.5 s into
                        // a 2 s fade gives 0.75.
                        source.volume = Mathf.Lerp(1, 0, timer / FadeOutTime);
                    }
                }

                timer += Time.deltaTime;
                yield return null;
            }
        }

        foreach (AudioSource source in otherAudioSources)
        {
            if (source != null && source.gameObject != gameObject)
            {
                source.Stop();
                // Volume goes back to 1 so the source plays at full level if it is started again.
                source.volume = 1;
            }
        }
    }

    private IEnumerator StartThisAudio()
    {
        yield return new WaitForSeconds(StartSelfDelay);

        GetComponent<AudioSource>().Play();
    }
}
