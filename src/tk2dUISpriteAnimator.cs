using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
/// <summary>
/// Updates the animation using the main thread, rather than on LateUpdate which can give inconsistent results.
/// </summary>
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
    /// <summary>
    /// Update animation, allowing time scale modification.
    /// </summary>
    public override void LateUpdate()
    {
        // The animation is driven by tk2dUITime.deltaTime rather than by the animator's own
        // timing.
        UpdateAnimation(tk2dUITime.deltaTime);
    }
}
