/*
 * Shows one VIP tier's benefits on a card and can pulse its tier name and icon. Init copies a
 * VIPTier's name, icon, point requirement, credit reward, bonus percentages and feature flags into
 * whichever text meshes and sprites are assigned, writing "-" for zero or false values.
 * StartPulseAnimantion builds a looping HOTween Sequence over the same name and icon, and
 * OnDestroy kills that sequence along with the card.
 */
using UnityEngine;
using Holoville.HOTween;

public class VIP2Card : MonoBehaviour
{
	public tk2dTextMesh CurrentTier;
	public tk2dSprite CurrentTierIcon;
	public tk2dTextMesh PointsNeeded;
	public tk2dTextMesh CreditReward;
	public tk2dTextMesh AccessToVIPStore;
	public tk2dTextMesh DailyBonusMultiplier;
	public tk2dTextMesh PurchaseBonus;
	public tk2dTextMesh ExclusiveVIPContent;
	public tk2dTextMesh PrioritySupport;
	public tk2dTextMesh DedicatedVIPHost;
	public tk2dSpriteCollectionData VIPCollection;	
	private Sequence AnimationSequence
	{
		get;
		set;
	}
	const float ANIMATION_SCALE = 1.3f;
	
	public void Init(VIPTier tier)
	{
		if (CurrentTier)
		{
			CurrentTier.text = tier.Name;
		}
		if (CurrentTierIcon)
		{
			CurrentTierIcon.SetSprite(VIPCollection, tier.Name);
		}
		if (PointsNeeded)
		{
			// N0 adds group separators and drops decimals, so 25000 becomes "25,000 Points
			// Required" under a comma-grouping culture.
			PointsNeeded.text = tier.PointRequirement.ToString("N0") + " Points Required";
		}
		if (CreditReward)
		{
			CreditReward.text = tier.CreditReward >0 ? tier.CreditReward.ToString("N0"):"-";
		}
		if (AccessToVIPStore)
		{
			// Percent values are stored as fractions, so 0.25 becomes "+25%", while zero or
			// negative shows "-". This mesh receives the hourly bonus value.
			float value = tier.HourlyBonusPercent * 100;
			AccessToVIPStore.text = value > 0 ? "+"+value.ToString()+"%":"-";
		}
		if (DailyBonusMultiplier)
		{
			float value = tier.DailyBonusPercent * 100;
			DailyBonusMultiplier.text = value>0 ? "+"+value.ToString()+"%":"-";
		}
		if (PurchaseBonus)
		{
			float value = tier.CreditBonusPercent * 100;
			PurchaseBonus.text = value >0 ? "+"+value.ToString()+"%":"-";
		}
		if (ExclusiveVIPContent)
		{
			ExclusiveVIPContent.text = tier.ExclusiveVIPContent ? "Coming Soon" : "-";
		}
		if (PrioritySupport)
		{
			PrioritySupport.text = tier.PrioritySupport ? "Yes" : "-";
		}
		if (DedicatedVIPHost)
		{
			DedicatedVIPHost.text = tier.DedicatedHost ? "Yes" : "-";
		}
	}	
	
	public void StartPulseAnimantion()
	{
		// Scales are read before any tween runs so the return tweens restore the original size; a
		// missing component falls back to one.
		Vector3 currentTierScale = CurrentTier ? CurrentTier.scale : Vector3.one;
		Vector3 iconScale = CurrentTierIcon ? CurrentTierIcon.scale : Vector3.one;
		AnimationSequence = new Sequence();
		// -1 makes the sequence repeat without end.
		AnimationSequence.loops = -1;

		// The grow tween runs from 0 to 0.5s and the shrink from 1 to 1.5s, so each cycle holds at
		// 1.3 times size for half a second; only x and y are scaled.
		if (CurrentTier)
		{
			// animate to
			AnimationSequence.Insert(0, HOTween.To(CurrentTier, .5f, new TweenParms().
				Prop("scale", new Vector3(currentTierScale.x * ANIMATION_SCALE, currentTierScale.y * ANIMATION_SCALE, currentTierScale.z))));
			
			// animate back
			AnimationSequence.Insert(1, HOTween.To(CurrentTier, .5f, new TweenParms().
				Prop("scale", new Vector3(currentTierScale.x, currentTierScale.y, currentTierScale.z))));
		}
		
		if (CurrentTierIcon)
		{
			// animate to
			AnimationSequence.Insert(0, HOTween.To(CurrentTierIcon, .5f, new TweenParms().
				Prop("scale", new Vector3(iconScale.x * ANIMATION_SCALE, iconScale.y * ANIMATION_SCALE, iconScale.z)))); 
						
			// animate back
			AnimationSequence.Insert(1, HOTween.To(CurrentTierIcon, .5f, new TweenParms().
				Prop("scale", new Vector3(iconScale.x, iconScale.y, iconScale.z))));
		}
		
		AnimationSequence.Play();
	}	

	/// <summary>
	/// Kills the sequence so its tweens stop running against this destroyed card.
	/// </summary>
	private void OnDestroy()
	{
		if (AnimationSequence != null)
		{
			AnimationSequence.Kill();
		}
	}
}
