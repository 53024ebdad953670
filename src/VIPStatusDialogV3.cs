/*
 * Shows the user's current VIP tier: its credit bonus, its length in days, and the time left until
 * the V3 expiration date. It also lights one tier header and either the status header or the
 * congratulations header. When opened from a button, it moves beside that button, shows a pointer,
 * and becomes non-modal and flagged for destruction when a new dialog is queued. Info queues a
 * VIPBenefitsDialog and closes this one.
 */
using System;
using UnityEngine;

public class VIPStatusDialogV3 : DialogView
{
    public tk2dTextMesh Days;

    public tk2dTextMesh Hours;

    public tk2dTextMesh Minutes;

    public tk2dTextMesh BonusValue;

    public tk2dTextMesh TimeLimit;

    public tk2dUIItem InfoButton;

    public tk2dUIItem CloseButton;

    public GameObject Pointer;

    public GameObject HeaderStatus;

    public GameObject HeaderCongrats;

    public GameObject[] HeaderTiers;

    private const float DIALOG_POSITION_X = -7.7f;

    private const float DIALOG_POSITION_Y = 0.7f;

    private const float DIALOG_HALF_WIDTH = 6.3f;

    private void Start()
    {
        CloseButton.OnClick += CloseButton_Click;
        InfoButton.OnClick += InfoButton_Click;
    }

    public void Init(bool showFromButton = false, bool showCongratsHeader = false)
    {
        int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
        VIPTier vIPTier = config.Tiers[vIPTierIndex];
        // A CreditBonusPercent of 0.5 shows 50% MORE.
        BonusValue.text = vIPTier.CreditBonusPercent * 100f + "% MORE";
        TimeLimit.text = vIPTier.DaysActive + " DAYS";
        DateTime expirationDateV = VIPUserEx.GetExpirationDateV3(UserManager.Instance.User);
        // TimeSpan parts are not zero-padded: 2 days, 5 hours and 30 minutes left shows 2, 5 and
        // 30, while an expired time, or one exactly now, shows 00 for each.
        TimeSpan timeSpan = expirationDateV - DateTime.UtcNow;
        if (timeSpan.TotalSeconds > 0.0)
        {
            Days.text = timeSpan.Days.ToString();
            Hours.text = timeSpan.Hours.ToString();
            Minutes.text = timeSpan.Minutes.ToString();
        }
        else
        {
            Days.text = "00";
            Hours.text = "00";
            Minutes.text = "00";
        }
        // Counting starts at 1, so HeaderTiers[0] is lit for tier index 1, and tier index 0 lights
        // no header at all.
        int tierNumber = 1;
        GameObject[] headerTiers = HeaderTiers;
        foreach (GameObject gameObject in headerTiers)
        {
            if (tierNumber == vIPTierIndex)
            {
                gameObject.gameObject.SetActive(true);
            }
            else
            {
                gameObject.gameObject.SetActive(false);
            }
            tierNumber++;
        }
        if (showFromButton)
        {
            Pointer.gameObject.SetActive(true);
            float aspectRatio = (float)Screen.width / (float)Screen.height;
            float referenceWidth = 10f;
            float referenceHeight = 7.5f;
            float referenceAspect = referenceWidth / referenceHeight;
            // The base x is scaled by the screen aspect over the 4:3 reference. On 16:9 that is
            // -7.7 times 1.333, about -10.27, and adding 6.3 gives about -3.97.
            float positionX = DIALOG_POSITION_X * (aspectRatio / referenceAspect);
            positionX += DIALOG_HALF_WIDTH;
            base.gameObject.transform.localPosition = new Vector3(positionX, DIALOG_POSITION_Y, 0f);
            modal = false;
            destroyOnNewDialogQueued = true;
        }
        else
        {
            Pointer.gameObject.SetActive(false);
        }
        if (showCongratsHeader)
        {
            HeaderStatus.SetActive(false);
            HeaderCongrats.SetActive(true);
        }
        else
        {
            HeaderStatus.SetActive(true);
            HeaderCongrats.SetActive(false);
        }
    }

    private void CloseButton_Click()
    {
        Close();
    }

    private void InfoButton_Click()
    {
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        if (uILogic != null)
        {
            VIPBenefitsDialog vIPBenefitsDialog = uILogic.DialogManager.CreateDialog<VIPBenefitsDialog>("VIPBenefitsDialog");
            vIPBenefitsDialog.Init();
            uILogic.DialogManager.Queue(vIPBenefitsDialog, false);
        }
        Close();
    }
}
