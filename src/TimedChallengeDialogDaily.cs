/*
 * Shows the daily challenge list and pays the daily prize. Open calls StartProcess, which fills
 * one row per visible challenge with its title, checkmark, dimmer, reward text and progress bar.
 * It then sets a daily total bar from the completed count and the configured required number,
 * starts a one-second countdown and logs a view. Unless the day is already marked complete,
 * CheckComplete grants the configured credit prize once enough visible challenges are done. Init
 * must supply the source and UILogic first, because the logs and info buttons use them. Close
 * stops the countdown and removes the button handlers that Awake added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Holoville.HOTween;

public class TimedChallengeDialogDaily : ChallengeDialog
{
	public event System.Action OnClose;

	// There are more labels on the dialog, but we only need to set some dynamically.
	public tk2dTextMesh PrizeText;
	
	/// <summary>
	/// These lists are parallel to ChallengesGUI: entry i of CheckMarks, Dimmers, RewardValueTexts,
	/// ProgressBars, BarValueTexts and InfoBtns belongs to the row showing VisibleChallenges[i].
	/// </summary>
	public List<GameObject> ChallengesGUI;
	public List<GameObject> CheckMarks;
	public List<tk2dUIItem> InfoBtns;
	public List<tk2dSlicedSprite> ProgressBars;
	public List<tk2dTextMesh> RewardValueTexts;
	public List<tk2dTextMesh> BarValueTexts;
	public List<GameObject> Dimmers;

	public tk2dTextMesh TimeLeftText;
	public GameObject ClockHand;
	public GameObject CoinEffects;
	public tk2dUIItem CloseButton;

	public tk2dSlicedSprite BarSprite;
	// Daily total bar
	public tk2dSlicedSprite DailyTotalBar;
	public tk2dTextMesh DailyTotalBarValue;

	public AudioClip DailyChallengeWinAudio;

	Vector2 BarWidthDimensions;
	private List<tk2dTextMesh> ChallengeText;

	/// <summary>
	/// The first active challenge whose user data is not completed; its remaining time drives
	/// TimeLeftText.
	/// </summary>
	private Challenge FirstActiveChallenge;
	private UILogic UI;

	string Source;
		
	private List<Challenge> VisibleChallenges;

	void Awake()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}
		// Every info button shares one handler, which finds its row by the button's position in
		// InfoBtns.
		for ( int j = 0; j < InfoBtns.Count; j++ )
		{
			InfoBtns [j].OnClickUIItem += OInfoButton_OnClick;
		}
	}
	
	/// <summary>
	/// Only stores the source and UI; the dialog is filled later, when Open calls StartProcess.
	/// </summary>
	public void Init(string source, UILogic ui)
	{
		UI = ui;
		Source = source;
	}

	void StartProcess ()
	{
		User user = UserManager.Instance.User;
		VisibleChallenges = ChallengeManager.Instance.VisibleChallenges;
		//Find out first active challange;
		foreach (Challenge challenge in ChallengeManager.Instance.ActiveChallenges)
		{
			ChallengeData challengeData = ChallengeManager.Instance.FetchOrCreateUserData(user, challenge);
			// The loop stops at the first incomplete challenge, so the order of ActiveChallenges
			// decides which countdown is shown.
			if (!challengeData.Completed)
			{
				FirstActiveChallenge = challenge;
				break;
			}
		}
		int completedCount = 0;
		//Process display data
		Vector2 barWidth = BarSprite.dimensions;
		// There is one row object per slot; slots beyond the visible challenge count are hidden.
		for (int i = 0; i < ChallengesGUI.Count; i++)
		{
			if (i < VisibleChallenges.Count)
			{
				// The row's title is the first tk2dTextMesh among its children.
				tk2dTextMesh ChallengeText = ChallengesGUI[i].GetComponentInChildren<tk2dTextMesh>();
				double goal = ChallengeManager.Instance.CalculateGoal(user, VisibleChallenges[i]);
				ChallengeText.text = string.Format(VisibleChallenges[i].Title, goal);
				bool isCompleted = ChallengeManager.Instance.IsCompleted(VisibleChallenges[i]);
				CheckMarks[i].SetActive(isCompleted);
				// Dimmers may hold null entries, unlike CheckMarks, which are used without a
				// check.
				if (Dimmers[i] != null)
				{
					Dimmers[i].SetActive(isCompleted);
				}
				if(isCompleted == true)
				{
					completedCount++;
				}
				// Every visible challenge is flagged as seen when the list opens.
				user.SetFlag("ChallengeDialogSeen_" + VisibleChallenges[i].Key);
				RewardValueTexts[i].text = Util.GetResourceDisplayString((ChallengeManager.Instance.CalculateReward(user, VisibleChallenges[i]))) + "!";
				double progress = ChallengeManager.Instance.GetProgress(user, VisibleChallenges[i]);
				// The fill ratio is clamped to 0..1: progress 1500 of goal 1000 gives 1.5, drawn
				// as a full bar.
				float ratioFill = (float)progress / (float)goal;
				if (ratioFill > 1)
				{
					ratioFill = 1f;
				}
				else if (ratioFill <= 0)
				{
					ratioFill = 0f;
				}
				ProgressBars[i].dimensions = new Vector2(barWidth.x * ratioFill, barWidth.y);
				BarValueTexts[i].text = string.Format("{0:n0} / {1:n0}", System.Math.Round(progress), goal);
				BarValueTexts[i].Commit();//This will make sure that the nex update of text on this mesh will take place in this frame/
			}
			else
			{
				ChallengesGUI[i].SetActive(false);
			}
		}

		if (DailyTotalBar != null && DailyTotalBarValue != null)
		{
			Vector2 barWidthFull = DailyTotalBar.dimensions;
			// With 2 completed and 3 required, the fill is about 0.67 and the text reads "2/3".
			float ratioFill = (float)completedCount
				/ (float)GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;
			if(ratioFill > 1)
			{
				ratioFill = 1f;
			}
			else if (ratioFill <= 0)
			{
				ratioFill = 0f;
			}
			DailyTotalBarValue.text = completedCount + "/"
				+ GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum;
			DailyTotalBar.dimensions = new Vector2 ( barWidthFull.x * ratioFill, barWidthFull.y );
		}
		else
		{
			// Throwing here leaves StartProcess unfinished, so the clock, countdown, view log and
			// prize check do not run.
			throw new System.Exception ( "DailyTotalBar or DailyTotalBarValue is not linked in TimedChallengeDialogDaily prefab");
		}

		if(PrizeText != null)
		{
			// The prize text reads like "5000 Credits!" for a configured prize of 5000.
			PrizeText.text = GameConfig.Instance.ManagedGameConfig.DailyChallengePrize + " Credits!";
		}
		else
		{
			throw new System.Exception ( "PrizeText text mesh is not linked in the TimedChallengeDialogDaily prefab");
		}

		// Animate the clock
		HOTween.To(ClockHand.transform, 2f, new TweenParms()
		                                                 .Prop("rotation", new Vector3(0,0,-360), true)
		                                                 .Ease(EaseType.Linear)
		                                                 .Loops(-1,LoopType.Restart));

		// Stat log
		StatsManager.Instance.LogEvent ( "dailyChallengeDialogView", new Dictionary<string, object>(){ { "source", Source}} );
		if ( UserManager.Instance.GetExperiment ( "PivDataPipeline" ) > 0 )
			PivStatManager.Instance.LogEvent ( "gameplay", "dialog", new Dictionary<string,object> { { "domain", PivStatManager.Instance.GetGameLocation() }, { "kingdom", "dailyChallenge" }, { "phylum", "open" } } );
		// The coroutine is started by name so that Close can stop it with the same string.
		StartCoroutine("UpdateTimers");

		// Once the day is marked complete, the prize check is skipped, so each further Open only
		// displays the list.
		if ( !ChallengeManager.Instance.IsDailyChallengesCompleted ( user ) )
			CheckComplete ( user );
	}

	void CheckComplete ( User user )
	{
		// Counts the completed visible challenges the same way StartProcess does for the total
		// bar.
		int challengeCount = 0;
		for ( int i = 0; i < VisibleChallenges.Count; i++ )
		{
			bool isCompleted = ChallengeManager.Instance.IsCompleted ( VisibleChallenges[i] );
			if ( isCompleted )
				challengeCount++;
		}

		// The prize is paid only when a positive prize is configured and the completed count
		// reaches the required number.
		if ( GameConfig.Instance.ManagedGameConfig.DailyChallengePrize > 0
			&& challengeCount >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum )
		{
			if ( DailyChallengeWinAudio != null )
			{
				SlotsAudioManager.Instance.Play ( DailyChallengeWinAudio );
			}
			if ( CoinEffects != null )
			{
				CoinEffects.SetActive ( true );
			}

			// The prize is built here as a Credits resource from config, not redeemed through
			// ChallengeManager.
			Engine.Resource reward = new Engine.Resource
			{
				Name = "Credits",
				Count = GameConfig.Instance.ManagedGameConfig.DailyChallengePrize
			};

			// The day is marked complete before the credits are added and the user is saved, so a
			// later Open will not pay the prize again.
			ChallengeManager.Instance.SetDailyChallengesCompleted ( user );
			user.UpdateResource ( reward );
			UserManager.Instance.Save();

			UILogic uiLogic = GameObject.FindObjectOfType<UILogic> ();
			if (uiLogic != null)
			{
				uiLogic.CompleteDialogBlock();			// This will cause the next challenge dialog to be shown if it is not already.	
				if (uiLogic.CurrentSlotMachineUI != null)
				{
					// The shown credit total is refreshed from the user's balance after the prize
					// is added.
					uiLogic.CurrentSlotMachineUI.UpdateCredits(user.Credits, false, false);
				}
			}
			if(reward != null)
			{
				if(reward.Name == "Credits" && SlotsAudioManager.Instance != null)
				{
					AudioClip au = (AudioClip)Resources.Load("Audio/CreditsRollUp");
					SlotsAudioManager.Instance.Play(au);
				}
			}

			// The log records how many challenges were completed and the amount paid.
			StatsManager.Instance.LogEvent ( "dailyChallengePrizeCollect",
					new Dictionary<string,object>()
				{
					{ "Completed", challengeCount },
					{ "Amount", GameConfig.Instance.ManagedGameConfig.DailyChallengePrize }
				} );
		}
	}

	public override void Open()
	{
		base.Open();
		// StartProcess runs on each Open, so every row is rebuilt from current data.
		StartProcess();
	}
	
	public override void Close()
	{
		StopCoroutine("UpdateTimers");
		// Removing the handlers here means the buttons stop responding after Close unless Awake
		// subscribes them again.
		CleanListeners();
		base.Close();
	}
	
	protected IEnumerator UpdateTimers()
	{
		while ( true )
		{
			if ( TimeLeftText.gameObject.activeInHierarchy)
			{
				// Shows the time left on the first incomplete challenge found in StartProcess.
				TimeLeftText.text = ChallengeManager.Instance.FormatRemainingTimeShort ( FirstActiveChallenge);
			}
			yield return new WaitForSeconds ( 1 );
		}
	}

	void OInfoButton_OnClick (tk2dUIItem btn)
	{
		int index;
		// The position in InfoBtns is used as the index into VisibleChallenges, so both lists must
		// be in the same order.
		index = InfoBtns.IndexOf(btn);//This should be faster than using a for, since it is assumed that the index of info btn will be the same as challenge;
		// Info buttons do nothing once the user has the "DailyCompleted" flag.
		if ( UserManager.Instance.User.HasFlag ( "DailyCompleted" ) == false )
		{
			// First the single-challenge dialog is opened with source "info", then this list
			// closes, then InitChallengeDialog is called again with no challenge and source
			// "AfterInfo".
			ChallengeManager.Instance.InitChallengeDialog(UI, VisibleChallenges [index], "info");
			Close();
			ChallengeManager.Instance.InitChallengeDialog(UI, null, "AfterInfo", null, false);
		}
	}

	private void CloseButton_OnClick()
	{
		// Tweens are killed before closing, as in the single-challenge dialog's OK handler.
		HOTween.Kill(this);
		Close();
	}

	void CleanListeners ()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick -= CloseButton_OnClick;
		}
		for ( int i = 0; i < InfoBtns.Count; i++ )
		{
			InfoBtns [i].OnClickUIItem -= OInfoButton_OnClick;
		}
	}
}
