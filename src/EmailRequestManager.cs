/*
 * Decides when to show the email-collection dialog, records each offer, and submits an entered
 * address. AttemptToCollect gates the dialog on an experiment flag, player level, a show cap, a
 * one-day cooldown, a crowded dialog queue and prior registration. Each shown dialog raises a
 * per-user counter and stamps the show time, and IsReadyToRequest reads both back. SetEmail sends
 * the address to analytics, the messaging service and the Talvirio API, and marks it registered
 * locally straight away. Init must run before any member that reads the user or dialog manager.
 */
using UnityEngine;
using Engine;
using Assets.SlotMachineLogic;
using Talvirio;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using System.Collections;
using System.Collections.Generic;
using System;

public class EmailRequestManager
{
    public const string EXPERIMENT_KEY = "EmailRequest";
    public const string USER_RESOURCE_KEY = "EmailRequestShow";

    private const int REQUIRED_LEVEL = 2;
    private const int DAYS_BETWEEN_SHOWS = 1;
    private const int MAX_TIMES_TO_SHOW = 3;
    private const int NEW_MAX_TIMES_TO_SHOW = 5;

    private static EmailRequestManager instance;

    private User user;
    private DialogManager dialogManager;

    private const int DEFAULT_REWARD = 1000;
    private const int NEW_REWARD = 10000;

    /// <summary>
    /// Number of times the dialog has been shown to this user, stored as a user resource count and
    /// narrowed to int.
    /// </summary>
    private int CollectionAttempts
    {
        get
        {
            return Convert.ToInt32(user.GetResource(USER_RESOURCE_KEY).Count);
        }
    }

    public EmailRequestManager() { }

    public static EmailRequestManager Instance
    {
        get
        {
            // Created lazily on first access; Init still has to be called on it.
            return instance ?? (instance = new EmailRequestManager());
        }
    }

    public void Init(User user, DialogManager dialogManager)
    {
        this.user = user;
        this.dialogManager = dialogManager;
    }

    public EmailRequest AttemptToCollect(bool force=false, string source="")
    {
        // Any failed gate, or more than one dialog already queued, blocks the dialog unless force
        // is set. Force skips the cap, cooldown, feature flag and queue check, but never prior
        // registration. For example, with force and three earlier shows, the dialog still appears
        // and the counter becomes 4.
        if (!this.IsReadyToRequest() || this.dialogManager.GetQueuedDialogs().Count > 1)
        {
            if (!force || this.HasAlreadyRegisteredEmail())
            {
                return null;
            }
        }

        EmailRequest emailRequestDialog;
        emailRequestDialog = this.dialogManager.CreateDialog<EmailRequest>(EXPERIMENT_KEY, "DialogPrefabs/");
        
        string source_string_to_send = EXPERIMENT_KEY;
        // A source of "Lobby" is sent as "EmailRequest_Lobby"; an empty source sends the bare
        // experiment key.
        if(source != string.Empty)
            source_string_to_send = "EmailRequest_" + source;

        emailRequestDialog.Init(source_string_to_send);
        dialogManager.Queue(emailRequestDialog, false);
        // The counter and timestamp are written only after the dialog is queued, so a blocked
        // attempt costs no show and does not restart the cooldown.
        user.SetResource(USER_RESOURCE_KEY, CollectionAttempts + 1);
        user.SaleTimestamps[USER_RESOURCE_KEY] = System.DateTime.Now;

        return emailRequestDialog;
    }

    /// <summary>
    /// Shows the sweepstakes variant only when the sweepstakes manager wants it and a sweepstakes
    /// is active. It leaves the show counter and cooldown unchanged.
    /// </summary>
    public EmailRequest AttemptToCollectSweepstakes(string source)
    {
        if (SweepstakesMananger.Instance.ShouldShowEmailDialog() &&
            SweepstakesMananger.Instance.GetActiveSweepstakesOrNull() != null)
        {
            EmailRequest dialog = SweepstakesMananger.Instance.GetSweepstakesDialog(dialogManager, source);
            dialogManager.Queue(dialog, false);
            return dialog;
        }
        return null;
    }

    private int GetMaxTimesToShow()
    {
        // The "NewEmailFLow" experiment raises the cap from 3 to 5 shows.
        if (UserManager.Instance.GetExperiment("NewEmailFLow") == 1)
        {
            return NEW_MAX_TIMES_TO_SHOW;
        }
        return MAX_TIMES_TO_SHOW;
    }

    private bool IsReadyToRequest()
    {
        bool hasShownTooManyTimes = CollectionAttempts >= this.GetMaxTimesToShow();
        // No recorded show time counts as not recent. Otherwise the dialog waits until
        // Util.DaysSinceDate reports at least one day.
        bool hasShownRecently = user.SaleTimestamps.ContainsKey(USER_RESOURCE_KEY) ? Util.DaysSinceDate(user.SaleTimestamps[USER_RESOURCE_KEY]) < DAYS_BETWEEN_SHOWS : false;
        return this.IsFeatureEnabled() && !this.HasAlreadyRegisteredEmail() && !hasShownTooManyTimes && !hasShownRecently;
    }

    private bool IsFeatureEnabled()
    {
        bool isExperimentEnabled = UserManager.Instance.GetExperiment(EXPERIMENT_KEY) == 1;
        bool isLevelEnough = user.Level.LevelNum >= REQUIRED_LEVEL;
        return isExperimentEnabled && isLevelEnough;
    }

    public bool HasAlreadyRegisteredEmail()
    {
        // A null address list also counts as registered, as does any entry in it.
        bool hasAcceptedOnBalancingAct = RocketNetwork.EmailAddresses == null || RocketNetwork.EmailAddresses.Count > 0;
        bool hasRegisteredWithTalvirio = !string.IsNullOrEmpty(user.Stats.RegisteredEmail) || user.IsFBUser;
        return hasAcceptedOnBalancingAct || hasRegisteredWithTalvirio;
    }

    public void SetEmail(string emailAddress, string source, string source2 = "")
    {
        
        string new_source = source;
        // A source of "Carousel" with source2 "Top" becomes "Carousel_Top".
        if(source2 != string.Empty)
            new_source = source + "_" + source2;

        // The sweepstakes log is chosen by the bare source, not by the combined one.
        if(source == "EmailCollectionCarouselLogic" || source == "SweepstakesEventDialog")
            SweepstakesMananger.Instance.LogEmailCollected(emailAddress, new_source);

        StatsManager.Instance.LogEvent("emailRequestSubmit", new Dictionary<string, object> { { "email", emailAddress }, { "source", new_source } });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "email_submit", new Dictionary<string, object>
            {
                { "domain", emailAddress },
                { "kingdom", new_source }
            });
        }

        AppboyManager.Instance.SetUserEmail(emailAddress); 
        AppboyManager.Instance.LogCustomEvent("EmailSubmitted");
        AppboyManager.Instance.SetCustomUserAttribute("EmailSubmittedTime", System.DateTime.Now.ToString());

        SubmitEmailAddressRequest submitEmailAddressRequest = new SubmitEmailAddressRequest
        {
            Email = emailAddress
        };
        Talvirio.Api.TalvirioCore.Api.SubmitEmailAddress(submitEmailAddressRequest, SubmitEmailAddressHandler(emailAddress));

        // The address is marked registered before the API answers, so HasAlreadyRegisteredEmail
        // turns true even if the submit later fails.
        UserManager.Instance.User.Stats.RegisteredEmail = emailAddress;
    }

    private void UpdateCredits()
    {
        // Looks up the scene's UILogic and refreshes the credit display only when a slot machine
        // UI is open.
        UILogic logic = GameObject.FindObjectOfType<UILogic>();
        if (logic != null && logic.CurrentSlotMachineUI != null)
        {
            logic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
        }
    }

    public int GetCreditReward()
    {
        // A sweepstakes config overrides both fixed rewards. Without one, the reward is 10000
        // under "NewEmailFLow" and 1000 otherwise.
        SweepstakesConfig sConfig = PlatformConstants.GetConfig<SweepstakesConfig>();
        if (sConfig != null)
        {
            return sConfig.EmailCollectionReward;
        }

        if (UserManager.Instance.GetExperiment("NewEmailFLow") == 1)
        {
            return NEW_REWARD;
        }
        return DEFAULT_REWARD;
    }

    public int GetTicketRewardNum()
    {
        // Grants one ticket per active sweepstakes.
        return SweepstakesMananger.Instance.GetActiveSweepstakesCount();
    }
    
    private TalvirioHandler SubmitEmailAddressHandler(string emailAddress)
    {
        // On success the address joins RocketNetwork.EmailAddresses. Failure and timeout both log
        // the same "emailRequestFailed" event.
        return new TalvirioHandler(response => {
            Debug.Log("Successfully submitted email: " + emailAddress);
            RocketNetwork.EmailAddresses.Add(emailAddress);
        },
        (ErrorResponse e) => {
            Debug.Log("Failed to submit email: " + emailAddress);
            StatsManager.Instance.QuickEvent("emailRequestFailed");
        }, (ErrorResponse e) => {
            Debug.Log("Timed out trying to submit email: " + emailAddress);
            StatsManager.Instance.QuickEvent("emailRequestFailed");
        });
    }
}
