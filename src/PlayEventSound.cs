/*
 * Plays the configured sound event once on Awake if an EventSoundPlayer instance exists.
 */
using UnityEngine;

public class PlayEventSound : MonoBehaviour {
    
    public EventSoundPlayer.SoundEvent Event;
    
    public void Awake () {
        if (EventSoundPlayer.Instance != null) {
            EventSoundPlayer.Instance.PlaySound(Event);
        }
    }
}
