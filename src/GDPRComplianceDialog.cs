/*
 * Shows a consent dialog whose four buttons share one click handler. Accept and the X button both
 * set the terms and privacy flags on the user, log acceptance events and close the dialog. The two
 * link buttons open the matching page and leave the dialog open.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class GDPRComplianceDialog : DialogView
{
    public tk2dUIItem AcceptButton;
    public tk2dUIItem TOSButton;
    public tk2dUIItem PrivacyPolicyButton;
    public tk2dUIItem XButton;

    private const string TOSURL = "http://legal.example/tos.html";
    private const string PrivacyPolicyURL = "http://legal.example/pp.html";

    void Start()
    {
        XButton.OnClickUIItem += ButtonClickHandler;
        AcceptButton.OnClickUIItem += ButtonClickHandler;
        TOSButton.OnClickUIItem += ButtonClickHandler;
        PrivacyPolicyButton.OnClickUIItem += ButtonClickHandler;
    }

    void ButtonClickHandler(tk2dUIItem item)
    {
        // The X button counts as acceptance too, so dismissing the dialog sets the same two flags
        // and logs the same events as Accept.
        if (item == AcceptButton || item == XButton)
        {
            UserManager.Instance.User.SetFlag("TOS_Accepted");
            UserManager.Instance.User.SetFlag("Privacy_Policy_Accepted");
            StatsManager.Instance.LogEvent("TOS_Accepted", new Dictionary<string, object> { {"date", DateTime.UtcNow} });
            StatsManager.Instance.LogEvent("Privacy_Policy_Accepted", new Dictionary<string, object> { {"date", DateTime.UtcNow} });
            // The extra pipeline event is sent only when the experiment value is above zero; zero
            // or less skips it.
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
                {
                    {"domain", PivStatManager.Instance.GetGameLocation()},
                    {"kingdom", "GDPRCompliance"},
                    {"phylum", "close"}
                });
            }
            Close();
        }
        else if (item == TOSButton)
        {
            Util.OpenURL(TOSURL);
        }
        else if (item == PrivacyPolicyButton)
        {
            Util.OpenURL(PrivacyPolicyURL);
        }
    }
}
