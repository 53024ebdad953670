using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Provides API for screen objects.
/// </summary>
public class ScreenBehavior : MonoBehaviour
{

	#region Public members

	protected ScreenStateMachine StateMachine;

	public string ScreenType;

	public ScreenStateMachine GetStateMachine()
	{
		return StateMachine;
	}

    private void OnEnable() {
        ChangeSnapshot();
    }
    /// <summary>
    /// When a screen gets enabled,
    /// then the ChangeSnapshot method will get called.
    /// </summary>
    public virtual void ChangeSnapshot() {
        SlotsAudioManager.Instance.ChangeMixerSnapshot("Bonus play mode", 1f);
    }

    /// <summary>
    /// Shakes this object.
    /// </summary>
    /// <param name="delay">Delay.</param>
    public void Shake(float delay = 0f)
    {
        // Total length is delay plus four 0.1 second steps, so 0.4 seconds of movement once the
        // delay ends.
        Sequence shakeSequence = new Sequence();
        shakeSequence.AppendInterval(delay);

        // The start position is captured once, so every offset is relative to where the object
        // stood when Shake was called, and the last tween returns it there.
        Vector3 position = transform.position;
        for (int i = 0; i < 3; ++i)
        {
            Vector3 randomSphere = Random.insideUnitSphere;
            // Zeroing z keeps the shake in the screen plane; x and y then span up to 10 units each
            // way.
            randomSphere.z = 0;
            randomSphere.x *= 10;
            randomSphere.y *= 10;
            shakeSequence.Append(
                    HOTween.To(transform, 0.1f,
                        new TweenParms().Prop("position", position + randomSphere))
            );
        }
        shakeSequence.Append(
                HOTween.To(transform, 0.1f,
                    new TweenParms().Prop("position", position))
        );
        shakeSequence.Play();
    }
	#endregion

}
