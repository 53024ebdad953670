/*
 * Grants purchase-protection credits after a purchase. Init computes the bonus, shows it, adds it
 * to the balance and logs it. The OK button pushes the new balance to the slot machine UI and
 * closes the dialog. Each Init call subscribes the OK handler again and grants the amount again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PurchaseProtectionDialog : DialogView
{
	public tk2dTextMesh Amount;
	public tk2dUIItem OKButton;
    public Action OnClose;
    private Action OnPurchaseComplete;

    private void Start()
	{
	
	}

    public virtual void Init()
    {
        if (OKButton != null)
        {
            OKButton.OnClick += OKButton_Click;
        }

        int price = PlatformConstants.PurchaseManager.LastPurchasedPackage.Price;
        // The protection amount multiplies the package's "Credits" grant before the coupon is
        // applied. A protection amount of 0.5 on a 10,000-credit grant gives 5,000.
        double amount = PlatformConstants.PurchaseManager.GetCreditsAfterAppliedCoupon(PlatformConstants.PurchaseManager.PurchaseProtection.PurchaseProtectionAmount * PlatformConstants.PurchaseManager.LastPurchasedPackage.GetGrantValue("Credits"));

		if(Amount != null)
		{
			Amount.text = Util.CreditFormat(amount, false, false, Util.DecimalFormat.NoDecimals);
			
			// The balance change sits inside the label check. Without an Amount label nothing is
			// credited, but the event and the inflow are still logged.
			UserManager.Instance.User.Credits += amount;
		}

        StatsManager.Instance.LogEvent("PurchaseProtectionDialogView", new Dictionary<string, object>() { 
            { "Amount", amount } }, false);

        UserManager.Instance.User.Stats.TrackGenericInflow("Credits", "PurchaseProtection", amount);
    }

	private void OKButton_Click()
	{
	    // Needs a UILogic in the scene to reach the slot machine display.
	    UILogic gameLogic = FindObjectOfType<UILogic>();

	    gameLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
		Close();
	}
}
