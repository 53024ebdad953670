using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A machine's sound effects, by name or by Sound. Clips come from the machine's own references
/// when it has them, else from Resources ("&lt;machine&gt;Audio/&lt;name&gt;", then "Audio/&lt;name&gt;").
/// Sounds played during a spin belong to it: when the reel spin sound stops they stop too, unless
/// played with skipActiveReelCheck.
/// </summary>
public class SimpleSound
{
    private class Playing
    {
        public string Name;
        public AudioSource Source;
        public float EndTime;
        public bool ReelBound;
    }

    private readonly string machineName;

    private readonly Dictionary<string, AudioClip> clips;

    private readonly Dictionary<string, int> variantCounts = new Dictionary<string, int>();

    private readonly List<Playing> playing = new List<Playing>();

    public SimpleSound(string machineName)
    {
        this.machineName = machineName;
    }

    public SimpleSound(Dictionary<string, AudioClip> clips)
    {
        this.clips = clips;
    }

    /// <summary>
    /// Without forceRestart a sound still playing goes on and is not started again. A variant index
    /// picks among the clips "&lt;name&gt;0", "&lt;name&gt;1"... (wrapping round), as does the reel
    /// index of a pitch modifier; with no such clips the plain one plays. The reel spin sound loops.
    /// </summary>
    public void Play(Sound sound, bool forceRestart = true, int variant = -1, int pitchModifierIndex = -1)
    {
        string name = sound.ToString();
        RemoveFinished();
        if (!forceRestart && playing.Exists(p => p.Name == name))
        {
            return;
        }
        Stop(name);
        int index = variant >= 0 ? variant : pitchModifierIndex;
        AudioClip clip = index >= 0 ? GetVariant(name, index) : null;
        Start(name, clip ?? GetClip(name), sound == Sound.ReelSpin, false);
    }

    public void Play(string name, bool loop = false, bool skipActiveReelCheck = false)
    {
        RemoveFinished();
        Start(name, GetClip(name), loop, !skipActiveReelCheck);
    }

    public void Stop()
    {
        foreach (Playing sound in playing)
        {
            Kill(sound);
        }
        playing.Clear();
    }

    /// <summary>
    /// Stopping the reel spin also stops the sounds of that spin.
    /// </summary>
    public void Stop(Sound sound)
    {
        Stop(sound.ToString());
        if (sound == Sound.ReelSpin)
        {
            foreach (Playing bound in playing.FindAll(p => p.ReelBound))
            {
                Kill(bound);
                playing.Remove(bound);
            }
        }
    }

    private void Stop(string name)
    {
        foreach (Playing sound in playing.FindAll(p => p.Name == name))
        {
            Kill(sound);
            playing.Remove(sound);
        }
    }

    private void Start(string name, AudioClip clip, bool loop, bool reelBound)
    {
        if (clip == null)
        {
            return;
        }
        AudioSource source = SlotsAudioManager.Instance.PlayNewSource(clip);
        if (source == null)
        {
            return;
        }
        source.loop = loop;
        playing.Add(new Playing
        {
            Name = name,
            Source = source,
            EndTime = loop ? float.MaxValue : Time.time + clip.length,
            ReelBound = reelBound
        });
    }

    private void RemoveFinished()
    {
        foreach (Playing done in playing.FindAll(p => p.EndTime <= Time.time || p.Source == null))
        {
            Kill(done);
            playing.Remove(done);
        }
    }

    private static void Kill(Playing sound)
    {
        if (sound.Source != null)
        {
            sound.Source.Stop();
            Object.Destroy(sound.Source.gameObject);
        }
    }

    private AudioClip GetVariant(string name, int index)
    {
        int count;
        if (!variantCounts.TryGetValue(name, out count))
        {
            while (GetClip(name + count) != null)
            {
                count++;
            }
            variantCounts[name] = count;
        }
        return count > 0 ? GetClip(name + (index % count)) : null;
    }

    private AudioClip GetClip(string name)
    {
        AudioClip clip;
        if (clips != null && clips.TryGetValue(name.ToLower(), out clip))
        {
            return clip;
        }
        return SlotsAudioManager.Instance.GetSound(name, machineName ?? string.Empty);
    }
}
