/*
 * Shows the results of a finished weekly leaderboard. Init fills the top rank cards and their
 * prizes, plus the player's own rank and score. It sums the claims that are not jackpots into
 * Winnings, which decides between a COLLECT and an OK button. Clicking OK claims those same claims
 * and credits Winnings when it is positive, then queues the full leaders dialog with the same data
 * and closes. Init must run before the click, because the handler reads LeadersData and Winnings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeadersSummaryDialog : DialogView
{
	public tk2dUIItem OKButton;
	public LeadersPlayerCard[] TopRanks;
	public tk2dTextMesh PlayerRank;
	public tk2dTextMesh PlayerScore;
	public tk2dTextMesh Prize;

	public tk2dTextMesh[] TopPrizes;
	public tk2dSpriteCollectionData FakeCardCollectionData;
	public AudioClip dialogaudio;

	private RTTournaments.WeeklyLeaderboardData LeadersData;
	private long Winnings;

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
		
		// Populate the top ranks
		RTTournaments.TournamentEntrant[] leaders = LeadersData.Last.Leaders;
		// Slot i pairs TopRanks[i] with leaders[i], TopPrizes[i] and PositionPayouts[i]. Slots
		// past the number of leaders are hidden.
		for (int i = 0; i < TopRanks.Length; i++)
		{
			if (i < leaders.Length)
			{
				Engine.TournamentPlayer player = new Engine.TournamentPlayer { FacebookId = leaders[i].FBId, Name = leaders[i].Name };
				
				if (TopRanks[i] != null && TopRanks[i].gameObject != null)
				{
					TopRanks[i].gameObject.SetActive(true);
					
					// PlayerRank is zero-based, so the row at that index is the local player.
					// Without a Facebook id, that row reads "You".
					if (LeadersData.Last.PlayerRank == i)
					{
						if (String.IsNullOrEmpty(RTTournamentManager.Instance.FBId))
						{
							player.Name = "You";
						}
					}
					else
					{
						// For automated accounts, use a different image from the default
						if (FakeCardCollectionData != null)
						{
							// Every other row keeps its card's current picture collection as the
							// default and gets the fake-player collection as a fallback.
							TopRanks[i].DefaultIconCollection = TopRanks[i].ProfilePic.Collection;
							TopRanks[i].FallbackFakePlayerIconCollection = FakeCardCollectionData;
						}
					}
					
					// Passes i, which the card shows as i + 1; the jackpot dialog passes 0 for
					// first place.
					TopRanks[i].SetInfo(player, i, leaders[i].VIPLevel, leaders[i].Score);
				}
				
				if (TopPrizes[i] != null)
				{
					TopPrizes[i].text = String.Format("{0:n0}", Convert.ToInt32(LeadersData.Last.PositionPayouts[i]));
				}
			}
			else
			{
				// No player here, hide the player card
				if (TopRanks[i] != null && TopRanks[i].gameObject != null)
				{
					TopRanks[i].gameObject.SetActive(false);
				}
			}
		}
		
		// Personal score
		if (PlayerRank != null)
		{
			// A negative rank means the player is unranked; otherwise rank 0 shows as "1".
			if (LeadersData.Last.PlayerRank < 0)
			{
				PlayerRank.text = "Unranked";		
			}
			else
			{
				PlayerRank.text = String.Format("{0:n0}", LeadersData.Last.PlayerRank + 1);
			}
		}
		
		if (PlayerScore != null)
		{
			PlayerScore.text = String.Format("{0:n0}", LeadersData.Last.PlayerScore);
		}
		
		foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims)
		{
			if (claim.Id.Contains("jackpot"))
			{
				continue;
			}
			
			// Jackpot claims are skipped here, so only the rest count: claims for a jackpot, 5,000
			// and 2,000 give Winnings of 7,000.
			Winnings += claim.Amount;
		}
		
		GenericButton okButton = OKButton.GetComponent<GenericButton>();
		tk2dTextMesh okButtonText = null;
		
		if (okButton != null)
		{
			okButtonText = okButton.Content.GetComponent<tk2dTextMesh>();
		}
		
		if (okButtonText != null)
		{
			if (Winnings > 0)
			{
				// Cap on what gets paid out
				if (Winnings > 100000000)
				{
					StatsManager.Instance.LogEvent("weeklyleaderPrizeTooLarge", new Dictionary<string, object>{{"source", "main"}, {"amount", Winnings}});
					// Zeroing Winnings above 100,000,000 means the later click grants nothing and
					// sends no claims.
					Winnings = 0;
					okButtonText.text = "OK";
				}
				else
				{
					okButtonText.text = "COLLECT";

					if (Prize != null)
					{
						Prize.gameObject.SetActive(true);
						Prize.text = String.Format("{0:n0}", Winnings);
					}
				}
			}
			else
			{
				okButtonText.text = "OK";
				if (Prize != null && Prize.gameObject != null)
				{
					Prize.gameObject.SetActive(false);
				}
			}
		}

		SlotsAudioManager.Instance.Play(dialogaudio);

		StatsManager.Instance.LogEvent("weeklyleaderDialogView", new Dictionary<string, object>{{"source", "LeadersSummaryDialog"}});
		StatsManager.Instance.LogEvent("weeklyleaderRank", new Dictionary<string, object>{{"rank", LeadersData.Last.PlayerRank}});
	}

	private void OkButton_OnClick()
	{
		// Claims are sent and credits granted only when Winnings is positive. With nothing to
		// collect, the click goes straight to the leaders dialog.
		if (Winnings > 0)
		{
			foreach (RTTournaments.CreditClaim claim in LeadersData.Last.Claims)
			{
				if (claim.Id.Contains("jackpot"))
				{
					continue;
				}
			
				RTTournamentManager.Instance.ClaimReward(claim.Id);
			}
			
			Engine.Resource reward = new Engine.Resource() { Name = "Credits", Count = Winnings };
			UserManager.Instance.User.UpdateResource(reward);
			UserManager.Instance.Save(true);

			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);

			// The period's stop time is stored under "LeadersSummaryClaimed" only after a
			// collection.
			UserManager.Instance.User.SetDate("LeadersSummaryClaimed", LeadersData.Last.StopTime);

			StatsManager.Instance.LogEvent("weeklyleaderPrizeCollect", new Dictionary<string, object>{{"source", "main"}, {"amount", Winnings}});
			StatsManager.Instance.LogEvent("economyCreditInflow", new Dictionary<string, object>{{"source", "LeadersSummaryDialog"}}, false, 0, true, Winnings);
		}
		
		// The leaders dialog is queued only when a UILogic exists and the dialog was created; this
		// dialog closes either way.
		UILogic logic = FindObjectOfType<UILogic>();
		if (logic != null)
		{
			WeeklyLeadersDialog leadersDialog = logic.DialogManager.CreateDialog<WeeklyLeadersDialog>("LeadersDialog", "DialogPrefabs/");
			if (leadersDialog != null)
			{
				leadersDialog.Init(LeadersData);
				logic.DialogManager.Queue(leadersDialog);
			}
		}
		
		
		Close();
	}
}
