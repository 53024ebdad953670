/*
 * Fills one benefits row from a tier: a sprite named from the lower-cased tier name, the
 * upper-cased name, the active days and the credit bonus. It throws when no VIPConfig is present.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class VIPBenefitsLine : MonoBehaviour 
{
	public tk2dSprite Icon;
	public tk2dTextMesh LevelName;
	public tk2dTextMesh TimeText;
	public tk2dTextMesh BonusText;

	public void Populate(VIPTier tier)
	{
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null)
		{
			throw new InvalidOperationException("VIPConfig not defined to show VIPMemberDialog");
		}

		int tierIndex = UserManager.Instance.User.GetVIPTierIndex(vipConfig.Tiers);
		VIPTier currentTier = vipConfig.Tiers[tierIndex];
		
		float ProgressRatio = 0.5f;

		if (Icon != null)
		{
			Icon.SetSprite("bbslots_dialog_vip_benefits_" + tier.Name.ToLower());
		}

		if (LevelName != null)
		{
			LevelName.text = string.Format("{0}", tier.Name.ToUpper());
		}
		
		if (TimeText != null)
		{
			// No space is added, so 30 days shows as "30DAYS".
			TimeText.text = tier.DaysActive + "DAYS";
		}

		if (BonusText != null)
		{
			// A fraction of 0.1 shows as "10% MORE".
			BonusText.text = (tier.CreditBonusPercent * 100) + "% MORE";
		}
	}
}
