// Stand-in for the Unity engine: LayerMask, a bit mask of layers, with the built-in layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the slots between and after them are unnamed in this stand-in.
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        // -1 for a name that is not a layer, as Unity answers.
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(Names, layerName);
    }
}
