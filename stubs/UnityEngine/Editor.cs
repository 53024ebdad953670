// Stand-in for the Unity engine: the namespaces that scripts import without using anything from them
// (UnityEditor in a tk2d editor script, UnityEngine.EventSystems); a namespace exists by holding a type.
namespace UnityEditor
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.EventSystems
{
    internal static class NamespaceMarker
    {
    }
}
