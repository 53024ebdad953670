/*
 * VIP upsell dialog with no texts of its own. Buy opens the purchase dialog tagged with this
 * dialog's name, and info queues a VIPBenefitsDialog. Each of the three buttons closes this dialog
 * and logs its own quick event.
 */
using Assets.Payments;
using UnityEngine;

public class VIPBecomeMemberDialogV3 : DialogView
{
    public tk2dUIItem BuyButton;

    public tk2dUIItem CloseButton;

    public tk2dUIItem InfoButton;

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
        StatsManager.Instance.QuickEvent("VIPBecomeMemberDialogV3Cancel");
    }

    private void InfoButton_OnClick()
    {
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        if (uILogic != null)
        {
            VIPBenefitsDialog vIPBenefitsDialog = uILogic.DialogManager.CreateDialog<VIPBenefitsDialog>("VIPBenefitsDialog");
            vIPBenefitsDialog.Init();
            // The benefits dialog is created and queued before this dialog's Close runs.
            uILogic.DialogManager.Queue(vIPBenefitsDialog, false);
        }
        Close();
        StatsManager.Instance.QuickEvent("VIPBecomeMemberDialogV3Info");
    }

    private void OkButton_OnClick()
    {
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        uILogic.ShowPurchaseDialog("VIPBecomeMemberDialogV3");
        Close();
        StatsManager.Instance.QuickEvent("VIPBecomeMemberDialogV3Buy");
    }
}
