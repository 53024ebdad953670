/*
 * Fills one leaderboard row from a zero-based rank, showing it as rank+1, points with group
 * separators, a tier icon, the player's name and the profile picture.
 */
using UnityEngine;
using Engine;

public class TournamentDetailsCard : TournamentCardBase {

    public tk2dTextMesh RankValue;
    public tk2dSprite RankIcon;
    public tk2dTextMesh NameText;
    public tk2dTextMesh PointsValue;

	public void SetInfo(TournamentPlayer player, int rank, int points)
	{
        RankValue.text = (rank + 1).ToString();
        PointsValue.text = string.Format("{0:#,###0}", points);

        // Tiers by zero-based rank: 0 gold, 1 silver, 2 red, 3–19 yellow, 20–49 blue, and anything
        // else black. For example, rank 19 is shown as "20" with a yellow icon.
        if (rank == 0)
        {
            RankIcon.SetSprite("Rank-Gold");
        }
        else if (rank == 1)
        {
            RankIcon.SetSprite("Rank-Silver");
        }
        else if (rank == 2)
        {
            RankIcon.SetSprite("Rank-Red");
        }
        else if (rank < 20)
        {
            RankIcon.SetSprite("Rank-Yellow");
        }
        else if (rank < 50)
        {
            RankIcon.SetSprite("Rank-Blue");
        }
        else
        {
            RankIcon.SetSprite("Rank-Black");
        }

        NameText.text = player.Name;

        SetupProfilePic(player);
    }
}
