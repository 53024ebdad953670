/*
 * Keeps a fish drifting around a fixed local point through a chain of tweens, and restores its
 * display parts to a neutral look. StartFloat stores the point and starts the chain, and each
 * finished tween starts the next one. The motion therefore goes on until StopFloat kills the
 * current tween.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Random = UnityEngine.Random;

public class SimpleFishObject : MonoBehaviour
{
    private float RANDOM_FLOAT_DISTANCE_MIN_X = -0.5f;
    private float RANDOM_FLOAT_DISTANCE_MAX_X = 0.5f;
    private float RANDOM_FLOAT_DISTANCE_MIN_Y = -1.0f;
    private float RANDOM_FLOAT_DISTANCE_MAX_Y = 1.0f;
    /// <summary>
    /// Each leg lasts 0.75 to 1.0 seconds. Both delay bounds are 0, so every leg starts at once.
    /// </summary>
    private float RANDOM_FLOAT_TIME_MIN = 0.75f;
    private float RANDOM_FLOAT_TIME_MAX = 1.0f;
    private float RANDOM_FLOAT_DELAY_MIN = 0.0f;
    private float RANDOM_FLOAT_DELAY_MAX = 0.0f;

    public GameObject ScaleContainer;
    public GameObject RotationContainer;
    public tk2dSpriteAnimator Animator;
    public tk2dTextMesh Value;
    public bool IsFlipped;

    private System.Random m_Random;
    private Tweener m_FloatTween;

    private float m_DefaultX;
    private float m_DefaultY;
    private float m_DefaultZ;

    public SimpleFishObject()
    {
        m_Random = new System.Random();
    }

    public void StartFloat(Vector3 defaultPosition)
    {
        m_DefaultX = defaultPosition.x;
        m_DefaultY = defaultPosition.y;
        m_DefaultZ = defaultPosition.z;

        FloatToRandomLocation();
    }

    private void FloatToRandomLocation()
    {
        // Only one tween should drive localPosition, so a running leg is killed before a new one
        // is made.
        if (m_FloatTween != null)
        {
            m_FloatTween.Kill();
        }

        float randomTime = Random.Range(RANDOM_FLOAT_TIME_MIN, RANDOM_FLOAT_TIME_MAX);
        // Targets are drawn around the stored centre, not the current position, so the drift stays
        // bounded. With centre (0,0,0) a leg could end at (0.3,-0.8,0), and z never changes.
        float randomPositionX = m_DefaultX + Random.Range(RANDOM_FLOAT_DISTANCE_MIN_X, RANDOM_FLOAT_DISTANCE_MAX_X);
        float randomPositionY = m_DefaultY + Random.Range(RANDOM_FLOAT_DISTANCE_MIN_Y, RANDOM_FLOAT_DISTANCE_MAX_Y);
        float randomDelay = Random.Range(RANDOM_FLOAT_DELAY_MIN, RANDOM_FLOAT_DELAY_MAX);

        m_FloatTween = HOTween.To(gameObject.transform, randomTime, new TweenParms()
                            .Prop("localPosition", new Vector3(randomPositionX, randomPositionY, m_DefaultZ))
                            .Ease(EaseType.EaseInOutQuad)
                            .OnComplete(new TweenDelegate.TweenCallback(() =>
                            {
                                FloatToRandomLocation();
                            }))
                            .Delay(randomDelay));
    }

    public void StopFloat()
    {
        if (m_FloatTween != null)
        {
            m_FloatTween.Kill();
        }
    }

    public void ResetObject()
    {
        // Undoes the x mirror and the 1.5 scale that the fishing machine applies, plus the 180
        // degree animator turn it gives a flipped winner.
        ScaleContainer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        RotationContainer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        Animator.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        Value.gameObject.SetActive(true);
    }
}
