/*
 * Dialog that asks the player for an email address, checks it, hands it to EmailRequestManager and
 * opts into the active sweepstakes, with optional confirmation pages. Init records the source,
 * logs an open event and calls InitConfirmationStages, which decides whether the multi-page flow
 * is available. Open pre-fills any known address. The private UseExitAndEndConfirmationPages flag
 * makes the submit and close handlers either swap pages or close the dialog outright. The submit
 * button's collider and sprite are switched together, so it can only be pressed while the button
 * is enabled.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using UnityEngine;
using Talvirio;

public class EmailRequest: DialogView
{
    public tk2dUITextInput EmailInputBox;
    public tk2dUIItem SubmitButton;
    public tk2dUIItem ForfeitButton;
    public tk2dUIItem CloseButton;
    public tk2dUIItem BackToEmailPageButton;
    public tk2dTextMesh RewardText;
    public tk2dTextMesh TicketRewardText;
    public tk2dUIItem ConfirmationOKButton;
    public GameObject AlreadyEnteredMessage;
    public GameObject ConfirmationPage;
    public GameObject EmailPage;
    public GameObject ForfeitConfirmationPage;
    public GameObject CloseButtonGameObject;
    public string Name = "email_request";
    /// <summary>
    /// Identifies where the dialog was opened from; set by Init and sent with stats, the email
    /// registration and the sweepstakes opt-in.
    /// </summary>
    public string Source = string.Empty;

    /// <summary>
    /// True only after InitConfirmationStages found all checked page references assigned; while
    /// false, submit and close simply call Close.
    /// </summary>
    private bool UseExitAndEndConfirmationPages { get; set; }

    //------------------------------------------------------------------------
    // Main Functions
    //------------------------------------------------------------------------

    void Start()
    {
        if (RewardText != null)
        {
            // Swaps the XXX token in the authored text for the credit reward formatted with group
            // separators and no decimals, e.g. 25000 becomes 25,000 in an English culture.
            RewardText.text = RewardText.text.Replace("XXX", EmailRequestManager.Instance.GetCreditReward().ToString("N0"));
            RewardText.Commit();
        }
    }

    public void Init(string source)
    {
        this.Source = source;
        StatsManager.Instance.LogEvent("emailRequestDialogView", new Dictionary<string, object>{{"source", source}});

        // The extra pipeline event is sent only when the experiment value is above zero; the close
        // handler uses the same gate.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>{
                {"domain", source},
                {"kingdom", "emailRequest"},
                {"phylum", "open"}
            });
        }
        InitConfirmationStages();
    }

    public override void Open()
    {
        base.Open();
        AutoFillExistingEmail();
    }

    protected void AutoFillExistingEmail()
    {
        //check if the player has email in their account
        if (EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
        {
            EmailInputBox.emptyDisplayText = string.Empty;
            //check local email
            if (string.IsNullOrEmpty(UserManager.Instance.User.Stats.RegisteredEmail) &&
                RocketNetwork.EmailAddresses != null && RocketNetwork.EmailAddresses.Count > 0)
            {
                // The account stat is empty, so the first address from RocketNetwork is shown;
                // otherwise the stored stat is shown, even when it is empty.
                EmailInputBox.Text = RocketNetwork.EmailAddresses[0];
            }
            else
            {
                EmailInputBox.Text = UserManager.Instance.User.Stats.RegisteredEmail;
            }
            // Submit is enabled here without running IsValidEmail on the filled text.
            ToggleSendButtonEnabled(true);
        }
        else
        {
            ToggleSendButtonEnabled(false);
        }
    }



    private void InitConfirmationStages()
    {
        // Any missing reference in this list leaves UseExitAndEndConfirmationPages false, so the
        // dialog falls back to closing directly.
        if (EmailPage == null || ConfirmationPage == null || ForfeitConfirmationPage == null || CloseButtonGameObject == null
            || CloseButton == null || BackToEmailPageButton == null || TicketRewardText == null || AlreadyEnteredMessage == null)
        {
            return; // will have to settle with not having the end game confirmation screen if the assets were not set correctly
        }
        //set default UI
        EmailPage.SetActive(true);
        ConfirmationPage.SetActive(false);
        ForfeitConfirmationPage.SetActive(false);
        AlreadyEnteredMessage.SetActive(false);
        CloseButtonGameObject.SetActive(true);

        // Set only after the default pages are shown, so a true flag means every reference checked
        // above is non-null.
        UseExitAndEndConfirmationPages = true;
        //register Events
        ForfeitButton.OnClick += ForfeitButtonClick;
        BackToEmailPageButton.OnClick += BackToEmailPageButtonClick;
        ConfirmationOKButton.OnClick += ConfirmationOKButtonClick;
    }

    private void BackToEmailPageButtonClick()
    {
        EmailPage.SetActive(true);
        CloseButtonGameObject.SetActive(true);
        ForfeitConfirmationPage.SetActive(false);
    }

    private void ConfirmationOKButtonClick()
    {
        //deregister events
        ForfeitButton.OnClick -= ForfeitButtonClick;
        BackToEmailPageButton.OnClick -= BackToEmailPageButtonClick;
        ConfirmationOKButton.OnClick -= ConfirmationOKButtonClick;
        Close();
    }

    /// <summary>
    /// A valid address is stored with its source and opted into the active sweepstakes, then the
    /// confirmation page is shown or the dialog closes. An invalid address only disables submit and
    /// leaves the dialog open.
    /// </summary>
    private void SubmitButtonClick()
    {
        if (IsValidEmail())
        {
            string email = EmailInputBox.Text;
            EmailRequestManager.Instance.SetEmail(email, this.Source);
            // Email does not currently add a remote sweepstakes entry for the user
            // This call is added to catch multiple email requests (after the user already
            // said no once)
            SweepstakesMananger.Instance.OptInActiveSweepstakes(this.Source);

            if (UseExitAndEndConfirmationPages)
            {
                EmailPage.SetActive(false);
                ConfirmationPage.SetActive(true);
                CloseButtonGameObject.SetActive(false);
            }
            else
            {
                Close();
            }
        }
        else
        {
            ToggleSendButtonEnabled(false);
        }
    }

    private void ForfeitButtonClick()
    {
        SweepstakesMananger.Instance.RejectEmailCollectionDialog();
        Close();
    }

    /// <summary>
    /// With confirmation pages, close shows the forfeit page with the ticket count at stake instead
    /// of closing. The close stats event is logged in both branches.
    /// </summary>
    private void CloseButtonClick()
    {

        if (UseExitAndEndConfirmationPages)
        {
            // Example: a ticket reward of 3 shows 3 here, or 4 when Source is
            // EmailCollectionCarouselLogic.
            TicketRewardText.text = EmailRequestManager.Instance.GetTicketRewardNum() + "";

            if (Source == "EmailCollectionCarouselLogic")
            {
                TicketRewardText.text = (EmailRequestManager.Instance.GetTicketRewardNum() + 1) + "";// add 1 for an amount lost in UI text not updating
            }
            EmailPage.SetActive(false);
            CloseButtonGameObject.SetActive(false);
            ForfeitConfirmationPage.SetActive(true);
        }
        else
        {
            Close();
        }

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>{
                {"domain", this.Source},
                {"kingdom", "emailRequest"},
                {"phylum", "close"}
            });
        }
    }

    //------------------------------------------------------------------------
    // Button Callbacks.
    //------------------------------------------------------------------------

    public void ClearButtonPressed()
    {
        // Emptying the box always disables submit, since an empty address can never pass
        // IsValidEmail.
        EmailInputBox.Text = string.Empty;
        ToggleSendButtonEnabled(false);
    }

    public void OnEmailInput()
    {
        ToggleSendButtonEnabled(IsValidEmail());
    }

    //------------------------------------------------------------------------
    // Utility
    //------------------------------------------------------------------------

    private bool IsValidEmail()
    {
        // MailAddress throws on null, empty or malformed text, and the catch turns that into
        // false. After parsing, the host must contain a dot with at least two characters after the
        // first one: b.co passes (dot at 1, 1 < 4 - 2), while b.c and bc.d fail.
        try
        {
            var addr = new System.Net.Mail.MailAddress(EmailInputBox.Text);
            return
                !string.IsNullOrEmpty(addr.Host)
                    && addr.Host.Contains(".")
                    && addr.Host.IndexOf(".") < addr.Host.Length - 2;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The collider decides whether the button can be clicked, and the sliced sprite switches
    /// between green and gray to match. Subclasses can override how submit is shown.
    /// </summary>
    protected virtual void ToggleSendButtonEnabled(bool enable)
    {
        string buttonSprite = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

        //Inputs on/off are handled via OnClick callbacks in the editor.
        SubmitButton.GetComponent<Collider>().enabled = enable;
        tk2dSlicedSprite submitButtonSprite = SubmitButton.GetComponentInChildren<tk2dSlicedSprite>();
        if (submitButtonSprite)
        {
            submitButtonSprite.SetSprite(buttonSprite);
        }
    }
}
