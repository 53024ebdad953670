/*
 * Shows the out-of-credits dialog with two purchase offers. Init logs the view and takes two
 * packages for the out-of-credits page, putting the one that grants more credits in slot 1 and
 * filling in prices and credit counts. Clicking a slot opens a purchase executor dialog; its
 * success hides this dialog and runs the stored callback. The see-more button hands off to the
 * full purchase dialog. The X button first queues a cross-promotion or piggy bank dialog when
 * those experiments allow. CloseDialog and ExitDialog both close and raise OnClose, but only
 * CloseDialog logs the close event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Talvirio;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Talvirio.Api.Responses;
using Assets.Payments;

public class OutOfCreditsDialogV2 : DialogView
{
	public tk2dTextMesh Title;
	public tk2dTextMesh Description;
	public tk2dTextMesh Slot1Text;
	public tk2dTextMesh Slot2Text;
	public tk2dTextMesh CrossedOffText1;
	public GameObject SaleSprite1;
	public tk2dTextMesh CrossedOffText2;
	public GameObject SaleSprite2;
    public GameObject Starburst1;
    public tk2dTextMesh WasTest1;
    public GameObject Starburst2;
    public tk2dTextMesh WasTest2;
    public tk2dSprite Badge1;
	public tk2dSprite Badge2;
	public tk2dSprite Coins1;
	public tk2dSprite Coins2;
	public tk2dUIItem Slot1Button;
	public tk2dUIItem Slot2Button;
	public tk2dUIItem SeeMoreButton;
    public tk2dUIItem XButton;

	public Action OnClose;
	/// <summary>
	/// Callback given to Init, passed on to the purchase flow and to the see-more purchase dialog.
	/// </summary>
	Action OnPurchaseComplete = null;

	void Start()
	{
		if (XButton != null)
		{
			XButton.OnClick += XButton_Click;
		}
		SeeMoreButton.OnClick += SeeMoreButton_Click;
	}

	public virtual void Init(Action onPurchaseComplete)
	{

		StatsManager.Instance.QuickEvent ("oocDialogView");
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", "slot machine"},
					{"kingdom", "outOfCredits"},
					{"phylum", "open"}
				});
		}

        OnPurchaseComplete = onPurchaseComplete;


        // Indexes 0 and 1 are read directly, so the page must return at least two packages.
        List<PurchasePackage> packageList = PlatformConstants.PurchaseManager.GetPackagesForPage("OutOfCreditsPage", 2);

        PurchasePackage package1 = packageList[0];
        double p1Credits = package1.GetGrantValue("Credits");

        PurchasePackage package2 = packageList[1];
        double p2Credits = package2.GetGrantValue("Credits");

        // Swaps so that slot 1 always shows the larger grant: 5,000 against 20,000 credits puts
        // 20,000 first, and equal grants keep their order.
        if (p2Credits > p1Credits)
        {
            PurchasePackage temp = package1;
            package1 = package2;
            package2 = temp;

            p1Credits = package1.GetGrantValue("Credits");
            p2Credits = package2.GetGrantValue("Credits");
        }

        // Each lambda captures its own package, so a click buys whichever package ended up in that
        // slot after the swap.
        Slot1Button.OnClick += () => SlotButtonClicked(package1);
        Slot2Button.OnClick += () => SlotButtonClicked(package2);

		tk2dTextMesh button1Price = Slot1Button.GetComponentInChildren<tk2dTextMesh>();

        if (SaleSprite1 != null)
        {
            // An original price that differs from the current one marks the package as on sale, so
            // the original is shown crossed off.
            if (package1.OriginalPrice != package1.Price)
            {
                // Prices are in cents, so 499 becomes "$4.99".
                CrossedOffText1.text = "$" + string.Format("{0:0.00}", package1.OriginalPrice / 100f);
                SaleSprite1.gameObject.SetActive(true);
            }
            else
            {
                SaleSprite1.gameObject.SetActive(false);
            }
        }

		button1Price.text = "$" + string.Format("{0:0.00}", package1.Price / 100f);
        // N0 adds thousands separators and drops decimals, showing for example 12,500.
        Slot1Text.text = string.Format("{0:N0}", p1Credits);
		Slot1Text.Commit();

		tk2dTextMesh button2Price = Slot2Button.GetComponentInChildren<tk2dTextMesh>();

        if (SaleSprite2 != null)
        {
            if (package2.OriginalPrice != package2.Price)
            {
                CrossedOffText2.text = "$" + string.Format("{0:0.00}", package2.OriginalPrice / 100f);
                SaleSprite2.gameObject.SetActive(true);
            }
            else
            {
                SaleSprite2.gameObject.SetActive(false);
            }
        }

		button2Price.text = "$" + string.Format("{0:0.00}", package2.Price / 100f);
		Slot2Text.text = string.Format("{0:N0}", p2Credits);
		Slot2Text.Commit();
	}

	void XButton_Click()
	{
		ExitDialog();
	}

	void SlotButtonClicked(PurchasePackage package)
	{

		UILogic UILogicInstance = UILogic.FindObjectOfType<UILogic> ();

		if (UILogicInstance != null)
		{

            // Captured so the success callback can hide this dialog's object, and the null check
            // also covers an object that has already been destroyed.
            GameObject capturedGO = gameObject;
            
            Assets.Payments.PurchaseExecutor pd = UILogicInstance.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
            pd.OnSuccess += () =>
                {
                    if (capturedGO != null)
                    {
                        capturedGO.SetActive(false);
                    }
                    if (OnPurchaseComplete != null)
                    {
                        OnPurchaseComplete();
                    }
                };
            		
            // Closing the purchase dialog also closes this one, which logs the close and raises
            // OnClose.
            pd.OnClose += CloseDialog;            
			pd.Init(package, "ooCreditsDialogV2", string.Empty, true, null);			
			
			UILogicInstance.DialogManager.Queue(pd, true);
        }
	}

	void SeeMoreButton_Click()
	{
		UILogic UILogicInstance = UILogic.FindObjectOfType<UILogic> ();
		// Passes the same completion callback on, so a purchase from the full store still reaches
		// the caller, then closes this dialog.
		UILogicInstance.ShowPurchaseDialog("ooCreditsDialogV2", string.Empty, OnPurchaseComplete, "MainPage");
		CloseDialog();
	}

	protected void CloseDialog()
	{
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", "slot machine"},
					{"kingdom", "outOfCredits"},
					{"phylum", "close"}
				});
		}
		Close();
		if (OnClose != null)
			OnClose();
	}

	protected void ExitDialog()
	{
		UILogic UILogicInstance = UILogic.FindObjectOfType<UILogic>();

		// Any nonzero experiment value enables the cross-promotion, but only when a promotion with
		// an out-of-credits dialog placement exists.
		if ( UserManager.Instance.GetExperiment("XPromoOOCDialog") != 0 )
		{
			CrossPromotion crossPromo = CrossPromotionManager.GetCrossPromotion ();
			if (crossPromo != null && crossPromo.Placements.ContainsKey (CrossPromotion.Placement.OocDialog))
			{
				CrossPromoDialog xpd = UILogicInstance.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog", "DialogPrefabs/");
				xpd.Init (CrossPromotion.Placement.OocDialog);
				UILogicInstance.DialogManager.Queue(xpd, false);
			}
		}

		// The piggy bank offer needs an experiment value of exactly 1 and a current bank.
		if ( UserManager.Instance.GetExperiment("PiggyBank") == 1 )
		{
			if (PiggyBankManager.Instance.GetCurrentPiggyBank () != null) {
				PiggyBankCollectDialog pb = UILogicInstance.DialogManager.CreateAndQueueDialog<PiggyBankCollectDialog> ("PiggyBankCollectDialog", false);
				pb.Init ("outOfCreditsV2");
			}
		}

		Close();
		if (OnClose != null)
			OnClose();
	}


}
