/*
 * Highlights the won jackpot in a multi-scatter jackpot display. Process picks the jackpot module
 * whose configured match count equals the result's match count and plays its sound. It then builds
 * a HOTween Sequence that blinks the module's reward text, flashes the shared win graphic at the
 * module's height and finally turns the glow off. The operation completes as soon as the sequence
 * starts playing, so the blinking continues after the operation has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.Audio;
using Holoville.HOTween;

public class ShowMultiScatterJackpotWinOperation : MachineViewOperation
{
	/// <summary>
	/// Skippable and AutoComplete are both off; every branch of Process calls Complete itself.
	/// </summary>
	public ShowMultiScatterJackpotWinOperation(SimpleMachineView view, MultiScatterJackpotFeatureView featureView, Engine.MultiScatterJackpotResult jackpotResult, Engine.MultiScatterJackpotConfig jackpotConfig) : base(view)
	{
		this.Skippable = false;
		this.SkipBlock = true;
		this.AutoComplete = false;
		
		this.FeatureView = featureView;
		this.JackpotResult = jackpotResult;
		this.JackpotConfig = jackpotConfig;
	}
	
	private MultiScatterJackpotFeatureView FeatureView { get; set; }
	private Engine.MultiScatterJackpotResult JackpotResult { get; set; }
	private Engine.MultiScatterJackpotConfig JackpotConfig { get; set; }
	private const float JACKPOT_TEXT_BLINK_SPEED = .25f;
	private const int NUM_OF_JACKPOT_TEXT_BLINKS = 3;
	private const int NUM_OF_JACKPOT_ANIM_ITERATIONS = 3;

	protected override IEnumerator Process()
	{
		if (FeatureView == null || JackpotResult == null || JackpotConfig == null)
		{
			Debug.LogWarning("ShowMultiScatterJackpotWinOperation has null passed in on one of these: FeatureView, JackpotResult, JackpotConfig");
			Complete();
			yield break;
		}

		// The index stays 0 when no configured match count equals the result's, so the first
		// module is animated by default. With MatchCounts of 3, 4 and 5 and a match count of 4,
		// index 1 is chosen.
		int jackpotViewIndexToAnimate = 0;

		for (int jackpotViewIndex = 0; jackpotViewIndex < JackpotConfig.Jackpots.Count; jackpotViewIndex++)
		{
			if (JackpotResult.MatchCount == JackpotConfig.MatchCounts[jackpotViewIndex])
			{
				jackpotViewIndexToAnimate = jackpotViewIndex;
				break;
			}
		}

		if (FeatureView.JackpotModules == null || FeatureView.JackpotModules.Count <= 0)
		{
			Debug.LogWarning("JackpotModules are not linked in the prefab.");
			Complete();
			yield break;
		}

		tk2dTextMesh jackpotText = FeatureView.JackpotModules[jackpotViewIndexToAnimate].RewardText;

		if (FeatureView.JackpotModules[jackpotViewIndexToAnimate].Sound != null) //audio clip is something else other than the Jackpot sound in base
		{
			SlotsAudioManager.Instance.Play(FeatureView.JackpotModules[jackpotViewIndexToAnimate].Sound, 1f, 0, -1, null);
		}
		else
		{
			View.Root.Sound.Play(Sound.Jackpot, false, 0);
		}

		// Both WinGraphic and the glow are required. With either missing, the sound still plays
		// but no visuals run.
		if (FeatureView.WinGraphic != null && FeatureView.JackpotModuleGlowVFX != null)
		{
			Sequence jackpotTextBlinkSeq = new Sequence();

			FeatureView.JackpotModuleGlowVFX.SetActive(true);
			FeatureView.JackpotModuleGlowVFX.transform.localPosition = new Vector3(
				FeatureView.JackpotModuleGlowVFX.transform.localPosition.x,
				FeatureView.JackpotModules[jackpotViewIndexToAnimate].transform.localPosition.y,
				FeatureView.JackpotModuleGlowVFX.transform.localPosition.z);

			// With blinking enabled, each iteration adds three 0.25 second on/off blinks (1.5
			// seconds), then shows the win graphic for 0.25 and hides it for 0.25 before showing
			// the text again. That is 2 seconds per iteration and 6 in all. With
			// DisableWinTextBlinkOnWin set, each iteration is 0.5 seconds, 1.5 in all.
			for (int i = 0; i < NUM_OF_JACKPOT_ANIM_ITERATIONS; i++)
			{
				// Win Text
				if (!FeatureView.DisableWinTextBlinkOnWin)
				{
					for (int j = 0; j < NUM_OF_JACKPOT_TEXT_BLINKS; ++j)
					{
						//show jackpot text
						jackpotTextBlinkSeq.AppendCallback(() => jackpotText.transform.gameObject.SetActive(true));
						jackpotTextBlinkSeq.AppendInterval(JACKPOT_TEXT_BLINK_SPEED);
						//hide jackpot text
						jackpotTextBlinkSeq.AppendCallback(() => jackpotText.transform.gameObject.SetActive(false));
						jackpotTextBlinkSeq.AppendInterval(JACKPOT_TEXT_BLINK_SPEED);
					}
				}
				//show win text
				jackpotTextBlinkSeq.AppendCallback(() =>
				{
					// The win graphic is placed when this step plays, at the chosen module's y,
					// matching the glow's alignment.
					FeatureView.WinGraphic.SetActive(true);
					FeatureView.WinGraphic.transform.localPosition = new Vector3(
						FeatureView.WinGraphic.transform.localPosition.x,
						FeatureView.JackpotModules[jackpotViewIndexToAnimate].transform.localPosition.y,
						FeatureView.WinGraphic.transform.localPosition.z);
				});
				jackpotTextBlinkSeq.AppendInterval(JACKPOT_TEXT_BLINK_SPEED);
				//hide win text
				jackpotTextBlinkSeq.AppendCallback(() => FeatureView.WinGraphic.SetActive(false));
				jackpotTextBlinkSeq.AppendInterval(JACKPOT_TEXT_BLINK_SPEED);
				// Leaves the reward text visible at the end of each iteration, whatever the blink
				// state.
				jackpotTextBlinkSeq.AppendCallback(() => jackpotText.transform.gameObject.SetActive(true));
			}

			//turn off glow
			jackpotTextBlinkSeq.AppendCallback(() => FeatureView.JackpotModuleGlowVFX.SetActive(false));

			jackpotTextBlinkSeq.Play();
		}
		else
		{
			Debug.Log("No jackpot win effects playing because WinGraphic and JackpotModuleGlowVFX is not linked properly!");
		}

		// Complete is called right after Play, so the later steps fire from HOTween after the
		// operation has already completed.
		Complete();

		yield break;
	}


}
