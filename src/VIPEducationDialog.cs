/*
 * Offer dialog that presents the next VIP tier and sells the first purchase package of the VIP
 * page. Init fills the credit, bonus, price and title texts and swaps the card and icon sprites by
 * that tier's name, then logs a view event. Buy closes this dialog first and then queues a
 * PurchaseExecutor whose close and success also fire this dialog's callbacks. Info either closes
 * this dialog and opens the VIP2 dialog when the user qualifies, or hides it behind a member
 * dialog until that dialog closes.
 */
using System.Collections.Generic;
using Assets.Payments;
using UnityEngine;

public class VIPEducationDialog : DialogView
{
    public tk2dUIItem BuyButton;

    public tk2dUIItem CloseButton;

    public tk2dUIItem InfoButton;

    public tk2dTextMesh TitleText;

    public tk2dTextMesh DailyBonus;

    public tk2dTextMesh CreditPurchases;

    public tk2dTextMesh BonusCredits;

    public tk2dTextMesh Price;

    public tk2dSlicedSprite VIPCard;

    public tk2dSprite VIPCardIcon;

    public System.Action OnPurchaseClose;

    public System.Action OnPurchaseComplete;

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
        StatsManager.Instance.LogEvent("offerDialogCancel", new Dictionary<string, object> { { "offerName", "VIPEducation" } });
    }

    private void InfoButton_OnClick()
    {
        int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
        int lastSeenTier = VIPUserEx.LastSeenVIPTier(UserManager.Instance.User);
        bool isPostPurchase = vIPTierIndex != lastSeenTier;
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        // VIP2 users skip the member dialog. This dialog is closed rather than hidden, so nothing
        // restores it.
        if (VIPUserEx.CanUseVIP2(UserManager.Instance.User))
        {
            Close();
            uILogic.ShowVIP2Dialog();
            return;
        }
        // isPostPurchase is true when the current tier differs from the last tier the user has
        // seen.
        VIPMemberDialog vIPMemberDialog = uILogic.ShowVIPMemberDialog(isPostPurchase, new Vector3(-340f, 220f, 0f), "vipEducation");
        if (vIPMemberDialog != null)
        {
            base.gameObject.SetActive(false);
            vIPMemberDialog.OnDialogClosed += delegate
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
            // Only the first package for VIPPage is used; a null or empty list leaves Offer null
            // and every text untouched.
            Offer = packagesForPage[0];
            if (Offer != null && BonusCredits != null)
            {
                BonusCredits.text = "+" + Util.CreditFormat(Offer.GetGrantValue("Credits"), false, false, Util.DecimalFormat.NoDecimals, false);
            }
            int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
            // Describes the tier one above the user's current index, which must exist in Tiers.
            VIPTier vIPTier = PlatformConstants.GetConfig<VIPConfig>().Tiers[vIPTierIndex + 1];
            if (DailyBonus != null)
            {
                tk2dTextMesh dailyBonus = DailyBonus;
                // A DailyBonusPercent of 0.5 displays as +50%.
                dailyBonus.text = "+" + 100f * vIPTier.DailyBonusPercent + "%";
            }
            if (CreditPurchases != null)
            {
                tk2dTextMesh creditPurchases = CreditPurchases;
                creditPurchases.text = "+" + vIPTier.CreditBonusPercent * 100f + "%";
            }
            if (Price != null)
            {
                // Offer.Price is read as cents: 1999 shows ONLY $19.99.
                Price.text = "ONLY $" + 1f * (float)Offer.Price / 100f;
            }
            if (TitleText != null)
            {
                // For a tier named Gold this gives GOLD VIP!, and the sprites below become
                // GoldCardBg and Gold_small_icon.
                TitleText.text = vIPTier.Name.ToUpper() + " VIP!";
            }
            if (VIPCard != null)
            {
                VIPCard.SetSprite(vIPTier.Name + "CardBg");
            }
            if (VIPCardIcon != null)
            {
                VIPCardIcon.SetSprite(vIPTier.Name + "_small_icon");
            }
            StatsManager.Instance.LogEvent("offerDialogView", new Dictionary<string, object> { { "offerName", "VIPEducation" } });
        }
        else
        {
            Offer = null;
        }
    }

    private void OkButton_OnClick()
    {
        // Unlike VIPBecomeMemberDialog, this dialog closes before the executor is created and
        // queued.
        Close();
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        if (uILogic != null)
        {
            PurchaseExecutor purchaseExecutor = uILogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
            purchaseExecutor.Init(Offer, "VIPEducation", string.Empty, true);
            purchaseExecutor.OnClose = (System.Action)System.Delegate.Combine(purchaseExecutor.OnClose, OnPurchaseClose);
            purchaseExecutor.OnSuccess = (System.Action)System.Delegate.Combine(purchaseExecutor.OnSuccess, OnPurchaseComplete);
            Assets.SlotMachineLogic.DialogManager dialogManager = uILogic.DialogManager;
            PurchaseExecutor dialog = purchaseExecutor;
            dialogManager.Queue(dialog);
        }
        StatsManager.Instance.LogEvent("offerDialogClick", new Dictionary<string, object> { { "offerName", "VIPEducation" } });
    }
}
