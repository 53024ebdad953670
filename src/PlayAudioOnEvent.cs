/*
 * Plays the clip of the first AudioEvent whose Name exactly equals the given event name, through
 * SlotsAudioManager at Volume. Names that match nothing do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class AudioEvent {
	public string Name;
	public AudioClip Audio;
}

public class PlayAudioOnEvent : MonoBehaviour {
	[SerializeField] public List<AudioEvent> Events;
	public float Volume = 1;
	
	void Start () {
	
	}
	
	public void OnEvent(string EventName){
		var EventToPlay = Events.Where(e => e.Name == EventName).FirstOrDefault();
		if (EventToPlay != null) {
			SlotsAudioManager.Instance.Play(EventToPlay.Audio, Volume, 0.0f, -1.0f, null);
		}
	}
}
