// Stand-in for the Unity engine: TouchScreenKeyboard; no on-screen keyboard is ever shown.
namespace UnityEngine
{
    public sealed class TouchScreenKeyboard
    {
        public static bool visible => false;

        public string text { get; set; } = "";

        public bool done { get; internal set; }

        public bool wasCanceled { get; internal set; }
    }
}
