/*
 * Shows one timed challenge in a dialog and lets the player collect its reward. Init fills the
 * labels and progress bar from ChallengeManager values for the current user, flags the dialog as
 * seen and logs a view; if the challenge is already complete, it also starts a timed completion
 * animation made of tweens and delayed Invoke calls. Open starts a coroutine that refreshes the
 * countdown texts every second, and Close stops it and logs the close. The OK button raises
 * OnClose, redeems and saves the reward when the challenge is complete, refreshes the slot machine
 * credits and then closes. UpdateTimers and Close use the Challenge and Source that Init stores.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using System.Linq;

public class TimedChallengeDialog : ChallengeDialog
{
	/// <summary>
	/// Raised only from the OK button handler, before any redeeming; calling Close directly does
	/// not raise it.
	/// </summary>
	public event Action OnClose;

	// There are more labels on the dialog, but we only need to set 
	// some dynamically.
	public tk2dTextMesh PrizeText;
	public tk2dTextMesh ChallengeText;
	public tk2dTextMesh GameText;
	public tk2dTextMesh MinBetText;
	public tk2dTextMesh TimeLeftLabel;
	public tk2dTextMesh TimeLeftText;
	public tk2dSprite Checkmark;
	public tk2dTextMesh Completed;
	public GameObject ClockHand;
	public ParticleSystem CheckParticles;
	public ParticleSystem FireworksParticles;
	public tk2dTextMesh NextChallengeLabel;
	public tk2dTextMesh NextChallengeText;
	public tk2dTextMesh OKButtonText;
	public tk2dUIItem OkButton;

	public GameObject ProgressBar;
	public tk2dTextMesh BarValueText;
	public tk2dSlicedSprite ColorBarSprite;
	public tk2dSlicedSprite BlackBarSprite;

	/// <summary>
	/// Full size of the black bar, read in Init before the bar is shrunk to show progress.
	/// </summary>
	Vector2 BarWidthDimensions;

	/// <summary>
	/// Handle of the UpdateTimers coroutine started in Open, so Close can stop that exact instance.
	/// </summary>
	Coroutine timeUpdate;

	/// <summary>
	/// Set by Init and reused by Close so the close event names the same source as the view event.
	/// </summary>
	public string Source;

	void Awake()
	{
		// The OK handler is wired once per instance here, not in Init, so calling Init again does
		// not add a second subscription.
		OkButton.OnClick += OkButton_OnClick;
	}

	void Start()
	{
	}

	private void OkButton_OnClick()
	{
		HOTween.Kill(this);

		if ( OnClose != null )
		{
			// OnClose runs before the completion check below, so its handlers run whether or not a
			// reward is redeemed.
			OnClose();	// This should change the state so that the next challenge dialog can appear
		}

		// Only a completed challenge is redeemed; for an incomplete one the button just closes the
		// dialog.
		if ( ChallengeManager.Instance.IsCompleted ( Challenge ) )
		{
			// Redeem hands back the reward resource, which can be null (checked below), and the
			// user is saved right away so the reward persists.
			Engine.Resource reward = ChallengeManager.Instance.Redeem ( UserManager.Instance.User, Challenge );
			UserManager.Instance.Save();
			UILogic uiLogic = GameObject.FindObjectOfType<UILogic> ();
			if ( uiLogic != null )
			{
				uiLogic.CompleteDialogBlock();			// This will cause the next challenge dialog to be shown if it is not already.	
				if(uiLogic.CurrentSlotMachineUI != null)
				{
					// The visible credit total is reset to the user's new balance after the reward
					// is applied.
					uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits,false,false);
				}
			}
			if(reward != null)
			{
				// The roll-up sound plays only for a reward named "Credits" and only when an audio
				// manager exists.
				if(reward.Name == "Credits" && SlotsAudioManager.Instance != null)
				{
					AudioClip au = (AudioClip)Resources.Load("Audio/CreditsRollUp");
					SlotsAudioManager.Instance.Play(au);
				}
			}
		}
		// Close runs on every path, completed or not.
		Close();
	}

	/// <summary>
	/// showNextChallenge is passed to the completion animation and decides whether the
	/// next-challenge label and countdown are shown.
	/// </summary>
	public void Init(Challenge challenge, string source, bool showNextChallenge = true)
	{
		Challenge = challenge;

		// Populate the dialog based on the challenge

		double goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, Challenge);
		// The challenge title is used as a format string with the goal as {0}; a title "Win {0}
		// coins" with goal 5000 reads "Win 5000 coins".
		ChallengeText.text = string.Format(Challenge.Title, goal);
		PrizeText.text = (Util.GetResourceDisplayString((ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, Challenge)))) + "!";
		GameText.text = Challenge.Target;
		double minBet = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, Challenge);
		// N0 adds group separators and drops decimals, so 2500 shows as "2,500" in an English
		// culture; a zero or negative min bet shows "N/A".
		MinBetText.text = minBet > 0 ? minBet.ToString("N0") : "N/A";
		TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);

		// If the dialog is already completed, show the checkmark state
		bool isCompleted = ChallengeManager.Instance.IsCompleted(Challenge);
		// The countdown is hidden for a completed challenge, and UpdateTimers checks
		// activeInHierarchy, so it stops refreshing the hidden text.
		TimeLeftText.gameObject.SetActive(!isCompleted);
		TimeLeftLabel.gameObject.SetActive(!isCompleted);
		if (isCompleted)
		{
			DoCompletionAnimation(showNextChallenge);
			// The button relabels to "Collect" because on a completed challenge the OK handler
			// redeems the reward.
			OKButtonText.text = "Collect";
		}

		// Animate the clock
		HOTween.To(ClockHand.transform, 2f, new TweenParms()
													.Prop("rotation", new Vector3(0,0,-360), true)
													.Ease(EaseType.Linear)
													.Loops(-1,LoopType.Restart));

		// The full width is stored before the bar is resized below.
		BarWidthDimensions = BlackBarSprite.dimensions;
		double progress = ChallengeManager.Instance.GetProgress ( UserManager.Instance.User, Challenge );	
		// The black bar covers the unfilled share: progress 250 of goal 1000 gives 1 - 0.25 =
		// 0.75, so the bar spans 75% of its full width.
		float percentLeft = 1 - ((float) (progress / goal ));
		BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * percentLeft, BarWidthDimensions.y );
		// Both numbers are rounded and grouped, e.g. "250 / 1,000".
		BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(progress), goal);
		// Commit pushes the new text into the mesh now instead of waiting for the next update.
		BarValueText.Commit();
		// The progress bar is shown only while the challenge is not completed.
		ProgressBar.SetActive(!isCompleted);

		if(SlotsAudioManager.Instance != null && isCompleted)
		{
			AudioClip audioClip = (AudioClip)Resources.Load("Audio/SwapSound");
			SlotsAudioManager.Instance.Play(audioClip);
		}

		// Mark this challenge as having had its dialog seen
		UserManager.Instance.User.SetFlag ( "ChallengeDialogSeen_" + Challenge.Key );

		// Stat log
		Source = source;
		// The view is logged on every Init, under the given source and the challenge key.
		StatsManager.Instance.LogEvent ( "challengeDialogView", new Dictionary<string, object>(){ { "source", source}, { "challengeName",Challenge.Key } } );
		if ( UserManager.Instance.GetExperiment ( "PivDataPipeline" ) > 0 )
			PivStatManager.Instance.LogEvent ( "gameplay", "dialog", new Dictionary<string,object> { { "domain", source }, { "kingdom", "timedChallenge" }, { "phylum", "open" } } );
	}

	public override void Open()
	{
		base.Open();
		// The coroutine handle is kept so Close can stop it.
		timeUpdate = StartCoroutine ( UpdateTimers() );
	}

	public override void Close()
	{
		// The timer coroutine is stopped before the base close.
		StopCoroutine ( timeUpdate );
		base.Close();
		// This cancel event is logged on every close, including the one after a reward is
		// collected.
		StatsManager.Instance.LogEvent ("challengeDialogCancel", new Dictionary<string,object> { {"challengeName", Challenge.Key } } );
		if ( UserManager.Instance.GetExperiment ( "PivDataPipeline" ) > 0 )
			PivStatManager.Instance.LogEvent ( "gameplay", "dialog", new Dictionary<string,object> { { "domain", Source }, { "kingdom", "timedChallenge" }, { "phylum", "close" } } );
	}

	/// <summary>
	/// Runs until Close stops it, refreshing once a second and touching only texts that are
	/// currently active.
	/// </summary>
	protected IEnumerator UpdateTimers()
	{
		while ( true )
		{
			if ( TimeLeftText.gameObject.activeInHierarchy)
			{
				TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort ( Challenge );
			}
			if ( NextChallengeText.gameObject.activeInHierarchy )
			{
				string text = "SOON";
				// If there's another one active that you are not seeing but will see, this will be shown
				if ( ChallengeManager.Instance.ActiveChallenges.Count > 1
					&& ChallengeManager.Instance.ActiveChallenges.FirstOrDefault ( ch => ch != Challenge && !ChallengeManager.Instance.IsCompleted(ch) ) != null )
				{
					text = "RIGHT NOW!";
				}
				else if ( ChallengeManager.Instance.NextChallenge != null )
				{
					text = ChallengeManager.Instance.FormatNextStartRemainingTime ( ChallengeManager.Instance.NextChallenge );
				}
				NextChallengeText.text = text;
			}
			yield return new WaitForSeconds ( 1 );
		}
	}

	/// <summary>
	/// Completion timeline: "Completed" starts ten times larger and transparent, shrinks to normal
	/// size over 0.5 s, pops to 1.2 at 0.55 s and settles back by 0.85 s while fading in after a 1
	/// s delay. The checkmark fades in over 0.4 s after 1 s, the next-challenge texts fade in
	/// later, sparks run from 0.75 s to 1.4 s, and fireworks start at 2.0 s.
	/// </summary>
	void DoCompletionAnimation(bool showNextChallenge = true)
	{
		Color c = Completed.color;
		c.a = 0;
		Completed.color = c;
		// alphaOne is Completed's color at full opacity; the checkmark tween below also uses it as
		// its target color.
		Color alphaOne = Completed.color;
		alphaOne.a = 1;

		Color alphaZero = Checkmark.color;
		alphaZero.a = 0;
		Checkmark.color = alphaZero;

		Color nextChallengeAlpha = NextChallengeLabel.color;
		nextChallengeAlpha.a = 0;
		NextChallengeLabel.color = nextChallengeAlpha;
		NextChallengeText.color = nextChallengeAlpha;

		// Opaque version of the next-challenge label color, used as the fade-in target for both
		// next-challenge texts.
		Color niceColor = NextChallengeLabel.color;
		niceColor.a = 1;

		Completed.gameObject.transform.localScale = new Vector3 ( 10, 10, 10 );
		Completed.gameObject.SetActive(true);
		Checkmark.gameObject.SetActive(true);
		NextChallengeLabel.gameObject.SetActive(showNextChallenge);
		NextChallengeText.gameObject.SetActive(showNextChallenge);

		// This is only the starting text; while the text is active, UpdateTimers overwrites it
		// every second.
		NextChallengeText.text = ChallengeManager.Instance.NextChallenge != null ? ChallengeManager.Instance.FormatNextStartRemainingTime ( ChallengeManager.Instance.NextChallenge ) : "COMING SOON";

		Sequence scaleSequence = new Sequence();
		scaleSequence.Insert(0, HOTween.To(Completed.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))));
		scaleSequence.Insert(0, HOTween.To(Completed, 0.5f, new TweenParms().Prop("color", alphaOne).Delay(1f).Ease(EaseType.Linear)));
		scaleSequence.Insert(0.55f, HOTween.To(Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutSine)));		//Tween to have the completed text "pop" bigger, then settle to normal size
		scaleSequence.Insert(0.7f, HOTween.To(Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseInSine)));
		scaleSequence.Play();

		HOTween.To(Checkmark, 0.4f, new TweenParms().Prop("color", alphaOne).Ease(EaseType.Linear).Delay(1f));
		
		HOTween.To(NextChallengeLabel, 0.75f, new TweenParms().Prop("color", niceColor).Delay(1.0f).Ease(EaseType.Linear).Delay(3.25f));
		HOTween.To(NextChallengeText, 0.75f, new TweenParms().Prop("color", niceColor).Delay(1.0f).Ease(EaseType.Linear).Delay(3.25f));


		// These calls use method names as strings, so renaming DoSparks, StopSparks or DoFireworks
		// breaks them without a compile error.
		Invoke ( "DoSparks", 0.75f  );
		Invoke ( "StopSparks", 1.4f );
		Invoke ( "DoFireworks", 2.0f );
	}

	void DoSparks()
	{
		CheckParticles.gameObject.SetActive(true);
		CheckParticles.Play();

		Holoville.HOTween.Sequence moveSequence = new Holoville.HOTween.Sequence();
		// The spark emitter moves to a first point over 0.25 s, then to a second point over 0.4 s.
		moveSequence.Insert(0, HOTween.To(CheckParticles.transform, 0.25f, "localPosition", new Vector3(-121f,-95f,0f)));
		moveSequence.Insert(0.25f, HOTween.To(CheckParticles.transform, 0.4f, "localPosition", new Vector3(-91f, -60f, 0f)));
		moveSequence.Play ();
	}

	void StopSparks()
	{
		CheckParticles.Stop();
	}

	void DoFireworks()
	{
		// The fireworks object is activated here, and nothing in this class turns it off again.
		FireworksParticles.gameObject.SetActive(true);
	}
}
