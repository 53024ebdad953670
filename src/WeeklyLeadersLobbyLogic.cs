/*
 * Shows a weekly leaderboard button in the lobby with the player's rank and a countdown. Start
 * hides the button. When the tournaments experiment is on and the manager allows it, Start
 * subscribes to leaderboard data and then connects or requests the data. The button appears only
 * when data with a current board arrives, and OnDestroy removes the subscriptions under the same
 * conditions that added them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RTTournaments;
using UnityEngine;

public class WeeklyLeadersLobbyLogic : MonoBehaviour
{
    public tk2dUIItem WeeklyLeadersButton;
    public tk2dTextMesh WeeklyLeadersRank;
    public CountdownTimer WeeklyLeadersTimer;

    private void Start()
    {
        if (WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null)
        {
            WeeklyLeadersButton.gameObject.SetActive(false);
            if (UserManager.Instance.GetExperiment("RTTournamentsMaster") > 0
                && RTTournamentManager.Instance.CanShowWeeklyLeaders(UserManager.Instance))
            {
                this.WeeklyLeadersButton.OnClick += this.OnWeeklyLeadersButtonClick;
                // New tournaments trigger a fresh leaderboard request, so the rank follows board
                // changes without this object asking again.
                RTTournamentManager.Instance.OnNewTournaments += RTTournamentManager.Instance.RequestWeeklyLeaderboard;
                RTTournamentManager.Instance.OnWeeklyLeaderboardReceived += RTDataReceived;

                // An open connection is asked for data directly; otherwise only Connect is started
                // here, and no request is made in this method.
                if (!RTTournamentManager.Instance.IsConnected)
                {
                    RTTournamentManager.Instance.Connect();
                }
                else
                {
                    RTTournamentManager.Instance.RequestWeeklyLeaderboard();
                }
                StatsManager.Instance.LogEvent("weeklyleaderRequest", new Dictionary<string, object> { { "source", "lobby" } });
            }
        }
    }

    private void RTDataReceived(WeeklyLeaderboardData data)
    {
        if (data.Current != null && WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null)
        {
            WeeklyLeadersButton.gameObject.SetActive(true);

            if (WeeklyLeadersRank != null)
            {
                // Rank -1 shows dashes; other ranks are zero-based, so 0 shows as 1 and 1233 as
                // 1,234 where commas group digits.
                if (data.Current.PlayerRank == -1)
                {
                    WeeklyLeadersRank.text = "---";
                }
                else
                {
                    WeeklyLeadersRank.text = string.Format("{0:n0}", data.Current.PlayerRank + 1);
                }
            }

            if (WeeklyLeadersTimer != null)
            {
                // A board that has started counts down to its stop time; one that has not started
                // yet shows dashes in the timer's text.
                if (data.Current.StartTime < DateTime.UtcNow)
                {
                    WeeklyLeadersTimer.SetEnd(data.Current.StopTime);
                }
                else
                {
                    WeeklyLeadersTimer.Text.text = "---";
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Rechecks the same conditions as Start, so handlers are removed only where Start would
        // have added them.
        if (WeeklyLeadersButton != null && WeeklyLeadersButton.gameObject != null
            && UserManager.Instance.GetExperiment("RTTournamentsMaster") > 0
            && RTTournamentManager.Instance.CanShowWeeklyLeaders(UserManager.Instance))
        {
            RTTournamentManager.Instance.OnNewTournaments -= RTTournamentManager.Instance.RequestWeeklyLeaderboard;
            RTTournamentManager.Instance.OnWeeklyLeaderboardReceived -= RTDataReceived;
        }
    }

    private void Update()
    {
        // Ticks every frame, but only while the timer object itself is active.
        if (WeeklyLeadersTimer != null && WeeklyLeadersTimer.gameObject != null && WeeklyLeadersTimer.gameObject.activeSelf)
        {
            WeeklyLeadersTimer.UpdateTimer();
        }
    }

    private void OnWeeklyLeadersButtonClick()
    {
        UILogic uiLogic = FindObjectOfType<UILogic>();
        RequestingLeadersDialog reqDialog = uiLogic.DialogManager.CreateDialog<RequestingLeadersDialog>("RequestingLeadersDialog", "DialogPrefabs/");

        // Queues the dialog and logs the request with source button only when the dialog was
        // actually created.
        if (reqDialog != null)
        {
            reqDialog.Init();
            uiLogic.DialogManager.Queue(reqDialog);
            StatsManager.Instance.LogEvent("weeklyleaderRequest", new Dictionary<string, object> { { "source", "button" } });
        }
    }
}
