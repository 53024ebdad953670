/*
 * Tints the card background with the color of the signed-in user's current VIP tier, and throws
 * InvalidOperationException when no VIPConfig is available.
 */
using UnityEngine;
using System;

using Holoville.HOTween;
using Engine;

public class VIPCardMini : MonoBehaviour
{
	public tk2dSlicedSprite BackgroundSprite;

	public void Init()
	{
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null)
		{
			throw new InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
		}

		User user = UserManager.Instance.User;

		double currentPoints = user.GetVIPPoints();
		int tierIndex = user.GetVIPTierIndex(vipConfig.Tiers);
		VIPTier currentTier = vipConfig.Tiers[tierIndex];

		BackgroundSprite.color = currentTier.TierColor;
	}
}
