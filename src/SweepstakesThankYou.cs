/*
 * Thank-you dialog shown after a sweepstakes entry. Init stores the event and, under the
 * PivDataPipeline experiment, logs an open. Open then needs that event to load the thank-you
 * background and close-button art and to log the view. The close handler hooked in Start logs the
 * dismissal and closes, and Close unhooks it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SweepstakesThankYou : DialogView
{
    public tk2dSprite EventImage;
    public tk2dUIItem CloseButton;
    public tk2dSprite CloseButtonImage;

    private SweepstakesEvent m_activeEvent;
    private bool m_emailValid = false;

    // Use this for initialization
    private void Start ()
    {
	    if (CloseButton != null)
	    {
            CloseButton.OnClick += CloseButton_OnClick;
	    }
}

    public override void Open()
    {
        base.Open();

        // The background is activated only when the event supplies ThankYouBG art. Its sorting
        // order (2) places it under the close button art (3).
        if (m_activeEvent.ImageURLs.ContainsKey("ThankYouBG"))
        {
            StartCoroutine(Util.LoadRemoteAsset(EventImage, m_activeEvent.ImageURLs["ThankYouBG"] as string, 0f, 0f, 2, 0f));
            EventImage.SortingOrder = 2;
            EventImage.gameObject.SetActive(true);
        }

        if (m_activeEvent.ImageURLs.ContainsKey("Close"))
        {
            StartCoroutine(Util.LoadRemoteAsset(CloseButtonImage, m_activeEvent.ImageURLs["Close"] as string, 0f, 0f, 10, 0f));
            CloseButtonImage.SortingOrder = 3;
        }

        StatsManager.Instance.LogEvent("SweepstakesThankYouDialogView", new Dictionary<string, object>()
        {
            {"event", m_activeEvent.Key },
        });
    }

    public void Init(SweepstakesEvent activeEvent, string source)
    {
        // The open is logged here at Init, while the StatsManager view event waits until Open.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog",
                new Dictionary<string, object>() {
                    { "domain", "sweepstakesIntroEmail" },
                    { "kingdom", "sweepstakesThankYou" },
                    { "phylum", "open" }
                });
        }
        m_activeEvent = activeEvent;
    }

    private void CloseButton_OnClick()
    {
        // The null check lets the close handler run even if Init never stored an event.
        if (m_activeEvent != null)
        {
            StatsManager.Instance.LogEvent("SweepstakesThankYouDialogCancel", new Dictionary<string, object>()
            {
                {"event", m_activeEvent.Key },
            });
        }

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog",
                new Dictionary<string, object>() {
                    { "domain", "sweepstakesIntroEmail" },
                    { "kingdom", "sweepstakesThankYou" },
                    { "phylum", "close" }
                });
        }

        this.Close();
    }

    public override void Close()
    {
        // CloseButton is not null-checked here, so it must be assigned.
        CloseButton.OnClick -= CloseButton_OnClick;
        base.Close();
    }
}
