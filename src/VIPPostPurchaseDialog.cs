/*
 * Confirms a VIP purchase. Init shows the tier's active days and hides every card except the one
 * at the tier index, and both buttons just close the dialog.
 */
using UnityEngine;

public class VIPPostPurchaseDialog : DialogView
{
	public tk2dTextMesh Days;

	public tk2dUIItem OKButton;

	public tk2dUIItem CloseButton;

	public GameObject[] VIPCards;

	private void Start()
	{
		CloseButton.OnClick += CloseButton_Click;
		OKButton.OnClick += CloseButton_Click;
	}

	public void Init(int vipTierIndex)
	{
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		VIPTier vIPTier = config.Tiers[vipTierIndex];
		Days.text = vIPTier.DaysActive.ToString();
		GameObject[] vIPCards = VIPCards;
		foreach (GameObject gameObject in vIPCards)
		{
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
		// VIPCards needs an entry at vipTierIndex; a shorter array throws here, after all cards
		// have already been hidden.
		if (VIPCards[vipTierIndex] != null)
		{
			VIPCards[vipTierIndex].SetActive(true);
		}
	}

	private void CloseButton_Click()
	{
		Close();
	}
}
