/*
 * Follow-up to a rating below five that offers to email feedback. Start logs the view and wires
 * the buttons. Sending logs, opens a "RateApp" support email with no payload and closes. Decline
 * logs and closes. Close unsubscribes both handlers and runs OnClose once, which is the callback
 * RateAppDialogV2 hands over.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RateAppDialogV2LowStar : DialogView
{
    public tk2dUIItem SendEmailButton;
    public tk2dUIItem DeclineButton;
    
    public Action OnClose;

    private void Start()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);
        
        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2LowStar" },
                { "phylum", "open" }
            });
        }
        
        SendEmailButton.OnClick += SendEmailButton_OnClick;

        DeclineButton.OnClick += DeclineButton_OnClick;
    }

    private void DeclineButton_OnClick()
    {
        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2LowStar" },
                { "phylum", "decline" }
            });
        }

        Close();
    }

    private void SendEmailButton_OnClick()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats(), false);

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2FiveStar" },
                { "phylum", "sendEmail" }
            });
        }

        // The "RateApp" support email is sent with a null payload, unlike the purchase-failure
        // email.
        UserManager.Instance.InvokeSupportEmail("RateApp", null);

        Close();
    }

    public override void Close()
    {
        SendEmailButton.OnClick -= SendEmailButton_OnClick;
        DeclineButton.OnClick -= DeclineButton_OnClick;

        // OnClose is cleared after it runs so a second Close does not fire it again.
        if (OnClose != null)
        {
            OnClose();
            OnClose = null;
        }

        base.Close();
    }
}
