// Stand-in for the Unity engine: audio as inert objects that keep their settings (clip, volume, time,
// mixer routing); no sound is made.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float time { get; set; }

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop() => time = 0f;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer; a blank one grows the groups and snapshots asked for by name.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        internal AudioMixer()
        {
        }

        /// <summary>
        /// Unity returns the groups whose path matches subPath, which may be none. Here the array
        /// always holds exactly one group, made once for each exact subPath.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!groups.TryGetValue(subPath, out AudioMixerGroup group))
            {
                groups[subPath] = group = new AudioMixerGroup { name = subPath };
            }
            return new[] { group };
        }

        /// <summary>
        /// Unity gives null for a snapshot name the mixer lacks, whereas here a snapshot is always
        /// made.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!snapshots.TryGetValue(name, out AudioMixerSnapshot snapshot))
            {
                snapshots[name] = snapshot = new AudioMixerSnapshot { name = name };
            }
            return snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot()
        {
        }

        public void TransitionTo(float timeToReach)
        {
        }
    }
}
