/*
 * Fills the VIP overview dialog. The header shows the current tier, its icon and the user's VIP
 * points, and the close button is wired to Close. Cards are paired with allTiers by position, and
 * cards left without a tier are hidden. The dialog then scrolls to the card at the signed-in
 * user's tier index and pulses it.
 */
using UnityEngine;
using System.Linq;
using Holoville.HOTween;

public class VIP2Dialog : DialogView 
{
	public tk2dTextMesh CurrentTier;
	public tk2dTextMesh CurrentTierStatus;
	public tk2dTextMesh CurrentPoints;
	public tk2dSprite CurrentTierIcon;
	public tk2dUIItem CloseButton;
	public GameObject Mask;
	public VIP2Card[] Cards;
	public tk2dSpriteCollectionData VIPCollection;
	public tk2dUIScrollableArea Scrollable;

	public void Init(Engine.User user, VIPTier currentTier, VIPTier[] allTiers)
	{
		if (CurrentTier)
		{
			CurrentTier.text = currentTier.Name;
		}
		if (CurrentTierIcon)
		{
			CurrentTierIcon.SetSprite(VIPCollection, currentTier.Name);
		}		
		if (CurrentTierStatus)
		{
			CurrentTierStatus.text = currentTier.Name + " Member";
		}
		if (CurrentPoints)
		{
			CurrentPoints.text = user.GetVIPPoints().ToString();
		}
		if (CloseButton)
		{
			CloseButton.OnClick += Close;
		}
		for (int i=0; i<Cards.Count(); i++)
		{
			VIP2Card card = Cards[i];
			if (allTiers.Count()>i)
			{
				VIPTier tier = allTiers[i];
				card.Init(tier);
				card.gameObject.SetActive(true);
			}
			else
			{
				card.gameObject.SetActive(false);
			}
		}
		// The index comes from UserManager's user, not from the user argument passed to Init.
		EmphasizeTier(UserManager.Instance.User.GetVIPTierIndex());
	}
	
	private void EmphasizeTier(int tierIndex)
	{
		if (this.Cards != null && Cards.Length > 2)
		{
			//get the size of an icon
			float iconSize = Cards[1].gameObject.transform.localPosition.x - Cards[0].gameObject.transform.localPosition.x;
			// The card spacing cancels out, so Value ends up as tierIndex / Cards.Length: tier 2
			// with 5 cards gives 0.4. This only runs when there are more than two cards.
			float xScrolled = iconSize * (tierIndex + 1) - iconSize;
			float scrollPercent = xScrolled / iconSize;
			Scrollable.Value = (scrollPercent/Cards.Length);
			Cards[tierIndex].StartPulseAnimantion();
				
		}
	}


}
