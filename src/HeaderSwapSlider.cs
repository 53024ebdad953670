/*
 * Turns each banner change in HeaderSwap into a horizontal slide by overriding its two banner
 * hooks. TurnOffBanner keeps the old clone instead of destroying it. TurnOnBanner offsets the new
 * clone and starts SlideCoroutine, which moves both by LeftSideOffset over SlideTime and then
 * destroys the old one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Variation of Header Swap that slides the new banner in from the left and the previous one out to the right.
/// </summary>
public class HeaderSwapSlider : HeaderSwap
{
	public float LeftSideOffset;
	public float SlideTime = 1;
	private GameObject PreviousBanner;

	protected override void TurnOffBanner()
	{
		PreviousBanner = CurrentBanner;
	}

	protected override void TurnOnBanner()
	{
		if (CurrentBanner != null)
		{
			CurrentBanner.SetActive(true);
		}

		// The first banner has no predecessor, so it appears in place without sliding.
		if (PreviousBanner != null)
		{
			CurrentBanner.transform.position += Vector3.left * LeftSideOffset;
			StartCoroutine(SlideCoroutine());
		}
	}

	private IEnumerator SlideCoroutine()
	{
		float timer = 0;

		// With LeftSideOffset 10, the new banner moves from x−10 back to x and the old one from x
		// to x+10.
		Vector3 positionOffset = Vector3.right * LeftSideOffset;

		Vector3 startPositionCurrent = CurrentBanner.transform.position;
		Vector3 endingPositionCurrent = CurrentBanner.transform.position + positionOffset;

		Vector3 startPosition = PreviousBanner.transform.position;
		Vector3 endingPosition = PreviousBanner.transform.position + positionOffset;

		while (timer < SlideTime)
		{
			float delta = timer / SlideTime;
			PreviousBanner.transform.position = Vector3.Lerp(startPosition, endingPosition, delta);
			CurrentBanner.transform.position = Vector3.Lerp(startPositionCurrent, endingPositionCurrent, delta);
			timer += Time.deltaTime;
			yield return null;
		}

		CurrentBanner.transform.position = endingPositionCurrent;
		Destroy(PreviousBanner);
	}
}
