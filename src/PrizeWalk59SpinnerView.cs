/*
 * Animates a spinner with a rotating pointer and a rolling number for a prize-walk move. Process
 * plays the sound, switches to Spinning, then tweens NumberValue and the pointer rotation with one
 * randomly chosen curve toward values derived from the event's move vector, waits for both tweens
 * and returns to Idle. Update reads NumberValue every frame, so the tween alone drives the visible
 * digit and its bounce.
 */
using Engine;
using Engine.Machine.M59.PrizeWalk;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using System;
using System.Collections;
using UnityEngine;
public class PrizeWalk59SpinnerView : PrizeWalk59ElementView
{
	public float PointerSpinDuration = 2f;

	public float NumberSpinDuration = 1.8f;

	public int BasePointerCycleCount = 2;

	public int BaseNumberCycleCount = 6;

	public float NumberBounceDuration = 0.2f;

	public float NumberBounceScale = 1.1f;

	public tk2dTextMesh NumberText;

	public GameObject PointerObject;

	public GameObject TapToStartObject;

	public AnimationCurve[] SpinCurves;

	public AudioSource SpinSound;

	public float NumberValue;

	private float PrevNumberValue;

	public void OnEnable()
	{
		this.SetMode(PrizeWalk59SpinnerMode.Idle);
	}

	public void Update()
	{
		// Comparing rounded-up values makes the bounce fire once for each whole step crossed, not
		// on every frame.
		if (Mathf.CeilToInt(this.PrevNumberValue) != Mathf.CeilToInt(this.NumberValue))
		{
			this.NumberText.transform.localScale = Vector3.one * this.NumberBounceScale;
			HOTween.To(this.NumberText.transform, this.NumberBounceDuration, new TweenParms().Prop("localScale", Vector3.one));
		}
		// The label only alternates between 1 and 2: a NumberValue of 13 shows 13 % 2 + 1 = 2.
		this.NumberText.text = (Mathf.CeilToInt(this.NumberValue) % 2 + 1).ToString();
		this.PrevNumberValue = this.NumberValue;
	}

	public IEnumerator Process(PrizeWalk59SpunSpinner @event)
	{
		if (this.SpinSound != null)
		{
			this.SpinSound.Play();
		}
		this.SetMode(PrizeWalk59SpinnerMode.Spinning);
		int finalNumber = this.CalculateFinalNumber(@event.MoveVector);
		float finalAngle = this.CalculateFinalSpinnerAngle(@event.MoveVector);
		this.NumberValue = 0f;
		this.PointerObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
		// The same curve eases both tweens, so number and pointer slow down together.
		AnimationCurve curve = this.SpinCurves[UnityEngine.Random.RandomRange(0, this.SpinCurves.Length)];
		HOTween.To(this, this.PointerSpinDuration, new TweenParms().Prop("NumberValue", finalNumber).Ease(curve));
		HOTween.To(this.PointerObject.transform, this.NumberSpinDuration * 0.9f, new TweenParms().Prop("eulerAngles", new Vector3(0f, 0f, finalAngle)).Ease(curve));
		// Waiting for the longer duration covers both tweens, since the pointer tween takes only
		// 0.9 of NumberSpinDuration.
		yield return new WaitForSeconds(Mathf.Max(this.NumberSpinDuration, this.PointerSpinDuration));
		this.SetMode(PrizeWalk59SpinnerMode.Idle);
		yield break;
	}

	private int CalculateFinalNumber(Point moveVector)
	{
		// The even offset keeps the parity of the distance, so the shown digit ends on it for
		// short moves: with a distance of 2 and the default cycle count 6 this gives 2 − 1 + 12 =
		// 13, shown as 2; a distance of 1 gives 12, shown as 1.
		return (int)PointExtensions.ToVector2(moveVector).magnitude - 1 + this.BaseNumberCycleCount * 2;
	}

	private float CalculateFinalSpinnerAngle(Point moveVector)
	{
		// Shifting by −360 before % keeps the result in (−360, 0], because C# % takes the sign of
		// the dividend: a move to the right gives −90 from SignedAngle, then −450 % 360 = −90.
		float num = (Vector2.SignedAngle(Vector2.up, PointExtensions.ToVector2(moveVector)) - 360f) % 360f;
		// Adds extra full clockwise turns: with 2 cycles, −90 becomes −810.
		return num - (float)(360 * this.BasePointerCycleCount);
	}

	public void SetMode(PrizeWalk59SpinnerMode mode)
	{
		switch (mode)
		{
		// Idle hides everything, Ready shows only the tap prompt, and Spinning shows pointer and
		// number.
		case PrizeWalk59SpinnerMode.Idle:
			this.PointerObject.SetActive(false);
			this.NumberText.gameObject.SetActive(false);
			this.TapToStartObject.SetActive(false);
			break;
		case PrizeWalk59SpinnerMode.Ready:
			this.PointerObject.SetActive(false);
			this.NumberText.gameObject.SetActive(false);
			this.TapToStartObject.SetActive(true);
			break;
		case PrizeWalk59SpinnerMode.Spinning:
			this.PointerObject.SetActive(true);
			this.NumberText.gameObject.SetActive(true);
			this.TapToStartObject.SetActive(false);
			break;
		}
	}
}
