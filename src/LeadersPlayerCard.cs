/*
 * Fills one leaderboard row. SetInfo writes the rank as a one-based number, the points and the
 * name, and keeps player, rank and points in read-only properties. It sets the VIP icon from the
 * VIP config and sets up the profile picture. Each visual field is skipped when it is unassigned.
 */
using System;
using UnityEngine;

public class LeadersPlayerCard : TournamentCardBase
{
	public tk2dSprite	VIPIcon;
	public tk2dTextMesh PointsValue;
	public tk2dTextMesh Name;
	public tk2dTextMesh RankValue;
	public tk2dSlicedSprite BG;
	
	private Vector3 Scale1 = new Vector3(1.0f, 0.0f, 1.0f);
	private Vector3 Scale2 = new Vector3(1.0f, 1.0f, 1.0f);
	
	public Engine.TournamentPlayer Player { get; private set; }
	public int Rank { get; private set; }
	public long Points { get; private set; }

	public void SetInfo(Engine.TournamentPlayer player, int rank, int vipTier, long points)
	{
		SetInfoInternal(player, rank, vipTier, points);
	}

	private void SetInfoInternal(Engine.TournamentPlayer player, int rank, int vipTier, long points)
	{
		if (RankValue != null)
		{
			// Rank is zero-based: 0 shows "1", and 1233 shows "1,234" with the current culture's
			// group separator.
			RankValue.text = String.Format("{0:n0}", rank + 1);
		}

		if (PointsValue != null)
		{
			PointsValue.text = String.Format("{0:n0}", points);
		}

		if (Name != null)
		{
			Name.text = player.Name;
		}

		Player = player;
		Rank = rank;
		Points = points;

		if (VIPIcon != null)
		{
			VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

			if (vipConfig == null)
			{
				throw new InvalidOperationException("VIPConfig not defined to show TournamentPlayerCard");
			}
				
			// vipTier indexes the configured tiers directly, and the tier's name is used as the
			// sprite name.
			VIPTier tier = vipConfig.Tiers[vipTier];
			VIPIcon.gameObject.SetActive(true);
			VIPIcon.SetSprite(tier.Name);
		}

		if (ProfilePic != null)
		{
			SetupProfilePic(player);
		}
	}
}
