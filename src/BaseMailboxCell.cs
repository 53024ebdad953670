/*
 * Shows one mail item in the mailbox list and carries out what the user does with it. Populate
 * stores the mail and the owning dialog, hides every icon and text, then shows the icon, text and
 * OK button that fit the mail's type and hooks the button to an action handler. Update recounts
 * the remaining time each frame and dismisses the mail once its end time has passed. The handlers
 * credit the user, open a purchase dialog or move to another screen, and several finish with
 * ClaimMail. ClaimMail and HideMail each store the outcome in the user's strings under the mail's
 * key, log a stats event and ask the parent dialog to repopulate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using Assets.Payments;


/// <summary>
/// It can customize with project
/// !!! This is a basic in-game message to notify with user, So it can compatible with most of projects.
/// </summary>
public class BaseMailboxCell : MonoBehaviour
{
    /// <summary>
    /// Widgets assigned in the inspector; any of them may be left unset, so Populate checks each
    /// one for null before touching it.
    /// </summary>
    public tk2dUIItem CloseButton;
    public tk2dUIItem OKButton;
    public tk2dTextMesh Message;
    public tk2dTextMesh ShortMessage;
    public tk2dTextMesh TimeLeft;
    public tk2dTextMesh ButtonText;
    public tk2dTextMesh ButtonText2;

    /// <summary>
    /// Mail-type icons: Populate turns all of them off, then turns on only the one that matches the
    /// mail's type.
    /// </summary>
    public GameObject OneTimePurchaseIcon;
    public GameObject FreeCreditsIcon;
    public GameObject MessageIcon;
    public GameObject CouponIcon;
    public GameObject FreeSpinsIcon;

    /// <summary>
    /// Set by Populate. The action handlers use both without checking, so they assume Populate has
    /// already run on this cell.
    /// </summary>
    protected Mail m_mail;
    protected MailboxDialog m_parent;

    /// <summary>
    /// Resets the cell to a hidden state, writes the mail's message into both text meshes, then
    /// shows the parts its type needs. Types other than Message, FreeCredits and OneTimePurchase
    /// match no case, so their icons stay hidden and the OK button keeps its prefab state.
    /// </summary>
    public virtual void Populate(MailboxDialog parent, Mail mail)
    {
        m_mail = mail;
        m_parent = parent;

        if (OneTimePurchaseIcon != null) OneTimePurchaseIcon.SetActive(false);
        if (FreeCreditsIcon != null) FreeCreditsIcon.SetActive(false);
        if (MessageIcon != null) MessageIcon.SetActive(false);
        if (CouponIcon != null) CouponIcon.SetActive(false);
        if (FreeSpinsIcon != null) FreeSpinsIcon.SetActive(false);

        if (CloseButton != null)
        {
            // The close button dismisses the mail through HideMail, which stores "hide" rather
            // than "claim".
            CloseButton.OnClick += HideMail;
        }

        if (Message != null)
        {
            Message.text = mail.Message;
            // Both texts start hidden. The type switch then shows the one its layout uses: the
            // long Message for plain messages, ShortMessage for types that have a button.
            Message.gameObject.SetActive(false);
        }

        if (ShortMessage != null)
        {
            ShortMessage.text = mail.Message;
            ShortMessage.gameObject.SetActive(false);
        }

        if (TimeLeft != null)
        {
            // The countdown shows only for mails that have an end time; UpdateTimer fills in its
            // text.
            if (!string.IsNullOrEmpty(mail.EndTimestamp))
            {
                TimeLeft.gameObject.SetActive(true);
            }
            else
            {
                TimeLeft.gameObject.SetActive(false);
            }
        }

        // The type switch is skipped unless both OKButton and ButtonText are assigned, so a cell
        // missing either one only gets the reset above.
        if (OKButton != null && ButtonText != null)
        {
            switch (mail.Type)
            {
                case Mail.MailType.Message:
                    if (MessageIcon != null) MessageIcon.SetActive(true);
                    // Plain messages have no action, so the close button is the only control left.
                    if (OKButton != null) OKButton.gameObject.SetActive(false);
                    if (Message != null) Message.gameObject.SetActive(true);
                    break;
                case Mail.MailType.FreeCredits:
                    if (FreeCreditsIcon != null) FreeCreditsIcon.SetActive(true);
                    // Free credits cannot be dismissed: the close button is hidden, so collecting
                    // is the only choice.
                    if (CloseButton != null) CloseButton.gameObject.SetActive(false);
                    if (OKButton != null)
                    {
                        OKButton.gameObject.SetActive(true);
                        OKButton.OnClick += CollectCredits;
                    }
                    if (ButtonText != null) ButtonText.text = "Collect";
                    if (ButtonText2 != null) ButtonText2.text = "Collect";
                    if (ShortMessage != null)
                        ShortMessage.gameObject.SetActive(true);
                    break;
                case Mail.MailType.OneTimePurchase:
                    if (OneTimePurchaseIcon != null) OneTimePurchaseIcon.SetActive(true);
                    if (OKButton != null)
                    {
                        OKButton.gameObject.SetActive(true);
                        OKButton.OnClick += PurchasePackage;
                    }
                    if (ButtonText != null) ButtonText.text = "Buy";
                    if (ButtonText2 != null) ButtonText2.text = "Buy";
                    if (ShortMessage != null)
                        ShortMessage.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs every frame while the cell is active, so an expired mail is dismissed within one frame
    /// of its end time.
    /// </summary>
    private void Update()
    {
        UpdateTimer();
    }

    /// <summary>
    /// Subtracts the current time from the parsed end time. The current time is DateTime.UtcNow
    /// passed through Util.ToPST, so EndTimestamp is read on that clock. Example: an end of 12:00
    /// at a current time of 11:30 gives a 30-minute span, formatted by Util.ConvertTimeToString.
    /// After 12:00 the span is negative and the mail is hidden. DateTime.Parse throws if
    /// EndTimestamp cannot be parsed.
    /// </summary>
    protected void UpdateTimer()
    {
        if (TimeLeft != null && m_mail != null && !string.IsNullOrEmpty(m_mail.EndTimestamp))
        {
            DateTime now = Util.ToPST(DateTime.UtcNow);
            DateTime end = DateTime.Parse(m_mail.EndTimestamp);
            TimeSpan timeLeft = end - now;
            if (timeLeft.TotalSeconds < 0)
            {
                // An expired mail is dismissed the same way as a manual close, so it is stored as
                // "hide", not "claim".
                HideMail();
            }
            else
            {
                TimeLeft.text = "Expires: " + Util.ConvertTimeToString(timeLeft);
            }
        }
    }

    /// <summary>
    /// Leaves the mail unclaimed. It closes every open dialog, including the mailbox, and hands the
    /// mail to the coupon purchase screen. Nothing happens if the scene has no UILogic.
    /// </summary>
    protected void ApplyCoupon()
    {
        var ui = FindObjectOfType<UILogic>();
        if (ui != null)
        {
            ui.DialogManager.CloseAllDialogs(); // This is to make sure that we close the mailbox dialog that's open
            ui.UIShowPurchaseWithCoupon(m_mail);
        }
    }

    /// <summary>
    /// Claims first, so the mail is recorded and the parent repopulated before the dialogs close
    /// and the machine picker opens with this mail.
    /// </summary>
    protected void ApplyFreeSpinResource()
    {
        var ui = FindObjectOfType<UILogic>();
        if (ui != null)
        {
            ClaimMail();
            ui.DialogManager.CloseAllDialogs(); // This is to make sure that we close the mailbox dialog that's open
            ui.UIShowMachinePicker(m_mail);
        }
    }

    /// <summary>
    /// Logs the click and opens the RateAppConfig URL when one is set. The mail is claimed whether
    /// or not a link was opened.
    /// </summary>
    protected void UpgradeApp()
    {
        StatsManager.Instance.QuickEvent("UpgradeAppMessageClicked");

        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();
        if (config != null)
        {
            string url = config.Url;
            if (!string.IsNullOrEmpty(url))
            {
                Util.OpenURL(url);
            }
        }

        ClaimMail();
    }

    /// <summary>
    /// Adds the mail's FreeCredits to the balance and saves before tracking, logging, playing
    /// sounds and refreshing the display. The claim comes last.
    /// </summary>
    protected void CollectCredits()
    {
        UserManager.Instance.User.Credits += m_mail.FreeCredits;
        UserManager.Instance.Save(true);
        UserManager.Instance.TrackInflow("mailbox", m_mail.FreeCredits);
        StatsManager.Instance.LogEvent("ComplimentaryCredits", new Dictionary<string, object>()
            {
                {"credits", m_mail.FreeCredits}
            });
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
        SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);

        UILogic ui = FindObjectOfType<UILogic>();
        // The on-screen credit display is refreshed only when a slot machine screen is open.
        if (ui.CurrentSlotMachineUI != null)
        {
            ui.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
        }

        ClaimMail();
    }

    /// <summary>
    /// Looks up the package named by the mail. If the mail raises the package size (an amount
    /// override above 0 or a multiplier above 1), the package's modules are replaced with a single
    /// Credits module worth GetCreditGrantAmount. With an override of 0 and a multiplier of 1, the
    /// package is used unchanged.
    /// </summary>
    protected void PurchasePackage()
    {
        PurchasePackage package = PlatformConstants.PurchaseManager.GetPackageByName(m_mail.PackageName);
        
        if (m_mail.PackageAmountOverride > 0 || m_mail.PackageMultiplier > 1)
        {
            float creditAmount = m_mail.GetCreditGrantAmount();

            CurrencyModule cm = new CurrencyModule("Credits", creditAmount, creditAmount, false);
            PackageModuleList pml = new PackageModuleList(new List<IPackageModule>() { cm });

            package.OverridePackageModuleList(pml);
        }

        string retentionOfferType = string.Empty;
        // Only LocalMail instances report the local mailbox offer stat; every other mail passes an
        // empty string.
        var localMail = m_mail as LocalMail;
        if (localMail != null)
        {
            retentionOfferType = MailboxManager.Instance.LocalMailBoxSettings.LocalOfferStat;
        }

        UILogic UI = FindObjectOfType<UILogic>();
        if (UI != null)
        {
            PurchaseExecutor confirm = UI.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
            // The mail is claimed only when the purchase dialog reports success, so a cancelled
            // purchase leaves it in the mailbox.
            confirm.OnSuccess += () =>
            {
                ClaimMail();
            };
        
            confirm.Init(
                package, 
                "mailbox", 
                retentionOfferType);
        
            // The dialog goes into the dialog manager's queue instead of being shown directly.
            UI.DialogManager.Queue(confirm);
        }
    }

    /// <summary>
    /// Dismisses the mail without any reward: it informs MailboxManager, stores "hide", logs the
    /// mail's fields and repopulates the parent.
    /// </summary>
    protected void HideMail()
    {
        MailboxManager.Instance.HideMail(m_mail);

        // The hide state is stored in the user's strings under the mail's TalvirioId, so that id must
        // be unique per mail.
        UserManager.Instance.User.Strings["Mailbox_" + m_mail.TalvirioId] = "hide";

        StatsManager.Instance.LogEvent("mailboxHideMail", new Dictionary<string, object>()
            {
                {"objectID", m_mail.ObjectId},
                {"type", m_mail.Type},
                {"offer", m_mail.Offer},
                {"message", m_mail.Message},
                {"credits", m_mail.FreeCredits},
                {"package", m_mail.PackageName},
                {"end", m_mail.EndTimestamp},
        });

        m_parent.Populate();
    }

    /// <summary>
    /// For LocalMailboxLimitedTimeOffers mails, the logged credits are GetCreditGrantAmount and the
    /// detail names that offer type. For all other mails, the credits are FreeCredits and the
    /// detail is empty.
    /// </summary>
    protected void ClaimMail()
    {
        string retentionOfferType = string.Empty;
        double retentionCredits = m_mail.FreeCredits;
        if (m_mail.Offer == Mail.OfferType.LocalMailboxLimitedTimeOffers)
        {
            retentionOfferType = "LocalMailboxLimitedTimeOffers";
            retentionCredits = m_mail.GetCreditGrantAmount();
        }

        // The manager is told first, then the user string is written and the event logged. The
        // parent repopulates last, after all state is set.
        MailboxManager.Instance.ClaimMail(m_mail);

        UserManager.Instance.User.Strings["Mailbox_" + m_mail.TalvirioId] = "claim";

        StatsManager.Instance.LogEvent("mailboxClaimMail", new Dictionary<string, object>()
        {
            {"objectID", m_mail.ObjectId},
            {"type", m_mail.Type},
            {"offer", m_mail.Offer},
            {"message", m_mail.Message},
            {"credits", retentionCredits},
            {"package", m_mail.PackageName},
            {"end", m_mail.EndTimestamp},
            {"source", "mailbox"},
            {"detail", retentionOfferType}
        });

        m_parent.Populate();
    }
}
