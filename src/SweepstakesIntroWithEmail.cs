/*
 * Sweepstakes entry dialog that collects an email address. Init must run before Open, because Open
 * reads the stored event to load its remote artwork, hide buttons whose art or link is missing,
 * log the view and mark the intro as seen. The submit image is greyed or lit as the typed text
 * fails or passes IsValidEmail. A valid submit stores the address, opts the user into the active
 * sweepstakes, queues a thank-you dialog and closes. Each action logs to StatsManager and, under
 * the PivDataPipeline experiment, to PivStatManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;
using UnityEngine;

public class SweepstakesIntroWithEmail : EmailRequest
{

    public tk2dSprite EventImage;
    public tk2dSprite CloseButtonImage;

    public tk2dSprite EmailInputBoxImage;

    public tk2dUIItem TOSLinkButton;
    public tk2dSprite TOSLinkButtonImage;

    public tk2dSprite SubmitButtonImage;

    public tk2dSprite EventIcon;

    private SweepstakesEvent m_activeEvent;

    private string m_source;

    /// <summary>
    /// CloseButton and SubmitButton come from the EmailRequest base. The handlers hooked here are
    /// removed again in Close.
    /// </summary>
    void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if (SubmitButton != null)
        {
            SubmitButton.OnClick += SubmitButton_OnClick;
        }

        if (TOSLinkButton != null)
        {
            TOSLinkButton.OnClick += TOSLinkButton_OnClick;
        }
    }

    public override void Open()
    {
        base.Open();

        // Each image key is optional. Loads run as coroutines, so a sprite may appear after the
        // dialog opens. The SortingOrder values layer the background (2) under the controls (3)
        // and the event icon (4).
        if (m_activeEvent.ImageURLs.ContainsKey("MainBG"))
        {
            EventImage.gameObject.SetActive(true);
            StartCoroutine(Util.LoadRemoteAsset(EventImage, m_activeEvent.ImageURLs["MainBG"] as string, 0f, 0f, 2, 0f));
            EventImage.SortingOrder = 2;
        }

        if (m_activeEvent.ImageURLs.ContainsKey("Close"))
        {
            StartCoroutine(Util.LoadRemoteAsset(CloseButtonImage, m_activeEvent.ImageURLs["Close"] as string, 0f, 0f, 10, 0f));
            CloseButtonImage.SortingOrder = 3;
        }

        if (m_activeEvent.ImageURLs.ContainsKey("Input"))
        {
            StartCoroutine(Util.LoadRemoteAsset(EmailInputBoxImage, m_activeEvent.ImageURLs["Input"] as string, 0f, 0f, 13, 0f));
            EmailInputBoxImage.SortingOrder = 3;
        }

        // The terms button needs both its art and a non-empty link; if either is missing, the
        // button is hidden.
        if (m_activeEvent.ImageURLs.ContainsKey("TermsAndCond")
            && m_activeEvent.OverrideDialogData.ContainsKey("TermsAndCondLink")
            && !string.IsNullOrEmpty(m_activeEvent.OverrideDialogData["TermsAndCondLink"] as string))
        {
            StartCoroutine(Util.LoadRemoteAsset(TOSLinkButtonImage, m_activeEvent.ImageURLs["TermsAndCond"] as string, 0f, 0f, 12, 0f));
            TOSLinkButtonImage.SortingOrder = 3;
        }
        else
        {
            TOSLinkButton.gameObject.SetActive(false);
        }

        if (m_activeEvent.ImageURLs.ContainsKey("Submit"))
        {
            StartCoroutine(Util.LoadRemoteAsset(SubmitButtonImage, m_activeEvent.ImageURLs["Submit"] as string, 0f, 0f, 12, 0f));
            SubmitButtonImage.SortingOrder = 3;
        }
        else
        {
            // Without Submit art the button is hidden, so no entry can be sent from this dialog.
            SubmitButton.gameObject.SetActive(false);
        }

        if (m_activeEvent.ImageURLs.ContainsKey("EventIcon"))
        {
            StartCoroutine(Util.LoadRemoteAsset(EventIcon, m_activeEvent.ImageURLs["EventIcon"] as string, 0f, 0f, 12, 0f));
            EventIcon.SortingOrder = 4;
        }
        else
        {
            EventIcon.gameObject.SetActive(false);
        }

        StatsManager.Instance.LogEvent("SweepstakesEventDialogView", new Dictionary<string, object>()
        {
            {"event", m_activeEvent.Key },
            {"source", m_source},
        });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", 
                new Dictionary<string, object>() { 
                    { "domain", m_source },
                    { "kingdom", "sweepstakes" },
                    { "phylum", "open" }
                });
        }

        // flag this user that they've seen the intro, and don't show again.
        SweepstakesMananger.Instance.SeenIntro();
    }

    /// <summary>
    /// Sets Name and Source on the base and keeps the event and source for Open and the handlers.
    /// The submit image starts greyed because the box holds no valid address yet.
    /// </summary>
    public void Init(SweepstakesEvent activeEvent, string source)
    {
        Name = "sweepstakes_intro_with_email";
        Source = source;
        m_activeEvent = activeEvent;
        m_source = source;
        ToggleSendButtonEnabled(false);
    }

    public void OnEmailInput()
    {
        // Re-checks the whole text on each call and tints the submit image to match.
        ToggleSendButtonEnabled(IsValidEmail());
    }

    private bool IsValidEmail()
    {
        try
        {
            // MailAddress throws on empty or malformed text, and the catch turns that into false.
            var addr = new System.Net.Mail.MailAddress(EmailInputBox.Text);
            // Beyond parsing, the host must contain a dot with at least two characters after the
            // first one. "b.co" passes (dot at index 1, length 4, 1 < 2), "b.c" fails (1 < 1 is
            // false), and "localhost" fails for lacking a dot.
            return
                !string.IsNullOrEmpty(addr.Host)
                && addr.Host.Contains(".")
                && addr.Host.IndexOf(".") < (addr.Host.Length - 2);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Only the tint changes and the button stays clickable, which is why SubmitButton_OnClick
    /// validates again.
    /// </summary>
    protected override void ToggleSendButtonEnabled(bool enable)
    {
        if (enable)
        {
            SubmitButtonImage.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            SubmitButtonImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }

    private void CloseButton_OnClick()
    {
        StatsManager.Instance.LogEvent("SweepstakesEventDialogCancel", new Dictionary<string, object>()
        {
            {"event", m_activeEvent.Key },
            {"source", m_source},
        });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog",
                new Dictionary<string, object>() {
                    { "domain", m_source },
                    { "kingdom", "sweepstakes" },
                    { "phylum", "close" }
                });
        }

        this.Close();
    }

    private void SubmitButton_OnClick()
    {
        // An invalid address only greys the submit image and leaves the dialog open.
        if (IsValidEmail())
        {
            string emailEntered = EmailInputBox.Text;
            EmailRequestManager.Instance.SetEmail(emailEntered, "SweepstakesEventDialog", m_source);

            SweepstakesMananger.Instance.OptInActiveSweepstakes("SweepstakesIntroWithEmail");

            UILogic logic = UnityEngine.Object.FindObjectOfType<UILogic>();
            // The thank-you dialog is created and queued before this one closes, and it receives
            // the same event and source.
            SweepstakesThankYou thankYouDialog = logic.DialogManager.CreateDialog<SweepstakesThankYou>("SweepstakesThankYou");
            thankYouDialog.Init(m_activeEvent, m_source);
            logic.DialogManager.Queue(thankYouDialog);

            // Track the current event to the user record
            AppboyManager.Instance.SetCustomUserAttribute("SweepsEntry", m_activeEvent.Key);

            StatsManager.Instance.LogEvent("SweepstakesEventDialogOk", new Dictionary<string, object>()
            {
                {"event", m_activeEvent.Key },
                {"source", m_source},
            });

            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent(
                    "gameplay",
                    "email_submit",
                    new Dictionary<string, object>() {
                        { "domain", emailEntered },
                        { "kingdom", m_source }
                    });
            }

            // A close is logged here as well, because a successful submit dismisses the dialog.
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "dialog",
                new Dictionary<string, object>() {
                    { "domain", m_source },
                    { "kingdom", "sweepstakes" },
                    { "phylum", "close" }
                });
            }

            this.Close();
        }
        else
        {
            ToggleSendButtonEnabled(false);
        }
    }

    private void TOSLinkButton_OnClick()
    {
        // The link is present because Open hides this button unless TermsAndCondLink is a
        // non-empty string.
        string url = (m_activeEvent.OverrideDialogData["TermsAndCondLink"] as string);
        Application.OpenURL(url);

        StatsManager.Instance.LogEvent("SweepstakesEventDialogTOS", new Dictionary<string, object>()
        {
            {"event", m_activeEvent.Key },
            {"source", m_source},
        });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog",
                new Dictionary<string, object>() {
                    { "domain", m_source },
                    { "kingdom", "sweepstakesEventTOS" },
                    { "phylum", "open" }
                });
        }
        // Opening the terms also dismisses the dialog.
        this.Close();
    }

    public override void Close()
    {
        // Unhooks the handlers added in Start before the base closes. Unlike Start, this does not
        // null-check the buttons, so all three must be assigned.
        SubmitButton.OnClick -= SubmitButton_OnClick;
        TOSLinkButton.OnClick -= TOSLinkButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;
        base.Close();
    }
}
