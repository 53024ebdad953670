/*
 * Holds one serializable entry per win type giving the ring's rotation angle, duration and easing
 * curve.
 */
using System;
using UnityEngine;

[Serializable]
public class TalvirioWheel70RingAnimation
{
    public string WinType;

    [Tooltip("Angle to rotate in degrees")]
    public float Angle;

    [Tooltip("Duration of animation")]
    public float Duration;

    [Tooltip("Easing curve to use for animation")]
    public AnimationCurve Curve;
}
