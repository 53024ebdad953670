/*
 * Follow-up to a five-star rating that asks for a store review. Start loads the review incentive
 * and URL from RateAppConfig, logs the view and wires the buttons. Accept grants the incentive,
 * stores this version's incentive date, logs, saves, opens the URL and closes. Decline only logs
 * and closes. Close unsubscribes the handlers and runs OnClosed once.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class RateAppDialogV2FiveStar : DialogView
{
    public Action OnClosed { get; set; }

    public tk2dTextMesh CreditTextField;
    public tk2dUIItem DeclineButton;
    public tk2dUIItem AcceptButton;

    private double CreditGrant { get; set; }
    private string RateAppURL { get; set; }

    private void Start()
    {
        StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);

        //load the variables from DB
        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();

        if(config != null)
        {
            if (CreditTextField != null)
            {
                // The grant is read only when CreditTextField is assigned. Without that field,
                // accepting grants nothing.
                CreditGrant = config.CreditReviewIncentive;

                if(CreditGrant > 0)
                {
                    CreditTextField.text = "Reward " + Util.CreditFormat(CreditGrant, false, false, Util.DecimalFormat.NoDecimals) + " Credits";
                }
            }
            
            RateAppURL = config.Url;
        }

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2FiveStar" },
                { "phylum", "open" }
            });
        }
        
        AcceptButton.OnClick += AcceptButton_OnClick;

        DeclineButton.OnClick += DeclineButton_OnClick;
    }

    private void DeclineButton_OnClick()
    {
        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2FiveStar" },
                { "phylum", "decline" }
            });
        }


        Close();
    }

    private void AcceptButton_OnClick()
    {
        if (CreditGrant > 0)
        {
            UserManager.Instance.User.Credits += CreditGrant;
            // The per-version date is written only with a positive grant. With a grant of 0,
            // CanShowThisVersion stays true after accepting.
            UserManager.Instance.User.SetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION, DateTime.UtcNow);
        }

        StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats(), false);

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2FiveStar" },
                { "phylum", "accept" }
            });
        }
        
        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new Dictionary<string, object>() {
                { "domain", "rateAppV2" },
                { "kingdom", "rateAppV2FiveStar" },
                { "value1", CreditGrant },
                { "value5", UserManager.Instance.User.Credits } });
        }
        
        // The save runs before the URL opens, so the grant and the date are stored first.
        UserManager.Instance.Save(true);

        // A missing or empty URL skips opening and goes straight to closing.
        if (!string.IsNullOrEmpty(RateAppURL))
        {
            Util.OpenURL(RateAppURL);
        }

        Close();
    }

    public override void Close()
    {
        AcceptButton.OnClick -= AcceptButton_OnClick;

        DeclineButton.OnClick -= DeclineButton_OnClick;

        // OnClosed is cleared after it runs, so a repeated Close does not call it twice.
        if (OnClosed != null)
        {
            OnClosed();
            OnClosed = null;
        }

        base.Close();
    }
}
