/*
 * First-version star rating dialog. Each star button reports its 1-based position through OnStar
 * and closes the dialog. The close button logs a cancel, raises OnClose and closes. Init stores
 * the source that labels the data-pipeline events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RateAppDialog : DialogView
{
    public event Action OnClose;
    public event Action<int> OnStar;

    public tk2dUIItem[] StarButton;

    public tk2dUIItem CloseButton;

    public string Source;

    public tk2dTextMesh TextContent;

    private void Start()
    {
        CloseButton.OnClick += CloseButton_OnClick;

        for (var i = 0; i < StarButton.Length; i++)
        {
            var button = StarButton[i];

            // The index is copied inside each iteration so every handler captures its own star.
            // The button at array index 0 reports 1.
            var starIndex = i + 1;

            button.OnClick += () =>
            {
                // With no OnStar subscriber, clicking a star does nothing and the dialog stays
                // open.
                if(OnStar != null)
                {
                    // The dialog closes before the listener runs, so whatever OnStar queues is
                    // created after this one is closed.
                    Close();

                    OnStar(starIndex);
                }
            };
        }

        TextContent.text = GameStringsUtil.GetString("RateAppDialogText");
        TextContent.Commit();
    }

    public void Init(string source)
    {
        Source = source;

        // Pipeline events are sent only while the "PivDataPipeline" experiment value is positive.
        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", Source },
                { "kingdom", "rateApp" },
                { "phylum", "open" }
            });
        }
    }

    private void CloseButton_OnClick()
    {
        // Cancel is logged before OnClose fires and before the dialog closes.
        StatsManager.Instance.LogEvent("rateDialogCancel", StatsManager.Instance.BuildPlayerStateStats(), false);

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", Source },
                { "kingdom", "rateApp" },
                { "phylum", "close" }
            });
        }

        if (OnClose != null)
        {
            OnClose();
        }

        Close();
    }
}
