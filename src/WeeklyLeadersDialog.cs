/*
 * Fills the dialog from data.Current. A null Current leaves every field as it was in the prefab.
 * Update ticks the countdown every frame, counting down to the week's StopTime set in Init.
 */
using System;
using UnityEngine;

/// <summary>
/// This week's leaderboard: the top players, the player's own rank and score, and the time left.
/// </summary>
public class WeeklyLeadersDialog : DialogView
{
    public tk2dUIItem OKButton;
    public LeadersPlayerCard[] TopRanks;
    public tk2dTextMesh PlayerRank;
    public tk2dTextMesh PlayerScore;
    public CountdownTimer Timer;

    void Awake()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += Close;
        }
    }

    void Update()
    {
        if (Timer != null)
        {
            Timer.UpdateTimer();
        }
    }

    public void Init(RTTournaments.WeeklyLeaderboardData data)
    {
        RTTournaments.WeeklyLeaderboard week = data.Current;
        if (week == null)
        {
            return;
        }
        RTTournaments.TournamentEntrant[] leaders = week.Leaders ?? new RTTournaments.TournamentEntrant[0];
        // Card slot i is shown only when leader i exists. With 5 cards and 3 leaders, cards 3 and
        // 4 are hidden. Leaders beyond the cards are not shown, and null slots are skipped.
        for (int i = 0; i < TopRanks.Length; i++)
        {
            if (TopRanks[i] == null)
            {
                continue;
            }
            TopRanks[i].gameObject.SetActive(i < leaders.Length);
            if (i < leaders.Length)
            {
                // The index i is passed as the card's position.
                TopRanks[i].SetInfo(new Engine.TournamentPlayer { FacebookId = leaders[i].FBId, Name = leaders[i].Name }, i, leaders[i].VIPLevel, leaders[i].Score);
            }
        }
        if (PlayerRank != null)
        {
            // The rank is zero-based; -1 is unranked.
            PlayerRank.text = week.PlayerRank < 0 ? "Unranked" : String.Format("{0:n0}", week.PlayerRank + 1);
        }
        if (PlayerScore != null)
        {
            // The n0 format groups thousands by the current culture.
            PlayerScore.text = String.Format("{0:n0}", week.PlayerScore);
        }
        if (Timer != null)
        {
            Timer.SetEnd(week.StopTime);
        }
    }
}
