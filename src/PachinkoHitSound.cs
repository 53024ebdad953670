using UnityEngine;

/// <summary>
/// Plays one of its clips, at random, each time its object is hit.
/// </summary>
public class PachinkoHitSound : MonoBehaviour
{
    public AudioClip[] Clips = new AudioClip[0];
    public float Volume = 1f;

    public void Hit()
    {
        if (Clips.Length > 0)
        {
            SlotsAudioManager.Instance.Play(Clips[Random.Range(0, Clips.Length)], Volume);
        }
    }
}
