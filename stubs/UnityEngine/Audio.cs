// Stand-in for the Unity engine: audio as inert objects that keep their state (clip, volume, playing);
// no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }
}
