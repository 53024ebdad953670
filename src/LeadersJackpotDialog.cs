/*
 * Pays out the weekly leaderboard jackpot. Init shows the player's own card in first place, the
 * jackpot prize and a COLLECT label, and plays a sound. Clicking OK claims each claim whose id
 * contains "jackpot" and credits their sum unless it is over the cap. It then queues the summary
 * dialog with the same data and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeadersJackpotDialog : DialogView
{
	public tk2dUIItem			OKButton;
	public LeadersPlayerCard	Rank1;
	public tk2dTextMesh			Prize;
	public tk2dSprite			DefaultIcon;
	public AudioClip dialogaudio;

	private RTTournaments.WeeklyLeaderboardData LeadersData;

	public LeadersJackpotDialog() {}

	private void Awake()
	{
		if (OKButton != null)
		{
			OKButton.OnClick += OkButton_OnClick;
		}
	}

	public void Init(RTTournaments.WeeklyLeaderboardData data)
	{
		LeadersData = data;

		if (Rank1 != null)
		{
			// Rank 0 shows as "1" on the card, and VIP tier 0 picks the icon.
			Rank1.SetInfo(new Engine.TournamentPlayer { FacebookId = RTTournamentManager.Instance.FBId, Name = RTTournamentManager.Instance.PlayerName }, 0, 0, LeadersData.Last.PlayerScore);

			// The default icon is hidden only when the player has a Facebook id.
			if (!String.IsNullOrEmpty(RTTournamentManager.Instance.FBId) && DefaultIcon != null && DefaultIcon.gameObject != null)
			{
				DefaultIcon.gameObject.SetActive(false);
			}
		}

		if (Prize != null)
		{
			Prize.text = String.Format("{0:n0}", LeadersData.Last.JackpotPrize);
		}

		GenericButton okButton = OKButton.GetComponent<GenericButton>();
		if (okButton != null)
		{
			okButton.ButtonText = "COLLECT";
		}

		SlotsAudioManager.Instance.Play(dialogaudio);

		StatsManager.Instance.LogEvent("weeklyleaderDialogView", new Dictionary<string, object>{{"source", "LeadersJackpotDialog"}});
	}

	private void OkButton_OnClick()
	{
		long credits = 0;
		
		// Each matching claim is claimed as its amount is summed; claims of 40,000 and 60,000 give
		// 100,000 credits.
		foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims)
		{
			if (claim.Id.Contains("jackpot"))
			{
				RTTournamentManager.Instance.ClaimReward(claim.Id);
				
				credits += claim.Amount;
			}
		}
		
		// Cap on what gets paid out
		if (credits > 100000000)
		{
			// Above 100,000,000 credits nothing is granted, and only the oversize event is logged.
			StatsManager.Instance.LogEvent("weeklyleaderPrizeTooLarge", new Dictionary<string, object>{{"source", "jackpot"}, {"amount", credits}});
		}
		else
		{		
			Engine.Resource reward = new Engine.Resource() { Name = "Credits", Count = credits };
			UserManager.Instance.User.UpdateResource(reward);
			UserManager.Instance.Save(true);

			// Storing the period's stop time under "LeadersJackpotClaimed" records that this
			// jackpot was collected.
			UserManager.Instance.User.SetDate("LeadersJackpotClaimed", LeadersData.Last.StopTime);

			StatsManager.Instance.LogEvent("weeklyleaderPrizeCollect", new Dictionary<string, object>{{"source", "jackpot"}, {"amount", credits}});
			StatsManager.Instance.LogEvent("economyCreditInflow", new Dictionary<string, object>{{"source", "LeadersJackpotDialog"}}, false, 0, true, credits);
		}
		
		// The summary dialog is queued only when a UILogic exists in the scene; this dialog closes
		// either way.
		UILogic logic = FindObjectOfType<UILogic>();
		if (logic != null)
		{
			LeadersSummaryDialog ratesDialog = logic.DialogManager.CreateDialog<LeadersSummaryDialog>("LeadersSummaryDialog", "DialogPrefabs/");
			ratesDialog.Init(LeadersData);
			logic.DialogManager.Queue(ratesDialog);
		}
		
		Close();
	}
}
