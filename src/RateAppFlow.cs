/*
 * Runs the first-version rating flow. TryFire checks the win multiplier, LastRatingDate and
 * session days, resets the day counter, queues RateAppDialog and sets IsOpen. The star handler
 * logs the rating, queues RateAppRequest for 5 stars or RateAppFeedback otherwise, saves and
 * raises OnCreditUpdate. Accepting the request records LastRatingDate and opens the configured
 * URL. The feedback OK opens a support email. Every ending goes through Close, which clears IsOpen
 * and raises OnClose.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RateAppFlow : MonoBehaviour
{
    public event Action OnCreditUpdate;
    public event Action OnClose;

    public FlyupText FlyupTextPrefab;

    public bool ShouldFireOnLobbyLoad;

    /// <summary>
    /// Set when TryFire queues the dialog and cleared in Close.
    /// </summary>
    public bool IsOpen;

    /// <summary>
    /// Kept so TryFire can report a dialog that is still active.
    /// </summary>
    private RateAppDialog rateAppDialogInstance;

    private void Start()
    {
        ShouldFireOnLobbyLoad = false;
        IsOpen = false;
    }

    private void RateAppRequest_OnOKButton()
    {
        // LastRatingDate is written only on this path. After feedback or a cancel, only the reset
        // session-day counter holds back the next TryFire.
        UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);

        StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats(), false);

        RateAppConfig config = PlatformConstants.GetConfig<RateAppConfig>();

        if (config != null)
        {
            Util.OpenURL(config.Url);
        }

        Close();
    }

    private void RateAppFeedback_OnOKButton()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats(), false);

        UserManager.Instance.InvokeSupportEmail("RateApp", null);

        Close();
    }

    private void RateAppDialog_OnStar(int rating)
    {
        Dictionary<string, object> eventStats = StatsManager.Instance.BuildPlayerStateStats();
        eventStats["starRating"] = rating.ToString();
        StatsManager.Instance.LogEvent("rateDialogStarClicked", eventStats, false);

        if (rating == 5)
        {
            StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);

            var gameLogic = FindObjectOfType<UILogic>();
            var dialog = gameLogic.DialogManager.CreateDialog<RateAppRequest>("RateAppRequest");
            // OnClose from a follow-up fires only through its close button. The OK path ends the
            // flow through the handlers below.
            dialog.OnClose += Close;
            dialog.OnOKButton += RateAppRequest_OnOKButton;
            gameLogic.DialogManager.Queue(dialog);
        }
        else
        {
            StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);

            var gameLogic = FindObjectOfType<UILogic>();
            var dialog = gameLogic.DialogManager.CreateDialog<RateAppFeedback>("RateAppFeedback");
            dialog.OnClose += Close;
            dialog.OnOKButton += RateAppFeedback_OnOKButton;
            gameLogic.DialogManager.Queue(dialog);
        }

        // Saves after queueing the follow-up.
        UserManager.Instance.Save(true);

        if (OnCreditUpdate != null)
        {
            OnCreditUpdate();
        }
    }

    private void Close()
    {
        IsOpen = false;

        if (OnClose != null)
        {
            OnClose();
        }
    }

    /// <returns>whether the dialog was fired (dialog was active); Does not return a value indicating whether the player is actually qualified for being asked to rate (user may not have had enough time to pass yet)</returns>
    public bool TryFire(double winMultiplier)
    {
        // A multiplier of 15, a LastRatingDate 12 days ago and 3 session days fire the dialog. At
        // exactly 11 days it does not fire, because more than 11 days are required.
        if (winMultiplier >= 10)
        {
            if (!UserManager.Instance.User.GetDate("LastRatingDate").HasValue ||
            (DateTime.UtcNow - UserManager.Instance.User.GetDate("LastRatingDate").Value).TotalDays > 11)
            {
                if (UserManager.Instance.User.GetResource("RatingSessionDays").Count >= 3)
                {
                    IsOpen = true;
                    // The counter resets when the dialog fires, so another firing needs 3 new
                    // session days.
                    UserManager.Instance.User.GetResource("RatingSessionDays").Count = 0;
                    var gameLogic = FindObjectOfType<UILogic>();

                    rateAppDialogInstance = gameLogic.DialogManager.CreateDialog<RateAppDialog>("RateAppDialog");
                    rateAppDialogInstance.OnClose += Close;
                    rateAppDialogInstance.OnStar += RateAppDialog_OnStar;
                    gameLogic.DialogManager.Queue(rateAppDialogInstance);

                    StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats(), false);

                    return true;
                }
            }
        }

        // Returns true while the earlier RateAppDialog is still active even if the checks above
        // fail. An active follow-up dialog does not count.
        if (rateAppDialogInstance != null && rateAppDialogInstance.gameObject.activeInHierarchy)
        {
            return true;
        }

        return false;
    }
}
