// Stand-in for the Spine runtime for Unity (Spine.Skeleton, SkeletonRenderer, SkeletonAnimation,
// UpdateBonesDelegate): components that keep the animation asked for and their render settings;
// nothing is drawn.
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
    }
}

public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);

public class SkeletonRenderer : MonoBehaviour
{
    public bool useMaskMaterial;
    public bool runOnRenderMaskedObjectCallback;
}

public class SkeletonAnimation : SkeletonRenderer
{
    public bool overrideVertexColor;
    public Color vertexColor;

    /// <summary>The animation playing.</summary>
    public string AnimationName { get; set; }
}
