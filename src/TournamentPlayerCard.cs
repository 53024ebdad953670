using UnityEngine;
using Engine;

/// <summary>
/// A ranked player's card: rank (shown one-based), points and, when asked, the profile picture.
/// </summary>
public class TournamentPlayerCard : TournamentCardBase
{
    public tk2dTextMesh RankValue;
    public tk2dTextMesh PointsValue;

    /// <summary>
    /// The rank is zero-based; vipTier and isPlayer are for the cards that show them.
    /// </summary>
    public void SetInfo(TournamentPlayer player, int rank, int vipTier, int points, bool isPlayer, bool showProfilePic)
    {
        if (RankValue != null)
        {
            RankValue.text = (rank + 1).ToString();
        }

        if (PointsValue != null)
        {
            PointsValue.text = string.Format("{0:#,###0}", points);
        }

        if (showProfilePic && ProfilePic != null)
        {
            SetupProfilePic(player);
        }
    }
}
