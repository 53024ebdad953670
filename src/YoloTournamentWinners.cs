/*
 * Shows the end-of-tournament panel: the local player's card, the winnings text, and one card per
 * leader in Cards order. Card i shows leaders[i] with displayed rank i + 1, and a null slot still
 * uses up an index so later cards stay lined up with leaders. The leader whose index equals the
 * zero-based playerRank is renamed "You" and highlighted.
 */
using UnityEngine;
using Engine;
using RTTournaments;
using System.Collections.Generic;

public class YoloTournamentWinners : MonoBehaviour
{
    public tk2dTextMesh PlayerWinText;
    public GameObject WinningsDisplay;

    public TournamentPlayerCard PlayerCard;
    public YoloTournamentPlayerCard[] Cards;

    public void ShowWinners(List<TournamentEntrant> leaders, int playerRank, long playerScore, long playerWinnings)
    {
        gameObject.SetActive(true);

        if (PlayerCard != null)
        {
            var player = new TournamentPlayer { Name = "You", FacebookId = RTTournamentManager.Instance.FBId };
            PlayerCard.SetInfo(player, playerRank, 0, (int)playerScore, true, true);
        }

        if (PlayerWinText != null)
        {
            PlayerWinText.text = string.Format("{0:#,###0}", playerWinnings);
        }

        if (WinningsDisplay != null)
        {
            // The winnings display is visible only for a positive payout.
            WinningsDisplay.gameObject.SetActive(playerWinnings > 0);
        }

        int i = 0;
        foreach (var card in Cards)
        {
            if (card == null)
            {
                ++i;
                continue;
            }

            // Cards beyond the number of leaders are hidden.
            if (i < leaders.Count)
            {
                var entrant = leaders[i];

                card.gameObject.SetActive(true);

                var player = new TournamentPlayer { Name = entrant.Name, FacebookId = entrant.FBId };

                bool isYou = playerRank == i;

                if (isYou)
                {
                    player.Name = "You";
                }

                card.SetInfo(player, i + 1, (int)entrant.Score, isYou);
            }
            else
            {
                card.gameObject.SetActive(false);
            }

            ++i;
        }
    }
}
