/*
 * Drives a slot machine's bottom bar: a bet readout split into a number and a magnitude word, a
 * win box label and amount, a turbo toggle, spin button icons, a challenges button, and a win
 * symbol that flies toward the credit display. InitOverrideUI caches the SimpleMachineRoot and
 * UILogic that later calls use, sets the user's turbo flag from an experiment, and decides whether
 * the challenges button shows, possibly after a coroutine loads challenge config. Setting
 * CustomWinFrameText switches the win box label from "LAST WIN" to that text in every later label
 * reset. StartUpdateCreditsAnimations keeps the in-flight symbol in TempWinDisplay between calls,
 * and HOTween fades it through the CreditAnimationAlpha property by name. Machine scale and
 * position come from MachineTransformManager when it has an entry for the machine, otherwise from
 * the screen aspect ratio.
 */
using System;
using System.Collections;
using Engine;
using Holoville.HOTween;
using UnityEngine;

public class MinimalBottomUI : BaseBottomUI
{
	[Header("UI ELEMENTS")]
	public tk2dTextMesh BetDisplay2;
	public GameObject WinDisplayContainer;
	public tk2dUIItem TurboButtonContainer;
	public GameObject WinAnimationSymbol;
	public tk2dSprite SpinButtonIconArtFreeSpin;
	public tk2dTextMesh WinFrameWinText;
	public tk2dTextMesh WinFrameLabelText;
	public GameObject ChallengesV2UIGameObject;
	public tk2dUIItem ChallengesV2UIItem;

	[Header("ART")]
	public tk2dSprite BGArtLeft;
	public tk2dSprite BGArtRight;
	public tk2dSprite TurboButtonOn;
	public tk2dSprite TurboButtonOff;

	private Tweener WinAnimationSymbolTween;
	/// <summary>
	/// Symbol currently flying toward the credits; set when one is spawned and cleared when its
	/// move tween completes, so a call made while it is still in flight reuses it instead of
	/// spawning another.
	/// </summary>
	private WinAmountSymbol TempWinDisplay;
	/// <summary>
	/// Assigned only in InitOverrideUI; GetSpecificMachineScale and GetSpecificMachinePosition read
	/// Root.MachineName without a null check, so they rely on that call having run.
	/// </summary>
	private SimpleMachineRoot Root;
	private UILogic UI;

	public bool ShowMultiplier = true;
	/// <summary>
	/// Once the setter runs, UseCustomWinFrameText stays true; nothing in this class sets it back
	/// to false.
	/// </summary>
	private string _CustomWinFrameText;
	private bool UseCustomWinFrameText;


	private float _creditAnimationAlpha = 0.0f;
	/// <summary>
	/// Symbol whose text colours the CreditAnimationAlpha setter writes; it must be assigned before
	/// that tween starts.
	/// </summary>
	private WinAmountSymbol _creditAnimation;

	public string CustomWinFrameText
	{
		set
		{
			UseCustomWinFrameText = true;
			_CustomWinFrameText = value;
			WinFrameLabelText.text = value;
		}
	}

	public override void InitOverrideUI(BaseMachineSpecificUI baseUI, string infoText, GenericMachineBuilder builder = null)
	{
		Root = FindObjectOfType<SimpleMachineRoot>();
		base.InitOverrideUI(baseUI, infoText, builder);

		if (TurboButtonContainer != null)
		{
			TurboButtonContainer.OnUp += OnTurboClicked;
		}

       	 		// An experiment value above zero turns turbo on and any other value turns it off,
       	 		// replacing the user's previous choice on every init.
       	 		if (UserManager.Instance.GetExperiment("TurboSpinDefault") > 0)
		{
            			UserManager.Instance.User.TurboSpin = true;
		}
		else
		{
			UserManager.Instance.User.TurboSpin = false;
		}
		
		UpdateTurboButton();

		if (SpinButtonIconArtFreeSpin != null)
		{
			SpinButtonIconArtFreeSpin.gameObject.SetActive(false);
		}

		UILogic uiLogic = baseUI.GetUILogic();
		if (uiLogic != null)
		{
			UI = uiLogic;
		}

		// The button is hidden first; only UpdateChallengeButtonView can show it again, which may
		// happen later once the web load finishes.
		if (ChallengesV2UIGameObject != null)
		{
			ChallengesV2UIGameObject.SetActive(false);
			// While the experiment is on and the current key is not yet one of the two challenge
			// keys, the config is fetched from the web unless CrossVersionChallengesLoaded shows
			// an earlier init already fetched it.
			if (UserManager.Instance.GetExperiment("ChallengeAndBadges2") != 0 && ChallengeManager.Instance.CurrentChallengeKey != "IndividualChallenges"
			    && ChallengeManager.Instance.CurrentChallengeKey != "ChallengeBundles")
			{
				Debug.Log("bottomUI, UserManager.Instance.CrossVersionChallengesLoaded: " + UserManager.Instance.CrossVersionChallengesLoaded);
				if (!UserManager.Instance.CrossVersionChallengesLoaded)
				{
					StartCoroutine(LoadChallengeConfig());
				}
				else
				{
					UpdateChallengeButtonView();
				}
			}
			else
			{
				UpdateChallengeButtonView();
			}
		}
	}

	/// <summary>
	/// Waits for the whole web load before setting the loaded flag and refreshing the button, so
	/// the button reflects the newly loaded challenge key.
	/// </summary>
	IEnumerator LoadChallengeConfig()
	{
		yield return StartCoroutine(ChallengeManager.Instance.LoadFromWeb());
		Debug.Log("LoadChallengeConfig complete");
		UserManager.Instance.CrossVersionChallengesLoaded = true;
		UpdateChallengeButtonView();
	}

	/// <summary>
	/// Shows the button only for the "IndividualChallenges" or "ChallengeBundles" keys; removing
	/// the handler before adding it keeps a single subscription however often this runs.
	/// </summary>
	private void UpdateChallengeButtonView()
	{
		Debug.Log("UpdateChallengeButtonView ChallengeManager.Instance.CurrentChallengeKey: " + ChallengeManager.Instance.CurrentChallengeKey);
		if (ChallengeManager.Instance.CurrentChallengeKey == "IndividualChallenges" || ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
		{
			if (ChallengesV2UIGameObject != null)
			{
				ChallengesV2UIGameObject.SetActive(true);
			}

			if (ChallengesV2UIItem != null)
			{
				ChallengesV2UIItem.OnClick -= ChallengeV2OnClick;
				ChallengesV2UIItem.OnClick += ChallengeV2OnClick;
			}
		}
		else
		{
			if (ChallengesV2UIGameObject != null)
			{
				ChallengesV2UIGameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Does nothing when Root is null, since the dialog needs the machine name.
	/// </summary>
	public void ChallengeV2OnClick()
	{
		if (Root != null)
		{
			ChallengeManager.Instance.InitChallengeDialog(UI, ChallengeManager.Instance.ActiveChallenge, Root.MachineName, null, false, true);
		}
	}

	/// <summary>
	/// Shows the bet as a truncated count plus a magnitude word; for example "12,500,000" loses its
	/// commas, parses to 12500000, passes the million check and becomes 12 with "MILLION" (integer
	/// division drops the half). Values under 1000 show as they are with an empty word.
	/// </summary>
	public override void UpdateBetDisplay(string text)
	{
		int multiplier = 0;
		string betDisplay2Text = string.Empty;

		try
		{
			if (ShowMultiplier)
			{
				// Only a FormatException is caught below; a number outside the long range throws
				// OverflowException, which propagates to the caller.
				long longVersion = Convert.ToInt64(text.Replace(",", string.Empty));

				if (longVersion >= 1000000000)
				{
					multiplier = (int)(longVersion / 1000000000);
					betDisplay2Text = "BILLION";
				}
				else if (longVersion >= 1000000)
				{
					multiplier = (int)(longVersion / 1000000);
					betDisplay2Text = "MILLION";
				}
				else if (longVersion >= 1000)
				{
					multiplier = (int)(longVersion / 1000);
					betDisplay2Text = "THOUSAND";
				}
				else
				{
					multiplier = (int)longVersion;
					betDisplay2Text = string.Empty;
				}

				BetDisplay.text = Util.CreditFormat(multiplier, false, false, Util.DecimalFormat.NoDecimals, false);
			}
			else
			{
				BetDisplay.text = text;
			}

			if (BetDisplay2 != null)
			{
				BetDisplay2.text = betDisplay2Text;
			}
		}
		catch (FormatException)
		{
			// The parse fails before any word is chosen, so BetDisplay2 is cleared while
			// BetDisplay keeps the raw text.
			BetDisplay.text = text;

			if (BetDisplay2 != null)
			{
				BetDisplay2.text = betDisplay2Text;
			}
		}
	}

	public override void UpdateWinDisplay(string text)
	{
		// Stays null unless the current machine's view is a SimpleMachineView that has a
		// LockedReelsFeature, in which case the big-win check below waits for the locked reel
		// result to reach spin end.
		LockedReelsFeature lockedReelsFeature = null;
		if (Root != null && Root.Logic != null)
		{
			SimpleMachineFeature view = Root.GetMachineViewForMachine(Root.Logic.CurrentMachine);
			if (view is SimpleMachineView)
			{
				lockedReelsFeature = (Root.GetMachineViewForMachine(Root.Logic.CurrentMachine) as SimpleMachineView).Machine.GetFeature<LockedReelsFeature>();
			}
		}

		bool enableBg = false;
		if (Root != null && Root.GetSlotConfig() != null)
		{
			// Only show win bg for lockedreel wins that are complete
			if (lockedReelsFeature == null || lockedReelsFeature.LockedReelResult == null || lockedReelsFeature.LockedReelResult.OnSpinEnd)
			{
				var bigWinThreshold = Root.GetSlotConfig().BigWinThreshold;
				// For example, a win of 500 on a bet of 20 gives 25; with a threshold of 20 this
				// counts as a big win.
				if (BaseUI.WinAmount / UserManager.Instance.User.BetAmount >= bigWinThreshold)
				{
					enableBg = true;
				}
			}
		}

		if (WinDisplayContainer != null)
		{
			// The small win container is hidden for a zero win and for a big win, and shown
			// otherwise; the base class then updates the text.
			if (text == "0")
			{
				WinDisplayContainer.SetActive(false);
			}
			else if (enableBg)
			{
				WinDisplayContainer.SetActive(false);
			}
			else
			{
				WinDisplayContainer.SetActive(true);
			}
		}

		base.UpdateWinDisplay(text);
	}

	public override void ResetLastWinBox()
	{
		// The label is only reset when the amount field exists, even though LastWinBoxWinnings
		// checks its own label field.
		if (WinFrameWinText != null)
		{
			WinFrameWinText.text = string.Empty;
			LastWinBoxWinnings();
		}
	}

	public override void LastWinBoxWinnings()
	{
		if (WinFrameLabelText != null)
		{
			if (!UseCustomWinFrameText)
			{
				WinFrameLabelText.text = "LAST WIN";
			}
			else
			{
				WinFrameLabelText.text = _CustomWinFrameText;
			}
		}
	}

	public override void LastWinBoxLastPaid()
	{
		// Unlike LastWinBoxWinnings, this leaves a "BONUS" label untouched while a secondary
		// machine is showing its win.
		if (WinFrameLabelText != null && WinFrameLabelText.text != "BONUS")
		{
			if (!UseCustomWinFrameText)
			{
				WinFrameLabelText.text = "LAST WIN";
			}
			else
			{
				WinFrameLabelText.text = _CustomWinFrameText;
			}
		}
	}

	public override void EnterSecondaryMachineUpdateWinBoxLabel()
	{
		if (WinFrameLabelText != null)
		{
			WinFrameLabelText.text = "BONUS";
		}
	}

	public override void ExitSecondaryMachineUpdateWinBoxLabel()
	{
		// Uses LastWinBoxWinnings rather than LastWinBoxLastPaid because that one would keep the
		// "BONUS" label.
		LastWinBoxWinnings();
	}

	public void OnTurboClicked()
	{
		UserManager.Instance.User.TurboSpin = !UserManager.Instance.User.TurboSpin;
		UpdateTurboButton();
	}

	public void UpdateTurboButton()
	{
		if (TurboButtonOn != null && TurboButtonOff != null)
		{
			if (UserManager.Instance.User.TurboSpin)
			{
				TurboButtonOn.gameObject.SetActive(true);
				TurboButtonOff.gameObject.SetActive(false);
			}
			else
			{
				TurboButtonOn.gameObject.SetActive(false);
				TurboButtonOff.gameObject.SetActive(true);
			}
		}
	}

	public override void SetSpinButtonState(string state, string freeSpinText = "", double bet = 0)
	{
		// Base state handling runs first; the icon swap below only happens when the counter text
		// exists, and an unrecognised state leaves the icons as they were.
		base.SetSpinButtonState(state, freeSpinText, bet);

		if (FreeSpinButtonCounterText != null)
		{
			switch (state)
			{
				// Each known state shows exactly one of the plain, autospin and free spin icons.
				case "default":
					FreeSpinButtonCounterText.text = string.Empty;
					if (SpinButtonIconArt != null)
					{
						SpinButtonIconArt.gameObject.SetActive(true);
					}
					if (SpinButtonIconArtAutospin != null)
					{
						SpinButtonIconArtAutospin.gameObject.SetActive(false);
					}
					if (SpinButtonIconArtFreeSpin != null)
					{
						SpinButtonIconArtFreeSpin.gameObject.SetActive(false);
					}
					break;
				case "freespin":
					FreeSpinButtonCounterText.text = freeSpinText;
					if (SpinButtonIconArt != null)
					{
						SpinButtonIconArt.gameObject.SetActive(false);
					}
					if (SpinButtonIconArtAutospin != null)
					{
						SpinButtonIconArtAutospin.gameObject.SetActive(false);
					}
					if (SpinButtonIconArtFreeSpin != null)
					{
						SpinButtonIconArtFreeSpin.gameObject.SetActive(true);
					}
					break;
				case "autospin":
					FreeSpinButtonCounterText.text = string.Empty;
					if (SpinButtonIconArt != null)
					{
						SpinButtonIconArt.gameObject.SetActive(false);
					}
					if (SpinButtonIconArtAutospin != null)
					{
						SpinButtonIconArtAutospin.gameObject.SetActive(true);
					}
					if (SpinButtonIconArtFreeSpin != null)
					{
						SpinButtonIconArtFreeSpin.gameObject.SetActive(false);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Exists so HOTween can tween the fade by the property name; the setter copies the text's
	/// current RGB and applies the new alpha to both color and color2.
	/// </summary>
	public float CreditAnimationAlpha
	{
		get { return _creditAnimationAlpha; }
		set
		{
			_creditAnimationAlpha = value;
			Color temp = _creditAnimation.GetTextField().color;
			_creditAnimation.GetTextField().color = new Color(temp.r, temp.g, temp.b, _creditAnimationAlpha);
			_creditAnimation.GetTextField().color2 = new Color(temp.r, temp.g, temp.b, _creditAnimationAlpha);
		}
	}

	public override void StartUpdateCreditsAnimations(double amount, bool isSecondaryMachine)
	{
		Vector3 startPos = WinDisplay.transform.position;
		Vector3 endPos = BaseUI.CreditDisplay.gameObject.transform.position;

		Vector3 endScale = new Vector3(1.0f, 1.0f, 1.0f);

		// The target is the credit display's position shifted 30 units left.
		endPos = new Vector3(endPos.x - 30f, endPos.y, endPos.z);

		if (isSecondaryMachine)
		{
			if (WinFrameLabelText != null)
			{
				WinFrameLabelText.text = "BONUS";
			}
		}
		else
		{
			LastWinBoxWinnings();
		}

		// A symbol still in flight is re-initialised and retargeted, and the win box shows just
		// this amount without adding to the previous one.
		if (TempWinDisplay != null)
		{
			TempWinDisplay.Init(UserManager.Instance.User.TurboSpin);
			if (WinFrameWinText != null)
			{
				WinFrameWinText.text = Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals, false);
			}

			_creditAnimation = TempWinDisplay;
			_creditAnimationAlpha = 1.0f;
			// Alpha holds at 1 for the 0.5 second delay, then fades to 0 over 0.09 seconds, while
			// the scale and move tweens run for about 0.6 seconds.
			HOTween.To(this, 0.09f, new TweenParms().Prop("CreditAnimationAlpha", 0.0f).Delay(0.5f).Ease(EaseType.EaseInBack));
			HOTween.To(TempWinDisplay.transform, 0.59f, new TweenParms().Prop("localScale", endScale).Ease(EaseType.EaseInBack));
			HOTween.To(TempWinDisplay.transform, 0.6f, new TweenParms().Prop("localPosition", endPos).OnComplete(
				() =>
				{
					if (TempWinDisplay != null)
					{
						Destroy(TempWinDisplay);
						TempWinDisplay = null;
					}
				}).Ease(EaseType.EaseInBack));
		}
		else
		{
			if (WinFrameWinText != null)
			{
				// The win box's current text is parsed on every call but is only added for a
				// secondary machine; for example, "300" already shown plus a bonus win of 200
				// displays 500.
				double currentAmount = 0;
				if (WinFrameWinText.text != null && WinFrameWinText.text != string.Empty)
				{
					currentAmount = System.Convert.ToDouble(WinFrameWinText.text);
				}
				if (isSecondaryMachine)
				{
					amount = amount + currentAmount;
				}

				if (WinFrameWinText != null)
				{
					WinFrameWinText.text = Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals, false);
				}

				// The text pops up to 0.7 scale, then the completion callback settles it back to
				// 0.6.
				Vector3 beforeScaleWinText = new Vector3(0.7F, 0.7F, 1.1F);
				Vector3 startScaleWinText = new Vector3(0.6F, 0.6F, 0.9F);
				HOTween.To(WinFrameWinText.transform, 0.59f, new TweenParms().Prop("localScale", beforeScaleWinText).Ease(EaseType.EaseOutBounce).OnComplete(
					() =>
					{
						if (WinFrameWinText != null)
						{
							HOTween.To(WinFrameWinText.transform, 0.59f, new TweenParms().Prop("localScale", startScaleWinText).Ease(EaseType.EaseOutBounce));
						}
					}));
			}

			GameObject tempWinSymbol = (GameObject)Instantiate(WinAnimationSymbol);

			// Copying the win display's world scale into the clone's local scale makes the clone
			// start at the same visible size.
			Vector3 scale = WinDisplay.transform.lossyScale;
			tempWinSymbol.transform.localScale = scale;
			tempWinSymbol.transform.localPosition = startPos;
			WinAmountSymbol script = tempWinSymbol.GetComponent<WinAmountSymbol>();
			TempWinDisplay = script;

			script.Init(UserManager.Instance.User.TurboSpin);

			_creditAnimation = script;
			_creditAnimationAlpha = 1.0f;
			HOTween.To(this, 0.09f, new TweenParms().Prop("CreditAnimationAlpha", 0.0f).Delay(0.5f).Ease(EaseType.EaseInBack));
			HOTween.To(tempWinSymbol.transform, 0.59f, new TweenParms().Prop("localScale", endScale).Ease(EaseType.EaseInBack));
			HOTween.To(tempWinSymbol.transform, 0.6f, new TweenParms().Prop("localPosition", endPos).OnComplete(
				() =>
				{
					if (tempWinSymbol != null)
					{
						Destroy(tempWinSymbol);
						// Clearing the reference lets the next call spawn a fresh symbol instead
						// of reusing a destroyed one.
						TempWinDisplay = null;
					}
				}).Ease(EaseType.EaseInBack));
		}
	}

	public override void StopUpdateCreditsAnimations()
	{
	}

	public override bool HasSpecificMachineScale()
	{
		return true;
	}

	public override Vector3 GetSpecificMachineScale(SimpleMachineRoot.ScaleOptions scales)
	{
		Vector3 scale;
		if (MachineTransformManager.Instance.GetMachineTransform(Root.MachineName) != null)
		{
			scale = MachineTransformManager.Instance.GetMachineTransformScale(Root.MachineName, scales);
		}
		else
		{
			// Lerp factor example: a 16:10 screen gives (1.6 - 1.333) / 0.444 = 0.6, so the scale
			// sits 60% of the way from the 4:3 value to the 16:9 value; Mathf.Lerp clamps the
			// factor, so aspects outside this range take the end values.
			const float minScreenAspect = 4.0f / 3.0f;
			const float maxScreenAspect = 16.0f / 9.0f;
			const float screenAspectRange = maxScreenAspect - minScreenAspect;
			float curAspect = (float)Screen.width / Screen.height;

			float scaleXY = Mathf.Lerp(scales.FourByThreeNoTournaments, scales.SixteenByNineNoTournaments, (curAspect - minScreenAspect) / screenAspectRange);
			float scaleY = Mathf.Lerp(scales.FourByThreeNoTournamentsY, scales.SixteenByNineNoTournamentsY, (curAspect - minScreenAspect) / screenAspectRange);

			// On wider screens a promotion using the top bar shrinks both scales by 0.05.
			if ((float)Screen.width / Screen.height > 1.4f)
			{
				var promotionEvent = GameEventManager.Instance.GetPromotionEventUsingTopBar();
				if (promotionEvent != null)
				{
					scaleY -= 0.05f;
					scaleXY -= 0.05f;
				}
			}

			scale = new Vector3(scaleXY, scaleY, scaleXY);
		}

		return scale;
	}

	public override Vector3 GetSpecificMachinePosition(SimpleMachineRoot.ScaleOptions scales)
	{
		Vector3 pos;
		if (MachineTransformManager.Instance.GetMachineTransform(Root.MachineName) != null)
		{
			pos = MachineTransformManager.Instance.GetMachineTransformPosition(Root.MachineName, scales);
		}
		else
		{
			// Below 1.4 the 4:3 offsets are used, lowered by 1.0; at exactly 1.4 this takes the
			// 16:9 branch, while the scale method applies no promotion shrink at that aspect.
			if ((float)Screen.width / Screen.height < 1.4f)
			{
				pos = new Vector3(scales.FourByThreeXOffsetNoTournaments, scales.FourByThreeYOffsetNoTournaments - 1.0f, 0.0f);
			}
			else
			{
				float offset = 0.0f;
				var promotionEvent = GameEventManager.Instance.GetPromotionEventUsingTopBar();
				if (promotionEvent != null)
				{
					// Lowers the machine by 1.5 when a promotion occupies the top bar.
					offset = -1.5f;
				}

				pos = new Vector3(scales.SixteenByNineXOffsetNoTournaments, scales.SixteenByNineYOffsetNoTournaments + offset, 0.0f);
			}
		}

		return pos;
	}

	public override bool HasSpecificWinAnimation()
	{
		return true;
	}

	public override void AddWinAnimationToQueue(SimpleMachineView view, MachineOperationQueue queue, float pauseTime)
	{
		// Pushed in order: pause, show credits with zero delay and amount, then finish the wins.
		queue.Push(new WaitOperation(pauseTime, true));
		queue.Push(new ShowCreditsOperation(view, 0.0f, 0.0));
		queue.Push(new CompleteWinsOperation(view));
	}
}
