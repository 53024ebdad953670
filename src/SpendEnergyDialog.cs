/*
 * Asks the player to spend energy (the resource named by ResourceConfig) to unlock something. Init
 * stores the cost and callbacks, then picks the eligible or not-enough text from the balance at
 * that moment. The buy button checks the balance again. With enough energy it deducts the cost and
 * runs the unlock callback; otherwise it logs outOfEnergy and opens the purchase page. Either way,
 * it then closes the dialog.
 */
using System;
using UnityEngine;

public class SpendEnergyDialog : DialogView
{
	public tk2dUIItem               BuyButton;
	public tk2dUIItem               CloseButton;
	public tk2dTextMesh             Title;
	public tk2dTextMesh             Body;
	public tk2dTextMesh             ButtonText;
	
	private double	m_unlockCost;
	private String	m_statKey;
	private Action 	m_onUnlock;
    private Action  m_onPurchaseComplete;
	
	/// <summary>
	/// Handlers are wired once per instance here, so calling Init again does not add duplicate
	/// handlers.
	/// </summary>
	void Awake()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}
		if (BuyButton != null)
		{
			BuyButton.OnClick += BuyButton_OnClick;
		}
	}
	
	private void CloseButton_OnClick()
	{
		Close();
	}
	
	private void BuyButton_OnClick()
	{
		ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
		
		if (resourceConfig == null)
		{
			Close();
			return;
		}
		
		// The balance is checked again at click time because it may have changed since Init chose
		// the texts. For example, a balance of 10 and a cost of 4 leaves 6 and records an outflow
		// of 4 under m_statKey.
		double energy = UserManager.Instance.User.GetResource(resourceConfig.ResourceName).Count;
		if (energy >= m_unlockCost)
		{
			// Have enough energy; spend it and unlock
			UserManager.Instance.User.SetResource(resourceConfig.ResourceName, energy - m_unlockCost);
			UserManager.Instance.User.Stats.TrackGenericOutflow(resourceConfig.ResourceName, m_statKey, m_unlockCost);
			if (m_onUnlock != null)
			{
				m_onUnlock();
			}

        }
		else
		{
			// Not enough energy; show purchase dialog
			StatsManager.Instance.LogEvent("outOfEnergy", 
                new System.Collections.Generic.Dictionary<string, object> 
                {
                    { "current_wallet", energy },
                    { "attempted_spend_amount", m_unlockCost }
                    
                });
            UILogic uiLogic = FindObjectOfType<UILogic>();
            if (uiLogic != null)
			{
				// The purchase flow gets m_onPurchaseComplete; m_onUnlock is not run on this path.
				uiLogic.ShowPurchaseDialog(m_statKey, string.Empty, m_onPurchaseComplete, resourceConfig.PurchasePageName);
			}
		}
		
		Close();
	}
	
	/// <summary>
	/// ineligibleBody is a format string whose {0} receives the cost. For example, "Need {0}" with
	/// a cost of 5 shows "Need 5".
	/// </summary>
	public void Init(double unlockCost, String statKey, String eligibleTitle, String eligibleBody, String ineligibleBody, Action onUnlock, Action onPurchaseComplete)
	{
		m_unlockCost = unlockCost;
		m_statKey = statKey;
		m_onUnlock = onUnlock;
        m_onPurchaseComplete = onPurchaseComplete;
		ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
		if (UserManager.Instance.User.GetResource(resourceConfig.ResourceName).Count >= m_unlockCost)
		{
			if (Title != null)
			{
				Title.text = eligibleTitle;
			}
			if (Body != null)
			{
				Body.text = eligibleBody;
			}
			if (ButtonText != null)
			{
				ButtonText.text = m_unlockCost.ToString();
			}
		}
		else
		{
			if (Title != null)
			{
				Title.text = "Not enough Energy!";
			}
			if (Body != null)
			{
				Body.text = String.Format(ineligibleBody, m_unlockCost);
			}
			if (ButtonText != null)
			{
				ButtonText.text = "Buy";
			}
		}
	}
}
