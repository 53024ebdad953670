/*
 * Shows the reward card for a newly reached VIP tier, with its tier name, icon and credit reward,
 * and hides the member name. A click in ClickArea plays a card sound and closes the dialog.
 */
using UnityEngine;
using Holoville.HOTween;

public class VIP2RewardDialog : DialogView
{
	public tk2dTextMesh MemberName;
	public tk2dTextMesh Credits;
	public tk2dTextMesh Tier;
	public tk2dSprite TierIcon;
	public tk2dUIItem ClickArea;
	public tk2dSpriteCollectionData VIPCollection;

	public void Init(VIPTier newTier)
	{
		Engine.User user = UserManager.Instance.User;
		if (this.MemberName)
		{
			//disable name till we have access to server reliably
			MemberName.gameObject.SetActive(false);
		}
		if (Tier)
		{
			Tier.text = newTier.Name;
		}
		if (TierIcon)
		{
			TierIcon.SetSprite(VIPCollection, newTier.Name);
		}
		if (Credits)
		{
			Credits.text = newTier.CreditReward.ToString("N0");
		}
		ClickArea.OnClick += OnCloseButtonClick;
	}

	private void OnCloseButtonClick()
	{
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/VIP_Card") as AudioClip);
		// Detaching first keeps the handler from staying on ClickArea after Close.
		ClickArea.OnClick -= OnCloseButtonClick;
		Close();
	}
}
