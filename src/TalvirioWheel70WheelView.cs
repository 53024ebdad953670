/*
 * Animates a prize wheel and its pointer. All rotation goes through CurrentAngularPosition, whose
 * setter writes the wheel's z rotation with the sign of SpinDirection. CoSpinWheel runs three
 * phases in order: SpinAnimationCurve up to a chosen key, a constant-speed stretch whose length
 * makes the wheel stop on the requested slice, and the rest of the curve. Update reads the same
 * angle each frame to raise the pointer over part of each half-slice, drop it with a sound, and
 * refresh slice highlights when a drop tween completes. ResetValues, run on enable, returns the
 * wheel to its starting offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class TalvirioWheel70WheelView : MonoBehaviour
{
    public GameObject WheelObject;

    [Tooltip("Starting rotation offset in degrees")]
    public float StartingAngularOffset;

    [Tooltip("Ending rotation offset in degrees")]
    public float EndingAngularOffset;

    [Tooltip("Probability that wheel will stop just before going to next slice")]
    public float CloseCallProbability = 0.66f;

    [Tooltip("Rotation in degrees to add when it's a close call")]
    public float CloseCallAngularOffset;

    public List<TalvirioWheel70SliceView> Slices;

    [Tooltip("Minimum spin duration in seconds")]
    public float MinSpinDuration;

    [Tooltip("Minimum spin angular distance in degrees")]
    public float MinSpinDistance;

    [Tooltip("Index of the animation key to insert a straight line segment to dynamically adjust the stop position")]
    public int AdjustmentAnimationKeyIndex;

    public AnimationCurve SpinAnimationCurve;

    [Space]
    public int SpinDirection = 1;

    public AudioClip PointerRaiseSound;
    public AudioClip[] PointerDropSounds;
    public AudioClip SpinSound;

    [Tooltip("Offset in degrees where pointer starts raising, relative to pin position.")]
    public float PointerDriveStartOffset;

    [Tooltip("Offset in degrees where pointer drops, relative to pin position")]
    public float PointerDriveEndOffset;

    [Tooltip("Pointer drop duration in seconds")]
    public float PointerDropDuration;

    public Transform PointerTransform;
    public AnimationCurve PointerRaiseCurve;
    public float PointerMaxAngle;

    public bool SoundsEnabled = true;

    /// <summary>
    /// Spin sound source for the current spin; null when sounds are off or no clip is set, and
    /// destroyed when the spin ends.
    /// </summary>
    private AudioSource CurrentlyPlayingAudioSource;

    private bool IsSpinning;
    private bool IsCelebrating;

    /// <summary>
    /// Compared in Update to detect a change of pointer state, so the raise and drop sounds play
    /// once per change.
    /// </summary>
    private PointerStateType LastPointerState;
    /// <summary>
    /// Round-robin index into PointerDropSounds.
    /// </summary>
    private int LastPointerSoundIndex;

    private float _CurrentAngularPosition;
    /// <summary>
    /// Logical angle in degrees, not wrapped to 360; the slice and pointer math reduce it with a
    /// remainder.
    /// </summary>
    private float CurrentAngularPosition
    {
        get { return _CurrentAngularPosition; }
        set
        {
            _CurrentAngularPosition = value;
            WheelObject.transform.localEulerAngles = Vector3.forward * (_CurrentAngularPosition * Mathf.Sign(SpinDirection));
        }
    }

    public enum PointerStateType
    {
        Disabled,
        Raising,
        Dropping
    }

    /// <summary>
    /// Payouts map to slices by position: the index advances for every payout, but only CreditsBase
    /// entries set a credit value (multiplier times bet), and the other slices are left untouched.
    /// Payouts must not outnumber Slices.
    /// </summary>
    public void SetPayouts(IEnumerable<Engine.TalvirioWheel70PayoutConfig> payouts, double betAmount)
    {
        var index = 0;
        foreach(Engine.TalvirioWheel70PayoutConfig payout in payouts)
        {
            if(payout.WinType == "CreditsBase")
                Slices[index].SetCreditValue(payout.BetMultiplier * betAmount);
            index++;
        }
    }

    public void OnEnable()
    {
        ResetValues();
    }

    /// <summary>
    /// On entering Raising the raise sound plays, and the pointer follows the raise curve while
    /// Raising lasts; on entering Dropping the next drop sound plays and the pointer tweens back to
    /// zero, updating slice highlights when the tween completes; while Disabled the pointer is held
    /// at zero.
    /// </summary>
    public void Update()
    {
        PointerStateType currentPointerState = DeterminePointerState();
        if(currentPointerState == PointerStateType.Raising)
        {
            if(currentPointerState != LastPointerState)
            {
                PlaySound(PointerRaiseSound);
            }
            PointerTransform.eulerAngles = Vector3.forward * DeterminePointerAngle();
        }
        else if(currentPointerState == PointerStateType.Dropping)
        {
            if(currentPointerState != LastPointerState)
            {
                PlaySound(PointerDropSounds[LastPointerSoundIndex]);
                LastPointerSoundIndex = (LastPointerSoundIndex + 1) % PointerDropSounds.Length;

                HOTween.To(PointerTransform, PointerDropDuration, new TweenParms().Prop("eulerAngles", Vector3.zero).OnComplete(() => {
                    UpdateSliceHighlights();
                }));
            }
        }
        else /* disabled */
        {
            PointerTransform.eulerAngles = Vector3.zero;
        }

        LastPointerState = currentPointerState;
    }

    /// <summary>
    /// Only the slice under the pointer can light up: highlighted while spinning, glowing after a
    /// spin ends, off otherwise; all other slices are off.
    /// </summary>
    private void UpdateSliceHighlights()
    {
        var currentSliceIndex = DetermineCurrentSliceIndex();
        for(var index = 0; index < Slices.Count; index++)
        {
            TalvirioWheel70SliceView slice = Slices[index];
            if(index == currentSliceIndex)
            {
                if(IsSpinning)
                {
                    slice.SetState(TalvirioWheel70SliceState.Highlighted);
                }
                else if(IsCelebrating)
                {
                    slice.SetState(TalvirioWheel70SliceState.Glowing);
                }
                else
                {
                    slice.SetState(TalvirioWheel70SliceState.Off);
                }
            }
            else
            {
                slice.SetState(TalvirioWheel70SliceState.Off);
            }
        }
    }

    /// <summary>
    /// Maps the wheel angle into one pointer cycle, a period of half a slice; the value is positive
    /// only in the last driveSize degrees of each period and reaches 1 at its end. With 12 slices
    /// the period is 15°; with offsets of -5 and 0, driveSize is 5, so an angle of 12 gives (12 +
    /// 360) % 15 = 12, minus 10, over 5 = 0.4.
    /// </summary>
    private float CurrentPointerDriveValue()
    {
        var driveSize = PointerDriveEndOffset - PointerDriveStartOffset;
        var slicePeriod = 360.0f / Slices.Count / 2.0f;
        // Adding 360 keeps the C# remainder non-negative for angles no more than 360° below
        // PointerDriveEndOffset.
        var normalizedPosition = (CurrentAngularPosition - PointerDriveEndOffset + 360.0f) % slicePeriod;
        var relativeDrivePosition = normalizedPosition - (slicePeriod - driveSize);
        return relativeDrivePosition / driveSize;
    }

    /// <summary>
    /// Disabled when not spinning or while the wheel is within 0.01° of, or behind, its start
    /// offset; otherwise Raising in the drive part of each period and Dropping elsewhere.
    /// </summary>
    private PointerStateType DeterminePointerState()
    {
        if( ! IsSpinning)
            return PointerStateType.Disabled;

        var pointerDriveValue = CurrentPointerDriveValue();

        // don't move the pointer near the start of a spin
        if(CurrentAngularPosition - StartingAngularOffset < 0.01)
            return PointerStateType.Disabled;

        if(pointerDriveValue > 0.0f)
            return PointerStateType.Raising;

        return PointerStateType.Dropping;
    }

    private float DeterminePointerAngle()
    {
        var pointerDriveValue = CurrentPointerDriveValue();

        // go from 0 degrees to max degrees along the curve
        if(pointerDriveValue > 0.0f)
            return PointerRaiseCurve.Evaluate(pointerDriveValue) * PointerMaxAngle;

        return 0.0f;
    }

    /// <summary>
    /// Shifts by half a slice so each slice is centred on a multiple of the slice size, then wraps
    /// to one turn. With 12 slices (30°), an angle of 44 gives (44 + 15 + 360) % 360 = 59, slice 1;
    /// an angle of 350 gives 5, slice 0.
    /// </summary>
    private int DetermineCurrentSliceIndex()
    {
        var sliceSizeInDegrees = 360.0f / Slices.Count;
        var currentPositionRelativeToStart = (CurrentAngularPosition + sliceSizeInDegrees / 2.0f + 360.0f) % 360.0f;
        var slicesFromStart = Mathf.FloorToInt(currentPositionRelativeToStart / sliceSizeInDegrees);
        return (int)Mathf.Clamp(slicesFromStart, 0, Slices.Count - 1);
    }

    /// <summary>
    /// Returns to the idle state at the start offset with every slice off; OnEnable calls it, so
    /// the wheel starts from here each time it is enabled.
    /// </summary>
    public void ResetValues()
    {
        IsSpinning = false;
        IsCelebrating = false;
        LastPointerState = PointerStateType.Disabled;
        LastPointerSoundIndex = 0;
        CurrentAngularPosition = StartingAngularOffset;
        UpdateSliceHighlights();
    }

    /// <summary>
    /// Eases back to the start offset the shorter way round. Mathf.DeltaAngle gives the signed
    /// difference within ±180°, so the tween begins from an equivalent angle near the start: at 350
    /// with a start of 0, delta is 10, the wheel jumps to -10 (same look) and eases to 0.
    /// </summary>
    public IEnumerator CoTweenToStartingPosition(float duration)
    {
        IsCelebrating = false;

        float deltaPosition = Mathf.DeltaAngle(CurrentAngularPosition, StartingAngularOffset);
        float initialPosition = StartingAngularOffset - deltaPosition;
        float finalPosition = StartingAngularOffset;
        float initialTime = Time.time;

        CurrentAngularPosition = initialPosition;

        AnimationCurve curve = AnimationCurve.EaseInOut(0.0f, initialPosition, duration, finalPosition);
        while(Time.time < initialTime + duration)
        {
            float time = (Time.time - initialTime);
            CurrentAngularPosition = curve.Evaluate(time);
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact start, since the loop can end a frame short of it.
        CurrentAngularPosition = finalPosition;
    }

    /// <summary>
    /// Highlights are refreshed while IsSpinning and IsCelebrating are both false, so every slice
    /// turns off before the spin begins.
    /// </summary>
    public IEnumerator CoSpinWheel(int stopIndex)
    {
        IsSpinning = false;
        IsCelebrating = false;
        LastPointerSoundIndex = 0;
        UpdateSliceHighlights();

        IsSpinning = true;
        CurrentlyPlayingAudioSource = PlayNewSource(SpinSound);

        CurrentAngularPosition = StartingAngularOffset;
        float startPosition = CurrentAngularPosition;
        // MinSpinDistance is added because the two curve segments cover that much when the curve
        // runs from 0 to 1; the straight segment covers the rest, the target angle minus the
        // start. With a start of 0, a target of 90 and MinSpinDistance 1080, the end is 1170 and
        // the straight part is 90°.
        float endPosition = DetermineEndPositionDegrees(stopIndex) + MinSpinDistance;
        float spinDistance = endPosition - startPosition;
        float adjustmentDistance = spinDistance - MinSpinDistance;

        // Curve up to the adjustment key, a straight run at the curve's speed at that key, then
        // the rest of the curve; each phase waits for the previous one.
        yield return StartCoroutine(CoSpinCurveSegment(0.0f, AdjustmentKeyT()));
        yield return StartCoroutine(CoSpinConstantVelocity(AdjustmentVelocity(), adjustmentDistance));
        yield return StartCoroutine(CoSpinCurveSegment(AdjustmentKeyT(), 1.0f));

        if(CurrentlyPlayingAudioSource != null)
        {
            CurrentlyPlayingAudioSource.Stop();
            UnityEngine.Object.Destroy(CurrentlyPlayingAudioSource);
        }

        // Ending with IsCelebrating set makes the landed slice glow.
        IsSpinning = false;
        IsCelebrating = true;
        UpdateSliceHighlights();
    }

    /// <summary>
    /// Plays part of SpinAnimationCurve between two normalized times, scaled to MinSpinDistance
    /// degrees and MinSpinDuration seconds and offset so it continues from the current angle
    /// without a jump; a segment from 0.4 to 1 lasts 0.6 × MinSpinDuration.
    /// </summary>
    private IEnumerator CoSpinCurveSegment(float startCurveT, float endCurveT)
    {
        float startPosition = CurrentAngularPosition;
        float offset = startPosition - SpinAnimationCurve.Evaluate(startCurveT) * MinSpinDistance;
        float curveFraction = endCurveT - startCurveT;
        float startTime = Time.time;
        float endTime = startTime + curveFraction * MinSpinDuration;
        float duration = endTime - startTime;

        while(Time.time < endTime)
        {
            float time = (Time.time - startTime);
            float t = time / duration * curveFraction + startCurveT;
            CurrentAngularPosition = SpinAnimationCurve.Evaluate(t) * MinSpinDistance + offset;
            yield return new WaitForEndOfFrame();
        }

        // Final value is set exactly, since frames rarely land on endTime.
        CurrentAngularPosition = SpinAnimationCurve.Evaluate(endCurveT) * MinSpinDistance + offset;
    }

    /// <summary>
    /// Moves at a fixed speed over the given distance; with a non-zero velocity, a distance of 0
    /// ends at once because endTime equals startTime.
    /// </summary>
    private IEnumerator CoSpinConstantVelocity(float velocity, float distance)
    {
        float startPosition = CurrentAngularPosition;
        float startTime = Time.time;
        float duration = distance / velocity;
        float endTime = startTime + duration;

        while(Time.time < endTime)
        {
            float time = (Time.time - startTime);
            CurrentAngularPosition = startPosition + velocity * time;
            yield return new WaitForEndOfFrame();
        }

        CurrentAngularPosition = startPosition + distance;
    }

    /// <summary>
    /// Angle of the stop point for endIndex: the sizes of the preceding slices summed, plus
    /// EndingAngularOffset, plus CloseCallAngularOffset with probability CloseCallProbability. With
    /// 30° slices, index 3 gives 90 before offsets.
    /// </summary>
    private float DetermineEndPositionDegrees(int endIndex)
    {
        float angularPosition = Slices.Take(endIndex).Sum(slice => slice.SizeInDegrees);
        angularPosition += EndingAngularOffset;
        if(UnityEngine.Random.value < CloseCallProbability)
        {
            angularPosition += CloseCallAngularOffset;
        }

        return angularPosition;
    }

    private float AdjustmentKeyT()
    {
        return SpinAnimationCurve[AdjustmentAnimationKeyIndex].time;
    }

    /// <summary>
    /// Converts the curve's outgoing slope at the key from normalized units to degrees per second,
    /// so the straight segment matches the curve's speed where they meet.
    /// </summary>
    private float AdjustmentVelocity()
    {
        return SpinAnimationCurve[AdjustmentAnimationKeyIndex].outTangent * (MinSpinDistance / MinSpinDuration);
    }

    private void PlaySound(AudioClip audioClip)
    {
        if(audioClip != null && SoundsEnabled)
        {
            SlotsAudioManager.Instance.Play(audioClip);
        }
    }

    /// <summary>
    /// Returns null when no clip is given or sounds are off; CoSpinWheel checks for null before
    /// stopping the source.
    /// </summary>
    private AudioSource PlayNewSource(AudioClip audioClip)
    {
        if(audioClip != null && SoundsEnabled)
        {
            return SlotsAudioManager.Instance.PlayNewSource(SpinSound);
        }

        return null;
    }
}
