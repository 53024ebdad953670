// Stand-in for the Unity engine: the namespaces that scripts import without using anything from them
// (UnityEditor in a tk2d editor script, UnityEngine.EventSystems), each with the one type that makes
// the namespace exist.
namespace UnityEditor
{
    public static class EditorApplication
    {
        public static bool isPlaying => true;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
