/*
 * Offer dialog for the first purchase package of the VIP page. Init picks that package, fills the
 * bonus, price and credit texts from the VIP tier above the user's current one, and logs a view
 * event. The buy button queues a PurchaseExecutor for the package, forwarding its close and
 * success to this dialog's callbacks, and then closes this dialog. The info button hides this
 * dialog behind a member info dialog and shows it again when that one closes.
 */
using System.Collections.Generic;
using Assets.Payments;
using UnityEngine;

public class VIPBecomeMemberDialog : DialogView
{
	public tk2dUIItem BuyButton;

	public tk2dUIItem CloseButton;

	public tk2dUIItem InfoButton;

	public tk2dTextMesh BonusCredits;

	public System.Action OnPurchaseClose;

	public System.Action OnPurchaseComplete;

	public tk2dTextMesh DailyBonus;

	public tk2dTextMesh CreditPurchases;

	public tk2dTextMesh Price;

	private PurchasePackage Offer;

	private void Awake()
	{
		if (BuyButton != null)
		{
			BuyButton.OnClick += OkButton_OnClick;
		}
		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}
		if (InfoButton != null)
		{
			InfoButton.OnClick += InfoButton_OnClick;
		}
	}

	private void CloseButton_OnClick()
	{
		Close();
		StatsManager.Instance.LogEvent("offerDialogCancel", new Dictionary<string, object> { { "offerName", "VIPBecomeMember" } });
	}

	private void InfoButton_OnClick()
	{
		int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
		int lastSeenTier = VIPUserEx.LastSeenVIPTier(UserManager.Instance.User);
		// A tier that differs from the last tier the user has seen is treated as freshly
		// purchased.
		bool isPostPurchase = vIPTierIndex != lastSeenTier;
		UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
		VIPMemberDialogInfo vIPMemberDialogInfo = uILogic.ShowVIPMemberDialogInfo(isPostPurchase, new Vector3(-340f, 220f, 0f), "vipBecomeMember");
		// If no info dialog comes back, this dialog stays visible and no restore handler is
		// attached.
		if (vIPMemberDialogInfo != null)
		{
			base.gameObject.SetActive(false);
			vIPMemberDialogInfo.OnDialogClosed += delegate
			{
				base.gameObject.SetActive(true);
			};
		}
	}

	public void Init()
	{
		List<PurchasePackage> packagesForPage = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage");
		if (packagesForPage != null && packagesForPage.Count > 0)
		{
			Offer = packagesForPage[0];
			int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
			// Shows the tier above the current one, so the tier index plus one must fall within
			// Tiers.
			VIPTier vIPTier = PlatformConstants.GetConfig<VIPConfig>().Tiers[vIPTierIndex + 1];
			if (DailyBonus != null)
			{
				tk2dTextMesh dailyBonus = DailyBonus;
				// Config percents are fractions: 0.25 is shown as +25%.
				dailyBonus.text = "+" + 100f * vIPTier.DailyBonusPercent + "%";
			}
			if (CreditPurchases != null)
			{
				tk2dTextMesh creditPurchases = CreditPurchases;
				creditPurchases.text = "+" + vIPTier.CreditBonusPercent * 100f + "%";
			}
			if (Price != null)
			{
				// Price is in cents: 499 becomes ONLY $4.99 through float division.
				Price.text = "ONLY $" + 1f * (float)Offer.Price / 100f;
			}
			if (Offer != null && BonusCredits != null)
			{
				BonusCredits.text = "+" + Util.CreditFormat(Offer.GetGrantValue("Credits"), false, false, Util.DecimalFormat.NoDecimals, false);
			}
			StatsManager.Instance.LogEvent("offerDialogView", new Dictionary<string, object> { { "offerName", "VIPBecomeMember" } });
		}
		else
		{
			Offer = null;
		}
	}

	private void OkButton_OnClick()
	{
		UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
		if (uILogic != null)
		{
			PurchaseExecutor purchaseExecutor = uILogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
			purchaseExecutor.Init(Offer, "VIPBecomeMember", string.Empty, true);
			// Delegate.Combine accepts null on either side, so an unset OnPurchaseClose or
			// OnPurchaseComplete leaves the executor's own callback as it was.
			purchaseExecutor.OnClose = (System.Action)System.Delegate.Combine(purchaseExecutor.OnClose, OnPurchaseClose);
			purchaseExecutor.OnSuccess = (System.Action)System.Delegate.Combine(purchaseExecutor.OnSuccess, OnPurchaseComplete);
			Assets.SlotMachineLogic.DialogManager dialogManager = uILogic.DialogManager;
			PurchaseExecutor dialog = purchaseExecutor;
			dialogManager.Queue(dialog);
		}
		// Runs even when no UILogic is found, so the click always dismisses this dialog.
		Close();
		StatsManager.Instance.LogEvent("offerDialogClick", new Dictionary<string, object> { { "offerName", "VIPBecomeMember" } });
	}
}
