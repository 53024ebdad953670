/*
 * Displays one timed challenge in a dialog. Init fills in the title, goal, reward, target games,
 * minimum bet, remaining time, progress bar and badge count from ChallengeManager, then logs a
 * view event. Open starts a coroutine that refreshes the countdown texts once per second, and
 * Close stops it before logging a cancel event. For a challenge that is already completed, Init
 * plays a staged completion animation built from tweens and timed Invoke calls, and the OK button
 * becomes "Collect", which redeems the reward when clicked. Init must run before Open and Close,
 * since the timer loop and Close read Challenge and Source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;
using Holoville.HOTween;
using DateTime = System.DateTime;

public class TimedChallengeDialogV2 : ChallengeDialog
{
	public tk2dSprite Icon;
	public tk2dTextMesh ChallengeTitleText;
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
	public tk2dUIItem SeeMoreButton;
	public tk2dTextMesh BadgeEarned;
	public tk2dSprite SeeMoreButtonIcon;

    public GameObject ProgressBar;
    public tk2dTextMesh BarValueText;
    public tk2dSlicedSprite ColorBarSprite;
    public tk2dSlicedSprite BlackBarSprite;
    Vector2 BarWidthDimensions;
    Coroutine timeUpdate;

    public string Source;

    /// <summary>
    /// Declared with new, so it hides any base-class Start instead of overriding it, and that base
    /// Start is not called from here.
    /// </summary>
    private new void Start()
	{
		OkButton.OnClick += OkButton_OnClick;
		SeeMoreButton.OnClick += SeeMoreButton_OnClick;
	}

	/// <summary>
	/// source names the place the dialog was opened from; it is stored in Source and sent with the
	/// view, open and close analytics events.
	/// </summary>
	public void Init(Challenge challenge, string source)
	{
		Challenge = challenge;
		if(Challenge.Badge != null)
		{
			ChallengeManager.Instance.DisplayChallengeImage(Challenge.Badge, Icon);
		}

		var goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, Challenge);
		ChallengeTitleText.text = "'" + Challenge.ChallengeName + "' Challenge";
		ChallengeText.text = string.Format(Challenge.Title, goal);
		PrizeText.text = "+" + Util.GetResourceDisplayString(ChallengeManager.Instance.CalculateReward(UserManager.Instance.User, Challenge)) + "!";

		GameText.text = Challenge.Target;
		// The target text turns yellow when "All" is not found in TargetMachines, and white when
		// the challenge applies to every machine.
		if (Challenge.TargetMachines.IndexOf("All") == -1)
			GameText.color = new Color(1f, 0.9019608f, 0.22745098f);
		else
			GameText.color = new Color(1f, 1f, 1f);

		var minBetAmount = ChallengeManager.Instance.CalculateMinBet(UserManager.Instance.User, Challenge);
		// A minimum bet of zero or below shows "N/A"; any other value is formatted with group
		// separators, such as 25000 as "25,000".
		MinBetText.text = minBetAmount > 0 ? minBetAmount.ToString("N0") : "N/A";


		TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(Challenge);
		var isCompleted = ChallengeManager.Instance.IsCompleted(Challenge);
		// A completed challenge has no countdown, so the label and value are hidden; UpdateTimers
		// then skips the text because it is inactive.
		TimeLeftText.gameObject.SetActive(!isCompleted);
		TimeLeftLabel.gameObject.SetActive(!isCompleted);

		if(isCompleted)
		{
			if(Challenge.Badge != null)
			{
				// The badge starts at zero scale and grows back to full size over 0.7s after a
				// 0.3s delay; the EaseOutBack ease overshoots slightly before settling.
				Icon.transform.localScale = new Vector3(0, 0, 0);
				HOTween.To(Icon.transform, .7f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack).Delay(.3f));
			}
			DoCompletionAnimation();
			OKButtonText.text = "Collect";
		}

        // Set progress bar
        BarWidthDimensions = BlackBarSprite.dimensions;
        var progress = ChallengeManager.Instance.GetProgress(UserManager.Instance.User, Challenge);
        // percent is one minus the completed fraction, so the black overlay shrinks as progress
        // grows; with zero progress it covers the whole saved width.
        var percent = 1 - (float)(progress / goal);
        // Only the value text below sees the clamped value; percent has already been computed.
        if (progress < 0) progress = 0;

        // Set the actual black bar size
        BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * percent, BarWidthDimensions.y);

        // Set progress value text.
        BarValueText.text = string.Format("{0:n0} / {1:n0}", Math.Round(progress), goal);
        // Commit applies the text change to the tk2d mesh immediately.
        BarValueText.Commit();
        ProgressBar.SetActive(!isCompleted);

        // Set badges earned.
        var badges = ChallengeManager.Instance.GetBadges(UserManager.Instance.User.Challenges);
        BadgeEarned.text = badges.Count + " Badges Earned";

		//Account for a really strange Unity behavior where a sound wants to play the first time this dialog shows in game.
		if (SlotsAudioManager.Instance != null && isCompleted)
			SlotsAudioManager.Instance.Play((Resources.Load("Audio/SwapSound")) as AudioClip);

		// Records a per-challenge user flag keyed by the challenge Key.
		UserManager.Instance.User.SetFlag("ChallengeDialogSeen_" + Challenge.Key);

        Source = source;
		StatsManager.Instance.LogEvent("challengeDialogView", new Dictionary<string, object>{
			{"source", source},
			{"challengeName", Challenge.Key}
		});

        // The second analytics pipeline logs only when the experiment value is positive; Close
        // logs the matching "close" event under the same check.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                {"domain", Source},
                {"kingdom", "timedChallengeV2"},
                {"phylum", "open"}
            });
        }
    }

    public override void Open()
    {
        base.Open();
        // The coroutine handle is kept so Close can stop the loop, which would otherwise run until
        // the object is destroyed.
        timeUpdate = StartCoroutine(UpdateTimers());
    }

    public override void Close ()
	{
        // The null check covers a Close that happens without a prior Open.
        if (timeUpdate != null) StopCoroutine(timeUpdate);
        base.Close();

		StatsManager.Instance.LogEvent("challengeDialogCancel", new Dictionary<string, object>{
			{"challengeName", Challenge.Key}
		});

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                {"domain", Source},
                {"kingdom", "timedChallengeV2"},
                {"phylum", "close"}
            });
        }
	}

	/// <summary>
	/// Raised from the OK button path, including See More, before the reward is redeemed; Close on
	/// its own does not raise it.
	/// </summary>
	public event Action OnClose;
	/// <summary>
	/// Runs forever at one-second steps until stopped, and updates only texts whose objects are
	/// active in the hierarchy.
	/// </summary>
	protected IEnumerator UpdateTimers()
	{
        while (true)
        {
            if (TimeLeftText.gameObject.activeInHierarchy)
            {
                TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort(this.Challenge);
            }

            if (NextChallengeText.gameObject.activeInHierarchy)
            {
                string displayTime = "SOON";
                // "RIGHT NOW!" appears when another active challenge is still unfinished;
                // otherwise the text shows a countdown to NextChallenge, or "SOON" when there is
                // none.
                if (ChallengeManager.Instance.ActiveChallenges.Count > 1 && ChallengeManager.Instance.ActiveChallenges.FirstOrDefault(ch => ch != this.Challenge && !ChallengeManager.Instance.IsCompleted(ch)) != null)
                {
                    displayTime = "RIGHT NOW!";
                }
                else if (ChallengeManager.Instance.NextChallenge != null)
                {
                    displayTime = ChallengeManager.Instance.FormatNextStartRemainingTime(ChallengeManager.Instance.NextChallenge);
                }
                NextChallengeText.text = displayTime;
            }

            // WaitForSeconds follows scaled game time, so a changed Time.timeScale changes the
            // refresh rate.
            yield return new WaitForSeconds(1);
        }
    }

	/// <summary>
	/// Hides the completion stamp, checkmark and next-challenge texts by setting their alpha to
	/// zero, makes them active, then tweens them back in while Invoke calls fire the particle
	/// effects.
	/// </summary>
	void DoCompletionAnimation()
	{
		var cColor = Completed.color;
		cColor.a = 0;
		Completed.color = cColor;

		// cColor2 is the stamp's color at full alpha; the checkmark also fades toward it, so the
		// checkmark takes on the stamp's RGB.
		var cColor2 = Completed.color;
		cColor2.a = 1;

		var cColor3 = Checkmark.color;
		cColor3.a = 0;
		Checkmark.color = cColor3;

        var crColor = NextChallengeLabel.color;
        crColor.a = 0;
        NextChallengeLabel.color = crColor;
        // The next-challenge text receives the label's color with zero alpha, so both fade in
        // toward the same opaque color.
        NextChallengeText.color = crColor;

        var crColor2 = NextChallengeLabel.color;
        crColor2.a = 1;

		// The stamp starts at ten times its size and shrinks to 1 in 0.5s, then pulses to 1.2
		// between 0.55s and 0.7s and back to 1 by 0.85s.
		Completed.gameObject.transform.localScale = new Vector3(10, 10, 10);
		Completed.gameObject.SetActive(true);
		Checkmark.gameObject.SetActive(true);
		NextChallengeLabel.gameObject.SetActive(true);
		NextChallengeText.gameObject.SetActive(true);

        NextChallengeText.text = ChallengeManager.Instance.NextChallenge != null ? ChallengeManager.Instance.FormatNextStartRemainingTime(this.Challenge) : "COMING SOON";

		var appearSequence = new Holoville.HOTween.Sequence();
		appearSequence.Insert(0f, HOTween.To(Completed.transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		appearSequence.Insert(0f, HOTween.To(Completed, 0.5f, new TweenParms().Prop("color", cColor2).Delay(1f).Ease(EaseType.Linear)));
		appearSequence.Insert(0.55f, HOTween.To(Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutSine))); //70
		appearSequence.Insert(0.7f, HOTween.To(Completed.transform, 0.15f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseInSine))); //85
		appearSequence.Play();
		HOTween.To(Checkmark, 0.4f, new TweenParms().Prop("color", cColor2).Ease(EaseType.Linear).Delay(1f));
		HOTween.To(NextChallengeLabel, 0.75f, new TweenParms().Prop("color", crColor2).Delay(1f).Ease(EaseType.Linear).Delay(3.25f));
        HOTween.To(NextChallengeText, 0.75f, new TweenParms().Prop("color", crColor2).Delay(1f).Ease(EaseType.Linear).Delay(3.25f));

        // Invoke calls methods by name string, so renaming these methods breaks the effect. Sparks
        // start at 0.75s, stop at 1.4s and fireworks begin at 2.0s.
        Invoke("DoSparks", 0.75f);
		Invoke("StopSparks", 0.75f + 0.65f);
		Invoke("DoFireworks", 0.75f + 1.25f);
	}

	void DoSparks()
	{
		CheckParticles.gameObject.SetActive(true);
		CheckParticles.Play();
		var seq = new Holoville.HOTween.Sequence();
		// The two moves take 0.25s plus 0.4s, which is 0.65s, the same gap StopSparks is given
		// after DoSparks.
		seq.Insert(0, HOTween.To(CheckParticles.transform, 0.25f, "localPosition", new Vector3(-12, -121, 0)));
		seq.Insert(0.25f, HOTween.To(CheckParticles.transform, 0.4f, "localPosition", new Vector3(5, -95, 0)));
		seq.Play();
	}

	void StopSparks()
	{
		CheckParticles.Stop();
	}

	void DoFireworks()
	{
		FireworksParticles.gameObject.SetActive(true);
	}

	void OkButton_OnClick()
	{
		// Order matters: tweens targeting this object are killed, OnClose listeners are notified,
		// a completed challenge is redeemed and saved, and only then is the dialog closed.
		HOTween.Kill(this);

		if (OnClose != null)
		{
			OnClose();
		}

		if(ChallengeManager.Instance.IsCompleted(Challenge)) {
            var reward = ChallengeManager.Instance.Redeem(UserManager.Instance.User, Challenge);
            // Saves the user right after redemption, before any UI refresh.
            UserManager.Instance.Save(true);

            UILogic logic = FindObjectOfType<UILogic>();
            if ((logic != null))
            {
                logic.CompleteDialogBlock();
                if (logic.CurrentSlotMachineUI != null)
                {
                    logic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
                }
            }
            // Only a reward named "Credits" plays the roll-up sound and the coin explosion.
            if (reward != null && reward.Name == "Credits" && SlotsAudioManager.Instance != null)
            {
                SlotsAudioManager.Instance.Play((Resources.Load("Audio/CreditsRollUp")) as AudioClip);
                logic.ShowCoinExplosion();
            }
		}

		Close();
	}

	void SeeMoreButton_OnClick()
	{
		UILogic logic = FindObjectOfType<UILogic>();

		// The badge dialog is queued with ReopenDialog as its close handler, so closing it brings
		// this challenge back.
		BadgeUIDialog dialog = logic.DialogManager.CreateAndQueueDialog<BadgeUIDialog>("BadgeUIDialog");
		dialog.Init("challengeDialog");
		dialog.OnClose += ReopenDialog;

		// Runs the full OK path, so a completed challenge is also redeemed here before this dialog
		// closes.
		OkButton_OnClick();
		logic.ShowModalBG();
	}

	void ReopenDialog()
	{
		UILogic logic = FindObjectOfType<UILogic>();
		// A new dialog instance is queued for the same Challenge, with "badgeUI" as its source.
		var dlg = logic.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2");
		dlg.Init(Challenge, "badgeUI");
	}

}
