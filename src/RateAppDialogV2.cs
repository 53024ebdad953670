/*
 * Second-version rate flow. Start logs the view, resets the RatingSessionDays counter, loads the
 * credit incentive, wires the buttons, and begins with no star chosen and submit disabled. Picking
 * a star stores a 1-based rating, fills the stars up to it and enables submit. Submit logs the
 * rating, grants the incentive, records LastRatingDate, queues the five-star or low-star follow-up
 * with OnClose passed along, and closes. The static CanShowThisVersion and CanShowFromMultiplier
 * decide when the dialog may appear, using an experiment, a per-version incentive date,
 * LastRatingDate and the session-day counter.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RateAppDialogV2 : DialogView
{
    public tk2dTextMesh CreditTextField;

    public tk2dUIItem SubmitButton;
    public tk2dSlicedSprite SubmitButtonImage;

    public tk2dUIItem CancelButton;

    public tk2dUIItem CloseButton;

    public string Source;

    public List<tk2dUIItem> StarButtons;
    public List<tk2dSprite> StarImages;

    public Action OnClose { get; set; }

    /// <summary>
    /// -1 means no star has been chosen. Submit ignores clicks while the value is negative.
    /// </summary>
    private int SelectedStarRating { get; set; }
    /// <summary>
    /// Stays 0 when RateAppConfig is missing, which means no reward text and no credit on submit.
    /// </summary>
    private double CreditGrant { get; set; }

    private void Start()
    {
        StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);

        // Opening the dialog resets the session-day counter, so CanShowFromMultiplier returns
        // false until at least 3 days are counted again.
        UserManager.Instance.User.GetResource("RatingSessionDays").Count = 0;

        SelectedStarRating = -1;
        EnableSubmitButton(false);

        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();

        if (config == null)
        {
            Debug.LogError("RateAppConfig not found in PlatformConstants");
        }
        else
        {
            CreditGrant = config.CreditIncentive;

            if (CreditTextField != null && CreditGrant != 0)
            {
                CreditTextField.text = "Reward " + Util.CreditFormat(CreditGrant, false, false, Util.DecimalFormat.NoDecimals) + " Credits";
            }
        }

        foreach (var button in StarButtons)
        {
            button.OnClickUIItem += starButton_OnClickUIItem;
        }
        
        SubmitButton.OnClick += SubmitButton_OnClick;
        
        CloseButton.OnClick += CloseButton_OnClick;

        if (CancelButton != null)
        {
            CancelButton.OnClick += CloseButton_OnClick;
        }

        // -1 puts every star into its unfilled state.
        SetStarImages(-1);
    }

    public void Init(string source)
    {
        Source = source;

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", Source },
                { "kingdom", "rateAppV2" },
                { "phylum", "open" }
            });
        }
    }


    /// <summary>
    /// Returns false once a RateAppIncentive date has been stored for the current game version, and
    /// true otherwise.
    /// </summary>
    public static bool ShouldShow()
    {
        //First Time Check
        DateTime? lastDate = UserManager.Instance.User.GetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION);
        if (lastDate.HasValue)
        {
            return false;
        }

        int days = 90;
        int levels = 20;

        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();

        if (config != null)
        {
            if (config.Days > 0)
            {
                days = config.Days;
                levels = config.UserLevel;
            }
        }

        return true;
    }

    void starButton_OnClickUIItem(tk2dUIItem obj)
    {
        // Clicks from items that are not in StarButtons give -1 and are ignored.
        var index = StarButtons.IndexOf(obj);

        if(index < 0)
        {
            return;
        }

        // Clicking the third star (index 2) sets rating 3 and fills images 0 to 2.
        SelectedStarRating = index + 1;
        SetStarImages(index);
        EnableSubmitButton(true);
    }

    /// <summary>
    /// starCount is the zero-based index of the last filled star. -1 fills none.
    /// </summary>
    private void SetStarImages(int starCount)
    {
        for(int i = 0; i < StarImages.Count; i++)
        {
            string spriteName = "rateapp_star";

            // A sprite id of 0 from the lookup below is treated as missing. In that case the image
            // is shown or hidden instead of having its sprite swapped.
            if(i <= starCount)
            {
                spriteName = "rateapp_star_fun";
            }

            //if we have a sprite, use that
            if (StarImages[i].GetSpriteIdByName(spriteName) != 0)
            {
                StarImages[i].SetSprite(spriteName);
            }
            else
            {
                //turn on or off the object as a fall back
                StarImages[i].gameObject.SetActive(i <= starCount);
            }

        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    private void SubmitButton_OnClick()
    {
        //Sanity check selected star rating
        if (SelectedStarRating < 0)
        {
            return;
        }

        Dictionary<string, object> eventStats = StatsManager.Instance.BuildPlayerStateStats();
        // The rating is stored in the stats dictionary as a string.
        eventStats["starRating"] = SelectedStarRating.ToString();
        StatsManager.Instance.LogEvent("rateDialogStarClicked", eventStats, false);

        if(UserManager.Instance.GetExperiment( "PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                { "domain", Source },
                { "kingdom", "rateAppV2" },
                { "phylum", "submit" },
                { "value1", SelectedStarRating } });
        }
        
        // When the experiment is off or this version's incentive date is already set, the dialog
        // closes with no credit and no follow-up, after the rating has already been logged.
        if (!CanShowThisVersion())
        {
            //this shouldn't happen, but lets be safe
            Close();
            return;
        }

        if (CreditGrant > 0)
        {
            UserManager.Instance.User.Credits += CreditGrant;
        }

        //count as a show, because we will save now
        UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);

        // Needs a UILogic in the scene for its DialogManager.
        UILogic gameLogic = FindObjectOfType<UILogic>();

        // Only a rating of 5 leads to the five-star dialog, and the "RateApp_Bonus" experiment
        // picks its prefab key. Ratings 1 to 4 go to the low-star dialog.
        if (SelectedStarRating == 5)
        {
            string dialogKey = "RateAppDialog_Step2C";
            if(UserManager.Instance.GetExperiment( "RateApp_Bonus") > 0 )
            {
                dialogKey = "RateAppDialog_Step2A"; 
            }

            var rateAppV2FiveStar = gameLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2FiveStar>(dialogKey);
            // The caller's OnClose moves to the follow-up, so it fires when that dialog closes.
            // This has to happen before Close below, which clears OnClose.
            rateAppV2FiveStar.OnClosed = OnClose;
        }
        else //we low star
        {
            var rateAppV2LowStar = gameLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2LowStar>("RateAppDialog_Step2B");
            rateAppV2LowStar.OnClose = OnClose;
        }

        //close this dialog
        Close();
    }

    /// <summary>
    /// Unsubscribes the handlers and drops OnClose without calling it. Leaving through the close or
    /// cancel button therefore never fires OnClose; only the follow-up after a submit does.
    /// </summary>
    public override void Close()
    {
        foreach (var button in StarButtons)
        {
            button.OnClickUIItem -= starButton_OnClickUIItem;
        }

        SubmitButton.OnClick -= SubmitButton_OnClick;

        CloseButton.OnClick -= CloseButton_OnClick;

        OnClose = null;

        base.Close();
    }

    /// <summary>
    /// Turning off the BoxCollider makes the button unclickable. The sprite and the
    /// EnableDisableButton text colours are then switched to match the state.
    /// </summary>
    private void EnableSubmitButton(bool enabled)
    {
        //turn on/off the button logic
        var collider = SubmitButton.GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.enabled = enabled;
        }

        //update the button image
        if (SubmitButtonImage != null)
        {
            string spriteName = "ui_button_chrome_green";

            if (!enabled)
            {
                spriteName = "ui_button_chrome_gray";
            }

            SubmitButtonImage.SetSprite(spriteName);
        }

        //update the button text to use the color scheme of each state
        EnableDisableButton buttonText = SubmitButton.GetComponentInChildren<EnableDisableButton>();
        if (buttonText != null)
        {
            buttonText.ToggleButtonState(enabled);
        }
    }

    /// <summary>
    /// The key includes GAME_VERSION, so a date stored under an earlier version does not block this
    /// one.
    /// </summary>
    public static bool CanShowThisVersion()
    {
        if (UserManager.Instance.GetExperiment( "collectBonusRateApp") == 0)
        {
            return false;
        }

        //first time check
        DateTime? lastDate = UserManager.Instance.User.GetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION);

        //if we have a last date, then we are true (don't show again)
        return !lastDate.HasValue;
    }

    /// <summary>
    /// The win multiplier must be at least 10. With a multiplier of 12, no LastRatingDate and 3
    /// session days, the result comes from ShouldShow. With a LastRatingDate 5 days ago the result
    /// is false; 8 days ago with 3 session days, it comes from ShouldShow.
    /// </summary>
    public static bool CanShowFromMultiplier(double winMultiplier)
    {
        if (winMultiplier < 10 || !CanShowThisVersion())
        {
            return false;
        }

        //first time check
        DateTime? lastDate = UserManager.Instance.User.GetDate("LastRatingDate");
        if (!lastDate.HasValue)
        {
            //we never saw it before, so lets try and show it
            var daysInGame = UserManager.Instance.User.GetResource("RatingSessionDays").Count;

            if (daysInGame >= 3)
            {
                return ShouldShow();
            }
        }
        else if ((DateTime.UtcNow - UserManager.Instance.User.GetDate("LastRatingDate").Value).TotalDays >= 7)
        {
            //if we have a last date, check if its has been >= 7 days
            var daysInGame = UserManager.Instance.User.GetResource("RatingSessionDays").Count;

            if (daysInGame >= 3)
            {
                return ShouldShow();
            }
        }

        return false;
    }


}
