/*
 * Fills a tournament ladder card with a player's name and a highlight for the local player. It
 * restarts a rank-up flash when the local player's rank number falls below the last one seen, then
 * hands off to the base SetInfo.
 */
using UnityEngine;
using System.Collections;

using Engine;
using RTTournaments;

public class YoloTournamentPlayerCard : TournamentPlayerCard
{
    /// <summary>
    /// Static, so it is shared by every card. Starting at -1 means the first local-player update
    /// never flashes, since no rank at or above -1 is less than -1.
    /// </summary>
    static int LastPlayerRank = -1;
    public tk2dTextMesh PlayerName;
    public GameObject YourBG;
    public GameObject RankUpFlash;

    public void SetInfo(TournamentPlayer player, int rank, int points, bool isPlayer)
    {
        if (PlayerName != null)
        {
            // An empty name leaves the previous text in place.
            if (!string.IsNullOrEmpty(player.Name))
            {
                PlayerName.text = player.Name;
            }
        }
        
        if (YourBG != null)
        {
            YourBG.SetActive(isPlayer);
        }

        if (isPlayer)
        {
            if (rank < LastPlayerRank)
            {
                if (RankUpFlash != null)
                {
                    StartCoroutine(FlashRank());
                }
            }

            LastPlayerRank = rank;
        }

        SetInfo(player, rank, 0, points, isPlayer, true);
    }

    /// <summary>
    /// Turns the flash off and back on a frame later, restarting whatever it plays when activated.
    /// </summary>
    IEnumerator FlashRank()
    {
        RankUpFlash.SetActive(false);
        yield return new WaitForEndOfFrame();
        RankUpFlash.SetActive(true);
    }
}
