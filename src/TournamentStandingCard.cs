using UnityEngine;
using Engine;

/// <summary>
/// One line of a machine tournament's standings: rank (shown one-based), name, score and picture.
/// </summary>
public class TournamentStandingCard : TournamentCardBase
{
    public tk2dTextMesh RankValue;
    public tk2dTextMesh NameText;
    public tk2dTextMesh PointsValue;

    public void SetInfo(TournamentPlayer player, int rank, long points)
    {
        if (RankValue != null)
        {
            RankValue.text = (rank + 1).ToString();
        }

        if (NameText != null)
        {
            NameText.text = player.Name;
        }

        if (PointsValue != null)
        {
            PointsValue.text = string.Format("{0:#,###0}", points);
        }

        if (ProfilePic != null)
        {
            SetupProfilePic(player);
        }
    }
}
