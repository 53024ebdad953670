using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Linq;

/**
* Audio Manager for Slots Games.
*/
public class SlotsAudioManager : MonoBehaviour
{
	/// <summary>
	/// These must match the snapshot names in the mixer assets exactly, since FindSnapshot looks
	/// them up by name.
	/// </summary>
	public const string SNAPSHOT_LOBBY = "Lobby";
	public const string SNAPSHOT_NORMAL_PLAY_MODE = "Normal play mode";
	public const string SNAPSHOT_FREESPIN_PLAY_MODE = "Freespin play mode";
	public const string SNAPSHOT_BONUS_PLAY_MODE = "Bonus play mode";
	public const string SNAPSHOT_BONUS_PLAY_MODE_ENDING = "Bonus play mode ending";
	public const string SNAPSHOT_MACHINE_LOADING = "Machine loading";

	/// <summary>
	/// Group names passed to GetMixerGroup.
	/// </summary>
	public const string GROUP_STINGERS = "Stingers";
	public const string GROUP_MUSIC = "Music";
	public const string GROUP_AMBIENCE = "Ambience";
	public const string GROUP_VO = "VO";
	public const string GROUP_SFX = "SFX";

	// Singleton
	private static SlotsAudioManager instance;
	
	// The Audiosource that plays one-shot sounds (less flexibility)
	private AudioSource m_oneShotSource;

	// AudioSources that are currently playing
	private List<AudioSource> m_playingSources;

	private string m_currentSnapshot;

	private AudioMixer m_mixer;
	private AudioMixer m_overrideMixer;

	/** Singleton Instance*/
	public static SlotsAudioManager Instance
	{
		// AddComponent runs Awake before it returns, so a manager created here is already
		// registered, kept across scenes and set up. Setup loads the mixer from Resources, and
		// this lazy path loads it too if it is still missing.
		get
		{
			if (instance == null) 
			{
				instance = FindObjectOfType<SlotsAudioManager> ();
				if (instance == null) 
				{
					instance = new GameObject ("SlotsAudioManager").AddComponent<SlotsAudioManager>();
				}
				if(instance.m_mixer == null)
				{
					instance.m_mixer = Resources.Load("Audio/SimpleAudioMixer") as AudioMixer;
				}
			}
			return instance;
		}
	}

	// Initialization
	private void Awake()
	{
		// Singleton initialization
		if (instance == null) 
		{
			// Set the current instance
			instance = this;
			
			// Don't destroy between levels
			DontDestroyOnLoad (gameObject);
		}
		else if (instance != this) 
		{
			// This is here incase two or more instances of this script happened
			// to launch at the same time.
			// Destroy that instance
			Destroy (gameObject);
			
			// Returning here keeps a duplicate that is being destroyed from running Setup.
			return;
		}

		Setup ();
	}

	
	//set up initial state
	private void Setup()
	{
		m_playingSources = new List<AudioSource>();

		if(m_mixer == null)
		{
			m_mixer = Resources.Load("Audio/SimpleAudioMixer") as AudioMixer;
		}

		// Setup the one shot audio source
		if(m_oneShotSource == null)
		{
			m_oneShotSource = gameObject.GetComponent<AudioSource>();
		}

		if(m_oneShotSource == null)
		{
			// Add an audio source for one shot sounds 
			// (Usually used on fanfares for non-loopable sounds that totally interrupt and overpower in contrast to the background music)
			m_oneShotSource = gameObject.AddComponent<AudioSource>();
			m_oneShotSource.playOnAwake = false;
		}
		// The "SoundSource" tag must be defined in the project, or Unity throws when it is set.
		m_oneShotSource.tag = "SoundSource";
		
	}

	// Play an AudioClip
	public float Play(AudioClip clip, float vol = 1f, float offset = 0f, float length = -1, AudioMixerGroup mixerGroup = null)
	{
		// For insurance, check the clip
		if(clip == null)
		{
			Debug.Log("SOUND NOT FOUND");
			return 0f;
		}
		
		if (!UserManager.Instance.User.MuteSound)
		{
			// With no offset and no length limit, the shared one-shot source is used. Otherwise a
			// dedicated source is built so playback can start at offset and LoopEnd can stop it
			// after length.
			if(offset == 0f && length == -1f)
			{
				// The group is set on the shared source, so it applies to every one-shot still
				// playing from it.
				m_oneShotSource.outputAudioMixerGroup = mixerGroup;
				m_oneShotSource.PlayOneShot (clip, vol);
				return clip.length;
			}
			else
			{
				AudioSource src = BuildNewAudioSource();
				m_playingSources.Add(src);
				src.clip = clip;
				src.time = offset;
				src.outputAudioMixerGroup = mixerGroup;
				src.volume = vol;
				if(length == -1f)
				{
					length = clip.length - offset;
				}
				src.Play();
				
				StartCoroutine(LoopEnd(src, length, vol));
				// The returned time counts from the offset: a 3 s clip started at 1 s returns 2.
				return clip.length - offset;
			}
		}
		else
		{
			return 0f;
		}
	}

	/// <summary>
	/// The caller owns the returned source. It is not tracked in m_playingSources, and nothing here
	/// destroys it.
	/// </summary>
	public AudioSource PlayNewSource(AudioClip clip)
	{
		if(clip == null)
		{
			Debug.Log("Invalid AudioClip");
			return null;
		}
		if (UserManager.Instance.User.MuteSound)
		{
			return null;
		}

		AudioSource src = BuildNewAudioSource();
		src.clip = clip;
		src.Play ();

		return src;
	}

	public AudioSource PlayUnique(AudioClip clip)
	{
		AudioSource src = PlayNewSource(clip);
		if(src == null)
		{
			Debug.Log("SOUND NOT FOUND");
			return null;
		}

		// LoopEnd waits the clip's full length in total (length minus 0.5 s, then 0.5 s) and then
		// destroys the source.
		StartCoroutine(LoopEnd(src, clip.length));
		
		return src;
	}
	
	//play from source
	public float Play(AudioSource src, float vol = 1f, float offset = 0f, float length = -1)
	{
		if(src == null)
		{
			Debug.Log("SOUND NOT FOUND");
			return 0;
		}
		
		if (!UserManager.Instance.User.MuteSound)
		{
			// On the shared path the caller's source just plays. Otherwise LoopEnd later destroys
			// its GameObject, so only pass a source whose object may be destroyed.
			if(offset == 0f && length == -1f)
			{
				src.Play();
				return src.clip.length;
			}
			else
			{
				m_playingSources.Add(src);
				src.time = offset;
				if(length == -1f)
				{
					length = src.clip.length - offset;
				}
				
				src.Play ();
				
				StartCoroutine(LoopEnd(src, length, vol));
				
				return src.clip.length - offset;
			}
		}
		else
		{
			return 0f;
		}
		
	}
	
	//play sound from list of predetermined sounds
	public float PlayFromSet(List<AudioClip> soundFiles, float vol = 1f, float offset = 0f)
	{
		// An empty list plays nothing and returns 0.
		if(soundFiles.Count > 0)
		{
			return Instance.Play(soundFiles[Random.Range(0, soundFiles.Count)], vol, offset);
		}
		
		return 0f;
	}
	
	public float PlayFromSet(List<string> soundNames, float vol = 1f, float offset = 0f)
	{
		// soundNames must not be empty, because indexing an empty list throws.
		string name = soundNames[Random.Range(0, soundNames.Count)];
		return Instance.Play(Resources.Load("Audio/"+name) as AudioClip, vol, offset);
	}
	
	//stop the last played audio source
	public void Stop()
	{
		// Only the shared one-shot source stops; sources built by BuildNewAudioSource keep
		// playing.
		m_oneShotSource.Stop();
	}
	
	
	/// <summary>
	/// Used to loop a piece of audio by replaying it on 
	/// </summary>
	/// <returns>The audiosource</returns>
	/// <param name="clip">Clip.</param>
	/// <param name="vol">Vol.</param>
	/// <param name="startOffset">Start offset.</param>
	/// <param name="totalLength">Total length to play this audio before ending the loop</param>
	public AudioSource Loop(AudioClip clip, float vol = 1f, float startOffset = 0f, float totalLength = 5f, AudioClip endingClip = null, float delay = 0f)
	{
		if(UserManager.Instance.User != null && !UserManager.Instance.User.MuteSound) 
		{
			AudioSource src = BuildNewAudioSource();
			m_playingSources.Add(src);
			src.clip = clip;
			src.loop = true;
			src.volume = vol;
			src.time = startOffset;
			// src.time is set first, so a delayed start still begins at startOffset.
			if(delay <= 0f)
			{
				src.Play();
			}
			else
			{
				StartCoroutine(LoopStart(src, delay));
			}
			
			// Without an ending clip no LoopEnd is started, so the caller must stop the returned
			// looping source with KillAudioSource.
			if(endingClip != null)
			{
				StartCoroutine(LoopEnd(src, totalLength, vol, endingClip));
			}
			
			return src;
		}
		return null;
	}

	//yield, then play sound
	public IEnumerator LoopStart(AudioSource src, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		src.Play();
	}
	
	//can be used for stopping loops, or ending them with a different audioclip
	public IEnumerator LoopEnd(AudioSource src, float totalLength, float vol = 1f, AudioClip endingClip = null)
	{
		if(!UserManager.Instance.User.MuteSound) 
		{
			// The ending clip starts 0.5 s before the cutoff so it overlaps the loop's tail. For
			// example, totalLength 5 starts the ending clip at 4.5 s and destroys the source at 5
			// s.
			yield return new WaitForSeconds(totalLength-0.5F);
			if(endingClip != null)
			{
				Play(endingClip, vol);
			}

			yield return new WaitForSeconds(0.5F);
			
			KillAudioSource(src);
		}
	}
	
	private AudioSource BuildNewAudioSource()
	{
		GameObject newAudioObj = new GameObject("LoopingAudioSource");
		AudioSource src = newAudioObj.AddComponent<AudioSource>();
		src = newAudioObj.GetComponent<AudioSource>();
		return src;
	}
	
	/// <summary>
	/// This destroys the whole GameObject, not just the component.
	/// </summary>
	public void KillAudioSource(AudioSource src)
	{
		if(src != null)
		{
			if(m_playingSources != null && m_playingSources.Contains(src))
			{
				m_playingSources.Remove(src);
			}
			
			src.Stop ();
			Destroy(src.gameObject);
		}
	}
	
	// load audio clip and play it
	public float PlaySound(string sound, string machineName = "", float vol = 1.0f, float startOffset = 0.0f)
	{
		AudioClip soundClip = GetSound(sound, machineName);
		if(soundClip == null)
		{
			return 0f;
		}
		else
		{
			return Instance.Play(soundClip , vol, startOffset);
		}
	}
	
	/// <summary>
	/// Lookup order is the latest loader's bundle, then "&lt;machineName&gt;Audio/&lt;sound&gt;",
	/// then "Audio/&lt;sound&gt;". There is no slash after the machine name: "Reel" gives
	/// "ReelAudio/spin".
	/// </summary>
	public AudioClip GetSound(string sound, string machineName)
	{
		// See if the sound is loaded in the loader
		if(SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle.Contains(sound))
		{
			return SlotLoader.LatestLoader.Bundle.LoadAsset(sound) as AudioClip;
		}
		// First check special directory
		AudioClip soundClip = Resources.Load(machineName + "Audio/" + sound) as AudioClip;
		if(soundClip == null) 
		{
			//check common directory
			soundClip = Resources.Load("Audio/" + sound) as AudioClip;
		}
		if(soundClip == null) 
		{
			return null;
		}
		
		return soundClip;
	}

	//Override Mixer functions
	//We have these so that there's a specific flow of control for using override mixers
	public void SetOverrideMixer(AudioMixer overrideMixer)
	{
		if(overrideMixer != null)
		{
			m_overrideMixer = overrideMixer;

			//change snapshot if there is currently a snapshot playing
			AudioMixerSnapshot overrideSnapshot = (AudioMixerSnapshot)m_overrideMixer.FindSnapshot(m_currentSnapshot);
			if(overrideSnapshot != null)
			{
				overrideSnapshot.TransitionTo(0.0f);
			}
		}
		
	}
	
	public void UnsetOverrideMixer()
	{
		m_overrideMixer = null;
	}

	/// <summary>
	/// Gets the mixer. Will return the override mixer if it has been assigned, otherwise returns the standard mixer.
	/// </summary>
	/// <returns>The mixer.</returns>
	public AudioMixer GetMixer()
	{
		if(m_overrideMixer != null)
		{
			return m_overrideMixer;
		}

		return m_mixer;
	}
	
	//sounds need to be at least 0.1s long otherwise there is severe audio popping/
	//the transform_to_reach also falls away super quickly which is why it's so short
	public void ChangeMixerSnapshot(string snapshot, float timeToReach = 1.0f)
	{
		// The name is kept even when neither mixer has that snapshot, so a later override mixer
		// can still pick it up.
		m_currentSnapshot = snapshot;

		//change standard mixer
		AudioMixerSnapshot standardSnapshot = (AudioMixerSnapshot)m_mixer.FindSnapshot(m_currentSnapshot);

		if(standardSnapshot != null)
		{
			standardSnapshot.TransitionTo(timeToReach);
		}

		//change the override mixer if there is one
		if(m_overrideMixer != null)
		{
			AudioMixerSnapshot overrideSnapshot = (AudioMixerSnapshot)m_overrideMixer.FindSnapshot(m_currentSnapshot);
			if(overrideSnapshot != null)
			{
				overrideSnapshot.TransitionTo(timeToReach);
			}
		}
	}

	/// <summary>
	/// Uses the override mixer when one is set. Returns null when no group matches.
	/// </summary>
	public AudioMixerGroup GetMixerGroup(string groupName)
	{
		AudioMixerGroup[] groups = GetMixer().FindMatchingGroups(groupName);
		return groups.FirstOrDefault();
	}
}
